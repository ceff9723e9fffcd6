/*
 * Gives a print item the online custom_scale_value, with custom_scale_unit_string_with_star as its
 * unit. Read sends both items in one online request. The completion handler checks for a null
 * response, then for a null or empty unit, then for a null or empty value. Each failure logs and
 * passes the existing _Status to the callback. When all checks pass, it sets the base value, _Unit
 * and _Status and forwards the response status.
 */
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.DTM;
using SOLRELIO.Util;

namespace DTMWPGBL
{
    class CustomScaleUnitPrint : PrintItem
    {
        public CustomScaleUnitPrint(string name, DeviceDTMBase dtm, ILogger logger) : base(name, dtm, logger)
        {
        }
        /// <summary>
        /// These are held on the instance and survive from one read to the next. The unit string
        /// changes even when the value check after it fails.
        /// </summary>
        private string customScaleUnitString = string.Empty;
        private string customscalevalue = string.Empty;
        /// <summary>
        /// Reads the value and unit in one online request. On any null response, null value or
        /// empty string, the callback gets the item's Bad status.
        /// </summary>
        public override void Read(PrintItemReadDelegate callback)
        {
            ItemCollection items = new ItemCollection();
            items.Add(new SOLRELIO.Data.Item("custom_scale_value"));
            items.Add(new SOLRELIO.Data.Item("custom_scale_unit_string_with_star"));
            
            // Online mode, unlike the offline point readers that set OperationMode.Offline.
            OperationContext operationContext = new OperationContext();
            operationContext.OperationMode = OperationMode.Online;
            // The handler fires on completion of the DTM read, so Read's caller learns the outcome
            // only through the callback.
            _Dtm.ReadAsync(operationContext, items, (readResponse) =>
             {
                 if (readResponse == null || readResponse.ResultCollection == null)
                 {
                     _Log.Error("CustomScaleUnitPrint :: Read :  readResponse or readResponse.ResultCollection is Null",LogType.Log);
                     callback(_Status);
                     return;
                 }
                 // The unit gates the value: if the unit is null, custom_scale_value is never
                 // examined.
                 if (readResponse.ResultCollection["custom_scale_unit_string_with_star"].Value == null)
                 {
                     _Log.Error("CustomScaleUnitPrint :: Read : custom_scale_unit_string_with_star value is Null", LogType.Log);
                     callback(_Status);
                     return;
                 }
                 // IsNullOrEmpty on the ToString result also turns away a value whose text is
                 // empty.
                 customScaleUnitString = readResponse.ResultCollection["custom_scale_unit_string_with_star"].Value.ToString();
                 if (string.IsNullOrEmpty(customScaleUnitString))
                 {
                     _Log.Error("CustomScaleUnitPrint :: Read : custom_scale_unit_string_with_star value is Null", LogType.Log);
                     callback(_Status);
                     return;
                 }
                 // Checked only after the unit passed both its tests.
                 if (readResponse.ResultCollection["custom_scale_value"].Value == null)
                 {
                     _Log.Error("CustomScaleUnitPrint :: Read : custom_scale_value value is Null", LogType.Log);
                     callback(_Status);
                     return;
                 }
                 customscalevalue = readResponse.ResultCollection["custom_scale_value"].Value.ToString();
                 if (string.IsNullOrEmpty(customscalevalue))
                 {
                     _Log.Error("CustomScaleUnitPrint :: Read : custom_scale_value  is Null", LogType.Log);
                     callback(_Status);
                     return;
                 }
                 // The value, unit and status are committed only as a set on success. A failed
                 // read leaves them, including _Status, as the last good read or the base left
                 // them.
                 base.SetValue(customscalevalue);
                 this._Unit = customScaleUnitString;
                 this._Status = readResponse.Status;
                 callback(readResponse.Status);
             });

        }

    }
}
