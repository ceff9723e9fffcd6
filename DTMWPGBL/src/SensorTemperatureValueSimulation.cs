/*
 * Reads the simulated drilled sensor temperature together with its units, PDQ and limit status,
 * keeps the value, and lets the user enter a new one. Enter disables input, registers the
 * AbortSensorTemperatureSimulation abort method and issues one read. Its callback checks the
 * response, parses the value into _drilledSensorTemp and stores the unit, LS and PDQ results as
 * drilledtempunit, drilledtempLs and drilledtempPdq. It then copies every result into matching
 * data items and enables input and Next. OnNext rejects an empty or invalid entry by warning and
 * putting _drilledSensorTemp back; otherwise it stores the entry as temperatureUserValue and
 * advances.
 */
namespace DTMWPGBL
{
    using System;
    using System.Linq;
    using System.Windows;
    using SOLRELIO.Client;
    using SOLRELIO.Common;
    using SOLRELIO.Data;
    using SOLRELIO.UI;
    using SOLRELIO.Util;
    using SOLRELIO.Controls;
    using SOLRELIO.Configuration;
    using SOLRELIO.Device;
   

    /// <summary>
    /// This method page allows the user to simulate the drilled Sensor temperature value 
    /// </summary>
    public class SensorTemperatureValueSimulation : MethodPage
    {
        /// <summary>
        /// Private Variables
        /// </summary>
        private float _drilledSensorTemp;
        #region "Constructor"
        /// <summary>
        /// Initializes a new instance of the <see cref="SensorTemperatureValueSimulation" /> class.
        /// </summary>        
        /// <param name="Logger">ILogger instance to be used for logging internal events.</param>
        public SensorTemperatureValueSimulation(ILogger Logger)
            : base(Logger)
        {
        }
        #endregion

        /// <summary>
        /// This is called when the method page is displayed.
        /// Issues a read to get  the simulated sensor Temperature value.
        /// </summary>
        public override void Enter()
        {
            // Input and Next stay disabled until the read callback has checked and applied every
            // result.
            Wizard.IsWidgetEnabled = false;
            Wizard.SetActionButtonState(MethodPageButtonState.NextDisabled);
            // Registered before the read, so the failure branches below can call
            // ProcessAbortMethod with this name.
            Wizard.AddAbortMethod("AbortSensorTemperatureSimulation", true);
            // All four items go out in one read, so a single response status covers them.
            ItemCollection items = new ItemCollection();
            items.Add(new Item("drilled_sensor_temperature_value"));
            items.Add(new Item("drilled_sensor_temperature_units"));
            items.Add(new Item("drilled_sensor_temperature_PDQ"));
            items.Add(new Item("drilled_sensor_temperature_LS"));

            Controller.ReadAsync(new OperationContext(), items, delegate(ReadResponse readresponse)
            {
                // A null response or result collection aborts through the named abort method,
                // while a missing value item or an error status aborts through ProcessAbortMethods
                // instead.
                if (readresponse == null || readresponse.ResultCollection == null)
                {
                    _Log.Error("SensorTemperatureValueSimulation :: Enter : readresponse or  readresponse.ResultCollection is Null.", LogType.FileAndLog);
                    Wizard.ProcessAbortMethod("AbortSensorTemperatureSimulation", true, delegate(bool abortCallback) { });
                    return;
                }

                if (!readresponse.ResultCollection.Contains("drilled_sensor_temperature_value"))
                {
                    _Log.Error("SensorTemperatureValueSimulation :: Enter : readresponse or  readresponse.ResultCollection is Null.", LogType.FileAndLog);
                    Wizard.ProcessAbortMethods(delegate(bool abortmethodcallback) { });
                    return;
                }


                // Only a status that StatusCode.IsError reports as an error stops here; any other
                // status continues.
                if (StatusCode.IsError(readresponse.Status))
                {
                    _Log.Error(string.Format("SensorTemperatureValueSimulation :: Enter : Read is Failed , StatusCode is {0}", readresponse.Status.Code), LogType.FileAndLog);
                    Wizard.ProcessAbortMethods(delegate(bool abortmethodcallback) { });
                    return;
                }
              
                if (readresponse.ResultCollection["drilled_sensor_temperature_value"].Value == null)
                {
                    _Log.Error("SensorTemperatureValueSimulation :: Enter : readresponse.ResultCollection value is Null.", LogType.FileAndLog);
                    Wizard.ProcessAbortMethod("AbortSensorTemperatureSimulation", true, delegate(bool abortCallback) { });
                    return;
                }

                // _drilledSensorTemp keeps the value read from the device, which OnNext writes
                // back into the entry when input is rejected; text that does not parse as a float
                // aborts.
                if (!float.TryParse(readresponse.ResultCollection["drilled_sensor_temperature_value"].Value.ToString(), out _drilledSensorTemp))
                {
                    _Log.Error("SensorTemperatureValueSimulation :: Enter : network_id is Null.", LogType.FileAndLog);
                    Wizard.ProcessAbortMethods(delegate(bool abortmethodcallback) { });
                    return;
                }

                if (Controller == null)
                {
                    _Log.Error("SensorTemperatureValueSimulation :: Enter : _Controller is null", LogType.FileAndLog);
                    return;
                }
                // Units, LS and PDQ are each found by name with LINQ; a missing result or a null
                // value aborts the page.
                var tempUnitItem = readresponse.ResultCollection.Where(R1 => R1.Name == "drilled_sensor_temperature_units").FirstOrDefault();
                if(tempUnitItem == null || tempUnitItem.Value == null)
                {
                    _Log.Error("SensorTemperatureUnits :: Enter : itemValueResult.Value is null", LogType.FileAndLog);      
                    Wizard.ProcessAbortMethod("AbortSensorTemperatureSimulation", true, delegate(bool abortCallback) { });
                    return;
                }
                // The whole ItemValueResult is stored, not just its value, so readers of
                // drilledtempunit get the result object.
                Controller.SetObject("drilledtempunit", tempUnitItem);

                if (Controller == null)
                {
                    _Log.Error("SensorTemperatureValueSimulation :: Enter : _Controller is null", LogType.FileAndLog);
                    return;
                }

                var tempLowItem = readresponse.ResultCollection.Where(R1 => R1.Name == "drilled_sensor_temperature_LS").FirstOrDefault();
                if(tempLowItem == null || tempLowItem.Value == null)
                {
                    _Log.Error("SensorTemperatureValueSimulation :: Enter : itemValueResult.Value is null", LogType.FileAndLog);
                    Wizard.ProcessAbortMethod("AbortSensorTemperatureSimulation", true, delegate(bool abortCallback) { });
                    return;
                }
                if (Controller == null)
                {
                    _Log.Error("SensorTemperatureValueSimulation :: OnNext : Controller is Null", LogType.FileAndDisplay);
                    return;
                }
                // SensorTemperatureLimitStatus.Enter reads drilledtempLs back as an
                // ItemValueResult and parses its Value, so it must be stored as this result type.
                Controller.SetObject("drilledtempLs", tempLowItem);

                var tempPDQItem = readresponse.ResultCollection.Where(RC => RC.Name == "drilled_sensor_temperature_PDQ").FirstOrDefault();
                if(tempPDQItem == null || tempPDQItem.Value == null)
                {
                    _Log.Error("SensorTemperatureValueSimulation :: Enter : itemValueResult.Value is null", LogType.FileAndLog);
                    Wizard.ProcessAbortMethod("AbortSensorTemperatureSimulation", true, delegate(bool abortCallback) { });
                    return;
                }
                Controller.SetObject("drilledtempPdq", tempPDQItem);
                 // Each result, the value item included, is copied into the data item of the same
                 // name so bound controls show device values; results with no matching item are
                 // skipped.
                 foreach (ItemValueResult itemValueResult in readresponse.ResultCollection)
                 {
                      if (itemValueResult != null)
                        {
                            DataItem tempsensorSimulateDataItem = Controller.GetItem(itemValueResult.Name) as DataItem;
                            if (tempsensorSimulateDataItem != null)
                            {
                                    tempsensorSimulateDataItem.SetDeviceValue(itemValueResult);
                            }                                                       
                        }
                 }
                 // Reached only when every check passed; any earlier return leaves input and Next
                 // disabled.
                 Wizard.IsWidgetEnabled = true;
                 Wizard.SetActionButtonState(MethodPageButtonState.NextEnabled);     
           });          
        }


        /// <summary>
        /// This is called when the Next button is clicked.
        /// It checks the entered value and stores it for the following pages.
        /// </summary>
        /// <param name="callback">The callback that will advance to next page</param>
        public override void OnNext(LoadNextCallback callback)
        {
            // Without a controller this logs and returns without invoking the callback, so the
            // page stays.
            if (Controller == null)
            {
                _Log.Error("PressureValueSimulation :: OnNext : Controller is Null", LogType.FileAndDisplay);
                return;
            }
       

            // The user's entry is taken from the bound item's UserValue; a missing item or a null
            // UserValue logs and stays on the page.
            DataItem tempItem = Controller.GetItem("drilled_sensor_temperature_value") as DataItem;
            if (tempItem == null || tempItem.UserValue == null)
            {
                _Log.Error("SensorTemperatureValueSimulation :: OnNext : tempItem or tempItem.UserValue is Null.", LogType.FileAndDisplay);
                return;
            }
            
            // An empty string brings up a warning built from resource strings, naming the
            // parameter by its definition label or, if there is no definition, by the item name.
            if (tempItem.UserValue.Equals(string.Empty))
            {
                /// Display warning label when no value is entered.
                string label;
                if (tempItem.Definition != null)
                {
                    label = tempItem.Definition.Label;
                }
                else
                {
                    label = tempItem.Name;
                }
                MessageBox.Show(string.Format("{0} \n\nParameter : {1}", Controller.Device.ResourceProvider.GetString("empty_value_not_allowed_label"), Controller.Device.ResourceProvider.GetString(label)), "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                // The entry is reset to the last device value, IsHot is cleared and Next enabled;
                // the callback is not invoked, so the page stays shown.
                tempItem.SetUserValue(_drilledSensorTemp);
                tempItem.IsHot = false;
                Wizard.SetActionButtonState(MethodPageButtonState.NextEnabled);
                return;
            }
            else if (tempItem.IsInvalidData || tempItem.UserValue.ToString() == "NaN")
            {
                string label;
                if (tempItem.Definition != null)
                {
                    label = tempItem.Definition.Label;
                }
                else
                {
                    label = tempItem.Name;
                }
                // For IsInvalidData or a UserValue of "NaN", the same reset runs, with the
                // input-mask mismatch message instead.
                MessageBox.Show(string.Format("{0} \n\nParameter : {1}", Controller.Device.ResourceProvider.GetString("res_CharacterDoesNotMatchInputMask"), Controller.Device.ResourceProvider.GetString(label)), "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                tempItem.SetUserValue(_drilledSensorTemp); ;
                tempItem.IsHot = false;
                Wizard.SetActionButtonState(MethodPageButtonState.NextEnabled);
                return;
            }

            // The raw UserValue object is stored under temperatureUserValue for the following
            // pages, without conversion to float.
            Controller.SetObject("temperatureUserValue", tempItem.UserValue);
            callback.Invoke();
        }       
    }
}
