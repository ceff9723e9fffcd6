/*
 * Converts six period items for the widget between the device's raw counts and seconds.
 * AfterReadItems does not issue a read of its own. It takes each value from the response that
 * raised the event, divides it by 32000 and sets it through _WidgetController, but only on items
 * the user is not editing. AfterWriteItems takes the user's entries for the same six items and
 * requires every one to parse. It multiplies each by 32000 and sends all six in a single
 * WriteAsync on _Device. Both handlers first check the _Controller field kept by the constructor.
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
    /// <summary>
    /// Converts three update periods and three maximum update periods between raw counts (divided
    /// by 32000) and seconds, both on read and before writing back.
    /// </summary>
    public class OfflineUpdateRateMediator : WidgetMediatorBase, SOLRELIO.UI.IWidgetMediator, IDisposable
    {
        /// <summary>
        /// Holds the controller passed to the constructor. In this class it is read only by the
        /// null guards; values are fetched and set through the base class's _WidgetController.
        /// </summary>
        public IWidgetController _Controller;
        public OfflineUpdateRateMediator(string name, IWidgetController Controller, ILogger logger)
            : base(name, Controller, logger)
        {
            // If this field is null, both handlers log and return at their first check without
            // touching any item.
            _Controller = Controller;
        }
        
        /// <summary>
        /// The DataItem lookups happen once, before any value is applied. The six items are then
        /// handled in a fixed order: the three update periods first, then the three maximum
        /// periods.
        /// </summary>
        public override void AfterReadItems(object source, ResultValueItemsEventArgs eventArgs)
        {
            if (_Controller == null || _Controller.Device == null)
            {
                _Log.Error("OfflineUpdateRateMediator :: AfterReadItems : Controller or Controller.Device is null");
                return;
            }

            // Items that are not DataItem instances come back null here, and their values are then
            // skipped rather than set.
            SOLRELIO.Controls.DataItem mediatorCompatUpdate0 = _WidgetController.GetItem("compat_update_per_0") as SOLRELIO.Controls.DataItem;
            SOLRELIO.Controls.DataItem mediatorCompatUpdate1 = _WidgetController.GetItem("compat_update_per_1") as SOLRELIO.Controls.DataItem;
            SOLRELIO.Controls.DataItem mediatorCompatUpdate2 = _WidgetController.GetItem("compat_update_per_2") as SOLRELIO.Controls.DataItem;
            SOLRELIO.Controls.DataItem mediatorCompatMaxUpdate0 = _WidgetController.GetItem("compat_max_update_per_0") as SOLRELIO.Controls.DataItem;
            SOLRELIO.Controls.DataItem mediatorCompatMaxUpdate1 = _WidgetController.GetItem("compat_max_update_per_1") as SOLRELIO.Controls.DataItem;
            SOLRELIO.Controls.DataItem mediatorCompatMaxUpdate2 = _WidgetController.GetItem("compat_max_update_per_2") as SOLRELIO.Controls.DataItem;
            // An item the response does not carry is simply passed over, so a partial read
            // converts only the items that arrived.
            if (eventArgs.Response.ResultCollection.Contains("compat_update_per_0"))
            {
                if (eventArgs.Response.ResultCollection["compat_update_per_0"].Value == null)
                {
                    // A null value returns early and skips every later item in the response, while
                    // a missing item is only skipped.
                    _Log.Error("GaugeFaceplateValue :: compat max update rate 0 Value is null");
                    return;
                }
                object val = eventArgs.Response.ResultCollection["compat_update_per_0"].Value;
                // val cannot be null here because of the return above, so whether the value is
                // applied depends on the DataItem lookup.
                if (val != null && mediatorCompatUpdate0 != null)
                {
                    float val_temp;
                    // The parse result is ignored, so text that fails to parse is displayed as 0
                    // seconds.
                    float.TryParse(val.ToString(), out val_temp);
                    // When _WidgetController is null, the parsed value is dropped without a log
                    // entry.
                    if (_WidgetController != null)
                    {
                        // A hot item, one the user is editing, is not overwritten by the value
                        // just read, so an unsaved entry is kept.
                        if (!mediatorCompatUpdate0.IsHot)
                        {
                            // Float division keeps fractions: a raw 16000 is shown as 0.5 seconds
                            // and 64000 as 2.
                            _WidgetController.SetValue("compat_update_per_0", (val_temp / 32000));
                        }
                    }
                }
            }
            // The same steps as item 0. A null value here also ends the method, so item 2 and all
            // three maximum periods keep whatever they showed before.
            if (eventArgs.Response.ResultCollection.Contains("compat_update_per_1"))
            {
                if (eventArgs.Response.ResultCollection["compat_update_per_1"].Value == null)
                {
                    _Log.Error("GaugeFaceplateValue :: compat max update rate 1 Value is null");
                    return;
                }
                object val = eventArgs.Response.ResultCollection["compat_update_per_1"].Value;
                if (val != null && mediatorCompatUpdate1 != null)
                {
                    float val_temp;
                    float.TryParse(val.ToString(), out val_temp);
                    if (_WidgetController != null)
                    {
                        if (!mediatorCompatUpdate1.IsHot)
                        {
                            _WidgetController.SetValue("compat_update_per_1", (val_temp / 32000));
                        }
                    }
                }
            }
            // If this value is null, the method returns before any maximum period is converted.
            if (eventArgs.Response.ResultCollection.Contains("compat_update_per_2"))
            {
                if (eventArgs.Response.ResultCollection["compat_update_per_2"].Value == null)
                {
                    _Log.Error("GaugeFaceplateValue :: compat max update rate 2 Value is null");
                    return;
                }
                object val = eventArgs.Response.ResultCollection["compat_update_per_2"].Value;
                if (val != null && mediatorCompatUpdate2 != null)
                {
                    float val_temp;
                    float.TryParse(val.ToString(), out val_temp);
                    if (_WidgetController != null)
                    {
                        if (!mediatorCompatUpdate2.IsHot)
                        {
                            _WidgetController.SetValue("compat_update_per_2", (val_temp / 32000));
                        }
                    }
                }
            }
            // This is the last item whose null value ends the whole method; the two items after it
            // only skip themselves.
            if (eventArgs.Response.ResultCollection.Contains("compat_max_update_per_0"))
            {
                if (eventArgs.Response.ResultCollection["compat_max_update_per_0"].Value == null)
                {
                    _Log.Error("GaugeFaceplateValue :: compat max update rate 0 Value is null");
                    return;
                }
                object val = eventArgs.Response.ResultCollection["compat_max_update_per_0"].Value;
                if (val != null && mediatorCompatMaxUpdate0 != null)
                {
                    float val_temp;
                    float.TryParse(val.ToString(), out val_temp);
                    if (_WidgetController != null)
                    {
                        if (!mediatorCompatMaxUpdate0.IsHot)
                        {
                            _WidgetController.SetValue("compat_max_update_per_0", (val_temp / 32000));
                        }
                    }
                }
            }
            // Unlike the first four items, a null value here only skips this item and does not
            // return.
            if (eventArgs.Response.ResultCollection.Contains("compat_max_update_per_1"))
            {
                // Contains is checked first, so this indexer is only reached for an item that is
                // present in the response.
                object val = eventArgs.Response.ResultCollection["compat_max_update_per_1"].Value;
                if (val != null && mediatorCompatMaxUpdate1 != null)
                {
                    float val_temp;
                    float.TryParse(val.ToString(), out val_temp);
                    if (_WidgetController != null)
                    {
                        if (!mediatorCompatMaxUpdate1.IsHot)
                        {
                            _WidgetController.SetValue("compat_max_update_per_1", (val_temp / 32000));
                        }
                    }
                }
            }
            // The last item has no early return, so the method ends after it whether or not a
            // value was set.
            if (eventArgs.Response.ResultCollection.Contains("compat_max_update_per_2"))
            {
                object val = eventArgs.Response.ResultCollection["compat_max_update_per_2"].Value;
                if (val != null && mediatorCompatMaxUpdate2 != null)
                {
                    float val_temp;
                    float.TryParse(val.ToString(), out val_temp);
                    if (_WidgetController != null)
                    {
                        if (!mediatorCompatMaxUpdate2.IsHot)
                        {
                            _WidgetController.SetValue("compat_max_update_per_2", (val_temp / 32000));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs after a write and sends a second write holding the six periods converted to raw
        /// counts. The source is each item's UserValue, so the entries the user typed are
        /// converted, not the values last read from the device.
        /// </summary>
        public override void AfterWriteItems(object source, ResultItemsEventArgs eventArgs)
        {
            if (_Controller == null || _Controller.Device == null)
            {
                _Log.Error("OfflineUpdateRateMediator :: AfterWriteItems : Controller or Controller.Device is null");
                return;
            }

            // UserValue, the edited entry, is used here, while the read path sets the displayed
            // value.
            SOLRELIO.Controls.DataItem update0 = _WidgetController.GetItem("compat_update_per_0") as SOLRELIO.Controls.DataItem;
            // Each lookup yields null when the item is missing or is not a DataItem, and the
            // checks below then stop the method.
            SOLRELIO.Controls.DataItem update1 = _WidgetController.GetItem("compat_update_per_1") as SOLRELIO.Controls.DataItem;
            SOLRELIO.Controls.DataItem update2 = _WidgetController.GetItem("compat_update_per_2") as SOLRELIO.Controls.DataItem;
            SOLRELIO.Controls.DataItem maxupdate0 = _WidgetController.GetItem("compat_max_update_per_0") as SOLRELIO.Controls.DataItem;
            SOLRELIO.Controls.DataItem maxupdate1 = _WidgetController.GetItem("compat_max_update_per_1") as SOLRELIO.Controls.DataItem;
            SOLRELIO.Controls.DataItem maxupdate2 = _WidgetController.GetItem("compat_max_update_per_2") as SOLRELIO.Controls.DataItem;
            // Each of the six user values must be present and parse as a number. The first one
            // that fails ends the method, and nothing is written.
            if (update0 == null || update0.UserValue == null)
            {
                _Log.Info("OfflineUpdateRateMediator :: AfterWriteItems : update0 or  update0.UserValue is Null.");
                return;
            }
            float userInputUpdate0;
            // float.TryParse without a culture argument uses the current culture, so the decimal
            // separator in the entry must match it. For example, "2,5" parses as 2.5 only where
            // the comma is the decimal mark.
            if (!float.TryParse(update0.UserValue.ToString(), out userInputUpdate0))
            {
                _Log.Info("OfflineUpdateRateMediator :: AfterWriteItems : Failed to Convert update0.UserValue");
                return;
            }
            // This check runs only after update0 has parsed, so when several entries are bad, the
            // log names the first one in item order.
            if (update1 == null || update1.UserValue == null)
            {
                _Log.Info("OfflineUpdateRateMediator :: AfterWriteItems : update1 or  update1.UserValue is Null.");
                return;
            }
            float userInputUpdate1;
            if (!float.TryParse(update1.UserValue.ToString(), out userInputUpdate1))
            {
                _Log.Info("OfflineUpdateRateMediator :: AfterWriteItems : Failed to Convert update1.UserValue");
                return;
            }
            if (update2 == null || update2.UserValue == null)
            {
                _Log.Info("OfflineUpdateRateMediator :: AfterWriteItems : update2 or  update2.UserValue is Null.");
                return;
            }
            float userInputUpdate2;
            if (!float.TryParse(update2.UserValue.ToString(), out userInputUpdate2))
            {
                _Log.Info("OfflineUpdateRateMediator :: AfterWriteItems : Failed to Convert update2.UserValue");
                return;
            }
            // The maximum periods are checked only after all three update periods have passed.
            if (maxupdate0 == null || maxupdate0.UserValue == null)
            {
                _Log.Info("OfflineUpdateRateMediator :: AfterWriteItems : maxUpdate0 or maxUpdate0.UserValue is Null.");
                return;
            }
            float usermaxupdate0;
            if (!float.TryParse(maxupdate0.UserValue.ToString(), out usermaxupdate0))
            {
                _Log.Info("OfflineUpdateRateMediator :: AfterWriteItems : Failed to Convert maxUpdate0.UserValue");
                return;
            }
            if (maxupdate1 == null || maxupdate1.UserValue == null)
            {
                _Log.Info("OfflineUpdateRateMediator :: AfterWriteItems : maxUpdate1 or maxUpdate1.UserValue is Null.");
                return;
            }
            float userinputmaxupdate1;
            if (!float.TryParse(maxupdate1.UserValue.ToString(), out userinputmaxupdate1))
            {
                _Log.Info("OfflineUpdateRateMediator :: AfterWriteItems : Failed to Convert maxUpdate1.UserValue");
                return;
            }
            if (maxupdate2 == null || maxupdate2.UserValue == null)
            {
                _Log.Info("OfflineUpdateRateMediator :: AfterWriteItems : maxUpdate2 or maxUpdate2.UserValue is Null.");
                return;
            }
            float userinputmaxupdate2;
            if (!float.TryParse(maxupdate2.UserValue.ToString(), out userinputmaxupdate2))
            {
                _Log.Info("OfflineUpdateRateMediator :: AfterWriteItems : Failed to Convert maxUpdate2.UserValue");
                return;
            }

            // float arithmetic: 2.5 s gives 80000 counts. Very large entries lose precision in
            // float before they are sent.
            float userInputUpdateValue0 = (userInputUpdate0 * 1000) * 32;
            // Each conversion is the inverse of the read-side division: 0.5 s becomes 16000 counts
            // and 2 s becomes 64000.
            float userInputUpdateValue1 = (userInputUpdate1 * 1000) * 32;
            float userInputUpdateValue2 = (userInputUpdate2 * 1000) * 32;
            float usermaxupdateValue0 = (usermaxupdate0 * 1000) * 32;
            float userinputmaxupdateValue1 = (userinputmaxupdate1 * 1000) * 32;
            float userinputmaxupdateValue2 = (userinputmaxupdate2 * 1000) * 32;
            // Each value is stored as a float, so a whole-second entry yields a whole count, but
            // an entry like 0.00001 s yields 0.32, a fraction.
            ItemValueCollection items = new ItemValueCollection();
            // The items are added in the same order that AfterReadItems processes them.
            items.Add(new ItemValue("compat_update_per_0", userInputUpdateValue0));
            items.Add(new ItemValue("compat_update_per_1", userInputUpdateValue1));
            items.Add(new ItemValue("compat_update_per_2", userInputUpdateValue2));
            items.Add(new ItemValue("compat_max_update_per_0", usermaxupdateValue0));
            items.Add(new ItemValue("compat_max_update_per_1", userinputmaxupdateValue1));
            items.Add(new ItemValue("compat_max_update_per_2", userinputmaxupdateValue2));
            // _Controller was already checked at the start of the method, so this branch is
            // reached only if the field has been set to null since then.
            if (_Controller == null)
            {
                _Log.Info("OfflineUpdateRateMediator :: AfterWriteItems : _Controller is Null.");
                return;
            }
            // All six periods are sent in one write request. Only a null response is logged.
            _Device.WriteAsync(new OperationContext(), items,
                writeResponse =>
                {
                    // The callback only logs a missing response. A response that carries a failing
                    // status passes without a message, and nothing is shown to the user.
                    if (writeResponse == null || writeResponse.ResultCollection == null)
                    {
                        _Log.Info("OfflineUpdateRateMediator :: AfterWriteItems : writeResponse or  writeResponse.ResultCollection is Null.");
                    }
                });

        }
        /// <summary>
        /// The explicit interface member forwards to the base class's Name, so code that sees only
        /// IWidgetMediator gets the name given to the constructor.
        /// </summary>
        string IWidgetMediator.Name { get { return this.Name; } }
        /// <summary>
        /// The explicit IDisposable.Dispose forwards to the class's own Dispose, so disposing
        /// through the interface runs the same cleanup.
        /// </summary>
        void IDisposable.Dispose() { Dispose(); }
    }
}
