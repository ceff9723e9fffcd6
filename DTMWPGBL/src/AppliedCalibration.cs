/*
 * Runs the applied-calibration step of a pressure calibration wizard. Enter reads
 * pressure_trim_units from the device at high priority. Inside the read callback it fills the page
 * text from the stored drilledPressureVal and drilledPressureUnitStr objects, resets
 * trim_pressure_value and enables Next. OnNext checks the entered trim value, writes it together
 * with two trim settings, and branches on the write status of pressure_trim_points_supported. That
 * status leads to PerfomLowerTrim, to an abort or error page, or to a read of
 * drilled_pressure_units whose label is stored for SensorTrimInProgress. OnCancel sets the flag
 * that this read's callback checks, so a Cancel that lands before the read completes changes how
 * its failures are handled.
 */
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Controls;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Delegates;
using SOLRELIO.Device;
using SOLRELIO.UI;
using SOLRELIO.Util;
using System;
using System.Windows;

namespace DTMWPGBL
{
    //---------------------------------------------------------------------
    // AppliedCalibration
    //---------------------------------------------------------------------
    
    class AppliedCalibration : MethodPage
    {
        /// <summary>
        /// Set only by OnCancel; once true, a failed unit read in the OnNext callback no longer
        /// aborts and falls through to the unit lookup instead, and an empty one just returns.
        /// </summary>
        private bool _IsCalcelButtonClicked = false;
        /// <summary>
        /// Filled with the pressure_units_enum definition in the OnNext read callback and fetched
        /// again on each pass; no other member reads it.
        /// </summary>
        private EnumerationDefinition _EnumerationDefinition;

        public AppliedCalibration(ILogger logger) : base(logger)
        {

        }
        //---------------------------------------------------------------------
        // Enter
        // This method is called when the page is first displayed, it also gets called
        // each time you move back to this page from a subsequent page.
        //---------------------------------------------------------------------
        public override void Enter()
        {
            Wizard.SetActionButtonState(MethodPageButtonState.BackOff);
            Wizard.SetActionButtonState(MethodPageButtonState.HelpHide);
            ItemCollection itemcollection = new ItemCollection();
            itemcollection.Add(new Item("pressure_trim_units"));
            // The read is asynchronous and all remaining work runs in its callback, so Enter
            // returns before the page text is set; Next is enabled only by the callback's last
            // step.
            Controller.ReadAsync(new OperationContext { Priority = Priorities.High }, itemcollection, delegate (ReadResponse readresponse)
            {
                // A missing response or result collection sends the wizard to
                // PressureCalibrationAbortPage; the abort callback is empty, so nothing else runs
                // after the abort.
                if (readresponse == null || readresponse.ResultCollection == null)
                {
                    _Log.Error("AppliedCalibration :: OnNext : ReadAsync or  ReadAsync.ResultCollection is Null.");
                    Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate (bool abortCallback)
                    {

                    });
                    return;
                }
                // A response flagged by StatusCode.IsError takes the same abort route as a missing
                // one.
                if (StatusCode.IsError(readresponse.Status))
                {
                    _Log.Error("AppliedCalibration :: OnNext : ReadAsync or  ReadAsync.ResultCollection is Null.");
                    Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate (bool abortCallback)
                    {

                    });
                    return;
                }
                // With no Controller or Wizard there is no way to show an abort page, so the
                // callback only logs and leaves the page as it is.
                if (Controller == null || Wizard == null)
                {
                    _Log.Error("AppliedCalibration :: Enter : Controller is Null");
                    return;
                }
                // Both values come from the controller's shared object store;
                // drilledPressureUnitStr is the same key OnNext later overwrites with a unit label
                // for SensorTrimInProgress.
                object objDrilledPressureValue = Controller.GetObject("drilledPressureVal");
                object objDrilledPressureUnitStr = Controller.GetObject("drilledPressureUnitStr");

                if (objDrilledPressureValue == null || objDrilledPressureUnitStr == null)
                {
                    _Log.Error("AppliedCalibration :: Enter : Objects Drilled Pressure and Trim Units values are Null");
                    Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate (bool abortCallback)
                    {

                    });
                    return;
                }

                // The control's definition label is a resource key, not display text; it resolves
                // to a format string whose {0} takes the pressure value and {1} the unit, so a
                // format "{0} {1}" with 100 and "psi" gives "100 psi".
                string staticText = ((SOLRELIO.Configuration.ConfigurationElement)Controller.GetControl("AppliedCalibrationtext").Definition).Label;
                staticText = Controller.ResourceProvider.GetString(staticText);
                // A missing or empty resource aborts before string.Format, so Format is never
                // handed a null or empty format.
                if (string.IsNullOrEmpty(staticText))
                {
                    _Log.Error("AppliedCalibration :: Enter : Applied Calibration text is Null");
                    Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate (bool abortCallback)
                    {

                    });
                    return;
                }
                staticText = string.Format(staticText, objDrilledPressureValue, objDrilledPressureUnitStr);

                StaticTextBlock staticTextBlock = null;
                // The same control is fetched again, this time as a StaticTextBlock; a control of
                // another type yields null through the as cast and aborts.
                staticTextBlock = Controller.GetControl("AppliedCalibrationtext") as StaticTextBlock;

                if (staticTextBlock == null)
                {
                    _Log.Error("AppliedCalibration :: Enter : Applied Calibration text is Null");
                    Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate (bool abortCallback)
                    {

                    });
                    return;
                }
                staticTextBlock.txtStaticText.Text = staticText;
                // Resetting the entry item each time the page is entered means a value typed on an
                // earlier visit is not carried into OnNext, which reads this item.
                Controller.SetValue("trim_pressure_value", "0.00");
                DataItem dataitem;
                // Each read result is pushed into its matching DataItem as the device value; null
                // results and names that don't resolve to a DataItem are skipped, so here only
                // pressure_trim_units can be set.
                foreach (ItemValueResult itemvalueresult in readresponse.ResultCollection)
                {
                    if (itemvalueresult == null)
                        continue;
                    dataitem = Controller.GetItem(itemvalueresult.Name) as DataItem;
                    if (dataitem == null)
                        continue;
                    dataitem.SetDeviceValue(itemvalueresult);
                }
                // Swaps the page text: the alternate text control is hidden and the formatted one
                // shown.
                Controller.HideControl("AppliedCalibrationtext1");
                Controller.ShowControl("AppliedCalibrationtext");
                // Input and Next are enabled only after every check above has passed, so any abort
                // leaves this page unable to advance.
                Wizard.IsWidgetEnabled = true;
                Wizard.SetActionButtonState(MethodPageButtonState.NextEnabled);
            });
        }

        //---------------------------------------------------------------------
        // OnNext
        // This method is called when the Next button is clicked for this page.
        // then you can load whatever page you need for the result to this action.
        //---------------------------------------------------------------------
        public override void OnNext(LoadNextCallback callback)
        {
            // Without a Controller the method returns without calling the callback, so the wizard
            // stays on this page.
            if (Controller == null)
            {
                _Log.Error("AppliedCalibration :: OnNext : Controller is Null.");
                return;
            }

            DataItem trimPressureValue = Controller.GetItem("trim_pressure_value") as DataItem;
            // A missing item or a null user value ends the method through the abort page, unlike
            // an empty value below, which lets the user retry.
            if (trimPressureValue == null || trimPressureValue.UserValue == null)
            {
                _Log.Error("AppliedCalibration :: OnNext : pressure_input_for_trim Or pressure_input_for_trim.UserValue is Null.");
                Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate (bool abortCallback)
                {

                });
                return;
            }

            // An empty entry shows a warning naming the parameter, resets the value to 0, clears
            // IsHot and re-enables Next; returning without the callback keeps the user on this
            // page to enter a value.
            if (trimPressureValue.UserValue.Equals(string.Empty))
            {
                string strLabel;
                if (trimPressureValue.Definition != null)
                    strLabel = trimPressureValue.Definition.Label;
                else
                    strLabel = trimPressureValue.Name;
                string strGetString = Controller.ResourceProvider.GetString(trimPressureValue.Name);
                MessageBox.Show(string.Format("{0} \n\nParameter : {1}", Controller.Device.ResourceProvider.GetString("empty_value_not_allowed_label"), Controller.Device.ResourceProvider.GetString(trimPressureValue.Definition.Label)), "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                trimPressureValue.SetUserValue(0d);
                trimPressureValue.IsHot = false;
                Wizard.SetActionButtonState(MethodPageButtonState.NextEnabled);
                return;

            }
            else if (trimPressureValue.IsInvalidData)
            {
                string strLabel;
                if (trimPressureValue.Definition != null)
                    strLabel = trimPressureValue.Definition.Label;
                else
                    strLabel = trimPressureValue.Name;
                string strGetString = Controller.ResourceProvider.GetString(trimPressureValue.Name);
                MessageBox.Show(string.Format("{0} \n\nParameter : {1}", Controller.Device.ResourceProvider.GetString("res_CharacterDoesNotMatchInputMask"), Controller.Device.ResourceProvider.GetString(trimPressureValue.Definition.Label)), "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                trimPressureValue.SetUserValue(0d);
                trimPressureValue.IsHot = false;
                Wizard.SetActionButtonState(MethodPageButtonState.NextEnabled);
                return;
            }

            // From here the value is accepted: Back and Help are turned off, and the page layout
            // is replaced by the LowerTrim control before the write is sent.
            Wizard.SetActionButtonState(MethodPageButtonState.BackOff);
            Wizard.SetActionButtonState(MethodPageButtonState.HelpHide);
            Controller.HideControl("AppliedCalibrationPageLayout");
            Controller.ShowControl("LowerTrim");
            // SensorTrimInProgress.Enter reads this key as the pressure value in its trim_results
            // text.
            Controller.SetObject("drilledPressureValue1", trimPressureValue.UserValue);

            // All three values go out in one write request: trim code 2, a points-supported value
            // of 1, and the entered pressure.
            ItemValueCollection input = new ItemValueCollection();
            input.Add(new ItemValue("device_variable_trim_code", 2));
            input.Add(new ItemValue("pressure_trim_points_supported", 1));
            input.Add(new ItemValue("trim_pressure_value", trimPressureValue.UserValue));

            // The branches key on the per-item status of pressure_trim_points_supported, not on
            // the response's overall status.
            Controller.WriteAsync(new OperationContext { Priority = Priorities.High }, input, delegate (WriteResponse writeResponse)
            {
                if (writeResponse == null || writeResponse.ResultCollection == null)
                {
                    _Log.Error("AppliedCalibration :: OnNext : writeCompleted is null");
                    Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate (bool abortCallback)
                    {

                    });
                    return;
                }
                else if (writeResponse.ResultCollection["pressure_trim_points_supported"].StatusCode == 3u
                    || writeResponse.ResultCollection["pressure_trim_points_supported"].StatusCode == 4u
                    || writeResponse.ResultCollection["pressure_trim_points_supported"].StatusCode == 9u
                    || writeResponse.ResultCollection["pressure_trim_points_supported"].StatusCode == 10u
                    || writeResponse.ResultCollection["pressure_trim_points_supported"].StatusCode == 11u
                    || writeResponse.ResultCollection["pressure_trim_points_supported"].StatusCode == 13u)
                {
                    // Any of the listed statuses clears all queued pages and routes to
                    // PerfomLowerTrim with Next enabled, instead of treating the write as failed.
                    Wizard.RemoveAllPages();
                    Wizard.SetActionButtonState(MethodPageButtonState.NextEnabled);
                    Wizard.AddMethodPage("PerfomLowerTrim");
                    callback();
                    return;
                }
                else if (writeResponse.ResultCollection["pressure_trim_points_supported"].StatusCode != 0u)
                {
                    // Any other non-zero status logs the overall response code and lets the wizard
                    // choose between OperationCancelled and ErrorPage for the failed write.
                    _Log.Error(string.Format("AppliedCalibration :: OnNext : Write is Failed and Response status code is {0}", writeResponse.Status.Code));
                    Wizard.LoadAbortOrErrorPageAfterWriteFail(writeResponse, string.Empty, "OperationCancelled", "ErrorPage", callback);
                    return;
                }
                else
                {
                    // Status zero: the unit the device reports is read so that its label can be
                    // shown on the progress page.
                    ItemCollection write = new ItemCollection();
                    write.Add(new Item("drilled_pressure_units"));
                    Controller.ReadAsync(new OperationContext { Priority = Priorities.High }, write, delegate (ReadResponse readResponse)
                    {
                        if (readResponse == null || readResponse.ResultCollection == null)
                        {
                            _Log.Error("AppliedCalibration :: OnNext : ReadAsync or  ReadAsync.ResultCollection is Null.");
                            Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate (bool abortCallback)
                            {

                            });
                            return;
                        }
                        // When Cancel has not been clicked, a read that isn't good goes to the
                        // abort-or-error page chosen by the wizard, with
                        // PressureCalibrationAbortPage as the abort target.
                        if (!StatusCode.IsGood(readResponse.Status))
                        {
                            _Log.Error(string.Format("AppliedCalibration :: OnNext : Read is Failed and Response status code is {0}", readResponse.Status.Code));
                            if (!_IsCalcelButtonClicked)
                            {
                                Wizard.LoadAbortOrErrorPageAfterReadFail(readResponse, string.Empty, "PressureCalibrationAbortPage", "ErrorPage", callback);
                                return;
                            }
                        }
                        // If Cancel was clicked and Value is null, the callback returns without
                        // opening another abort page.
                        if (((ItemValue)readResponse.ResultCollection["drilled_pressure_units"]).Value == null)
                        {
                            _Log.Error("AppliedCalibration :: OnNext : ReadAsync or  ReadAsync.ResultCollection is Null.");
                            // Without a Cancel, a null unit value opens the abort page; both paths
                            // return before the unit lookup.
                            if (!_IsCalcelButtonClicked)
                            {
                                Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate (bool abortCallback)
                                {

                                });
                                return;
                            }
                            return;
                        }
                        // These are checked again because the callback runs after the read
                        // completes; a missing controller or device ends the callback without
                        // navigating.
                        if (Controller == null || Controller.Device == null)
                        {
                            _Log.Error("AppliedCalibration :: OnNext : Controller is Null");
                            return;
                        }
                        // Stays empty when no enum item matches, so drilledPressureUnitStr becomes
                        // "" and the next page shows the value with no unit.
                        string selectedStr = string.Empty;
                        _EnumerationDefinition = Controller.Device.GetEnumeration("pressure_units_enum");
                        if (_EnumerationDefinition == null)
                        {
                            _Log.Error("AppliedCalibration :: OnNext : Enumeration Definition is Null");
                            return;
                        }
                        SOLRELIO.Common.EnumItemDefinition enumItemDefinition;
                        // Items are matched by comparing each enum item's string Value with the
                        // read value's ToString(); for a read value of 7, the item whose Value is
                        // "7" matches, and the first match ends the loop.
                        foreach (IConfigurationElement configurationElement in _EnumerationDefinition.Children)
                        {
                            enumItemDefinition = (EnumItemDefinition)configurationElement;
                            if (enumItemDefinition != null && enumItemDefinition.Value == ((ItemValue)readResponse.ResultCollection["drilled_pressure_units"]).Value.ToString() && Controller != null && Controller.ResourceProvider != null)
                            {
                                selectedStr = Controller.ResourceProvider.GetString(enumItemDefinition.Label);
                                break;
                            }
                        }
                        // The label is stored before SensorTrimInProgress is added, so its Enter
                        // finds the unit string when the callback loads that page.
                        Controller.SetObject("drilledPressureUnitStr", selectedStr);
                        Wizard.AddMethodPage("SensorTrimInProgress");
                        callback();
                    }
                );
                }
            }
            );
        }

        //---------------------------------------------------------------------
        // OnCancel
        // This method is called when the Cancel button is clicked for this page.
        // then you can load whatever page you need for the result to this action.
        //---------------------------------------------------------------------
        public override void OnCancel(LoadCancelCallback callback)
        {
            // The flag is set before the abort page loads, so a drilled_pressure_units read still
            // pending from OnNext takes the Cancel path in its callback.
            _IsCalcelButtonClicked = true;

            // display the abort page
            Wizard.AddMethodPage("PressureCalibrationAbortPage");
            callback();
        }
    }
}
