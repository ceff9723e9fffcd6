/*
 * Lets the user pick a PDQ status for the simulated sensor temperature and then writes the whole
 * simulation setup to the device. Enter preselects one of four radio buttons (Bad, PoorAccuracy,
 * ManualFixed and Good, for 0 to 3) from the drilledtempPdq object in the controller's shared
 * object store. A one-shot manualFixed flag forces ManualFixed. OnNext turns the selected button
 * back into that number and writes it with the temperatureUserValue and temperatureLsUserValue
 * objects and simulate control code 1. A successful write, or one ending in the nearest-value
 * warning, replaces the page list with the simulation status page.
 */
namespace DTMWPGBL
{
    using SOLRELIO.Client;
    using SOLRELIO.Common;
    using SOLRELIO.Controls;
    using SOLRELIO.Data;
    using SOLRELIO.Delegates;
    using SOLRELIO.UI;
    using SOLRELIO.Util;

    public class SensorTemperaturePDQStatus : MethodPage
    {
        /// <summary>
        /// HART response code 8, a warning: the device took the nearest possible value. A write
        /// that ends with it skips the error page and goes on to the status page.
        /// </summary>
        private const uint NearestValueStatus = 8;

        public SensorTemperaturePDQStatus(ILogger Logger)
    : base(Logger)
    {
    }

        public override void Enter()
        {
            // The helpers below use Controller without their own check, so this guard must stay
            // before the first CheckRadioButton call.
            if (this.Controller == null)
            {
                _Log.Error("PressurePDQStatus :: Enter : Controller is Null.");
                return;
            }

            // Update Radio button status for PDQ
            CheckRadioButton("Bad", false);
            // All four buttons are cleared first, so a value outside 0 to 3 leaves none of them
            // selected.
            CheckRadioButton("PoorAccuracy", false);
            CheckRadioButton("ManualFixed", false);
            CheckRadioButton("Good", false);

            // Update Radio button status for PDQ
            var itemValueresult = this.Controller.GetObject("drilledtempPdq") as ItemValueResult;
            // A missing drilledtempPdq object aborts through the sensor-temperature abort page. An
            // unparsable value below calls ProcessAbortMethods instead.
            if (itemValueresult == null || itemValueresult.Value == null)
            {
                _Log.Error("SensorTemperaturePDQStatus :: Enter : itemValueresult or itemValueresult.Value is Null.");
                this.Wizard.ProcessAbortMethod("AbortSensorTemperatureSimulation", true, (abortCallback) => { });
                return;
            }

            int currentPDQ;
            // The value is parsed from its string form: 3 or "3" gives 3, while "3.0" fails and
            // aborts.
            if (!int.TryParse(itemValueresult.Value.ToString(), out currentPDQ))
            {
                _Log.Error(string.Format("SensorTemperaturePDQStatus :: Enter : Failed to convert Drilled PDQ Status value {0} ", itemValueresult.Value));
                this.Wizard.ProcessAbortMethods((abortmethodcallback) => { });
                return;
            }

            // New PDQ Status is ManualFixed Status - special case
            var isManualFixed = this.Controller.GetObject("manualFixed");

            // The flag is compared as text, so only a stored value whose ToString is "1" counts.
            // Because it is cleared after use, a later Enter falls back to the drilled value
            // unless the flag is set again.
            if (isManualFixed != null && isManualFixed.ToString() == "1")
            {
                currentPDQ = 2;
                this.Controller.SetObject("manualFixed", null);
            }

            // Set PDQ status check as default
            switch (currentPDQ)
            {
                case 0:
                    {
                        if (currentPDQ.ToString() == "0")
                        {
                            CheckRadioButton("Bad", true);
                        }
                        break;
                    }

                case 1:
                    {
                        if (currentPDQ.ToString() == "1")
                        {
                            CheckRadioButton("PoorAccuracy", true);
                        }
                        break;
                    }

                case 2:
                    {
                        if (currentPDQ.ToString() == "2")
                        {
                            CheckRadioButton("ManualFixed", true);
                        }
                        break;
                    }

                case 3:
                    {
                        if (currentPDQ.ToString() == "3")
                        {
                            CheckRadioButton("Good", true);
                        }
                        break;
                    }
            }

            // Buttons and widgets are enabled only after a valid PDQ was read, because every abort
            // path above returns first.
            this.Wizard.SetActionButtonState(MethodPageButtonState.Enabled);
            this.Wizard.IsWidgetEnabled = true;
        }
        public override void OnNext(LoadNextCallback callback)
        {
            if (this.Controller == null)
            {
                _Log.Error("SensorTemperaturePDQStatus :: OnNext : Controller is Null.");
                return;
            }

            // Buttons are disabled and the PDQ panel is swapped for the SimulationApply panel
            // before the write. A failed write re-enables only the buttons, and the panels stay
            // swapped.
            this.Wizard.SetActionButtonState(MethodPageButtonState.Disabled);

            HideOrShowControl("PDQStatus", false);
            HideOrShowControl("SimulationApply", true);

            // Default is Bad PDQ
            short pdq = 0;
            DataItem radioButton = null;
            // The buttons are read in the order Bad, PoorAccuracy, ManualFixed, Good, and each
            // true one overwrites pdq. If several report True the last wins (Bad and Good both set
            // gives 3), and if none is set pdq stays 0.
            radioButton = this.Controller.GetItem("Bad") as DataItem;

            // UserValue is compared through its string form, so only a value that prints as "True"
            // counts as selected.
            if (radioButton != null && radioButton.UserValue != null && radioButton.UserValue.ToString() == "True")
            {
                pdq = 0;
            }

            radioButton = this.Controller.GetItem("PoorAccuracy") as DataItem;
            if (radioButton != null && radioButton.UserValue != null && radioButton.UserValue.ToString() == "True")
            {
                pdq = 1;
            }

            radioButton = this.Controller.GetItem("ManualFixed") as DataItem;
            if (radioButton != null && radioButton.UserValue != null && radioButton.UserValue.ToString() == "True")
            {
                pdq = 2;
            }

            radioButton = this.Controller.GetItem("Good") as DataItem;
            if (radioButton != null && radioButton.UserValue != null && radioButton.UserValue.ToString() == "True")
            {
                pdq = 3;
            }

            // Both values are written unchanged. If either is missing, nothing is written and all
            // abort methods run.
            var temperatureUserValue = this.Controller.GetObject("temperatureUserValue");
            if (temperatureUserValue == null)
            {
                _Log.Error("SensorTemperaturePDQStatus :: OnNext : Failed to get the object Sensor Temperature User Value");
                this.Wizard.ProcessAbortMethods((abortmethodcallback) => { });
                return;
            }

            var temperatureLsUserValue = this.Controller.GetObject("temperatureLsUserValue");
            if (temperatureLsUserValue == null)
            {
                _Log.Error("SensorTemperaturePDQStatus :: OnNext : Failed to get the object Sensor Temperature Limit Status Value");
                this.Wizard.ProcessAbortMethods((abortmethodcallback) => { });
                return;
            }

            // Widgets are disabled here and no path of the write callback enables them again.
            this.Wizard.IsWidgetEnabled = false;

            var itemValueCollection = new ItemValueCollection
                               {
                                new ItemValue("high_power_timeout", 600),
                                 new ItemValue("sensor_temperature_simulate_control_code", 1),
                               new ItemValue("sensor_temperature_value", temperatureUserValue),
                               new ItemValue("sensor_temperature_LS", temperatureLsUserValue),                             
                               new ItemValue("sensor_temperature_PDQ", pdq)
                               };

            // The wizard advances only from inside this callback. On failure the callback is
            // handed to the error-page loader, on success it is called after the status page is
            // queued, and on a null response it is not called.
            this.Controller.WriteAsync(new OperationContext(), itemValueCollection, (writeResponse) =>
            {

                if (writeResponse == null || writeResponse.ResultCollection == null)
                {
                    _Log.Error("SensorTemperaturePDQStatus :: OnNext : writeResponse or writeResponse.ResultCollection is Null.");
                    this.Wizard.ProcessAbortMethod("AbortSensorTemperatureSimulation", true, (abortCallback) => { });
                    return;
                }

                // Any error other than the nearest-value warning re-enables the buttons and shows
                // the error page through the callback; the warning continues like a success.
                if (StatusCode.IsError(writeResponse.Status) && writeResponse.Status != NearestValueStatus)
                {
                    this.Wizard.SetActionButtonState(MethodPageButtonState.Enabled);
                    _Log.Error(string.Format("SensorTemperaturePDQStatus :: OnNext : Write is Failed, Write Response status code {0}", writeResponse.Status.Code));
                    this.Wizard.LoadAbortOrErrorPageAfterWriteFail(writeResponse, string.Empty, "OperationCancelled", "ErrorPage", callback);
                    return;
                }

                // Clearing the page list first leaves SensorTemperatureSimulationStatusPage as the
                // only queued page.
                this.Wizard.RemoveAllPages();
                this.Wizard.AddMethodPage("SensorTemperatureSimulationStatusPage");
                callback.Invoke();
            });
        }

        #region Helper function

        /// <summary>
        /// Helper function to update Radio button.
        /// </summary>
        /// <param name="name">Control name</param>
        /// <param name="status">Control status</param>
        private void CheckRadioButton(string name, bool status)
        {
            // Missing controls and controls that are not RadioButton are ignored, so a layout
            // without one of the four buttons does not stop Enter.
            var ctrlName = this.Controller.GetControl(name);
            if (ctrlName == null)
            {
                // do nothing
            }
            else
            {
                var radioButton = ctrlName as RadioButton;
                if (radioButton != null)
                {
                    radioButton.SetDataItemChecked(status);
                }
            }
        }

        public void HideOrShowControl(string name, bool status)
        {
            // Hiding Stacklayout widget.
            var control = Controller.GetControl(name);
            if (control == null)
            {
                // do nothing               
            }
            else
            {
                // Only StackLayout controls are hidden or shown, and a control of any other type
                // with that name is left as it is.
                var widget = control as StackLayout;
                if (widget != null)
                {
                    widget.Visible = status;
                }
            }
        }
        #endregion
    }
}
