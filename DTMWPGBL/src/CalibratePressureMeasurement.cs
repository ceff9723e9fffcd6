/*
 * Decides whether pressure calibration follows the dial calibration steps. Enter makes abort lead
 * to the general cancel page and unlocks the page's controls. OnNext locks them again and reads
 * the user's choice from the controller's bindable items. When the choice is set, it writes a high
 * power timeout in high power mode and, on success, replaces the queued wizard pages with
 * StabalizeMeasurement; otherwise it queues TrimSuccessPage.
 */
using System;

using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.Data;
using SOLRELIO.Delegates;
using SOLRELIO.UI;
using SOLRELIO.Util;

namespace DTMWPGBL
{
    public class CalibratePressureMeasurement : MethodPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CalibratePressureMeasurement" /> class.
        /// </summary>
        public CalibratePressureMeasurement (ILogger logger) : base(logger)
        {
        }

        /// <summary>
        /// Entered the page.
        /// </summary>
        public override void Enter ()
        {
            // Abort now leads to OperationCancelled instead of the dial calibration abort page
            // that DialIndicatoratLowerPoint registers.
            Wizard.RemoveAbortMethod("DialCalibrationAbortPage");
            Wizard.AddAbortMethod("OperationCancelled", true);
            Wizard.SetActionButtonState(MethodPageButtonState.Enabled);
            Wizard.IsWidgetEnabled = true;
        }

        /// <summary>
        /// Called when [next].
        /// </summary>
        /// <param name="callback">The callback.</param>
        public override void OnNext (LoadNextCallback callback)
        {
            // Next removes the abort option and locks the widget and buttons while the write runs;
            // on the Controller null path below the callback is not invoked, so the wizard stays
            // on this page.
            Wizard.RemoveAbortMethod("OperationCancelled");
            Wizard.IsWidgetEnabled = false;
            Wizard.SetActionButtonState(MethodPageButtonState.Disabled);

            if (Controller == null)
            {
                _Log.Error("CalibratePressureMeasurement :: OnNext : Controller is Null", LogType.Info);
                return;
            }

            DataItemCollection bindItemCollection = Controller.BindableItemCollection;

            // Both checks matter: a missing item goes straight to TrimSuccessPage, and
            // Convert.ToBoolean gives false for a null UserValue, so only an explicit true choice
            // starts the high power write.
            if (bindItemCollection.Contains("calibrate_pressure_choice1") && Convert.ToBoolean(bindItemCollection["calibrate_pressure_choice1"].UserValue))
            {
                ItemValueCollection itemValue = new ItemValueCollection();
                itemValue.Add(new ItemValue("high_power_timeout", 600));
                // The timeout of 600 is written under OperationMode.HighPower; the response
                // callback runs later, so OnNext returns before any navigation happens.
                OperationContext context = new OperationContext()
                    {
                        OperationMode = OperationMode.HighPower
                    };
                Controller.WriteAsync(context, itemValue, writeRespons =>
                    {
                        if (writeRespons == null || writeRespons.ResultCollection == null)
                        {
                            _Log.Error("CalibrateOptions :: OnNext : writeCompleted is null", LogType.Info);
                            Wizard.ProcessAbortMethod("DialCalibrationAbortPage", true, (abortCallback) =>
                                {
                                    return;
                                });

                            return;
                        }

                        // Success is judged by the high_power_timeout item's own status code,
                        // while the log line prints the overall response status.
                        if (!StatusCode.IsGood(writeRespons.ResultCollection["high_power_timeout"].StatusCode))
                        {
                            _Log.Error(string.Format("CalibrateOptions :: OnNext : Write is Failed and Response status code is {0}", writeRespons.Status.Code), LogType.Info);
                            Wizard.LoadAbortOrErrorPageAfterWriteFail(writeRespons, string.Empty, "DialCalibrationAbortPage", "ErrorPage", callback);
                            return;
                        }

                        // Clearing the queued pages first makes StabalizeMeasurement the only next
                        // page.
                        Wizard.RemoveAllPages();
                        Wizard.AddMethodPage("StabalizeMeasurement");
                        callback.Invoke();
                    });
            }
            else
            {
                Wizard.AddMethodPage("TrimSuccessPage");
                callback.Invoke();
            }
        }
    }
}
