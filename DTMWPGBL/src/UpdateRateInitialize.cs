/*
 * Converts the device's compat_update_per_0 parameter into the widget's update_rate value whenever
 * the mediator's read hook fires. It requests that single item at communication priority. The
 * callback logs and returns on a null response, a bad status, a missing or null value, an
 * unparsable integer or a null controller. Only a value that passes all of these is divided by
 * 32000 and set.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.DeviceUI.Mediators;
using SOLRELIO.Util;
using SOLRELIO.DTM;
using SOLRELIO.UI;
using SOLRELIO.Controls;
using SOLRELIO.Delegates;
using SOLRELIO.Client;
namespace DTMWPGBL
{
    class UpdateRateInitialize : WidgetMediatorBase, SOLRELIO.UI.IWidgetMediator, IDisposable 
    {
        /// <summary>
        /// Holds the same controller that is passed to the base constructor. The callback sets
        /// update_rate through this field, while the read itself goes through _WidgetController.
        /// </summary>
        IWidgetController Controller;
        public UpdateRateInitialize(string name, IWidgetController dataConfiguration, ILogger logger)
            : base(name, dataConfiguration, logger)
        {
            Controller = dataConfiguration;
        }
          public override void AfterReadItems(object source, ResultValueItemsEventArgs eventArgs)
        {
             
            SOLRELIO.Data.ItemCollection items = new SOLRELIO.Data.ItemCollection();
            items.Add(new Item("compat_update_per_0"));

                _WidgetController.ReadAsync(new OperationContext { Priority = Priorities.Communication     },
                    items, readResponse =>
                 {
                     if (readResponse == null || readResponse.ResultCollection == null)
                     {
                         _Log.Error("PostEditActionSensorTempUnit :: ReadAndWriteOpaertion : ReadAsync, writeCallback Or writeCallback.ResultCollection is Null.", LogType.ERROR);
                         return;
                     }
                     // StatusCode.IsGood gates the rest, so a read that returns data with a bad
                     // status leaves update_rate untouched.
                     if (!StatusCode.IsGood(readResponse.Status))
                     {
                         _Log.Error("DeviceResetOptions :: OnNext : Read is Failed and Response status code is " + readResponse.Status.Code, LogType.ERROR);
                         return;
                     }
                     int val_temp = -1;
                     if (!readResponse.ResultCollection.Contains("compat_update_per_0") || readResponse.ResultCollection["compat_update_per_0"].Value == null)
                     {
                         _Log.Error("DeviceResetOptions :: OnNext : ReadAsync or  ReadAsync.ResultCollection is Null.", LogType.ERROR);
                         return;
                     }
                     // The raw value must parse from its string form as a 32-bit integer.
                     // Fractional or out-of-range text fails here, and nothing is set.
                     if (!Int32.TryParse((readResponse.ResultCollection["compat_update_per_0"].Value).ToString(), out val_temp))
                     {
                         _Log.Error("DeviceResetOptions :: GetFlow : ReadAsync or  ReadAsync.ResultCollection is Null.", LogType.ERROR);
                         return;
                     }
                     if (Controller == null)
                     {
                         _Log.Error("DeviceResetOptions :: OnNext : Controller is Null.", LogType.ERROR);
                         return;
                     }
                     // Integer division truncates toward zero, so both 64000 and 95999 give 2,
                     // while anything from 0 to 31999 gives 0.
                     Controller.SetValue("update_rate",val_temp/32000);
                 });
        }

         string IWidgetMediator.Name { get { return this.Name; } }
        void IDisposable.Dispose() { Dispose(); }
    }
}
