/*
 * Gives a print item the offline value of custom_point_0_y, with
 * custom_scale_unit_string_with_star as its unit. Read makes one offline request for both. The
 * completion handler validates the unit before the value, rejecting null and empty text. Each
 * rejection logs and calls back with the item's existing _Status. Only a response that passes
 * every check updates the base value, _Unit and _Status and forwards the response status.
 */
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.DTM;
using SOLRELIO.Util;

namespace DTMWPGBL
{
    class CustomScaleOfflineUnitDispaly : PrintItem
    {
        public CustomScaleOfflineUnitDispaly(string name, DeviceDTMBase dtm, ILogger logger) : base(name, dtm, logger)
        {
        }
        /// <summary>
        /// These persist between reads. The unit string is assigned before the value is checked, so
        /// it may hold a newer unit than the one committed to _Unit.
        /// </summary>
        private string customScaleUnitString = string.Empty;
        private string customZeroPoint = string.Empty;
        /// <summary>
        /// Offline read of the zero point and unit. Any null or empty result calls the callback
        /// with the item's Bad status.
        /// </summary>
        public override void Read(PrintItemReadDelegate callback)
        {
            ItemCollection items = new ItemCollection();
            items.Add(new SOLRELIO.Data.Item("custom_point_0_y"));
            items.Add(new SOLRELIO.Data.Item("custom_scale_unit_string_with_star"));

            // Offline mode is the only difference from CustomZeroPointUnit, which requests the
            // same two items online.
            OperationContext operationContext = new OperationContext();
            operationContext.OperationMode = OperationMode.Offline;
            // Results arrive in this completion handler, after Read may already have returned.
            // Only the callback signals that the item is ready.
            _Dtm.ReadAsync(operationContext, items, (readResponse) =>
            {
                if (readResponse == null || readResponse.ResultCollection == null)
                {
                    _Log.Error("CustomScaleOfflineUnitDispaly :: Read :  readResponse or readResponse.ResultCollection is Null", LogType.Log);
                    callback(_Status);
                    return;
                }
                // Checking the unit first means a null unit ends the read before custom_point_0_y
                // is looked at.
                if (readResponse.ResultCollection["custom_scale_unit_string_with_star"].Value == null)
                {
                    _Log.Error("CustomScaleOfflineUnitDispaly :: Read : custom_scale_unit_string_with_star value is Null", LogType.Log);
                    callback(_Status);
                    return;
                }
                // A value whose ToString is "" fails the next check just as null does.
                customScaleUnitString = readResponse.ResultCollection["custom_scale_unit_string_with_star"].Value.ToString();
                if (string.IsNullOrEmpty(customScaleUnitString))
                {
                    _Log.Error("CustomScaleOfflineUnitDispaly :: Read : custom_scale_unit_string_with_star value is Null", LogType.Log);
                    callback(_Status);
                    return;
                }
                if (readResponse.ResultCollection["custom_point_0_y"].Value == null)
                {
                    _Log.Error("CustomScaleOfflineUnitDispaly :: Read : custom_point_0_y value is Null", LogType.Log);
                    callback(_Status);
                    return;
                }
                // Reached only once the unit is known to be non-empty.
                customZeroPoint = readResponse.ResultCollection["custom_point_0_y"].Value.ToString();
                if (string.IsNullOrEmpty(customZeroPoint))
                {
                    _Log.Error("CustomScaleOfflineUnitDispaly :: Read : custom_point_0_y  is Null", LogType.Log);
                    callback(_Status);
                    return;
                }
                // The three assignments happen only together. After any early exit, _Status still
                // holds what an earlier successful read or the base left, and that is what the
                // callback received.
                base.SetValue(customZeroPoint);
                this._Unit = customScaleUnitString;
                this._Status = readResponse.Status;
                callback(readResponse.Status);
            });

        }
    }
}
