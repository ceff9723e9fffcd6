/*
 * Takes the three event-timing values entered in the widget, converts each from the displayed
 * scale to the device's raw scale by multiplying by 32000, and writes all of them to the device in
 * one asynchronous request. It runs in the AfterWriteItems hook. It stops with a log entry at the
 * first item that is missing, has no value or does not parse as a float. This is the inverse of
 * the scaling in OfflineEventNotificationMediator, where raw values are divided by 32000.
 */
using System;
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
    public class OfflineEventNotificationWriteMediator : WidgetMediatorBase, SOLRELIO.UI.IWidgetMediator, IDisposable
    {

        public OfflineEventNotificationWriteMediator(string name, IWidgetController Controller, ILogger logger)
            : base(name, Controller, logger)
        {
        }
        public override void AfterWriteItems(object source, ResultItemsEventArgs eventArgs)
        {
            if (_WidgetController == null || _WidgetController.Device == null)
            {
                _Log.Error("OfflineEventNotificationMediator :: AfterWriteItems : Controller or Controller.Device is null");
                return;
            }
            // All three items are fetched up front. The as cast yields null when an item is
            // missing or is not a DataItem, and the checks below treat that like an empty value.
            SOLRELIO.Controls.DataItem maxUpdateTimeUserInput = _WidgetController.GetItem("max_update_time_event") as SOLRELIO.Controls.DataItem;
            SOLRELIO.Controls.DataItem eventDebounceUserInput = _WidgetController.GetItem("event_debounce_interval_event") as SOLRELIO.Controls.DataItem;
            SOLRELIO.Controls.DataItem eventNotifyRetryUserInput = _WidgetController.GetItem("event_notification_retry_time_event") as SOLRELIO.Controls.DataItem;
            // Each item is validated in turn, and any failure returns before anything is written.
            // The device therefore receives either all three values or none.
            if (maxUpdateTimeUserInput == null || maxUpdateTimeUserInput.Value == null)
            {
                _Log.Info("OfflineEventNotificationMediator :: AfterWriteItems : DataItem is Null");
                return;
            }
            float maxUpdateTime;
            // Value is parsed through its string form with float.TryParse, which uses the current
            // culture. Text it rejects makes the method log and return.
            if (!float.TryParse(maxUpdateTimeUserInput.Value.ToString(), out maxUpdateTime))
            {
                _Log.Error("OfflineEventNotificationMediator :: AfterWriteItems : Failed to Convert dataItem.UserValue");
                return;
            }
            if (eventDebounceUserInput == null || eventDebounceUserInput.Value == null)
            {
                _Log.Info("OfflineEventNotificationMediator :: AfterWriteItems : DataItem is Null");
                return;
            }

            float eventDebounceTime;
            if (!float.TryParse(eventDebounceUserInput.Value.ToString(), out eventDebounceTime))
            {
                _Log.Error("OfflineEventNotificationMediator :: AfterWriteItems : Failed to Convert dataItem1.UserValue");
                return;
            }
            if (eventNotifyRetryUserInput == null || eventNotifyRetryUserInput.Value == null)
            {
                _Log.Info("OfflineEventNotificationMediator :: AfterWriteItems : DataItem is Null");
                return;
            }

            float eventNotifyRetryTime;
            if (!float.TryParse(eventNotifyRetryUserInput.Value.ToString(), out eventNotifyRetryTime))
            {
                _Log.Error("OfflineEventNotificationMediator :: AfterWriteItems : Failed to Convert dataItem2.UserValue");
                return;
            }


            // Multiplying by 1000 and then by 32 gives a factor of 32000, so an input of 2.5
            // becomes 80000 and 0.1 becomes about 3200. The product is computed in float and only
            // then widened to double.
            double maxUpdateTimeValue = (maxUpdateTime * 1000) * 32;
            double eventDebounceTimeValue = (eventDebounceTime * 1000) * 32;
            double eventNotifyRetryTimeValue = (eventNotifyRetryTime * 1000) * 32;
            // The collection lists debounce, retry and max update time in that order, and all
            // three go out in the same WriteAsync request.
            ItemValueCollection items = new ItemValueCollection();
            items.Add(new ItemValue("event_debounce_interval_event", eventDebounceTimeValue));
            items.Add(new ItemValue("event_notification_retry_time_event", eventNotifyRetryTimeValue));
            items.Add(new ItemValue("max_update_time_event", maxUpdateTimeValue));
            if (_WidgetController != null && _WidgetController.Device != null)
            {
                // The write goes through _Device with a default OperationContext. The reads in
                // these files set communication priority instead.
                _Device.WriteAsync(new OperationContext(), items,
                 writeResponse =>
                 {
                     // The callback only logs when there is no response or no result collection.
                     // The status of a returned response is not examined.
                     if (writeResponse == null || writeResponse.ResultCollection == null)
                     {
                         _Log.Info("OfflineEventNotificationMediator :: AfterWriteItems : writeResponse or  writeResponse.ResultCollection is Null.");
                     }
                 });
            }


        }
        string IWidgetMediator.Name { get { return this.Name; } }
        void IDisposable.Dispose() { Dispose(); }
    }
}
