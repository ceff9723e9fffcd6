/*
 * Fetches nine timing items from the device in one asynchronous read and fills in a single printed
 * value from them. Each print item has its own _Name. Only a read result whose Name equals that
 * name is converted by dividing it by 32000 and then set; the other results are read but not
 * printed. Once every item is present, the unit label is taken from the item's unit variable
 * definition. The read status is then stored in _Status and passed to the caller's callback.
 */
using SOLRELIO.DeviceUI.Mediators;
using SOLRELIO.Util;
using System;
using System.Linq;
using SOLRELIO.UI;
using SOLRELIO.Data;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Delegates;
using SOLRELIO.DTM;

namespace DTMWPGBL
{
    /// <summary>
    /// Extends PrintItem by overriding only Read; the constructor passes name, DTM and logger
    /// straight to the base class.
    /// </summary>
    public class  OfflineUpdateRatePrintItem : PrintItem
    {
     #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">name of the itemset</param>
        /// <param name="dtm">DtmBase reference</param>
        /// <param name="logger">logger refernece</param>
        public OfflineUpdateRatePrintItem(string name, DeviceDTMBase dtm, ILogger logger)
                                            : base(name, dtm, logger)
        {
        }
        #endregion

     #region public Methods

        /// <summary>
        /// Read the update and max update periods and the event timing items.
        /// </summary>
        /// <param name="callback">Invoked with the status of the read.</param>
        public override void Read(PrintItemReadDelegate callback)
        {
            // All nine items go into one collection, so a single ReadAsync call returns them
            // together whichever one this print item shows.
            var itemCollection = new ItemCollection();
            itemCollection.Add(new Item("compat_update_per_0"));
            itemCollection.Add(new Item("compat_max_update_per_0"));

            itemCollection.Add(new Item("compat_update_per_1"));
            itemCollection.Add(new Item("compat_max_update_per_1"));

            itemCollection.Add(new Item("compat_update_per_2"));
            itemCollection.Add(new Item("compat_max_update_per_2"));

            itemCollection.Add(new Item("event_notification_retry_time_event"));
            itemCollection.Add(new Item("max_update_time_event"));
            itemCollection.Add(new Item("event_debounce_interval_event"));
         
             // The callback runs only after the read completes; if the response or its result
             // collection is null, it gets the item's Bad status.
             _Dtm.ReadAsync(new OperationContext() { Priority = SOLRELIO.Core.Priorities.Medium }, itemCollection, readResponse =>
             {
                 if (readResponse == null || readResponse.ResultCollection == null)
                 {
                     this._Log.Error("OfflineUpdateRateMediator :: Read :  readResponse or readResponse.ResultCollection is Null", LogType.FileOnly);
                     callback(_Status);
                     return;
                 }
                 // Each variable starts at 0, and TryParse also writes 0 on failure, but a failed
                 // parse skips SetValue, so no 0 is ever printed from a value that did not parse.
                 double updatePeriod0 = 0,maxUpdatePeriod0=0,updatePeriod1=0,maxUpdatePeriod1=0,updatePeriod2=0,maxUpdatePeriod2=0,debounceInterval=0,notificationRetryTime=0,maxUpdateTime=0;

                 // Every listed item must be present and non-null before any value is printed; if
                 // any check fails, nothing is printed and the callback gets the item's Bad status.
                 if ((readResponse.ResultCollection.Contains("compat_update_per_0") && readResponse.ResultCollection["compat_update_per_0"].Value != null) && (readResponse.ResultCollection.Contains("compat_max_update_per_0") && readResponse.ResultCollection["compat_max_update_per_0"].Value != null) && (readResponse.ResultCollection.Contains("compat_update_per_1") && readResponse.ResultCollection["compat_update_per_1"].Value != null) &&
                                (readResponse.ResultCollection.Contains("compat_max_update_per_1") && readResponse.ResultCollection["compat_max_update_per_1"].Value != null) && (readResponse.ResultCollection.Contains("compat_update_per_2") && readResponse.ResultCollection["compat_update_per_2"].Value != null) && (readResponse.ResultCollection.Contains("compat_max_update_per_2") && readResponse.ResultCollection["compat_max_update_per_2"].Value != null) &&
                                (readResponse.ResultCollection.Contains("event_notification_retry_time_event") && readResponse.ResultCollection["event_notification_retry_time_event"].Value != null) && (readResponse.ResultCollection.Contains("max_update_time_event") && readResponse.ResultCollection["max_update_time_event"].Value != null) &&
                                (readResponse.ResultCollection.Contains("event_debounce_interval_event") && readResponse.ResultCollection["event_debounce_interval_event"].Value != null))
                 {
                     // Each block is gated on the result's Name matching this print item's _Name.
                     // If no result matches, nothing is set here, but the unit and status below
                     // are still applied. The response status is not consulted before these values
                     // are parsed.
                     if ((readResponse.ResultCollection["compat_update_per_0"]).Name == _Name)
                     {
                         // The value goes through ToString and Double.TryParse, which use the
                         // current culture; a value that does not parse is silently left unset.
                         if (Double.TryParse((readResponse.ResultCollection["compat_update_per_0"].Value).ToString(), out updatePeriod0))
                         {
                             // The raw value is divided by 32000 before printing. For example,
                             // 96000 becomes "3" and 16000 becomes "0.5", formatted by ToString in
                             // the current culture.
                             this.SetValue((updatePeriod0 / 32000).ToString());
                         }
                     }
                     if ((readResponse.ResultCollection["compat_max_update_per_0"]).Name == _Name)
                     {
                         if (Double.TryParse((readResponse.ResultCollection["compat_max_update_per_0"].Value).ToString(),out maxUpdatePeriod0))
                         {
                             this.SetValue((maxUpdatePeriod0 / 32000).ToString());
                         }
                     }
                     if ((readResponse.ResultCollection["compat_update_per_1"]).Name == _Name)
                     {
                         if (Double.TryParse((readResponse.ResultCollection["compat_update_per_1"].Value).ToString(), out updatePeriod1))
                         {
                             this.SetValue((updatePeriod1 / 32000).ToString());
                         }
                     }
                     if ((readResponse.ResultCollection["compat_max_update_per_1"]).Name == _Name)
                     {
                         if (Double.TryParse((readResponse.ResultCollection["compat_max_update_per_1"].Value).ToString(), out maxUpdatePeriod1))
                         {
                             this.SetValue((maxUpdatePeriod1 / 32000).ToString());
                         }
                     }
                     if ((readResponse.ResultCollection["compat_update_per_2"]).Name == _Name)
                     {
                         if (Double.TryParse((readResponse.ResultCollection["compat_update_per_2"].Value).ToString(), out updatePeriod2))
                         {
                             this.SetValue((updatePeriod2 / 32000).ToString());
                         }
                     }
                     if ((readResponse.ResultCollection["compat_max_update_per_2"]).Name == _Name)
                     {
                         if (Double.TryParse((readResponse.ResultCollection["compat_max_update_per_2"].Value).ToString(), out maxUpdatePeriod2))
                         {
                             this.SetValue((maxUpdatePeriod2 / 32000).ToString());
                         }
                     }                                                
                     // The three event timing items use the same 32000 divisor as the update and
                     // max update periods.
                     if ((readResponse.ResultCollection["event_debounce_interval_event"]).Name == _Name)
                     {
                         if (Double.TryParse((readResponse.ResultCollection["event_debounce_interval_event"].Value).ToString() ,out debounceInterval))
                         {
                             this.SetValue((debounceInterval / 32000).ToString());
                         }
                     }
                     if ((readResponse.ResultCollection["event_notification_retry_time_event"]).Name == _Name)
                     {
                         if (Double.TryParse((readResponse.ResultCollection["event_notification_retry_time_event"].Value).ToString(),out notificationRetryTime))
                         {
                             this.SetValue((notificationRetryTime / 32000).ToString());
                         }
                     }
                     if ((readResponse.ResultCollection["max_update_time_event"]).Name == _Name)
                     {
                         if (Double.TryParse((readResponse.ResultCollection["max_update_time_event"].Value).ToString(),out maxUpdateTime))
                         {
                             this.SetValue((maxUpdateTime / 32000).ToString());
                         }
                     }
                 }
                 else
                 {
                     // Leaving here also skips setting the unit and the status.
                     this._Log.Error("OfflineUpdateRateMediator :: Read : eventArgs does not have max update rate and update rate items", LogType.FileOnly);
                     callback(_Status);
                     return;
                 }

                 //Update the Unit control based on the value of the unit control in the DTM.
                 VariableDefinition variabledefinition = _Dtm.GetVariableDefinition(this._VariableDefinition.Unit);
                 // The lookup uses the unit name held in _VariableDefinition. Only a
                 // FixedUnitVariableDefinition supplies a label; a missing definition or any other
                 // kind leaves the unit as it was.
                 if (variabledefinition != null && variabledefinition is FixedUnitVariableDefinition)
                 {
                     this.SetUnit(((FixedUnitVariableDefinition)variabledefinition).Label);
                 }
                 // Whatever status the read returned is stored and passed on unchecked. Later
                 // reads of this item that fail the null or presence checks report this stored
                 // status.
                 _Status = readResponse.Status;
                 callback(readResponse.Status);
             }
             );
        }
     #endregion
    }
}
