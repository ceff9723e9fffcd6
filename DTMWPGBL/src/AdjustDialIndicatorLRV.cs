/*
 * Drives one page of a dial calibration wizard where the user adjusts the dial's lower range
 * point. Enter reads the lower range value and its units code from the device, turns the units
 * code into a localized name through a device enumeration, formats both into a static text control
 * and then offers Next. OnNext checks which calibrate_choice items the user selected. The first
 * four each send one write of trim mode, move count and direction and then unlock the page again,
 * while the fifth saves the trim, sets dial_trim_mode and moves on to the upper point page. Failed
 * reads, lookups and writes are logged, and most of them route the wizard to
 * DialCalibrationAbortPage or an error page.
 */
namespace DTMWPGBL
{
    using System;
    using SOLRELIO.Client;
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;
    using SOLRELIO.Controls;
    using SOLRELIO.Data;
    using SOLRELIO.Delegates;
    using SOLRELIO.DTM;
    using SOLRELIO.UI;
    using SOLRELIO.Util;

    /// <summary>
    /// This class handles the dial indicator lower range value adjustment method
    /// </summary>
    public class AdjustDialIndicatorLRV : MethodPage
    {
        /// <summary>
        /// The enumeration definition
        /// </summary>
        private EnumerationDefinition _EnumerationDefinition;

        /// <summary>
        /// Initializes a new instance of the AdjustDialIndicatorLRV class
        /// </summary>
        /// <param name="logger">Logging interface</param>
        public AdjustDialIndicatorLRV(ILogger logger) : base(logger) { }

        /// <summary>
        /// OnEnter Event Handler
        /// </summary>
        public override void Enter()
        {
            // Buttons are first disabled and then set to no action button, so the user cannot
            // press Next until the asynchronous read below has filled in the page text and offered
            // Next itself.
            Wizard.SetActionButtonState(MethodPageButtonState.Disabled);
            Wizard.SetActionButtonState(MethodPageButtonState.None);

            // Readback values from the device
            ItemCollection itemCollection = new ItemCollection();
            // Both items go out in one request; the lower range value later fills {0} and the
            // matched unit name fills {1} of the label template.
            itemCollection.Add(new Item("dial_primary_scale_lrv"));
            itemCollection.Add(new Item("dial_primary_scale_units"));
            // Everything after this call runs in the read's completion callback, so Enter returns
            // at once and the page stays without an action button until the callback reaches its
            // end or aborts.
            Controller.ReadAsync(new OperationContext(), itemCollection, delegate (SOLRELIO.Client.ReadResponse readResponse)
            {
                // A missing response or result collection ends the method through the abort page;
                // the empty lambda means nothing further runs once the abort is processed.
                if (readResponse == null || readResponse.ResultCollection == null)
                {
                    _Log.Error("AdjustDialIndicatorLRV :: Enter : ReadAsync or  ReadAsync.ResultCollection is Null.", LogType.ExceptMessageToLogAndMessageBox);
                    Wizard.ProcessAbortMethod("DialCalibrationAbortPage", true, (bool abortCallback) =>
                    {
                    });
                    return;
                }

                // Only the lower range value's status code is tested; the units item is checked
                // below just for a null value.
                if (!StatusCode.IsGood(readResponse.ResultCollection["dial_primary_scale_lrv"].StatusCode))
                {
                    _Log.Error(string.Format("AdjustDialIndicatorLRV :: Enter : Read is Failed and Response status code is {0}", readResponse.Status.Code), LogType.ExceptMessageToLogAndMessageBox);
                    Wizard.ProcessAbortMethod("DialCalibrationAbortPage", true, (bool abortCallback) =>
                    {
                    });
                    return;
                }

                // A good status can still carry no value, and ToString on a null value further
                // down would throw, so both values are checked before use.
                if (readResponse.ResultCollection["dial_primary_scale_lrv"].Value == null)
                {
                    _Log.Error("AdjustDialIndicatorLRV :: Enter : ReadAsync or  ReadAsync.ResultCollection is Null.", LogType.ExceptMessageToLogAndMessageBox);
                    Wizard.ProcessAbortMethod("DialCalibrationAbortPage", true, (bool abortCallback) =>
                    {
                    });
                    return;
                }

                if (readResponse.ResultCollection["dial_primary_scale_units"].Value == null)
                {
                    _Log.Error("AdjustDialIndicatorLRV :: Enter : ReadAsync or  ReadAsync.ResultCollection is Null.", LogType.ExceptMessageToLogAndMessageBox);
                    Wizard.ProcessAbortMethod("DialCalibrationAbortPage", true, (bool abortCallback) =>
                    {
                    });
                    return;
                }

                // The value is parsed from its string form with float.TryParse, which follows the
                // current culture; text that is not a number, such as an empty string, sends the
                // wizard to the abort page instead of showing a wrong value.
                float lrvValue;

                //Convert Dial Primary Scale LRV Trim Value
                if (!float.TryParse(readResponse.ResultCollection["dial_primary_scale_lrv"].Value.ToString(), out lrvValue))
                {
                    _Log.Error(string.Format("AdjustDialIndicatorLRV :: Enter : Dial Primary Scale LRV Trim Value is Empty", readResponse.Status.Code), LogType.ExceptMessageToLogAndMessageBox);
                    Wizard.ProcessAbortMethod("DialCalibrationAbortPage", true, (bool abortCallback) =>
                    {
                    });
                    return;
                }

                // The controller and its device are needed for the enumeration lookup; if either
                // is missing the method logs and returns without opening the abort page, so the
                // page is left with no action button.
                if (Controller == null || Controller.Device == null)
                {
                    _Log.Error("AdjustDialIndicatorLRV :: OnNext : Controller is Null", LogType.ExceptMessageToLogAndMessageBox);
                    return;
                }

                // Starts empty so that, when no enumeration item matches the units read back, the
                // label is still formatted and {1} simply shows nothing.
                string enumPressureUnits = string.Empty;
                //Get Enumration Difenition For Primary Scale Units
                _EnumerationDefinition = Controller.Device.GetEnumeration("DialExtScUnitsEnumeration");

                if (_EnumerationDefinition == null)
                {
                    _Log.Error(string.Format("AdjustDialIndicatorLRV :: Enter : Enumeration Definition is Empty", readResponse.Status.Code), LogType.ExceptMessageToLogAndMessageBox);
                    Wizard.ProcessAbortMethod("DialCalibrationAbortPage", true, (bool abortCallback) =>
                    {
                    });
                    return;
                }

                // Each child's Value string is compared with the units value in string form; the
                // first match's Label is a resource key that the resource provider turns into the
                // displayed unit name, and the break keeps later items from overwriting it.
                foreach (IConfigurationElement configurationElement in _EnumerationDefinition.Children)
                {
                    //Get Enumration Element
                    EnumItemDefinition enumItemDefinition = (EnumItemDefinition)configurationElement;

                    if (enumItemDefinition != null && enumItemDefinition.Value == readResponse.ResultCollection["dial_primary_scale_units"].Value.ToString() &&
                    Controller != null && Controller.ResourceProvider != null)
                    {
                        //Get Enumration Element Resource
                        enumPressureUnits = Controller.ResourceProvider.GetString(enumItemDefinition.Label);
                        break;
                    }
                }

                //Value assign to the stic text label
                string labelText = Controller.GetControl("dial_lower_adjust_lrv").Definition.Label;
                // The control definition's label is a resource key, and the localized string it
                // yields is the format template; an empty or missing result aborts because there
                // would be nothing to show.
                labelText = Controller.ResourceProvider.GetString(labelText);

                if (String.IsNullOrEmpty(labelText))
                {
                    _Log.Error("AdjustDialIndicatorLRV :: Enter : dial Primary Scale Unit string is Null", LogType.ExceptMessageToLogAndMessageBox);
                    Wizard.ProcessAbortMethod("DialCalibrationAbortPage", true, (bool abortCallback) =>
                    {
                    });
                    return;
                }

                // Set static text for method description
                labelText = string.Format(labelText, lrvValue, enumPressureUnits);

                // Set static text
                StaticTextBlock staticTextBlock = null;
                // By now the template has {0} replaced by the float and {1} by the unit name; for
                // example a template "Lower: {0} {1}" with 4.5 and "bar" becomes "Lower: 4.5 bar"
                // under a culture that uses a decimal point. The same control is fetched again and
                // cast, and if it is not a StaticTextBlock the method logs and returns with Next
                // still unavailable.
                staticTextBlock = Controller.GetControl("dial_lower_adjust_lrv") as StaticTextBlock;

                if (staticTextBlock == null)
                {
                    _Log.Error("AdjustDialIndicatorLRV :: Enter : dial_lower_adjust string is Null", LogType.ExceptMessageToLogAndMessageBox);
                    return;
                }

                // Writes straight into the block's inner text element, replacing whatever the
                // control showed before.
                staticTextBlock.txtStaticText.Text = labelText;

                // Hides the alternate control and shows the formatted one, so only one version of
                // the lower-value text is visible.
                Controller.HideControl("dial_lower_adjust_lrv1");
                Controller.ShowControl("dial_lower_adjust_lrv");

                // Next is offered only after every check above has passed and the text is in
                // place.
                Wizard.SetActionButtonState(MethodPageButtonState.Next);

                // Widgets are unlocked last, once the text and the Next button are ready.
                Wizard.IsWidgetEnabled = true;
            });
        }

        /// <summary>
        /// OnNext Event Handler
        /// </summary>
        /// <param name="callback">Callback to navigate to next method page</param>
        public override void OnNext(LoadNextCallback callback)
        {
            // Widgets and buttons stay locked while a write is in flight; each write's success
            // path unlocks them again, while choice 5 navigates away instead.
            Wizard.IsWidgetEnabled = false;
            Wizard.SetActionButtonState(MethodPageButtonState.Disabled);

            // Without a controller nothing can be written, so the method returns and the page
            // stays locked.
            if (Controller == null)
            {
                _Log.Error("AdjustDialIndicatorLRV :: OnNext : Controller is Null", LogType.ExceptMessageToLogAndMessageBox);
                return;
            }

            // Each calibrate_choice item is tested with Contains before it is indexed, so a
            // missing choice is skipped; Convert.ToBoolean turns a null UserValue into false.
            DataItemCollection dataItemCollection = Controller.BindableItemCollection;
            // The five choices are tested one after another rather than as else-if, so more than
            // one true choice would send more than one write. Choice 1 writes trim mode 1, one
            // move count and direction 1.
            if (dataItemCollection.Contains("calibrate_choice1") && Convert.ToBoolean(dataItemCollection["calibrate_choice1"].UserValue))
            {
                ItemValueCollection itemValueLowerLimit = new ItemValueCollection();
                itemValueLowerLimit.Add(new ItemValue("trim_dial_trim_mode", 1));
                itemValueLowerLimit.Add(new ItemValue("dial_move_counts", 1));
                itemValueLowerLimit.Add(new ItemValue("dial_move_direction", 1));
                // Success is judged from the status of dial_move_direction alone; the statuses of
                // the other two items are not read.
                Controller.WriteAsync(new OperationContext(), itemValueLowerLimit, delegate (SOLRELIO.Client.WriteResponse writeRespons)
                {
                    // A missing response aborts through the abort page with no follow-up action.
                    if (writeRespons == null || writeRespons.ResultCollection == null)
                    {
                        _Log.Error("AdjustDialIndicatorLRV :: OnNext : writeCompleted is null", LogType.ExceptMessageToLogAndMessageBox);
                        Wizard.ProcessAbortMethod("DialCalibrationAbortPage", true, (bool abortCallback) =>
                        {
                        });
                        return;
                    }

                    // A bad status hands the response and the navigation callback to the wizard,
                    // which chooses between the abort page and ErrorPage.
                    if (!StatusCode.IsGood(writeRespons.ResultCollection["dial_move_direction"].StatusCode))
                    {
                        _Log.Error(string.Format("AdjustDialIndicatorLRV :: OnNext : Write is Failed and Response status code is {0}", writeRespons.Status.Code), LogType.ExceptMessageToLogAndMessageBox);
                        Wizard.LoadAbortOrErrorPageAfterWriteFail(writeRespons, string.Empty, "DialCalibrationAbortPage", "ErrorPage", callback);
                        return;
                    }

                    //after write request enable widgets and buttons
                    Wizard.IsWidgetEnabled = true;
                    // The navigation callback is not invoked, so the user stays on this page and
                    // can choose and send another adjustment before finishing with choice 5.
                    Wizard.SetActionButtonState(MethodPageButtonState.Next);
                });
            }

            // Choice 2 differs from choice 1 only in direction, writing 0 instead of 1, still with
            // one move count.
            if (dataItemCollection.Contains("calibrate_choice2") && Convert.ToBoolean(dataItemCollection["calibrate_choice2"].UserValue))
            {
                ItemValueCollection itemValueLowerLimit = new ItemValueCollection();
                itemValueLowerLimit.Add(new ItemValue("trim_dial_trim_mode", 1));
                itemValueLowerLimit.Add(new ItemValue("dial_move_counts", 1));
                itemValueLowerLimit.Add(new ItemValue("dial_move_direction", 0));
                Controller.WriteAsync(new OperationContext(), itemValueLowerLimit, delegate (SOLRELIO.Client.WriteResponse writeRespons)
                {
                    if (writeRespons == null || writeRespons.ResultCollection == null)
                    {
                        _Log.Error("AdjustDialIndicatorLRV :: OnNext : writeCompleted is null", LogType.ExceptMessageToLogAndMessageBox);
                        Wizard.ProcessAbortMethod("DialCalibrationAbortPage", true, (bool abortCallback) =>
                        {
                        });
                        return;
                    }

                    if (!StatusCode.IsGood(writeRespons.ResultCollection["dial_move_direction"].StatusCode))
                    {
                        _Log.Error(string.Format("AdjustDialIndicatorLRV :: OnNext : Write is Failed and Response status code is {0}", writeRespons.Status.Code), LogType.ExceptMessageToLogAndMessageBox);
                        Wizard.LoadAbortOrErrorPageAfterWriteFail(writeRespons, string.Empty, "DialCalibrationAbortPage", "ErrorPage", callback);
                        return;
                    }

                    //after write request enable widgets and buttons
                    Wizard.IsWidgetEnabled = true;
                    Wizard.SetActionButtonState(MethodPageButtonState.Next);
                });
            }

            // Choice 3 writes three move counts with direction 1, the same direction as choice 1.
            if (dataItemCollection.Contains("calibrate_choice3") && Convert.ToBoolean(dataItemCollection["calibrate_choice3"].UserValue))
            {
                ItemValueCollection itemValueLowerLimit = new ItemValueCollection();
                itemValueLowerLimit.Add(new ItemValue("trim_dial_trim_mode", 1));
                itemValueLowerLimit.Add(new ItemValue("dial_move_counts", 3));
                itemValueLowerLimit.Add(new ItemValue("dial_move_direction", 1));
                Controller.WriteAsync(new OperationContext(), itemValueLowerLimit, delegate (SOLRELIO.Client.WriteResponse writeRespons)
                {
                    if (writeRespons == null || writeRespons.ResultCollection == null)
                    {
                        _Log.Error("AdjustDialIndicatorLRV :: OnNext : writeCompleted is null", LogType.ExceptMessageToLogAndMessageBox);
                        Wizard.ProcessAbortMethod("DialCalibrationAbortPage", true, (bool abortCallback) =>
                        {
                        });
                        return;
                    }

                    if (!StatusCode.IsGood(writeRespons.ResultCollection["dial_move_direction"].StatusCode))
                    {
                        _Log.Error(string.Format("AdjustDialIndicatorLRV :: OnNext : Write is Failed and Response status code is {0}", writeRespons.Status.Code), LogType.ExceptMessageToLogAndMessageBox);
                        Wizard.LoadAbortOrErrorPageAfterWriteFail(writeRespons, string.Empty, "DialCalibrationAbortPage", "ErrorPage", callback);
                        return;
                    }

                    //after write request enable widgets and buttons
                    Wizard.IsWidgetEnabled = true;
                    Wizard.SetActionButtonState(MethodPageButtonState.Next);
                });
            }

            // Choice 4 writes three move counts with direction 0, the same direction as choice 2.
            if (dataItemCollection.Contains("calibrate_choice4") && Convert.ToBoolean(dataItemCollection["calibrate_choice4"].UserValue))
            {
                ItemValueCollection itemValueLowerLimit = new ItemValueCollection();
                itemValueLowerLimit.Add(new ItemValue("trim_dial_trim_mode", 1));
                itemValueLowerLimit.Add(new ItemValue("dial_move_counts", 3));
                itemValueLowerLimit.Add(new ItemValue("dial_move_direction", 0));
                Controller.WriteAsync(new OperationContext(), itemValueLowerLimit, delegate (SOLRELIO.Client.WriteResponse writeRespons)
                {
                    if (writeRespons == null || writeRespons.ResultCollection == null)
                    {
                        _Log.Error("AdjustDialIndicatorLRV :: OnNext : writeCompleted is null", LogType.ExceptMessageToLogAndMessageBox);
                        Wizard.ProcessAbortMethod("DialCalibrationAbortPage", true, (bool abortCallback) =>
                        {
                        });
                        return;
                    }

                    if (!StatusCode.IsGood(writeRespons.ResultCollection["dial_move_direction"].StatusCode))
                    {
                        _Log.Error(string.Format("AdjustDialIndicatorLRV :: OnNext : Write is Failed and Response status code is {0}", writeRespons.Status.Code), LogType.ExceptMessageToLogAndMessageBox);
                        Wizard.LoadAbortOrErrorPageAfterWriteFail(writeRespons, string.Empty, "DialCalibrationAbortPage", "ErrorPage", callback);
                        return;
                    }

                    //after write request enable widgets and buttons
                    Wizard.IsWidgetEnabled = true;
                    Wizard.SetActionButtonState(MethodPageButtonState.Next);
                });
            }

            // Choice 5 ends the adjustment: it writes save_dial_trim_mode as 1 and, only after
            // that write succeeds, writes dial_trim_mode as 2 before leaving the page.
            if (dataItemCollection.Contains("calibrate_choice5") && Convert.ToBoolean(dataItemCollection["calibrate_choice5"].UserValue))
            {
                ItemValueCollection itemValue = new ItemValueCollection();
                itemValue.Add(new ItemValue("save_dial_trim_mode", 1));

                //write value
                Controller.WriteAsync(new OperationContext(), itemValue, delegate (SOLRELIO.Client.WriteResponse writeRespons)
                {
                    if (writeRespons == null || writeRespons.ResultCollection == null)
                    {
                        _Log.Error("AdjustDialIndicatorLRV :: OnNext : writeCompleted is null", LogType.ExceptMessageToLogAndMessageBox);
                        Wizard.ProcessAbortMethod("DialCalibrationAbortPage", true, (bool abortCallback) =>
                        {
                        });
                        return;
                    }

                    // The status is read from save_dial_trim_mode, the only item in this request.
                    if (!StatusCode.IsGood(writeRespons.ResultCollection["save_dial_trim_mode"].StatusCode))
                    {
                        _Log.Error(string.Format("AdjustDialIndicatorLRV :: OnNext : Write is Failed and Response status code is {0}", writeRespons.Status.Code), LogType.ExceptMessageToLogAndMessageBox);
                        Wizard.LoadAbortOrErrorPageAfterWriteFail(writeRespons, string.Empty, "DialCalibrationAbortPage", "ErrorPage", callback);
                        return;
                    }

                    // The same collection is cleared and refilled for the second write, which is
                    // sent from inside the first write's callback, so the two run strictly in
                    // order and a failed save never reaches dial_trim_mode.
                    itemValue.Clear();
                    itemValue.Add(new ItemValue("dial_trim_mode", 2));

                    //write value
                    Controller.WriteAsync(new OperationContext(), itemValue, delegate (SOLRELIO.Client.WriteResponse dialTrimModewriteRespons)
                    {
                        if (dialTrimModewriteRespons == null || dialTrimModewriteRespons.ResultCollection == null)
                        {
                            _Log.Error("AdjustDialIndicatorLRV :: OnNext : writeCompleted is null", LogType.ExceptMessageToLogAndMessageBox);
                            Wizard.ProcessAbortMethod("DialCalibrationAbortPage", true, (bool abortCallback) =>
                            {
                            });
                            return;
                        }

                        // The second write has its own null and status checks, and a failure here
                        // routes to the abort or error page just as the first one would.
                        if (!StatusCode.IsGood(dialTrimModewriteRespons.ResultCollection["dial_trim_mode"].StatusCode))
                        {
                            _Log.Error(string.Format("AdjustDialIndicatorLRV :: OnNext : Write is Failed and Response status code is {0}", dialTrimModewriteRespons.Status.Code), LogType.ExceptMessageToLogAndMessageBox);
                            Wizard.LoadAbortOrErrorPageAfterWriteFail(dialTrimModewriteRespons, string.Empty, "DialCalibrationAbortPage", "ErrorPage", callback);
                            return;
                        }

                        // The upper point page is queued before the callback runs, so when
                        // callback.Invoke navigates, the wizard loads that page next; this is the
                        // only path in OnNext that invokes the callback.
                        Wizard.AddMethodPage("DialIndicatoratUpperPoint");// must specify this loading method
                        callback.Invoke();
                    });
                });
            }
        }
    }
}
