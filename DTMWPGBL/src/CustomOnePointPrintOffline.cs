/*
 * Gives a print item the offline value of custom_point_1_y, with
 * custom_scale_unit_string_with_star as its unit. Read asks the DTM for both items in one offline
 * request. The completion handler checks the unit first and then the value. Only when both are
 * non-empty does it store the value, unit and status and pass the response status to the callback.
 * Every early exit logs an error and hands the callback the item's current _Status, leaving the
 * base value and _Unit untouched.
 */
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.DTM;
using SOLRELIO.Util;

namespace DTMWPGBL
{
    class CustomOnePointPrintOffline : PrintItem
    {
        public CustomOnePointPrintOffline(string name, DeviceDTMBase dtm, ILogger logger) : base(name, dtm, logger)
        {
        }
        /// <summary>
        /// These hold the last strings taken from a response and persist between reads. The unit
        /// string is overwritten before the value is checked, so it can change even on a read that
        /// then fails.
        /// </summary>
        private string customScaleUnitString = string.Empty;
        private string customOnePoint = string.Empty;
        /// <summary>
        /// Offline read of the one point and unit. Any null or empty result calls the callback
        /// with the item's Bad status.
        /// </summary>
        public override void Read(PrintItemReadDelegate callback)
        {
            ItemCollection items = new ItemCollection();
            items.Add(new SOLRELIO.Data.Item("custom_point_1_y"));
            items.Add(new SOLRELIO.Data.Item("custom_scale_unit_string_with_star"));

            // Offline mode is the only difference from CustomOnePointUnit, which reads the same
            // two items with OperationMode.Online.
            OperationContext operationContext = new OperationContext();
            operationContext.OperationMode = OperationMode.Offline;
            // The handler runs when the DTM completes the read, so Read can return before anything
            // is set. Callers must rely on the callback, not on the state right after Read.
            _Dtm.ReadAsync(operationContext, items, (readResponse) =>
            {
                if (readResponse == null || readResponse.ResultCollection == null)
                {
                    _Log.Error("CustomOnePointPrintOffline :: Read :  readResponse or readResponse.ResultCollection is Null", LogType.Log);
                    callback(_Status);
                    return;
                }
                // The unit is validated before the value, so a missing unit ends the read without
                // ever looking at custom_point_1_y.
                if (readResponse.ResultCollection["custom_scale_unit_string_with_star"].Value == null)
                {
                    _Log.Error("CustomOnePointPrintOffline :: Read : custom_scale_unit_string_with_star value is Null", LogType.Log);
                    callback(_Status);
                    return;
                }
                // Because ToString is checked with IsNullOrEmpty, a value whose text is "" is
                // rejected just like a null one.
                customScaleUnitString = readResponse.ResultCollection["custom_scale_unit_string_with_star"].Value.ToString();
                if (string.IsNullOrEmpty(customScaleUnitString))
                {
                    _Log.Error("CustomOnePointPrintOffline :: Read : custom_scale_unit_string_with_star value is Null", LogType.Log);
                    callback(_Status);
                    return;
                }
                if (readResponse.ResultCollection["custom_point_1_y"].Value == null)
                {
                    _Log.Error("CustomOnePointPrintOffline :: Read : custom_point_1_y value is Null", LogType.Log);
                    callback(_Status);
                    return;
                }
                customOnePoint = readResponse.ResultCollection["custom_point_1_y"].Value.ToString();
                if (string.IsNullOrEmpty(customOnePoint))
                {
                    _Log.Error("CustomOnePointPrintOffline :: Read : custom_point_1_y  is Null", LogType.Log);
                    callback(_Status);
                    return;
                }
                // Value, unit and status change only here, together and after both checks pass. A
                // failed read therefore reports whatever _Status an earlier successful read (or
                // the base) left behind.
                base.SetValue(customOnePoint);
                this._Unit = customScaleUnitString;
                this._Status = readResponse.Status;
                callback(readResponse.Status);
            });

        }
    }
}
