/*
 * Lets the user pick a pressure PDQ status and then starts pressure simulation on the device.
 * Enter clears the four radio buttons Bad, PoorAccuracy, ManualFixed and Good. It then checks the
 * one matching the controller object "drilledPdq", or ManualFixed when the object
 * "pressManualFixed" is "1". OnNext finds which data item reads True, maps it to 0–3 and writes it
 * in one asynchronous write. The write also carries control code 1, the timeout and the values
 * stored under "pressureUserValue" and "pressLsUserValue". A good write clears the wizard's pages
 * and queues PressureSimulationStatusPage. Those controller objects must exist before the page is
 * entered and left.
 */
using System.Windows;
using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.Client;
using SOLRELIO.Data;
using SOLRELIO.UI;

namespace DTMWPGBL
{
    /// <summary>
    /// This page will handle the Pressure PDQ simulation.
    /// </summary>
    public class PressurePDQStatus : MethodPage
       
    {
        #region Constructor

        /// <summary>
        /// Initialises a new instance of the PressurePDQStatus page class
        /// </summary>
        /// <param name="Logger">The logger</param>
        public PressurePDQStatus(SOLRELIO.Util.ILogger Logger)
            : base(Logger)
        {
        }

        #endregion

        #region Public Method

        /// <summary>
        /// Overrides the Enter to control behaviour when a designated page is entered.
        /// It will use the stored drilled Pressure PDQ and check the radio button that matches it.
        /// </summary>
        /// 
        public override void Enter()
        {
            // Every later step reads controller objects or controls, so without a controller the
            // page logs and leaves the radio buttons and button states untouched.
            if (this.Controller == null)
            {
                _Log.Error("PressurePDQStatus :: Enter : Controller is Null.");
                return;
            }
            //Resetting all the Control mentioned in PressurePDQStatus page
            CheckRadioButton("Bad", false);
            CheckRadioButton("PoorAccuracy", false);
            CheckRadioButton("ManualFixed", false);
            CheckRadioButton("Good", false);

            // "drilledPdq" must hold an ItemValueResult whose value parses as an int; a missing
            // object, a null value or text such as "abc" runs all registered abort methods.
            ItemValueResult itemValueresult = Controller.GetObject("drilledPdq") as ItemValueResult;
            if (itemValueresult == null || itemValueresult.Value == null)
            {
                _Log.Error("PressurePDQStatus :: Enter : itemValueresult or itemValueresult.Value is Null.");
                Wizard.ProcessAbortMethods((abortmethodcallback) => { });
                return;
            }
            int pressPdqStatus;
            if (!int.TryParse(itemValueresult.Value.ToString(), out pressPdqStatus))
            {
                _Log.Error(string.Format("PressurePDQStatus :: Enter : Failed to convert Drilled PDQ Status value {0} ", itemValueresult.Value));
                Wizard.ProcessAbortMethods((abortmethodcallback) => { });
                return;
            }

            // A "pressManualFixed" flag of "1" overrides the device value with 2 and is then reset
            // to null, so it applies to this one entry; a later entry falls back to "drilledPdq".
            object manualFixed = Controller.GetObject("pressManualFixed");
            if (manualFixed != null && manualFixed.ToString() == "1")
            {
                pressPdqStatus = 2;
                Controller.SetObject("pressManualFixed", null);
            }
            // Values 0, 1, 2 and 3 check Bad, PoorAccuracy, ManualFixed and Good; any other
            // number, for example 5, leaves all four unchecked after the reset above.
            switch (pressPdqStatus)
            {
                case 0:
                    if (pressPdqStatus.ToString() == "0")
                    {
                        this.CheckRadioButton("Bad", true);
                        
                    }
                    break;
                case 1:
                    if (pressPdqStatus.ToString() == "1")
                    {
                        this.CheckRadioButton("PoorAccuracy", true);
                        
                    }
                    break;
                case 2:
                    if (pressPdqStatus.ToString() == "2")
                    {
                        this.CheckRadioButton("ManualFixed", true);
                        
                    }
                    break;
                case 3:
                    if (pressPdqStatus.ToString() == "3")
                    {
                        this.CheckRadioButton("Good", true);
                        
                    }
                    break;
            }
            // Entry ends with only Cancel offered and the widget enabled so a radio button can be
            // chosen.
            Wizard.SetActionButtonState(MethodPageButtonState.Cancel);
            Wizard.IsWidgetEnabled = true;
        }

        /// <summary>
        /// Overrides the OnNext to control behaviour when a designated page is navigated next.
        /// Write Value Pressure Simulation Value,Pressure limit, Pressure Power Down Qualifier
        /// to the device and navigate to the PressureSimulationStatusPage.
        /// </summary>
        /// <param name="callback"></param>
        public override void OnNext(LoadNextCallback callback)
        {
            // Without a controller, OnNext returns without calling callback, so the wizard does
            // not move on.
            if (this.Controller == null)
            {
                _Log.Error("PressurePDQStatus :: OnNext : Controller is Null.");
                return;
            }
            // Defaults to 0 (Bad) when no item reads True. The checks run in the order Bad,
            // PoorAccuracy, ManualFixed, Good, so the last True one wins; Bad and Good both True
            // gives 3.
            short pressPDQ =0;
            DataItem item = null;
            Wizard.SetActionButtonState(MethodPageButtonState.Cancel | MethodPageButtonState.Next);
            // Swaps the PDQ selection panel for the apply panel before the write;
            // PressureSimulationStatus later hides SimulationApply again and shows its status
            // panel.
            HideOrShowControl("PDQStatus", false);
            HideOrShowControl("SimulationApply", true);
            // The choice is read from the controller's data items, by their UserValue text being
            // "True", not from the radio controls themselves.
            item = Controller.GetItem("Bad") as DataItem;
            if (item != null && item.UserValue != null && item.UserValue.ToString() == "True")
            {
                pressPDQ = 0;
            }
            item = Controller.GetItem("PoorAccuracy") as DataItem;
            if (item != null && item.UserValue != null && item.UserValue.ToString() == "True")
            {
                pressPDQ = 1;
            }
            item = Controller.GetItem("ManualFixed") as DataItem;
            if (item != null && item.UserValue != null && item.UserValue.ToString() == "True")
            {
                pressPDQ = 2;
            }
            item = Controller.GetItem("Good") as DataItem;
            if (item != null && item.UserValue != null && item.UserValue.ToString() == "True")
            {
                pressPDQ = 3;
            }

            // The simulated value and limit status come from controller objects; if either is
            // null, all abort methods run and no write is sent.
            object pressUserValue = Controller.GetObject("pressureUserValue");
            if (pressUserValue == null)
            {
                _Log.Error("PressurePDQStatus :: OnNext : Failed to get the object Pressure User Value");
                Wizard.ProcessAbortMethods((abortmethodcallback) => { });
                return;
            }

            object pressLsUserValue = Controller.GetObject("pressLsUserValue");
            if (pressLsUserValue == null)
            {
                _Log.Error("PressurePDQStatus :: OnNext : Failed to get the object Pressure Limit Status Value");
                Wizard.ProcessAbortMethods((abortmethodcallback) => { });
                return;
            }

            //Disable Widget
            Wizard.IsWidgetEnabled = false;
            // The widget, disabled just above, is re-enabled in PressureSimulationStatus.Enter.
            // One write enables simulation with control code 1 and sets value, limit status and
            // PDQ together; pressPDQ goes out as a short.
            ItemValueCollection valueCollection = new ItemValueCollection();
            valueCollection.Add(new ItemValue("high_power_timeout", 600));
            valueCollection.Add(new ItemValue("Pressure_simulate_control_code", 1));
            valueCollection.Add(new ItemValue("pressure_value", pressUserValue));
            valueCollection.Add(new ItemValue("pressure_LS", pressLsUserValue));
            valueCollection.Add(new ItemValue("pressure_PDQ", pressPDQ));
            Controller.WriteAsync(new OperationContext(), valueCollection, (writeResponse) =>
            {
                // A reply with no per-item results runs the AbortPressureSimulation abort method
                // and never calls callback.
                if (writeResponse == null || writeResponse.ResultCollection == null)
                {
                    _Log.Error("PressurePDQStatus :: OnNext : writeResponse or writeResponse.ResultCollection is Null.");
                    Wizard.ProcessAbortMethod("AbortPressureSimulation", true, (abortCallback) => { });
                    return;
                }
                // An error status equal to 8 is let through like a success. Any other error leaves
                // only Cancel and logs the code. The response goes to
                // LoadAbortOrErrorPageAfterWriteFail with the OperationCancelled and ErrorPage
                // names and the callback.
                if (StatusCode.IsError(writeResponse.Status) && writeResponse.Status != 8u)
                {
                    Wizard.SetActionButtonState(MethodPageButtonState.Cancel);
                    _Log.Error(string.Format("PressurePDQStatus :: OnNext : Write is Failed, Write Response status code {0}", writeResponse.Status.Code));
                    Wizard.LoadAbortOrErrorPageAfterWriteFail(writeResponse, string.Empty, "OperationCancelled", "ErrorPage", callback);
                    return;
                }
                // All queued pages are removed first, so PressureSimulationStatusPage is the only
                // next page when callback runs.
                Wizard.RemoveAllPages();
                Wizard.AddMethodPage("PressureSimulationStatusPage");
                callback();
                return;
            });
        }

        #endregion

        #region Private Method

        /// <summary>
        /// Used to set the check a radio button.
        /// </summary>
        /// <param name="name">The name of the radio button.</param>
        /// <param name="status">The status of the radio button.</param>
        private void CheckRadioButton(string name, bool status)
        {
            // A missing control, or one that is not a RadioButton, is skipped without logging.
            IControl control = Controller.GetControl(name);
            if (control != null)
            {
                RadioButton radioButton = control as RadioButton;
                if (radioButton != null)
                {
                    radioButton.SetDataItemChecked(status);
                }
            }
        }

        /// <summary>
        /// Used to hide or show the control
        /// </summary>
        /// <param name="name">The name of the control.</param>
        /// <param name="status">The Visible property of the control.</param>
        private void HideOrShowControl(string name, bool status)
        {
            // A missing control, or one that is not a StackLayout, is skipped without logging.
            IControl control = Controller.GetControl(name);
            if (control != null)
            {
                StackLayout staticLayout = control as StackLayout;
                if (staticLayout != null)
                {
                    staticLayout.Visible = status;
                }
            }
        }

        #endregion
    }
}
