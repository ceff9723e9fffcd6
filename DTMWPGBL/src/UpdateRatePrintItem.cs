/*
 * Supplies the update-rate entry of a printout. Read fetches compat_update_per_0 from the DTM,
 * converts it with integer division by 32000, and stores the result and its unit label through the
 * PrintItem base. Every path through the read callback ends by invoking the caller's callback with
 * a status. The status of a completed read is kept in _Status.
 */
using System;
using SOLRELIO.Util;
using SOLRELIO.UI;
using SOLRELIO.Controls;
using SOLRELIO.Data;
using SOLRELIO.DTM;
using SOLRELIO.Delegates;
using SOLRELIO.Common;
using SOLRELIO.Client;
using SOLRELIO.Core;

namespace DTMWPGBL
{
    public class UpdateRatePrintItem : PrintItem
    {
        public UpdateRatePrintItem(string name, DeviceDTMBase dtm, ILogger logger)
            : base(name ,dtm, logger)
        {

        }
        public override void Read(PrintItemReadDelegate callback)
        {
            ItemCollection items = new ItemCollection();
            items.Add(new Item("compat_update_per_0"));


            _Dtm.ReadAsync(new OperationContext { Priority = Priorities.Communication },
                 items, readResponse =>
                 {
                     if (readResponse == null || readResponse.ResultCollection == null)
                     {
                         _Log.Error("UpdateRatePrintItem :: ReadAsync :  readResponse or readResponse.ResultCollection is Null", LogType.ERROR);
                         // When there is no response at all, the status kept in _Status from an
                         // earlier read is reported instead.
                         callback.Invoke(readResponse == null ? _Status : readResponse.Status);
                         return;
                     }
                     
                     int val_temp = -1;
                        if (readResponse.ResultCollection["compat_update_per_0"].Value == null)
                     {
                         _Log.Error("UpdateRatePrintItem :: ReadAsync :  Compat Update Rate Value is Null", LogType.ERROR);
                         callback.Invoke(readResponse.Status);
                         return;
                     }
                     // A value that does not parse as an integer sets nothing, but the unit lookup
                     // and callback below still run. Integer division makes 96000 print as 3 and
                     // 31999 as 0.
                     if (Int32.TryParse((readResponse.ResultCollection["compat_update_per_0"].Value).ToString(), out val_temp))
                     {
                         val_temp = val_temp/32000;
                         SetValue(val_temp.ToString());
                     }
                    
                     // The unit is looked up through the variable named by this item's definition.
                     // A label is set only when that definition is a FixedUnitVariableDefinition.
                     VariableDefinition userUnitDef = _Dtm.GetVariableDefinition(_VariableDefinition.Unit) as VariableDefinition;
                     if (userUnitDef != null && userUnitDef is FixedUnitVariableDefinition)
                     {
                         SetUnit((userUnitDef as FixedUnitVariableDefinition).Label);
                     }
                     // _Status is updated before the callback, so a later read that gets no
                     // response can report this status.
                     _Status = readResponse.Status;
                     // The earlier null returns also invoke the callback, so a caller waiting on
                     // it always gets a status.
                     callback.Invoke(readResponse.Status);
                 });
        }
    }
}
