/*
 * Turns pressure simulation off on the device and reports the result on the page's status label.
 * Enter starts one asynchronous write of a high-power timeout of 600 and a simulation control code
 * of 0, then returns; the rest happens in the write callback. A missing reply runs the
 * AbortPressureSimulation abort method. An error status shows the first error item's resource
 * message, sets the controller object "badResponse" to 1 and leaves only Cancel. A good status
 * shows the return-to-normal text and offers Cancel and Next. The label is the control
 * "SimulationStatusText", which PressureSimulationStatus also writes.
 */
using System;
using System.Linq;
using SOLRELIO.Data;
using SOLRELIO.Common;
using SOLRELIO.UI;
using SOLRELIO.Controls;
using SOLRELIO.Client;

namespace DTMWPGBL
{
    /// <summary>
    /// This page will handle the Disable Pressure Simulation.
    /// </summary>
    public class DisablePressureSimulation : MethodPage
    {
        #region Constructor

        /// <summary>
        /// Initialises a new instance of the DisablePressureSimulation page class
        /// </summary>
        /// <param name="Logger">The logger</param>
        public DisablePressureSimulation(SOLRELIO.Util.ILogger Logger)
            : base(Logger)
        {
        }

        #endregion

        #region Public Method

        /// <summary>
        /// Overrides the Enter to control behaviour when a designated page is entered.
        /// It will write the Pressure simulation control code as all 0(Disable).
        /// after write it will update the label as returing to normal mode.
        /// </summary>
        public override void Enter()
        {
            // Both button states are applied before the write starts, so the buttons are already
            // set while the device reply is still pending.
            Wizard.SetActionButtonState(MethodPageButtonState.Back);
            Wizard.SetActionButtonState(MethodPageButtonState.Cancel | MethodPageButtonState.Next);

            // Both values go out in one write; the control code 0 is the opposite of the 1 that
            // PressurePDQStatus writes to start simulation, and the timeout matches the 600
            // written there.
            ItemValueCollection valueCollection = new ItemValueCollection();
            valueCollection.Add(new ItemValue("high_power_timeout", 600));
            valueCollection.Add(new ItemValue("Pressure_simulate_control_code", 0));

            // The lambda runs when the device answers; Enter itself returns straight after
            // starting the write.
            Controller.WriteAsync(new OperationContext(), valueCollection, (writeResponse) =>
            {
                // A reply with no per-item results is treated as fatal: the
                // AbortPressureSimulation abort method runs with an empty completion callback, and
                // nothing is written to the label.
                if (writeResponse == null || writeResponse.ResultCollection == null)
                {
                    _Log.Error("DisablePressureSimulation :: Enter : writeResponse or writeResponse.ResultCollection is Null.");
                    Wizard.ProcessAbortMethod("AbortPressureSimulation", true, (abortCallback) => { });
                    return;
                }
                if (Controller == null)
                {
                    _Log.Error("DisablePressureSimulation :: Enter : Controller is Null.");
                    return;
                }

                // The label is looked up once and reused by both the error branch and the success
                // branch, which each handle a null control in their own way.
                IControl control = Controller.GetControl("SimulationStatusText");
                // On an error status the page does not move on; it ends with only Cancel
                // available.
                if (StatusCode.IsError(writeResponse.Status))
                {
                    // Finds the first result classified as error, compared in lower case, so
                    // "Error" and "ERROR" both match; if there is none, the failure has no item to
                    // explain it and the abort method runs.
                    ItemResult itemValueResult = writeResponse.ResultCollection.ToList().Where((RC) => RC != null && RC.StatusCode != null && !string.IsNullOrEmpty(RC.StatusCode.Classification) && RC.StatusCode.Classification.ToLower().Equals("error")).FirstOrDefault();
                    if (itemValueResult == null)
                    {
                        _Log.Error("DisablePressureSimulation :: Enter : itemValueResult is Null.");
                        Wizard.ProcessAbortMethod("AbortPressureSimulation", true, (abortCallback) => { });
                        return;
                    }
                    string statusMessage = string.Empty;
                    // Walks the results in order and stops at the first error item, so if two
                    // items fail only the first one's text is shown; null items and items without
                    // a message are logged and skipped.
                    foreach (var resultItem in writeResponse.ResultCollection)
                    {
                        if (resultItem == null)
                        {
                            _Log.Error("DisablePressureSimulation :: Enter : Item result is null.");
                            continue;
                        }
                        if (string.IsNullOrEmpty(resultItem.StatusCode.Message))
                        {
                            _Log.Error(string.Format("DisablePressureSimulation :: Enter : {0} status message is empty.", resultItem.Name));
                            continue;
                        }
                        string classification = resultItem.StatusCode.Classification;
                        if ((classification.ToLower().Equals("error")))
                        {
                            if (Controller == null && Controller.ResourceProvider == null)
                            {
                                break;
                            }
                            // The item's status message is a resource key, which the resource
                            // provider turns into display text.
                            statusMessage = Controller.ResourceProvider.GetString(resultItem.StatusCode.Message);
                            break;
                        }
                    }

                    // update the message to label
                    if (control != null)
                    {
                        // The label text is set and "badResponse" is raised only when the control
                        // is a StaticTextBlock and a message was found; otherwise only the button
                        // state changes.
                        StaticTextBlock staticText = control as StaticTextBlock;
                        if (staticText != null && !string.IsNullOrEmpty(statusMessage))
                        {
                            staticText.SetLabelText(statusMessage);
                            Controller.SetObject("badResponse", 1);
                        }
                    }
                    Wizard.SetActionButtonState(MethodPageButtonState.Cancel);
                    return;
                }
                // Normal Message
                string returnNormal = Controller.ResourceProvider.GetString("simulate_variable_return_normal_text");
                // If the label control is missing, the method logs and returns before Next is
                // re-enabled, so the user can only cancel.
                if (control == null)
                {
                    _Log.Error("DisablePressureSimulation :: Enter : control is null.");
                    return;
                }
                else
                {
                    StaticTextBlock staticText = control as StaticTextBlock;
                    if (staticText != null && !string.IsNullOrEmpty(returnNormal))
                    {
                        staticText.SetLabelText(returnNormal);
                    }
                }
                // After a good write, the buttons end as Cancel plus Next so the user can go on.
                Wizard.SetActionButtonState(MethodPageButtonState.Cancel);
                Wizard.SetActionButtonState(MethodPageButtonState.Cancel | MethodPageButtonState.Next);
            });
        }
        #endregion
    }
}
