/*
 * Drives one step of a dial calibration wizard. It shows the dial's primary scale URV and unit to
 * the user, then lets them nudge the dial. Enter reads the URV and its unit code from the device
 * in one call. It maps the code to a localized unit name through the DialExtScUnitsEnumeration,
 * formats both into the dial_lower_adjust_urv text block and then requests Next. OnNext turns each
 * selected calibrate_choice item into device writes. Choices one to four move the dial and keep
 * this page open; choice five saves the trim and advances to CalibratePressureMeasurement.
 */
using System;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Controls;
using SOLRELIO.Data;
using SOLRELIO.Delegates;
using SOLRELIO.Device;
using SOLRELIO.Util;
using SOLRELIO.UI;

namespace DTMWPGBL
{
    /// <summary>
    ///  Class AdjustDialIndicatorURV
    /// </summary>
    public class AdjustDialIndicatorURV : MethodPage
    {
        /// <summary>
        /// Units enumeration looked up afresh in every Enter read callback and only used inside
        /// that same callback.
        /// </summary>
        private EnumerationDefinition _EnumerationDefinition;

        public AdjustDialIndicatorURV(ILogger logger)
            : base(logger)
        {
        }
        /// <summary>
        /// Only Back and Abort are requested before the read. Next and the widget are enabled at
        /// the very end of the read callback, after every check has passed, so the prompt text is
        /// in place first.
        /// </summary>
        public override void Enter()
        {
            Wizard.SetActionButtonState(MethodPageButtonState.Back);
            Wizard.SetActionButtonState(MethodPageButtonState.Abort);
            ////// read the DPI dial primary scale URV & DPI dial primary scale UNIT
            ///if any one of the value get failed  , abort the method 
            ItemCollection ItemCollection = new ItemCollection();
            // Both items go into one read so a single callback sees the URV and its unit code
            // together.
            ItemCollection.Add(new Item("dial_primary_scale_urv"));
            ItemCollection.Add(new Item("dial_primary_scale_units"));
            Controller.ReadAsync(new OperationContext(), ItemCollection, readResponse =>
            {
                // Without a response or result collection nothing can be shown, so the method
                // aborts to DialCalibrationAbortPage, as every abort in this file does.
                if (readResponse == null || readResponse.ResultCollection == null)
                {
                    _Log.Error("AdjustDialIndicatorURV :: Enter : ReadAsync or  ReadAsync.ResultCollection is Null.", LogType.ASL);
                    Wizard.ProcessAbortMethod("DialCalibrationAbortPage", true, abortCallback => { });
                    return;
                }

                // Only the URV item's status is checked; the unit item is validated below by its
                // Value alone. The logged code is the response's overall status, not the item's.
                if (!StatusCode.IsGood(readResponse.ResultCollection["dial_primary_scale_urv"].StatusCode))
                {
                    _Log.Error(string.Format("AdjustDialIndicatorURV :: Enter : Read is Failed and Response status code is {0}", readResponse.Status.Code), LogType.ASL);
                    Wizard.ProcessAbortMethod("DialCalibrationAbortPage", true, abortCallback => { });
                    return;
                }

                // A good status can still carry a null value, and the ToString calls further down
                // need a non-null value.
                if (readResponse.ResultCollection["dial_primary_scale_urv"].Value == null)
                {
                    _Log.Error("AdjustDialIndicatorURV :: Enter : ReadAsync or  ReadAsync.ResultCollection is Null.", LogType.ASL);
                    Wizard.ProcessAbortMethod("DialCalibrationAbortPage", true, abortCallback => { });
                    return;
                }

                if (readResponse.ResultCollection["dial_primary_scale_units"].Value == null)
                {
                    _Log.Error("AdjustDialIndicatorURV :: Enter : ReadAsync or  ReadAsync.ResultCollection is Null.", LogType.ASL);
                    Wizard.ProcessAbortMethod("DialCalibrationAbortPage", true, abortCallback => { });
                    return;
                }

                float dialPrimaryAdjustURV;
                // The URV is parsed from its text form, so any value whose text is a float is
                // accepted. For example, a value printing as 100 becomes 100f and later fills {0}
                // of the prompt. Text that does not parse aborts.
                if (!float.TryParse(readResponse.ResultCollection["dial_primary_scale_urv"].Value.ToString(), out dialPrimaryAdjustURV))
                {
                    _Log.Error(string.Format("AdjustDialIndicatorURV :: Enter : Dial Primary Scale URV Trim Value is Empty", readResponse.Status.Code), LogType.ASL);
                    Wizard.ProcessAbortMethod("DialCalibrationAbortPage", true, abortCallback => { });
                    return;
                }

                // This check returns without aborting and without requesting Next, so the page
                // keeps only the Back and Abort states set at entry.
                if ((Controller == null) || (Controller.Device == null) || (Controller.ResourceProvider == null))
                {
                    _Log.Error("AdjustDialIndicatorURV :: Enter : Controller Definition is Null.", LogType.ASL);
                    return;
                }
                // Stays empty if no enumeration item matches the unit code, in which case the
                // prompt is formatted with an empty unit name.
                var UnitValue = string.Empty;
                _EnumerationDefinition = Controller.Device.GetEnumeration("DialExtScUnitsEnumeration");
                if (_EnumerationDefinition == null)
                {
                    _Log.Error("AdjustDialIndicatorURV :: Enter : Enumeration Definition is Null.", LogType.ASL);
                    Wizard.ProcessAbortMethod("DialCalibrationAbortPage", true, abortCallback => { });
                    return;
                }
                // Linear search over the enumeration's children. The first EnumItemDefinition
                // whose Value equals the device's unit code, compared as a case-sensitive ordinal
                // string match, supplies the label, and its localized text becomes the unit name.
                // Children of other types are skipped.
                foreach (IConfigurationElement element in _EnumerationDefinition.Children)
                {
                    var enumItemDefinition = element as EnumItemDefinition;
                    if ((enumItemDefinition != null) && (enumItemDefinition.Value == readResponse.ResultCollection["dial_primary_scale_units"].Value.ToString()) && (Controller != null) && (Controller.ResourceProvider != null))
                    {
                        UnitValue = Controller.ResourceProvider.GetString(enumItemDefinition.Label);
                        break;
                    }
                }
                // The control's definition label is a resource key, not display text. It is
                // checked, resolved through ResourceProvider and checked again, and an empty
                // result at either step aborts.
                var dial_lower_adjust_urv_ASL = Controller.GetControl("dial_lower_adjust_urv").Definition.Label;
                if (string.IsNullOrEmpty(dial_lower_adjust_urv_ASL))
                {
                    _Log.Error("AdjustDialIndicatorURV :: Enter : dial Primary Scale Unit string is Null", LogType.ASL);
                    Wizard.ProcessAbortMethod("DialCalibrationAbortPage", true, abortCallback => { });
                    return;
                }

                dial_lower_adjust_urv_ASL = Controller.ResourceProvider.GetString(dial_lower_adjust_urv_ASL);
                if (string.IsNullOrEmpty(dial_lower_adjust_urv_ASL))
                {
                    _Log.Error("AdjustDialIndicatorURV :: Enter : dial Primary Scale Unit string is Null", LogType.ASL);
                    Wizard.ProcessAbortMethod("DialCalibrationAbortPage", true, abortCallback => { });
                    return;
                }
                // The resolved text is a format string where {0} takes the parsed URV and {1} the
                // unit name. For a template such as "Set dial to {0} {1}", a URV of 100 and unit
                // "psi" give "Set dial to 100 psi".
                dial_lower_adjust_urv_ASL = string.Format(dial_lower_adjust_urv_ASL, dialPrimaryAdjustURV, UnitValue);

                // Same control fetched again, this time as a StaticTextBlock so its inner text box
                // can be written directly.
                var dial_lower_adjust_urv = Controller.GetControl("dial_lower_adjust_urv") as StaticTextBlock;
                if (dial_lower_adjust_urv == null)
                {
                    _Log.Error("AdjustDialIndicatorURV :: Enter : dial_lower_adjust_urv string is Null", LogType.ASL);
                    return;
                }
                dial_lower_adjust_urv.txtStaticText.Text = dial_lower_adjust_urv_ASL;
                // Swaps the visible block: dial_lower_adjust_urv1 is hidden and the freshly filled
                // dial_lower_adjust_urv is shown.
                Controller.HideControl("dial_lower_adjust_urv1");
                Controller.ShowControl("dial_lower_adjust_urv");

                // Reached only when every check above has passed.
                Wizard.SetActionButtonState(MethodPageButtonState.Next);
                Wizard.IsWidgetEnabled = true;
            });

        }

        /// <summary>
        /// Disables the widget and requests the Back state while device writes run. The five
        /// calibrate_choice blocks are independent ifs, so every choice whose UserValue converts to
        /// true sends its own write. Convert.ToBoolean turns a null UserValue into false. If no
        /// choice is true, nothing is written, the widget stays disabled and callback is not
        /// invoked.
        /// </summary>
        public override void OnNext(LoadNextCallback callback)
        {
            Wizard.IsWidgetEnabled = false;
            Wizard.SetActionButtonState(MethodPageButtonState.Back);
            // Returns without re-enabling the widget.
            if (Controller == null)
            {
                _Log.Error("AdjustDialIndicatorURV :: OnNext : Controller is Null", LogType.ASL);
                return;
            }
            // User selections bound to the page's controls, looked up by item name.
            DataItemCollection methodData = Controller.BindableItemCollection;

            ///// WriteOperation : 1 
            if (methodData.Contains("calibrate_choice1") && Convert.ToBoolean(methodData["calibrate_choice1"].UserValue))
            {
                // Choice 1: trim mode 2 with one count in direction 1. Choices 1 to 4 write the
                // same three items and differ only in dial_move_counts (1 or 3) and
                // dial_move_direction (1 or 0).
                ItemValueCollection ItemCollection1 = new ItemValueCollection();
                ItemCollection1.Add(new ItemValue("trim_dial_trim_mode", 2));
                ItemCollection1.Add(new ItemValue("dial_move_counts", 1));
                ItemCollection1.Add(new ItemValue("dial_move_direction", 1));
                Controller.WriteAsync(new OperationContext(), ItemCollection1, writeRespons =>
                 {
                     if ((writeRespons == null) || writeRespons.ResultCollection == null)
                     {
                         _Log.Error("AdjustDialIndicatorURV :: OnNext : writeCompleted is null", LogType.ASL);
                         Wizard.ProcessAbortMethod("DialCalibrationAbortPage", true, abortCallback => { });
                         return;
                     }
                     // Only dial_move_direction's status decides success; the other two items'
                     // statuses are not inspected. On failure LoadAbortOrErrorPageAfterWriteFail
                     // is given DialCalibrationAbortPage and ErrorPage as the two possible
                     // targets, together with callback.
                     if (!StatusCode.IsGood(writeRespons.ResultCollection["dial_move_direction"].StatusCode))
                     {
                         _Log.Error(string.Format("AdjustDialIndicatorURV :: OnNext : Write is Failed and Response status code is {0}", writeRespons.Status.Code), LogType.ASL);
                         Wizard.LoadAbortOrErrorPageAfterWriteFail(writeRespons, string.Empty, "DialCalibrationAbortPage", "ErrorPage", callback);
                         return;
                     }


                     // Success does not invoke callback. The page stays open with the widget and
                     // Next re-enabled, so the user can move the dial again and press Next once
                     // more.
                     Wizard.IsWidgetEnabled = true;
                     Wizard.SetActionButtonState(MethodPageButtonState.Next);
                 });
            }
            if (methodData.Contains("calibrate_choice2") && Convert.ToBoolean(methodData["calibrate_choice2"].UserValue))
            {
                // Choice 2: one count in direction 0.
                ItemValueCollection ItemCollection1 = new ItemValueCollection();
                ItemCollection1.Add(new ItemValue("trim_dial_trim_mode", 2));
                ItemCollection1.Add(new ItemValue("dial_move_counts", 1));
                ItemCollection1.Add(new ItemValue("dial_move_direction", 0));
                Controller.WriteAsync(new OperationContext(), ItemCollection1, writeRespons =>
                {
                    if ((writeRespons == null) || writeRespons.ResultCollection == null)
                    {
                        _Log.Error("AdjustDialIndicatorURV :: OnNext : writeCompleted is null", LogType.ASL);
                        Wizard.ProcessAbortMethod("DialCalibrationAbortPage", true, abortCallback => { });
                        return;
                    }

                    if (!StatusCode.IsGood(writeRespons.ResultCollection["dial_move_direction"].StatusCode))
                    {
                        _Log.Error(string.Format("AdjustDialIndicatorLRV :: OnNext : Write is Failed and Response status code is {0}", writeRespons.Status.Code), LogType.ASL);
                        Wizard.LoadAbortOrErrorPageAfterWriteFail(writeRespons, string.Empty, "DialCalibrationAbortPage", "ErrorPage", callback);
                        return;
                    }
                    Wizard.IsWidgetEnabled = true;
                    Wizard.SetActionButtonState(MethodPageButtonState.Next);
                });
            }

            if (methodData.Contains("calibrate_choice3") && Convert.ToBoolean(methodData["calibrate_choice3"].UserValue))
            {
                // Choice 3: three counts in direction 1.
                ItemValueCollection ItemCollection1 = new ItemValueCollection();
                ItemCollection1.Add(new ItemValue("trim_dial_trim_mode", 2));
                ItemCollection1.Add(new ItemValue("dial_move_counts", 3));
                ItemCollection1.Add(new ItemValue("dial_move_direction", 1));
                Controller.WriteAsync(new OperationContext(), ItemCollection1, writeRespons =>
                 {
                     if ((writeRespons == null) || writeRespons.ResultCollection == null)
                     {
                         _Log.Error("AdjustDialIndicatorURV :: OnNext : writeCompleted is null", LogType.ASL);
                         Wizard.ProcessAbortMethod("DialCalibrationAbortPage", true, abortCallback => { });
                         return;
                     }
                     if (!StatusCode.IsGood(writeRespons.ResultCollection["dial_move_direction"].StatusCode))
                     {
                         _Log.Error(string.Format("AdjustDialIndicatorLRV :: OnNext : Write is Failed and Response status code is {0}", writeRespons.Status.Code), LogType.ASL);
                         Wizard.LoadAbortOrErrorPageAfterWriteFail(writeRespons, string.Empty, "DialCalibrationAbortPage", "ErrorPage", callback);
                         return;
                     }

                     Wizard.IsWidgetEnabled = true;
                     Wizard.SetActionButtonState(MethodPageButtonState.Next);
                 });
            }

            if (methodData.Contains("calibrate_choice4") && Convert.ToBoolean(methodData["calibrate_choice4"].UserValue))
            {
                // Choice 4: three counts in direction 0.
                ItemValueCollection ItemCollection1 = new ItemValueCollection();
                ItemCollection1.Add(new ItemValue("trim_dial_trim_mode", 2));
                ItemCollection1.Add(new ItemValue("dial_move_counts", 3));
                ItemCollection1.Add(new ItemValue("dial_move_direction", 0));

                Controller.WriteAsync(new OperationContext(), ItemCollection1, writeRespons =>
                {
                    if ((writeRespons == null) || writeRespons.ResultCollection == null)
                    {
                        _Log.Error("AdjustDialIndicatorURV :: OnNext : writeCompleted is null", LogType.ASL);
                        Wizard.ProcessAbortMethod("DialCalibrationAbortPage", true, abortCallback => { });
                        return;
                    }
                    if (!StatusCode.IsGood(writeRespons.ResultCollection["dial_move_direction"].StatusCode))
                    {
                        _Log.Error(string.Format("AdjustDialIndicatorLRV :: OnNext : Write is Failed and Response status code is {0}", writeRespons.Status.Code), LogType.ASL);
                        Wizard.LoadAbortOrErrorPageAfterWriteFail(writeRespons, string.Empty, "DialCalibrationAbortPage", "ErrorPage", callback);
                        return;
                    }
                    Wizard.IsWidgetEnabled = true;
                    Wizard.SetActionButtonState(MethodPageButtonState.Next);
                });
            }
            if (methodData.Contains("calibrate_choice5") && Convert.ToBoolean(methodData["calibrate_choice5"].UserValue))
            {
                // Choice 5 ends the adjustment by writing save_dial_trim_mode 2. It is the only
                // branch that invokes callback and moves on to CalibratePressureMeasurement.
                ItemValueCollection item = new ItemValueCollection();
                item.Add(new ItemValue("save_dial_trim_mode", 2));
                Controller.WriteAsync(new OperationContext(), item, writeRespons =>
                {
                    if ((writeRespons == null) || writeRespons.ResultCollection == null)
                    {
                        _Log.Error("AdjustDialIndicatorURV :: OnNext : writeCompleted is null", LogType.ASL);
                        Wizard.ProcessAbortMethod("DialCalibrationAbortPage", true, abortCallback => { });
                        return;
                    }

                    // Here the save item's own status is checked.
                    if (!StatusCode.IsGood(writeRespons.ResultCollection["save_dial_trim_mode"].StatusCode))
                    {
                        _Log.Error(string.Format("AdjustDialIndicatorURV :: OnNext : Write is Failed and Response status code is {0}", writeRespons.Status.Code), LogType.ASL);
                        Wizard.LoadAbortOrErrorPageAfterWriteFail(writeRespons, string.Empty, "DialCalibrationAbortPage", "ErrorPage", callback);
                        return;
                    }
                    // check dial motor Preset(_dialUpdateRate) value is true or fasle
                    // TRUE then write the value of dial_update_rate current value (dialUpdateRateValue) 

                    var _dialUpdateRateASL = Controller.GetObject("_dialUpdateRate");
                    // _dialUpdateRate is an object kept on the controller. When it is missing, the
                    // callback returns without leaving the page or re-enabling the widget.
                    if (_dialUpdateRateASL == null)
                    {
                        _Log.Error("AdjustDialIndicatorURV :: OnNext : _dialUpdateRate value is Null", LogType.ASL);
                        return;
                    }

                    bool result;
                    // TryParse leaves result false unless the stored object's text is "true" in
                    // any letter case, so only a stored true triggers the extra rate write.
                    bool.TryParse(_dialUpdateRateASL.ToString(), out result);
                    if (result)
                    {
                        var dialUpdateRateValue = Controller.GetObject("dialUpdateRateValue");
                        if (dialUpdateRateValue == null)
                        {
                            _Log.Error("AdjustDialIndicatorURV :: OnNext : dialUpdateRateValue value is Null", LogType.ASL);
                            return;
                        }
                        // The save write's collection is cleared and reused, so this second write
                        // carries only dial_update_rate with the value kept under
                        // dialUpdateRateValue.
                        item.Clear();
                        item.Add(new ItemValue("dial_update_rate", dialUpdateRateValue));
                        Controller.WriteAsync(new OperationContext(), item, writeResponse1 =>
                            {
                                if ((writeResponse1 == null) || writeResponse1.ResultCollection == null)
                                {
                                    _Log.Error("AdjustDialIndicatorURV :: OnNext : writeCompleted is null", LogType.ASL);
                                    Wizard.ProcessAbortMethod("DialCalibrationAbortPage", true, abortCallback => { });
                                    return;
                                }
                                // Unlike the other writes here, success is judged on the
                                // response's overall Status rather than on one item's status.
                                if (!StatusCode.IsGood(writeResponse1.Status))
                                {
                                    _Log.Error(string.Format("AdjustDialIndicatorURV :: OnNext : Write is Failed and Response status code is {0}", writeResponse1.Status.Code), LogType.ASL);
                                    Wizard.LoadAbortOrErrorPageAfterWriteFail(writeResponse1, string.Empty, "DialCalibrationAbortPage", "ErrorPage", callback);
                                    return;
                                }
                                // Same next page and call order as the branch below, where no rate
                                // write is needed.
                                Wizard.AddMethodPage("CalibratePressureMeasurement");
                                callback.Invoke();
                            });
                    }
                    else
                    {
                        Wizard.AddMethodPage("CalibratePressureMeasurement");
                        callback.Invoke();
                    }

                });

            }
        }

    }
}
