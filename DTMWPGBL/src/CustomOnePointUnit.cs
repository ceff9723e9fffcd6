/*
 * Gives a print item the online value of custom_point_1_y, with custom_scale_unit_string_with_star
 * as its unit. Read sends one online request for both items. The completion handler rejects a null
 * response, then a null or empty unit, then a null or empty value. Each rejection logs and calls
 * back with the unchanged _Status. A fully valid response sets the base value, _Unit and _Status
 * and forwards the response status.
 */
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.DTM;
using SOLRELIO.Util;

namespace DTMWPGBL
{
    class CustomOnePointUnit : PrintItem
    {
        public CustomOnePointUnit(string name, DeviceDTMBase dtm, ILogger logger) : base(name, dtm, logger)
        {
        }
        /// <summary>
        /// These are kept on the instance across reads. The unit string is replaced as soon as it
        /// is read, even if the value check that follows fails.
        /// </summary>
        private string customScaleUnitString = string.Empty;
        private string customscalevalue = string.Empty;
        /// <summary>
        /// Online read of the one-point value and unit. Any null or empty result calls the callback
        /// with the item's Bad status.
        /// </summary>
        public override void Read(PrintItemReadDelegate callback)
        {
            ItemCollection items = new ItemCollection();
            items.Add(new SOLRELIO.Data.Item("custom_point_1_y"));
            items.Add(new SOLRELIO.Data.Item("custom_scale_unit_string_with_star"));

            // Online mode is what sets this apart from CustomOnePointPrintOffline, which reads the
            // same items with OperationMode.Offline.
            OperationContext operationContext = new OperationContext();
            operationContext.OperationMode = OperationMode.Online;
            // The lambda runs on read completion, so results appear only through the callback, not
            // when Read returns.
            _Dtm.ReadAsync(operationContext, items, (readResponse) =>
            {
                if (readResponse == null || readResponse.ResultCollection == null)
                {
                    _Log.Error("CustomOnePointUnit :: Read :  readResponse or readResponse.ResultCollection is Null", LogType.Log);
                    callback(_Status);
                    return;
                }
                // Unit first: if it is null, custom_point_1_y is never inspected.
                if (readResponse.ResultCollection["custom_scale_unit_string_with_star"].Value == null)
                {
                    _Log.Error("CustomOnePointUnit :: Read : custom_scale_unit_string_with_star value is Null", LogType.Log);
                    callback(_Status);
                    return;
                }
                // ToString followed by IsNullOrEmpty treats an empty text form the same as a
                // missing value.
                customScaleUnitString = readResponse.ResultCollection["custom_scale_unit_string_with_star"].Value.ToString();
                if (string.IsNullOrEmpty(customScaleUnitString))
                {
                    _Log.Error("CustomOnePointUnit :: Read : customScaleUnitString value is Null", LogType.Log);
                    callback(_Status);
                    return;
                }
                // Reached only after the unit passed both its checks.
                if (readResponse.ResultCollection["custom_point_1_y"].Value == null)
                {
                    _Log.Error("CustomOnePointUnit :: Read : custom_point_1_y value is Null", LogType.Log);
                    callback(_Status);
                    return;
                }
                customscalevalue = readResponse.ResultCollection["custom_point_1_y"].Value.ToString();
                if (string.IsNullOrEmpty(customscalevalue))
                {
                    _Log.Error("CustomOnePointUnit :: Read : custom_point_1_y  is Null", LogType.Log);
                    callback(_Status);
                    return;
                }
                // The value, unit and status are committed together only on success. Earlier exits
                // keep the old _Status, so a failed read can report the status of a previous good
                // one.
                base.SetValue(customscalevalue);
                this._Unit = customScaleUnitString;
                this._Status = readResponse.Status;
                callback(readResponse.Status);
            });

        }
    }
}
