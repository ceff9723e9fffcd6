/*
 * A wizard page of a pressure calibration method. On entry it reads the lower-trim limits, the
 * trim units and the drilled pressure value and units from the device. It turns each unit code
 * into a localized label through the device's "pressure_units_enum" enumeration and writes all six
 * values into the "stabalizemeasurement" text block. OnNext reads the drilled pressure again,
 * stores the value and its unit label in the controller under "drilledPressureVal" and
 * "drilledPressureUnitStr", and replaces the remaining pages with "AppliedCalibrationPage".
 * OnCancel sets a flag that OnNext's read callback checks before it moves on, so the two can race
 * when Next and Cancel overlap.
 */
#region Import Namespaces

using System;
using System.Text;
using System.Windows;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.Data;
using SOLRELIO.Delegates;
using SOLRELIO.Device;
using SOLRELIO.HART;
using SOLRELIO.UI;
using SOLRELIO.Util;
using SOLRELIO.Configuration;
#endregion


namespace DTMWPGBL
{
    internal class StabalizeMeasurement : MethodPage
    {
        public StabalizeMeasurement(ILogger logger)
              : base(logger)
        { }

        /// <summary>
        /// Set only by OnCancel and never cleared here. OnNext's read callback checks it, so a
        /// cancel pressed before that read completes stops the move to the applied-calibration
        /// page, and that callback is then never invoked.
        /// </summary>
        private bool _IsCalcelButtonClicked;
        /// <summary>
        /// Reassigned by every unit lookup in Enter and OnNext, and used only inside the callback
        /// that has just loaded it, so no value carries over between calls.
        /// </summary>
        private EnumerationDefinition _EnumerationDefinition;

        /// <summary>
        /// Enter
        /// </summary>
        public override void Enter()
        {
            // The action button is enabled and shown while the read runs; the read callback
            // disables it again once the text has been filled in.
            Wizard.SetActionButtonState(MethodPageButtonState.Enabled);
            Wizard.SetActionButtonState(MethodPageButtonState.Visible);
            // Swaps the abort target, so every ProcessAbortMethod call on this page routes to
            // "PressureCalibrationAbortPage".
            Wizard.RemoveAbortMethod("OperationCancelled");
            Wizard.AddAbortMethod("PressureCalibrationAbortPage", true);

            // All five items go in one request, and the callback checks each one by name, because
            // the result may lack any of them or carry a bad status.
            ItemCollection readCollection = new ItemCollection();
            readCollection.Add(new Item("pressure_min_lower_trim"));
            readCollection.Add(new Item("pressure_max_lower_trim"));
            readCollection.Add(new Item("pressure_trim_units"));
            readCollection.Add(new Item("drilled_pressure_value"));
            readCollection.Add(new Item("drilled_pressure_units"));


            // Runs asynchronously: Enter returns before any of this executes, so the page is on
            // screen with its default controls until the callback fills in the text.
            Controller.ReadAsync(new OperationContext(), readCollection, delegate(ReadResponse readResponse)
             {
                 // With no response or no result set there is nothing to check, so the page aborts
                 // at once.
                 if ((readResponse == null) || (readResponse.ResultCollection == null))
                 {
                     _Log.Error("StabalizeMeasurement :: Enter : ReadAsync or  ReadAsync.ResultCollection is Null.", LogType.FILE);
                     Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate(bool abortCallback) { });
                     return;
                 }


                     // Only the minimum limit's status code is tested here; the maximum and the
                     // trim units are checked only for presence and a non-null value.
                     if (!readResponse.ResultCollection.Contains("pressure_min_lower_trim") ||
                          StatusCode.IsGood(readResponse.ResultCollection["pressure_min_lower_trim"].StatusCode) == false)
                     {
                         _Log.Error(string.Format("StabalizeMeasurement :: Enter : Read is Failed and Response status code is {0}", readResponse.Status.Code), LogType.FILE);
                         Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate(bool abortCallback) { });
                         return;
                     }

                     if (readResponse.ResultCollection["pressure_min_lower_trim"].Value == null)
                     {
                         _Log.Error("StabalizeMeasurement :: Enter : ReadAsync or  ReadAsync.ResultCollection is Null.", LogType.FILE);
                         Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate(bool abortCallback) { });
                         return;
                     }

                     if (!readResponse.ResultCollection.Contains("pressure_max_lower_trim") ||
                        readResponse.ResultCollection["pressure_max_lower_trim"].Value == null)
                     {
                         _Log.Error("StabalizeMeasurement :: Enter : ReadAsync or  ReadAsync.ResultCollection is Null.", LogType.FILE);
                         Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate(bool abortCallback) { });
                         return;
                     }

                     if (!readResponse.ResultCollection.Contains("pressure_trim_units") ||
                        readResponse.ResultCollection["pressure_trim_units"].Value == null)
                     {
                         _Log.Error("StabalizeMeasurement :: Enter : ReadAsync or  ReadAsync.ResultCollection is Null.", LogType.FILE);
                         Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate(bool abortCallback) { });
                         return;
                     }

                     //Get the value
                     float pressureMinLowerTrim;
                     // The value is parsed from its ToString form using the current culture; for
                     // example, a stored 12.5 becomes "12.5" and parses back to 12.5f. Text that
                     // does not parse aborts the page.
                     if (!float.TryParse(readResponse.ResultCollection["pressure_min_lower_trim"].Value.ToString(), out pressureMinLowerTrim))
                     {
                         _Log.Error(string.Format("StabalizeMeasurement :: Enter : Pressure MinLower Trim Value is Empty", readResponse.Status.Code), LogType.FILE);
                         Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate(bool abortCallback) { });
                         return;
                     }

                     float pressureMaxLowerTrim;
                     if (!float.TryParse(readResponse.ResultCollection["pressure_max_lower_trim"].Value.ToString(), out pressureMaxLowerTrim))
                     {
                         _Log.Error(string.Format("StabalizeMeasurement :: Enter : Pressure MinLower Trim Value is Empty", readResponse.Status.Code), LogType.FILE);
                         Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate(bool abortCallback) { });
                         return;
                     }

                     #region
                     // This guard returns without calling the abort method. The page then keeps
                     // its default text and the action button stays enabled.
                     if (Controller == null || Controller.Device == null || Controller.ResourceProvider == null)
                     {
                         _Log.Error("StabalizeMeasurement :: Enter : Controller is null", LogType.FILE);
                         return;
                     }
                     string deviceUnit = string.Empty;
                     // The unit code is matched as a string against each enum item's Value, and
                     // the first match's Label is resolved as a resource key. For example, a units
                     // value of 7 becomes "7" and matches the item whose Value is "7". If nothing
                     // matches, deviceUnit stays empty and the limits are shown with no unit.
                     _EnumerationDefinition = Controller.Device.GetEnumeration("pressure_units_enum");
                     if (_EnumerationDefinition == null)
                     {
                         _Log.Error("StabalizeMeasurement :: Enter : Enumeration Definition is null", LogType.FILE);
                         Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate(bool abortCallback) { });
                         return;
                     }

                     foreach (IConfigurationElement element in _EnumerationDefinition.Children)
                     {
                         EnumItemDefinition enumItemDefinition = element as EnumItemDefinition;

                         // Children that are not EnumItemDefinition are skipped by the as-cast
                         // rather than failing.
                         if (enumItemDefinition != null && enumItemDefinition.Value == readResponse.ResultCollection["pressure_trim_units"].Value.ToString())
                         {
                             if (Controller != null && Controller.ResourceProvider != null)
                             {
                                 deviceUnit = Controller.ResourceProvider.GetString(enumItemDefinition.Label);
                             }
                             break;
                         }
                     }
                     #endregion
                     // Unlike the minimum limit, the drilled value's presence, status and null
                     // value are checked in three separate steps.
                     if (!readResponse.ResultCollection.Contains("drilled_pressure_value"))
                     {
                         _Log.Error(string.Format("CalibrateOptions :: Enter : Read is Failed and Response status code is {0}", readResponse.Status.Code), LogType.FILE);
                         Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate(bool abortCallback) { });
                         return;
                     }


                     if (StatusCode.IsGood(readResponse.ResultCollection["drilled_pressure_value"].StatusCode) == false)
                     {
                         _Log.Error(string.Format("CalibrateOptions :: Enter : Read is Failed and Response status code is {0}", readResponse.Status.Code), LogType.FILE);
                         Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate(bool abortCallback) { });
                         return;
                     }

                     if (readResponse.ResultCollection["drilled_pressure_value"].Value == null)
                     {
                         _Log.Error("CalibrateOptions :: Enter : ReadAsync or  ReadAsync.ResultCollection is Null.", LogType.FILE);
                         Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate(bool abortCallback) { });
                         return;
                     }

                     if (!readResponse.ResultCollection.Contains("drilled_pressure_units") ||
                        readResponse.ResultCollection["drilled_pressure_units"].Value == null)
                     {
                         _Log.Error("CalibrateOptions :: Enter : ReadAsync or  ReadAsync.ResultCollection is Null.", LogType.FILE);
                         Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate(bool abortCallback) { });
                         return;
                     }

                     //Get the value
                     float drilledPressureVal;
                     if (!float.TryParse(readResponse.ResultCollection["drilled_pressure_value"].Value.ToString(), out drilledPressureVal))
                     {
                         _Log.Error(string.Format("CalibrateOptions :: Enter : Pressure MinLower Trim Value is Empty", readResponse.Status.Code), LogType.FILE);
                         Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate(bool abortCallback) { });
                         return;
                     }
                     #region
                     if (Controller == null || Controller.Device == null || Controller.ResourceProvider == null)
                     {
                         _Log.Error("CalibrateOptions :: Enter : Controller is null", LogType.FILE);
                         return;
                     }
                     // The drilled value is stored before the unit lookup, so it stays in the
                     // controller even if the enumeration lookup below aborts the page.
                     Controller.SetObject("drilledPressureVal", drilledPressureVal);
                     string drilledPressureUnitStr = string.Empty;
                     // Fetches the same enumeration again for the drilled pressure units, which
                     // can differ from the trim units.
                     _EnumerationDefinition = Controller.Device.GetEnumeration("pressure_units_enum");
                     if (_EnumerationDefinition == null)
                     {
                         _Log.Error("StabalizeMeasurement :: Enter : Enumeration Definition is null", LogType.FILE);
                         Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate(bool abortCallback) { });
                         return;
                     }

                     foreach (IConfigurationElement element in _EnumerationDefinition.Children)
                     {
                         EnumItemDefinition enumItemDefinition = element as EnumItemDefinition;

                         if (enumItemDefinition != null && enumItemDefinition.Value == readResponse.ResultCollection["drilled_pressure_units"].Value.ToString())
                         {
                             if (Controller != null && Controller.ResourceProvider != null)
                             {
                                 drilledPressureUnitStr = Controller.ResourceProvider.GetString(enumItemDefinition.Label);
                             }
                             break;
                         }
                     }
                     // Stored even when empty, which happens when no enum item matched the drilled
                     // pressure unit code.
                     Controller.SetObject("drilledPressureUnitStr", drilledPressureUnitStr);
                     #endregion


                     // The control's definition Label is a resource key. It is resolved next and
                     // then used as a composite format string.
                     string userText = Controller.GetControl("stabalizemeasurement").Definition.Label;

                     if (string.IsNullOrEmpty(userText))
                     {
                         _Log.Error("CalibrateOptions :: Enter : userText is null", LogType.FILE);
                         Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate(bool abortCallback) { });
                         return;
                     }
                     //Get from ResourceProvider
                     userText = Controller.ResourceProvider.GetString(userText);

                     if (string.IsNullOrEmpty(userText))
                     {
                         _Log.Error("CalibrateOptions :: Enter : userText is null", LogType.FILE);
                         Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate(bool abortCallback) { });
                         return;
                     }

                     // The format string receives the arguments in this order: {0} minimum, {1}
                     // unit, {2} maximum, {3} unit, {4} drilled value, {5} drilled unit. For
                     // example, "{0} {1} to {2} {3}, now {4} {5}" with 0, "bar", 10, "bar", 3.2
                     // and "psi" gives "0 bar to 10 bar, now 3.2 psi".
                     userText = string.Format(userText, pressureMinLowerTrim, deviceUnit, pressureMaxLowerTrim, deviceUnit, drilledPressureVal, drilledPressureUnitStr);

                     if (string.IsNullOrEmpty(userText))
                     {
                         _Log.Error("ReadPressureValues :: Enter : Stabalize Measurement string is Null", LogType.FILE);
                         Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate(bool abortCallback) { });
                         return;
                     }

                     StaticTextBlock txtBlk = null;
                     // The same control is fetched again and cast to StaticTextBlock. Any other
                     // control type yields null and aborts the page.
                     txtBlk = Controller.GetControl("stabalizemeasurement") as StaticTextBlock;

                     if (txtBlk == null)
                     {
                         _Log.Error("ReadPressureValues :: Enter : Stabalize Measurement string is Null", LogType.FILE);
                         Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate(bool abortCallback) { });
                         return;
                     }

                     txtBlk.txtStaticText.Text = userText;

                     // Runs only after the text has been set, so the message that is switched on
                     // already shows the values.
                     HandleVisible();

                     Wizard.SetActionButtonState(MethodPageButtonState.Disabled);

            });
        }

        /// <summary>
        /// OnNext
        /// </summary>
        /// <param name="callback"></param>
        public override void OnNext(LoadNextCallback callback)
        {
            // Reads the drilled pressure again rather than reusing what Enter stored, so the
            // stored values reflect the device at the moment Next is pressed.
            ItemCollection readCollection = new ItemCollection();
            readCollection.Add(new Item("drilled_pressure_units"));
            readCollection.Add(new Item("drilled_pressure_value"));

            Controller.ReadAsync(new OperationContext(), readCollection, delegate(ReadResponse readResponse)
             {
                 if ((readResponse == null) || (readResponse.ResultCollection == null))
                 {
                     _Log.Error("CalibrateOptions :: OnNext : ReadAsync or  ReadAsync.ResultCollection is Null.", LogType.FILE);
                     Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate(bool abortCallback) { });
                     return;
                 }

                 // A bad status goes through LoadAbortOrErrorPageAfterReadFail, which receives the
                 // callback. The other failures in this method call ProcessAbortMethod and never
                 // invoke the callback.
                 if (StatusCode.IsGood(readResponse.ResultCollection["drilled_pressure_value"].StatusCode) == false)
                 {
                     _Log.Error(string.Format("CalibrateOptions :: OnNext : Read is Failed and Response status code is {0}", readResponse.Status.Code), LogType.FILE);
                     Wizard.LoadAbortOrErrorPageAfterReadFail(readResponse, string.Empty, "PressureCalibrationAbortPage", "ErrorPage", callback);
                     return;
                 }
                 if (readResponse.ResultCollection["drilled_pressure_units"].Value == null)
                 {
                     _Log.Error("CalibrateOptions :: OnNext : ReadAsync or  ReadAsync.ResultCollection is Null.", LogType.FILE);
                     Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate(bool abortCallback) { });
                     return;
                 }
                 if (readResponse.ResultCollection["drilled_pressure_value"].Value == null)
                 {
                     _Log.Error("CalibrateOptions :: OnNext : ReadAsync or  ReadAsync.ResultCollection is Null.", LogType.FILE);
                     Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate(bool abortCallback) { });
                     return;
                 }

                 // Returns without calling the callback or the abort method, so the wizard is left
                 // waiting on this page.
                 if (Controller == null || Controller.Device == null)
                 {
                     _Log.Error("CalibrateOptions :: OnNext : Controller is Null", LogType.FILE);
                     return;
                 }
                 #region
                 string drilledPressureUnitStr = string.Empty;
                 // Uses the same matching as Enter: the read unit code's string form is compared
                 // with each enum item's Value, and the matching Label is resolved through the
                 // ResourceProvider.
                 _EnumerationDefinition = Controller.Device.GetEnumeration("pressure_units_enum");
                 if (_EnumerationDefinition == null)
                 {
                     _Log.Error("StabalizeMeasurement :: Enter : Enumeration Definition is null", LogType.FILE);
                     Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate(bool abortCallback) { });
                     return;
                 }

                 foreach (IConfigurationElement element in _EnumerationDefinition.Children)
                 {
                     EnumItemDefinition enumItemDefinition = element as EnumItemDefinition;

                     if (enumItemDefinition != null && enumItemDefinition.Value == readResponse.ResultCollection["drilled_pressure_units"].Value.ToString())
                     {
                         if (Controller != null && Controller.ResourceProvider != null)
                         {
                             drilledPressureUnitStr = Controller.ResourceProvider.GetString(enumItemDefinition.Label);
                         }
                         break;
                     }
                 }
                 #endregion
                 // The unit label is stored before the value is parsed. If the parse then fails,
                 // the controller holds the new unit label next to the value stored earlier by
                 // Enter.
                 Controller.SetObject("drilledPressureUnitStr", drilledPressureUnitStr);

                 //Get the value
                 float drilledPressureVal;
                 if (!float.TryParse(readResponse.ResultCollection["drilled_pressure_value"].Value.ToString(), out drilledPressureVal))
                 {
                     _Log.Error(string.Format("CalibrateOptions :: OnNext : Pressure MinLower Trim Value is Empty", readResponse.Status.Code), LogType.FILE);
                     Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate(bool abortCallback) { });
                     return;
                 }

                 Controller.SetObject("drilledPressureVal", drilledPressureVal);

                 // This is the only path in OnNext that calls the callback. RemoveAllPages runs
                 // first, so AppliedCalibrationPage becomes the only page queued after this one.
                 if (!_IsCalcelButtonClicked)
                 {
                     Wizard.RemoveAllPages();
                     Wizard.AddMethodPage("AppliedCalibrationPage");
                     callback();
                 }
            });
        }

        /// <summary>
        /// Sets the flag before queuing the abort page and calls the callback at once, with no
        /// device access.
        /// </summary>
        public override void OnCancel(LoadCancelCallback callback)
        {
            _Log.Info(string.Format("SelectUnitMeasure :: OnCancel: CancelFlow is added."), LogType.FILE);
            _IsCalcelButtonClicked = true;
            Wizard.AddMethodPage("PressureCalibrationAbortPage");
            callback();
        }

        /// <summary>
        /// Hides "stabalize_measurements1" and shows "stabalize_measurements". If the first control
        /// is missing, the method returns early and the second one is not shown either.
        /// </summary>
        private void HandleVisible()
        {
            if (Controller == null)
            {
                _Log.Error("RestoreToDefaultSettings :: HandleVisible : Controller is Null", LogType.FILE);
                return;
            }
            // A missing Controller or a missing control is only logged; neither case aborts the
            // page.
            IControl stabalizePreamble = Controller.GetControl("stabalize_measurements1");

            if (stabalizePreamble == null)
            {
                _Log.Error("StabalizeMeasurement :: HandleVisible : Unable to get the stabalize_measurements1 is Null.", LogType.FILE);
                return;
            }
            stabalizePreamble.Visible = false;

            IControl status = Controller.GetControl("stabalize_measurements");

            if (status == null)
            {
                _Log.Error("StabalizeMeasurement :: HandleVisible : Unable to get the stabalize_measurements value is Null.", LogType.FILE);
                return;
            }
            status.Visible = true;
        }
    }
}
