/*
 * Displays the drilled supply-voltage PDQ status as one of four radio buttons and, on Next, writes
 * the whole supply-voltage simulation to the device. Enter reads the ItemValueResult stored under
 * "drilledSupplyPdq" by SupplyVoltageValueSimulation.Enter, and a "supplyManualFixed" object set
 * to "1" forces the ManualFixed choice. OnNext combines the chosen PDQ code with the voltage
 * stored under "supplVoltageUserValue" and the limit status stored under
 * "supplVoltageLsUserValue", so the value page and the limit-status page must have run their
 * OnNext first. After a successful write the wizard's pages are replaced by the simulation status
 * page.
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

    /// <summary>
    /// class for SupplyVoltagePDQStatus
    /// </summary>
    public class SupplyVoltagePDQStatus : MethodPage
    {
        #region Constructor

        /// <summary>
        /// Initializes an instance of SupplyVoltagePDQStatus page
        /// </summary>
        /// <param name="logger">logger to log the information</param>
        public SupplyVoltagePDQStatus(ILogger Logger)
            : base(Logger)
        {
        }

        #endregion Constructor

        /// <summary>
        /// SupplyVoltagePDQStatus :- Device Enter Method Triggered
        /// </summary>
        public override void Enter()
        {
            // With no controller Enter only logs and returns, without aborting.
            if (Controller == null)
            {
                _Log.Error("SupplyVoltagePDQStatus :: Enter : Controller is Null.");
                return;
            }

            // Buttons are cleared before the stored status is checked, so they are also cleared
            // when the page aborts; a code outside 0 to 3 leaves all four unchecked.
            CheckRadioButton("Bad", false);
            CheckRadioButton("PoorAccuracy", false);
            CheckRadioButton("ManualFixed", false);
            CheckRadioButton("Good", false);

            // Receive Supply Voltage PDQ Status from the object
            ItemValueResult itemValueresult = this.Controller.GetObject("drilledSupplyPdq") as ItemValueResult;
            if (itemValueresult == null || itemValueresult.Value == null)
            {
                _Log.Error("SupplyVoltagePDQStatus :: Enter : itemValueresult or itemValueresult.Value is Null.");
                Wizard.ProcessAbortMethod("AbortSupplyVoltageSimulation", true, abortCallback =>
                {
                    return;
                });
                return;
            }

            int drilledPdqStatus;

            // Parsed from the string form of the stored value; text that is not a whole number
            // aborts the simulation.
            if (!int.TryParse(itemValueresult.Value.ToString(), out drilledPdqStatus))
            {
                _Log.Error(string.Format("SupplyVoltagePDQStatus :: Enter : Failed to convert Drilled PDQ Status value {0} ", itemValueresult.Value));
                Wizard.ProcessAbortMethods(abortmethodcallback =>
                {
                    return;
                });
                return;
            }

            // When "supplyManualFixed" reads "1", the shown status is forced to 2 whatever the
            // device reported, and the object is reset to null so the override applies to this one
            // entry only.
            object supplyManualFixed = this.Controller.GetObject("supplyManualFixed");

            if (supplyManualFixed != null)
            {
                if (supplyManualFixed.ToString() == "1")
                {
                    drilledPdqStatus = 2;
                    this.Controller.SetObject("supplyManualFixed", null);
                }
            }

            int pdqValue = drilledPdqStatus;
            // Example: device PDQ 3 with no override checks Good; the same 3 with
            // "supplyManualFixed" set to "1" checks ManualFixed instead.
            switch (pdqValue)
            {
                case 0:
                    if (drilledPdqStatus.ToString() == "0")
                    {
                        CheckRadioButton("Bad", true);
                    }
                    break;
                case 1:
                    if (drilledPdqStatus.ToString() == "1")
                    {
                        CheckRadioButton("PoorAccuracy", true);
                    }
                    break;
                case 2:
                    if (drilledPdqStatus.ToString() == "2")
                    {
                        CheckRadioButton("ManualFixed", true);
                    }
                    break;
                case 3:
                    if (drilledPdqStatus.ToString() == "3")
                    {
                        CheckRadioButton("Good", true);
                    }
                    break;
            }
            // Next and Cancel are offered only once a status has been shown.
            Wizard.SetActionButtonState(MethodPageButtonState.NextCancel);
            Wizard.IsWidgetEnabled = true;
        }

        /// <summary>
        /// OnNext()
        /// </summary>
        /// <param name="callback">callback is function pointer</param>
        public override void OnNext(LoadNextCallback callback)
        {
            if (Controller == null)
            {
                _Log.Error("SupplyVoltagePDQStatus :: OnNext : Controller is Null.");
                return;
            }

            // The PDQ choice panel is hidden, the apply panel shown and the buttons switched to
            // NextCancelVisibility before any value is gathered, checked or written.
            this.HideOrShowControl("PDQStatus", false);
            this.HideOrShowControl("SimulationApply", true);
            Wizard.SetActionButtonState(MethodPageButtonState.NextCancelVisibility);

            // Receive Simulated PDQ Status from the User.
            short pdqstatusSimulated = 0;
            // The code starts at 0 (Bad), so Bad is written if no button reads "True"; unlike the
            // limit-status page there is no -1 marker. Buttons are tested in order and the last
            // one reading "True" wins, and the code is a short, so supply_voltage_PDQ is written
            // as a short.
            DataItem pdqstatusinit = null;
            pdqstatusinit = this.Controller.GetItem("Bad") as DataItem;
            if (pdqstatusinit != null && pdqstatusinit.UserValue != null
                && pdqstatusinit.UserValue.ToString() == "True")
            {
                pdqstatusSimulated = 0;
            }

            pdqstatusinit = this.Controller.GetItem("PoorAccuracy") as DataItem;
            if (pdqstatusinit != null && pdqstatusinit.UserValue != null
                && pdqstatusinit.UserValue.ToString() == "True")
            {
                pdqstatusSimulated = 1;
            }

            pdqstatusinit = this.Controller.GetItem("ManualFixed") as DataItem;
            if (pdqstatusinit != null && pdqstatusinit.UserValue != null
                && pdqstatusinit.UserValue.ToString() == "True")
            {
                pdqstatusSimulated = 2;
            }

            pdqstatusinit = this.Controller.GetItem("Good") as DataItem;
            if (pdqstatusinit != null && pdqstatusinit.UserValue != null
                && pdqstatusinit.UserValue.ToString() == "True")
            {
                pdqstatusSimulated = 3;
            }

            // Receive Supply Voltage Value from the object
            object supplyVoltageValue = this.Controller.GetObject("supplVoltageUserValue");
            // This value is stored by SupplyVoltageValueSimulation.OnNext; without it the
            // simulation aborts before anything is written.
            if (supplyVoltageValue == null)
            {
                _Log.Error("SupplyVoltagePDQStatus :: OnNext : Failed to get the object Supply Voltage User Value");
                Wizard.ProcessAbortMethods(abortmethodcallback =>
                {
                    return;
                });
                return;
            }

            // Receive Supply Voltage Limit status from the object
            object supplyVoltageLimitStatus = this.Controller.GetObject("supplVoltageLsUserValue");
            // This code is stored by SupplyVoltageLimitStatus.OnNext; only null is rejected, so a
            // stored -1 still goes on to the write.
            if (supplyVoltageLimitStatus == null)
            {
                _Log.Error("SupplyVoltagePDQStatus :: OnNext : Failed to get the object Supply Voltage Limit Status Value");
                Wizard.ProcessAbortMethods(abortmethodcallback =>
                {
                    return;
                });
                return;
            }

            #region Write Commands
            // Input stays locked while the write is pending; neither branch of the callback below
            // turns it back on.
            Wizard.IsWidgetEnabled = false;

            // Command 1 - AddValue
            ItemValueCollection writeItems = new ItemValueCollection();
            // All five items go out in one write: a high-power timeout of 600, simulate control
            // code 1, then the stored voltage, the limit status and the PDQ code.
            writeItems.Add(new ItemValue("high_power_timeout", 600));
            writeItems.Add(new ItemValue("supply_voltage_simulate_control_code", 1));
            writeItems.Add(new ItemValue("supply_voltage_value", supplyVoltageValue));
            writeItems.Add(new ItemValue("supply_voltage_LS", supplyVoltageLimitStatus));
            writeItems.Add(new ItemValue("supply_voltage_PDQ", pdqstatusSimulated));

            // The response is handled in this callback, so OnNext returns before the write
            // completes and callback runs only from inside it.
            Controller.WriteAsync(new OperationContext(), writeItems, new DeviceWriteCallback(writeResponse =>
            {
                // A missing response or result collection aborts the simulation by name instead of
                // showing the error page.
                if (writeResponse == null || writeResponse.ResultCollection == null)
                {
                    this._Log.Error("SupplyVoltagePDQStatus :: OnNext : writeResponse or writeResponse.ResultCollection is Null.");
                    Wizard.ProcessAbortMethod("AbortSupplyVoltageSimulation", true, abortCallback =>
                    {
                        return;
                    });
                    return;
                }

                // Any error status except 8 restores Next and Cancel and loads the abort or error
                // page, which receives callback; a status of 8 falls through to the success path.
                if (StatusCode.IsError(writeResponse.Status) && writeResponse.Status != 8u)
                {
                    Wizard.SetActionButtonState(MethodPageButtonState.NextCancel);
                    _Log.Error(string.Format("SupplyVoltagePDQStatus :: OnNext : Write is Failed, Write Response status code {0}", writeResponse.Status.Code));
                    Wizard.LoadAbortOrErrorPageAfterWriteFail(writeResponse, string.Empty, "OperationCancelled", "ErrorPage", callback);
                    return;
                }

                // Every queued page is removed and only the simulation status page is added, so
                // callback moves straight to it.
                Wizard.RemoveAllPages();
                Wizard.AddMethodPage("SupplyVoltageSimulationStatusPage");
                callback();
            }));
            #endregion Write Commands
        }

        /// <summary>
        /// Check Radio Button
        /// </summary>
        /// <param name="name">name is object name</param>
        /// <param name="status">Status is true or false</param>
        private void CheckRadioButton(string name, bool status)
        {
            // Does nothing when the named control is missing or not a RadioButton; the state is
            // set through the button's data item.
            IControl valueSet = this.Controller.GetControl(name);
            if (valueSet != null)
            {
                RadioButton rdbValue = valueSet as RadioButton;
                if (rdbValue != null)
                {
                    rdbValue.SetDataItemChecked(status);
                }
            }
        }
        /// <summary>
        /// Hide And ShowControl
        /// </summary>
        /// <param name="name">Control Name</param>
        /// <param name="status">Visible</param>
        private void HideOrShowControl(string name, bool status)
        {
            // Only a StackLayout control is shown or hidden; any other or missing control is left
            // as it is.
            IControl RecommendationPanel = this.Controller.GetControl(name);
            if (RecommendationPanel != null)
            {
                StackLayout stack = RecommendationPanel as StackLayout;
                if (stack != null)
                {
                    stack.Visible = status;
                }
            }
        }
    }
}
