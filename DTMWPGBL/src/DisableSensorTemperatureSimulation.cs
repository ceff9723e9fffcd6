/*
 * Switches sensor-temperature simulation off by writing control code 0 with a high_power_timeout
 * of 600, then reports the outcome in the SimulationStatusText control. Enter starts the write at
 * once, and everything after it runs in the write callback. A missing response or result list
 * sends the wizard to AbortSensorTemperatureSimulation. A failed write shows the first error
 * message from the result list, sets the shared badResponse object to 1 and enables the action
 * buttons. A successful write shows the return-to-normal resource text.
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
    /// Simulation is stopped, display the successful status and disable active status.
    /// </summary>
    public class DisableSensorTemperatureSimulation : MethodPage
    {
        public DisableSensorTemperatureSimulation(ILogger Logger)
        : base(Logger)
        {

        }

        public override void Enter()
        {
            this.Wizard.SetActionButtonState(MethodPageButtonState.Cancelable);            
            this.Wizard.SetActionButtonState(MethodPageButtonState.Disabled);

            // Control code 0 here is the counterpart of the 1 that SensorTemperaturePDQStatus
            // writes when simulation starts, and both writes carry the same timeout item.
            var itemValueCollection = new ItemValueCollection();
            itemValueCollection.Add(new ItemValue("high_power_timeout", 600));
            itemValueCollection.Add(new ItemValue("sensor_temperature_simulate_control_code", 0));

            this.Controller.WriteAsync(new OperationContext(), itemValueCollection, (writeResponse) =>
            {
                if (writeResponse == null || writeResponse.ResultCollection == null)
                {
                    _Log.Error("DisableSensorTemperatureSimulation :: Enter : writeResponse or writeResponse.ResultCollection is Null.");
                    this.Wizard.ProcessAbortMethod("AbortSensorTemperatureSimulation", true, (abortCallback) => { });
                    return;
                }

                if (this.Controller == null)
                { 
                    _Log.Error("DisableSensorTemperatureSimulation : _Controller is null");
                    return;
                }

              var staticControl = this.Controller.GetControl("SimulationStatusText");

              if (StatusCode.IsError(writeResponse.Status))
                {
                    // Finds the first result whose classification is "error" in any letter case.
                    // If the status is an error but no item carries that classification, there is
                    // no message to show, so the method aborts instead.
                    var itemValueResult = writeResponse.ResultCollection.ToList().Where(RC => RC !=null && RC.StatusCode !=null && !string.IsNullOrEmpty(RC.StatusCode.Classification) && RC.StatusCode.Classification.ToLower().Equals("error")).FirstOrDefault();
                    if (itemValueResult == null)
                    {
                        _Log.Error("DisableSensorTemperatureSimulation :: Enter : itemValueResult is Null.");
                        this.Wizard.ProcessAbortMethod("AbortSensorTemperatureSimulation", true, (abortCallback) => { });
                        return;     
                    }

                    string statusMessage = string.Empty;

                    // Iterate through the resultCollection to report the status message of the items that need to be written,
                    // if it failed (e.g. wrong password)
                    foreach (var result in writeResponse.ResultCollection)
                    {
                        // Null entries are skipped rather than treated as fatal, so one empty slot
                        // does not hide an error reported for another item.
                        if (result == null)
                        {
                            _Log.Error("DisableSensorTemperatureSimulation :: Enter : Item result is null.");
                            continue;
                        }

                        // Message could be a resource id or an actual message.
                        if (string.IsNullOrEmpty(result.StatusCode.Message))
                        {
                            _Log.Error(string.Format("DisableSensorTemperatureSimulation :: Enter : {0} status message is empty.", result.Name));
                            continue;
                        }

                        var classification = result.StatusCode.Classification;

                        // Only the first error item with a non-empty message is used, because the
                        // loop breaks there. If the resource provider is unavailable, the break
                        // leaves statusMessage empty and no label is written.
                        if (classification.ToLower().Equals("error"))
                        {
                            if (this.Controller == null || this.Controller.ResourceProvider == null)
                            {
                                break;
                            }

                            statusMessage = this.Controller.ResourceProvider.GetString(result.StatusCode.Message);
                            break;
                        }                      
                    }

            if (staticControl != null)
            {
              var error = staticControl as StaticTextBlock;
              if (error != null && !string.IsNullOrEmpty(statusMessage))
              {
            error.SetLabelText(statusMessage);
            // badResponse is set only when an error message was actually shown in the label.
            this.Controller.SetObject("badResponse", 1);   
              }
            }
            else
            {
              _Log.Error("DisableSensorTemperatureSimulation : _Controller is null");
              return;  
            }

                    // The failure path ends here with the action buttons enabled and skips the
                    // return-to-normal text below.
                    this.Wizard.SetActionButtonState(MethodPageButtonState.Enabled);
                    return;                    
                }

              // Reached only when the write status is not an error.
              var labelText = this.Controller.ResourceProvider.GetString("simulate_variable_return_normal_text");
              if (staticControl != null)
              {
                  var info = staticControl as StaticTextBlock;
                  if (info != null && !string.IsNullOrEmpty(labelText))
                  {
                      info.SetLabelText(labelText);
                  }
              }
              else
              {
                // As on the failure path, a missing SimulationStatusText control returns before
                // any button state is changed.
                _Log.Error("DisableSensorTemperatureSimulation : _Controller is null");
                return;  
              }
                
                  this.Wizard.SetActionButtonState(MethodPageButtonState.Enabled);
                  this.Wizard.SetActionButtonState(MethodPageButtonState.Disabled);                
                  return;
            });
      }
    }
}
