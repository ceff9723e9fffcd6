/*
 * Puts the device's simulated values back to normal mode when the page is entered, then reports
 * the outcome. Enter first writes the normal mode to the supply voltage item alone. Only if that
 * write reports no error does it append four more simulation control codes to the same collection
 * and write them together. An error status on either write shows an error text and sets _isResult,
 * while success hides DisablesimLayout and shows simulatedisableLayout. OnNext later reads
 * _isResult to choose between the cancel and complete pages, so that flag is the only state
 * carried from the async callbacks to navigation.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;

using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.Data;
using SOLRELIO.Client;
using SOLRELIO.Device;
using SOLRELIO.Delegates;
using SOLRELIO.UI;
using SOLRELIO.Util;


namespace DTMWPGBL
{
    class DisableSimulation : MethodPage
    {
        #region Private Variables

        /// <summary>
        /// Set to true by either write callback when the response status is an error. A null
        /// response leaves it unchanged, so OnNext still goes to MethodCompletePage in that case.
        /// </summary>
        private bool _isResult = false;
        #endregion

        #region Public Methods

        public DisableSimulation(ILogger logger)
            : base(logger)
        {
        }

        public override void  Enter()
        {
            // Next is disabled and the busy state is set before the writes; only the write
            // callbacks re-enable Previous.
            Wizard.SetActionButtonState(MethodPageButtonState.NextDisabled);
            //UI disabled and UI progress
            Wizard.SetActionButtonState(MethodPageButtonState.Busy);
            // Both Controller and its Device must exist before any write is sent; otherwise
            // nothing is written and _isResult stays false.
            if (Controller == null || Controller.Device == null)
            {
                _Log.Error("DisableSimulationShowText : Enter : Controller or Controller Device is null", LogType.InternalServiceIO);
                return;
            }

            #region DisableSimulationLayout
            
            // The callback below captures this collection and adds to it, so the second write
            // sends this supply voltage item again along with the four added ones, five items in
            // all.
            ItemValueCollection DisablesimulationDetailValues = new ItemValueCollection();
            DisablesimulationDetailValues.Add(new ItemValue("supply_voltage_simulate_control_code", SimulationModes.SIMULATIONNORMAL));
            Controller.WriteAsync(new OperationContext(), DisablesimulationDetailValues, delegate(SOLRELIO.Client.WriteResponse writeResponse)
            {
                //Read write null Response
                if (writeResponse == null || writeResponse.ResultCollection == null)
                {
                    // A null response or result list ends the step with a log entry only:
                    // _isResult is not set and no second write is sent.
                    _Log.Error("DisableSimulation :: Enter : writeResponse or writeResponse.ResultCollection is null", LogType.InternalServiceIO);
                    return;
                }
                // Error Condition 
                if (StatusCode.IsError(writeResponse.Status))
                {
                    // An error status ends the chain here. The remaining four codes are never
                    // written, and _isResult routes OnNext to MethodCancelPage.
                    Wizard.SetActionButtonState(MethodPageButtonState.PreviousEnabled);
                    _isResult = true;
                
                    // Getting the error message.
                    ItemResult itemValueResult = (from RC in writeResponse.ResultCollection.ToList()
                                                  where RC != null && RC.StatusCode != null
                                                  && !string.IsNullOrEmpty(RC.StatusCode.Classification) &&
                                                  RC.StatusCode.Classification.ToLower().Equals("error") select RC).FirstOrDefault();
               
                    //If there is no response
                    if (itemValueResult == null)
                    {
                        // If no item carries an error classification there is no message to show,
                        // so the step stops with Previous enabled and the panels unchanged.
                        _Log.Error("DisableSimulation :: Enter : itemValueResult is null", LogType.InternalServiceIO);
                        return;
                    }
                   
                    // Picks the text for the label. Null items and items with an empty message are
                    // skipped. Among items classified as error, a localized string from
                    // ResourceProvider wins at the first match. Without a provider, the raw
                    // message is kept and the loop goes on, so the last raw message wins. Example:
                    // for results A warning, B error 'm1', C error 'm2', the provider case shows
                    // GetString('m1'), and the case without a provider shows 'm2'.
                    string uiSpecificMessage = string.Empty;
                    foreach (ItemResult itemResult in writeResponse.ResultCollection)
                    {
                        if (itemResult == null)
                        {
                            _Log.Error(("DisableSimulation :: Enter : Itemresult is null."), LogType.InternalServiceIO);
                            continue;
                        }
                        if ((string.IsNullOrEmpty(itemResult.StatusCode.Message)))
                        {
                            _Log.Error((String.Format("DisableSimulation :: Enter : Itemresult is null.", itemResult.Name)), LogType.InternalServiceIO);
                            continue;
                        }
                        string errorType = itemResult.StatusCode.Classification;
                        // The classification is compared in lower case, so 'Error' and 'ERROR'
                        // both match, as in the query above.
                        if (errorType.ToLower().Equals("error"))
                        {
                            if ((Controller == null) || (Controller.ResourceProvider == null))
                            {
                                uiSpecificMessage = itemResult.StatusCode.Message;
                                _Log.Debug(("DisableSimulation :: Enter : Device or ResourceProvided is null."), LogType.InternalServiceIO);
                            }
                            else
                            {
                                //Setting the error message
                                uiSpecificMessage = Controller.ResourceProvider.GetString(itemResult.StatusCode.Message);
                                // Leaving at the first localized message keeps later error items
                                // from replacing it.
                                break;
                            }
                        }
                    }
                    //Show label error message
                    if (Controller == null)
                    {
                        _Log.Error("DisableSimulation :: Enter : Controller or Controller Device is null", LogType.InternalServiceIO);
                        return;
                    }
                    // The label must exist before anything is hidden; if it is missing,
                    // DisablesimLayout stays visible and no text is set.
                    IControl ControlMessage = Controller.GetControl("errorMesage");
                    if (ControlMessage == null)
                    {
                        _Log.Error("DisableSimulation :: Enter : Unable to get the errorMesage value is Null.", LogType.InternalServiceIO);
                        return;
                    }
                    
                    //Previos button enable
                    Wizard.SetActionButtonState(MethodPageButtonState.PreviousEnabled);
                    //Hide Display Enable Simulation layout Panel.
                    IControl controlDisable = Controller.GetControl("DisablesimLayout");
                    if (controlDisable == null)
                    {
                        _Log.Error("DisableSimulation :: Enter : controlDisable is Null.", LogType.InternalServiceIO);
                        return;
                    }
                    // The layout is hidden before the cast below, so a label that is not a
                    // StaticTextBlock leaves the page with the panel hidden and no message.
                    controlDisable.Visible = false;
                    StaticTextBlock staticTextBlock = ControlMessage as StaticTextBlock;
                    if (staticTextBlock == null)
                    {
                        _Log.Error("DisableSimulation :: Enter : staticTextBlock is Null.", LogType.InternalServiceIO);
                        return;
                    }
                    // If every error item lacked a message, this sets an empty string.
                    staticTextBlock.SetLabelText(uiSpecificMessage);
                    return;
                }
                //Add Electronic Temp code in ItemValueCollection
                DisablesimulationDetailValues.Add(new ItemValue("electronics_temperature_simulate_control_code", SimulationModes.SIMULATIONNORMAL));
                //Add Pressure code in ItemValueCollection
                DisablesimulationDetailValues.Add(new ItemValue("Pressure_simulate_control_code", SimulationModes.SIMULATIONNORMAL));
                //Add Custom Scale code in ItemValueCollection
                DisablesimulationDetailValues.Add(new ItemValue("custom_scale_simulate_control_code", SimulationModes.SIMULATIONNORMAL));
                //Add Sensor temp code in ItemValueCollection
                DisablesimulationDetailValues.Add(new ItemValue("sensor_temperature_simulate_control_code", SimulationModes.SIMULATIONNORMAL));
                // This second write is sent only after the first reported no error. It carries the
                // supply voltage item again, plus the electronics temperature, pressure, custom
                // scale and sensor temperature codes.
                Controller.WriteAsync(new OperationContext(), DisablesimulationDetailValues, delegate(SOLRELIO.Client.WriteResponse writeResponseOne)
                {
                    //Read write null Response
                    if (writeResponseOne == null || writeResponseOne.ResultCollection == null)
                    {
                        // As with the first write, a null response stops the step with a log entry
                        // only and leaves _isResult as it was.
                        _Log.Error("DisableSimulation :: Enter : writeResponse or writeResponse.ResultCollection is null", LogType.InternalServiceIO);
                        return;
                    }
                    if (StatusCode.IsError(writeResponseOne.Status))
                    {
                        Wizard.SetActionButtonState(MethodPageButtonState.PreviousEnabled);
                        // The error handling below repeats the first callback's rules: the first
                        // localized error message, or else the last raw one, is shown in
                        // errorMesage.
                        _isResult = true;
                        // Getting the error message.
                        ItemResult itemValueResult = (from RC in writeResponseOne.ResultCollection.ToList()
                                                      where RC != null && RC.StatusCode != null
                                                      && !string.IsNullOrEmpty(RC.StatusCode.Classification) &&
                                                      RC.StatusCode.Classification.ToLower().Equals("error") select RC).FirstOrDefault();
                        //If there is no response
                        if (itemValueResult == null)
                        {
                            _Log.Error("DisableSimulation :: Enter : itemValueResult is null", LogType.InternalServiceIO);
                            return;
                        }

                        string uiSpecificMessage = string.Empty;
                        foreach (ItemResult itemResult in writeResponseOne.ResultCollection)
                        {
                            if (itemResult == null)
                            {
                                _Log.Error(("DisableSimulation :: Enter : Itemresult is null."), LogType.InternalServiceIO);
                                continue;
                            }
                            // Items without a message are skipped here too, so they never supply
                            // the label text.
                            if ((string.IsNullOrEmpty(itemResult.StatusCode.Message)))
                            {
                                _Log.Error((String.Format("DisableSimulation :: Enter : Itemresult is null.", itemResult.Name)), LogType.InternalServiceIO);
                                continue;
                            }
                            string errorType = itemResult.StatusCode.Classification;
                            if (errorType.ToLower().Equals("error"))
                            {
                                if ((Controller == null) || (Controller.ResourceProvider == null))
                                {
                                    uiSpecificMessage = itemResult.StatusCode.Message;
                                    _Log.Debug(("DisableSimulation :: Enter : Device or ResourceProvided is null."), LogType.InternalServiceIO);
                                }
                                else
                                {
                                    //Setting the error message
                                    uiSpecificMessage = Controller.ResourceProvider.GetString(itemResult.StatusCode.Message);
                                    break;
                                }
                            }
                        }
                        //Show label error message
                        if (Controller == null)
                        {
                            _Log.Error("DisableSimulation :: Enter : Controller or Controller Device is null", LogType.InternalServiceIO);
                            return;
                        }
                        IControl ControlMessage = Controller.GetControl("errorMesage");
                        if (ControlMessage == null)
                        {
                            _Log.Error("DisableSimulation :: Enter : Unable to get the errorMesage value is Null.", LogType.InternalServiceIO);
                            return;
                        }
                        //Previos button enable
                        Wizard.SetActionButtonState(MethodPageButtonState.PreviousEnabled);
                        //Hide Display Enable Simulation layout Panel.
                        IControl controlDisable = Controller.GetControl("DisablesimLayout");
                        if (controlDisable == null)
                        {
                            _Log.Error("DisableSimulation :: Enter : controlDisable is null", LogType.InternalServiceIO);
                            return;
                        }
                        controlDisable.Visible = false;
                        StaticTextBlock staticTextBlock = ControlMessage as StaticTextBlock;
                        if (staticTextBlock == null)
                        {
                            _Log.Error("DisableSimulation :: Enter : staticTextBlock is null", LogType.InternalServiceIO);
                            return;
                        }
                        staticTextBlock.SetLabelText(uiSpecificMessage);
                        return;
                    }
                    // Success path: neither write reported an error, so _isResult stays false and
                    // OnNext will queue MethodCompletePage.
                    if (Controller == null)
                    {
                        _Log.Error("DisableSimulation :: Enter : Controller or Controller Device is null", LogType.InternalServiceIO);
                        return;
                    }
                    IControl Control = Controller.GetControl("DisablesimLayout");
                    if (Control == null)
                    {
                        _Log.Error("DisableSimulation :: Enter : Unable to get the DisablesimLayout value is Null.", LogType.InternalServiceIO);
                        return;
                    } 
                    // DisablesimLayout is hidden before simulatedisableLayout is looked up, so if
                    // the latter is missing the page shows neither panel.
                    Control.Visible = false;
                    Wizard.SetActionButtonState(MethodPageButtonState.PreviousEnabled);
                    IControl Control1 = Controller.GetControl("simulatedisableLayout");
                    if (Control1 == null)
                    {
                        _Log.Error("DisableSimulation :: Enter : Unable to get the simulatedisableLayout value is Null.", LogType.InternalServiceIO);
                        return;
                    } 
                    Control1.Visible = true;
                    return;
                });
                return;
            });
            #endregion

        }

        /// <summary>
        /// Queues exactly one follow-up page based on _isResult, then invokes callback so the
        /// wizard continues.
        /// </summary>
        public override void OnNext(LoadNextCallback callback)
        {
            if (_isResult == true)
            {
                Wizard.AddMethodPage("MethodCancelPage");
            }
            else
            {
                Wizard.AddMethodPage("MethodCompletePage");
            }
            callback.Invoke();

        }

        #endregion
    }
}
