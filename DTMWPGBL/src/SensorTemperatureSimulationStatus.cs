/*
 * Shows what the device is currently simulating for sensor temperature and lets the user restart
 * or end the simulation. Enter reads the drilled temperature value, units, PDQ and limit status in
 * one request. It turns the three coded values into display text through the device
 * configuration's enum labels and the resource provider, then writes one line into
 * SimulationStatusText. Any missing result or empty label stops the page through an abort call.
 * OnNext queues SensorTemperatureValuePage when the Yes item is set and
 * DisableSensorTemperatureSimulation otherwise.
 */
namespace DTMWPGBL
{
    using System;
    using System.Linq;

    using SOLRELIO.Client;
    using SOLRELIO.Common;
    using SOLRELIO.Controls;
    using SOLRELIO.Data;
    using SOLRELIO.Delegates;
    using SOLRELIO.UI;
    using SOLRELIO.Util;

    /// <summary>
    ///  Displays the information regarding the "Sensor-Temperature Simulation" status.
    /// </summary>
    public class SensorTemperatureSimulationStatus  : MethodPage
    {
        public SensorTemperatureSimulationStatus(ILogger Logger)
            : base(Logger)
        {   
        }

        public override void Enter()
        {
            // Buttons stay disabled while the read is outstanding, and only the success path at
            // the end enables them again.
            this.Wizard.SetActionButtonState(MethodPageButtonState.Cancelable);
            this.Wizard.SetActionButtonState(MethodPageButtonState.Disabled);

            var itemCollection = new ItemCollection
                                     {
                                         new Item("drilled_sensor_temperature_value"),
                                         new Item("drilled_sensor_temperature_units"),
                                         new Item("drilled_sensor_temperature_PDQ"),
                                         new Item("drilled_sensor_temperature_LS")
                                     };

            // All work after the request happens in this callback, which checks Controller again
            // before using it.
            this.Controller.ReadAsync(new OperationContext(), itemCollection, (readresponse) =>
            {
                if(this.Controller == null)
                {
                    _Log.Error("SensorTemperatureSimulationStatus :: Enter : Controller is Null.");
                    return;
                }

                if (readresponse == null || readresponse.ResultCollection == null)
                {
                    _Log.Error("SensorTemperatureSimulationStatus :: Enter : readresponse or readresponse.ResultCollection is Null.");
                    this.Wizard.ProcessAbortMethod("AbortSensorTemperatureSimulation", true, (abortCallback) => { });
                    return;
                }

                // A failed read keeps the page in place with the buttons set to Cancelable and no
                // status text. Unlike a missing response, it does not abort.
                if (StatusCode.IsError(readresponse.Status))
                {
                    this.Wizard.SetActionButtonState(MethodPageButtonState.Cancelable);
                    _Log.Error(string.Format("SensorTemperatureSimulationStatus :: Enter : Read is Failed, Read Response status code {0}", readresponse.Status.Code));
                    return;
                }

                // Getting information about Active temperature value
                var tempValueResult = readresponse.ResultCollection.Where(RC => RC.Name == "drilled_sensor_temperature_value").FirstOrDefault();
                if (tempValueResult == null || tempValueResult.Value == null)
                {
                    _Log.Error("SensorTemperatureSimulationStatus :: Enter : tempValueResult or tempValueResult.Value is Null.");
                    this.Wizard.ProcessAbortMethod("AbortSensorTemperatureSimulation", true, (abortCallback) => { });
                    return;
                }

                // Getting information about Active temperature units
                var tempUnitsResult = readresponse.ResultCollection.Where(RC => RC.Name == "drilled_sensor_temperature_units").FirstOrDefault();
                if (tempUnitsResult == null || tempUnitsResult.Value == null)
                {
                    _Log.Error("SensorTemperatureSimulationStatus :: Enter : tempUnitsResult or tempUnitsResult.Value is Null.");
                    this.Wizard.ProcessAbortMethod("AbortSensorTemperatureSimulation", true, (abortCallback) => { });
                    return;
                }

                // GetEnumLabel turns the units code into a label id for that item name, and the
                // resource provider then turns the id into text. An empty result aborts through
                // ProcessAbortMethods rather than the sensor-temperature abort page.
                var enumText = this.Controller.ResourceProvider.
                                    GetString(this.Controller.Device.FDADeviceConfiguration.GetEnumLabel(tempUnitsResult.Name, tempUnitsResult.Value.ToString()));

                if (string.IsNullOrEmpty(enumText))
                {
                       _Log.Error("SensorTemperatureSimulationStatus :: Enter : enumText string is Null.");          
                       this.Wizard.ProcessAbortMethods((abortmethodcallback) => { });
                       return;
                }

                // Getting information about Active Temperature limit status
                var tempLsResult = readresponse.ResultCollection.Where(RC => RC.Name == "drilled_sensor_temperature_LS").FirstOrDefault();
                if (tempLsResult == null || tempLsResult.Value == null)
                {
                    _Log.Error("SensorTemperatureSimulationStatus :: Enter : pressLsResult or pressLsResult.Value is Null.");
                    this.Wizard.ProcessAbortMethod("AbortSensorTemperatureSimulation", true, (abortCallback) => { });
                    return;
                }

                // The limit-status code, and the PDQ code below, go through the same steps as the
                // units: enum label, then resource string, and an empty string aborts all methods.
                var lsEnumText = this.Controller.ResourceProvider.
                                 GetString(this.Controller.Device.FDADeviceConfiguration.GetEnumLabel(tempLsResult.Name, tempLsResult.Value.ToString()));

                if (string.IsNullOrEmpty(lsEnumText))
                {
                    _Log.Error("SensorTemperatureSimulationStatus :: Enter : lsEnumText string is Null.");
                    this.Wizard.ProcessAbortMethods((abortmethodcallback) => { });
                    return;
                }

                // Getting information about Sensor Temperature PDQ Status.
                var tempPDQResult = readresponse.ResultCollection.Where(RC => RC.Name == "drilled_sensor_temperature_PDQ").FirstOrDefault();
                if (tempPDQResult == null || tempPDQResult.Value == null)
                {
                    _Log.Error("SensorTemperatureSimulationStatus :: Enter : pressPdqResult or pressPdqResult.Value is Null.");
                    this.Wizard.ProcessAbortMethod("AbortSensorTemperatureSimulation", true, (abortCallback) => { });
                    return;
                }

                var pdqEnumText = this.Controller.ResourceProvider.
                                  GetString(this.Controller.Device.FDADeviceConfiguration.GetEnumLabel(tempPDQResult.Name, tempPDQResult.Value.ToString()));

                if (string.IsNullOrEmpty(pdqEnumText))
                {
                    _Log.Error("SensorTemperatureSimulationStatus :: Enter : pdqEnumText string is Null.");
                    this.Wizard.ProcessAbortMethods((abortmethodcallback) => { });
                    return;
                }

                // The value gets two decimals when it is a number, so 21.456 prints as 21.46,
                // while a value held as a string prints unchanged. Only the unit label is trimmed,
                // and the PDQ and limit-status labels follow it as they are.
                string workingText = string.Format("Value fixed at {0:0.00} {1}  {2} {3}", tempValueResult.Value, enumText.Trim(), pdqEnumText, lsEnumText);

                if (string.IsNullOrEmpty(workingText))
                {
                    _Log.Error("SensorTemperatureSimulationStatus :: Enter : simulationStatus string is Null.");
                    this.Wizard.ProcessAbortMethods((abortmethodcallback) => { });
                    return;
                }

                // SimulationStatusText must be a StaticTextBlock. The text goes directly into its
                // inner txtStaticText, not through the SetLabelText call that
                // DisableSensorTemperatureSimulation uses.
                var control = this.Controller.GetControl("SimulationStatusText");
                if (control == null)
                {
                    _Log.Error("SensorTemperatureSimulationStatus :: Enter : staticControl string is Null.");
                    this.Wizard.ProcessAbortMethods((abortmethodcallback) => { });
                    return;
                }

                var text = control as StaticTextBlock;
                if (text == null)
                {
                    _Log.Error("SensorTemperatureSimulationStatus :: Enter : staticText string is Null.");
                    this.Wizard.ProcessAbortMethods((abortmethodcallback) => { });
                    return;
                }

                text.txtStaticText.Text = workingText;

                // The SimulationApply panel shown by the PDQ page is hidden and the
                // SimulationStatus panel is shown in its place. Widgets and buttons are then
                // enabled for the restart-or-stop choice.
                HideOrShowControl("SimulationApply", false);
                HideOrShowControl("SimulationStatus", true);
                this.Wizard.IsWidgetEnabled = true;
                this.Wizard.SetActionButtonState(MethodPageButtonState.Enabled);
            });
        }

        public override void OnNext(LoadNextCallback callback)
        {
            if (this.Controller == null)
            {
                _Log.Error("SensorTemperatureSimulationStatus :: OnNext : Controller is Null.");
                return;
            }

            // When Yes is True, the setup restarts: the control dictionary is cleared, the PDQ
            // page is removed and the value page is queued. Any other state, including a missing
            // Yes item, queues the page that switches simulation off.
            var disable = this.Controller.GetItem("Yes") as DataItem;
            if (disable != null && disable.UserValue != null && disable.UserValue.ToString() == "True")
            {
                this.Controller.ClearControlDictionary();
                this.Wizard.RemovePage("SensorTemperaturePDQPage");
                this.Wizard.AddMethodPage("SensorTemperatureValuePage");
            }
            else
            {
                // Unlike the restart branch, this branch removes no page.
                this.Wizard.AddMethodPage("DisableSensorTemperatureSimulation");

            }

            // The callback runs on both branches, so Next always moves the wizard on.
            callback.Invoke();
        }
        #region Helper function

        private void HideOrShowControl(string name, bool status)
        {
            // Returns without change when Controller is null. A missing control, or one that is
            // not a StackLayout, is ignored.
            if (this.Controller == null)
            { 
                _Log.Error("SensorTemperatureSimulationStatus : _Controller is null");
               return;
            }

            // Hiding control.
            var control = this.Controller.GetControl(name);
            if (control == null)
            {
                // do nothing
            }
            else
            {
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
