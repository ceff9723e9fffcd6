/*
 * Reacts to a read by issuing a second asynchronous read of three event-timing parameters, then
 * stores each one in the widget controller after dividing it by 32000. AfterReadItems overrides
 * the base mediator's hook. It logs and bails out when there is no controller or device. The
 * callback checks the three names in a fixed order and sets each one that is present. A null value
 * ends the callback, so the names after it are not set. OfflineEventNotificationWriteMediator
 * applies the inverse scaling, multiplying by 32000, before writing values to the device.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Device;
using SOLRELIO.DeviceUI.Mediators;
using SOLRELIO.Util;
using SOLRELIO.DTM;
using SOLRELIO.UI;
using SOLRELIO.Controls;
using SOLRELIO.Delegates;
using SOLRELIO.Client;

namespace DTMWPGBL
{
    public class OfflineEventNotificationMediator : WidgetMediatorBase, SOLRELIO.UI.IWidgetMediator, IDisposable
    {

        public OfflineEventNotificationMediator(string name, IWidgetController Controller, ILogger logger)
            : base(name, Controller, logger)
        {
        }
        
        public override void AfterReadItems(object source, ResultValueItemsEventArgs eventArgs)
        {

            if (_WidgetController == null || _WidgetController.Device == null)
            {
                _Log.Error("OfflineEventNotificationMediator :: AfterReadItems : Controller or Controller.Device is null");
                return;
            }
            bool result;
            SOLRELIO.Data.ItemCollection items = new SOLRELIO.Data.ItemCollection();
            items.Add(new Item("max_update_time_event"));
            items.Add(new Item("event_debounce_interval_event"));
            items.Add(new Item("event_notification_retry_time_event"));


            // The three names are read at communication priority. The values this callback uses
            // come from eventArgs.Response, the response passed into AfterReadItems, and
            // readResponse itself is not inspected.
            _WidgetController.ReadAsync(new OperationContext { Priority = Priorities.Communication },
                 items, readResponse =>
                 {
                     if (eventArgs.Response.ResultCollection.Contains("max_update_time_event"))
                     {
                         // A null value returns from the whole callback, so none of the names
                         // checked after this one are set either.
                         if (eventArgs.Response.ResultCollection["max_update_time_event"].Value == null)
                         {
                             _Log.Error("OfflineEventNotificationMediator :: AfterReadItems : max update time event value is null");
                             return;
                         }
                         object val = eventArgs.Response.ResultCollection["max_update_time_event"].Value;
                         float val_temp;
                         // If the text does not parse, TryParse leaves val_temp at 0, so 0 is
                         // stored for this item.
                         result = float.TryParse(val.ToString(), out val_temp);
                         // Scaling divides the raw value by 32000, so 96000 becomes 3.0 and 16000
                         // becomes 0.5. val_temp is a float, so the quotient keeps its fraction.
                         _WidgetController.SetValue("max_update_time_event", (val_temp / 32000));
                     }
                     if (eventArgs.Response.ResultCollection.Contains("event_debounce_interval_event"))
                     {
                         if (eventArgs.Response.ResultCollection["event_debounce_interval_event"].Value == null)
                         {
                             _Log.Error("OfflineEventNotificationMediator :: AfterReadItems : event debounce interval event value is null");
                             return;
                         }
                         object val = eventArgs.Response.ResultCollection["event_debounce_interval_event"].Value;
                         float val_temp;
                         result = float.TryParse(val.ToString(), out val_temp);
                         // Same parse and divide-by-32000 step as above, so a raw 3200 is stored
                         // as 0.1.
                         _WidgetController.SetValue("event_debounce_interval_event", (val_temp / 32000));
                     }
                     if (eventArgs.Response.ResultCollection.Contains("event_notification_retry_time_event"))
                     {
                         if (eventArgs.Response.ResultCollection["event_notification_retry_time_event"].Value == null)
                         {
                             // Reaching this return means the two earlier items, where present,
                             // have already been set.
                             _Log.Error("OfflineEventNotificationMediator :: AfterReadItems : event notification retry time event value is null");
                             return;
                         }
                         object val = eventArgs.Response.ResultCollection["event_notification_retry_time_event"].Value;
                         float val_temp;
                         result = float.TryParse(val.ToString(), out val_temp);                       
                         _WidgetController.SetValue("event_notification_retry_time_event", (val_temp / 32000));
                     }


                 });

        }
        string IWidgetMediator.Name { get { return this.Name; } }
        void IDisposable.Dispose() { Dispose(); }
    }
}
