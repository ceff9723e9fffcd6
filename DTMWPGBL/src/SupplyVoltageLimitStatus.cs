/*
 * Shows the drilled supply-voltage limit status as one checked radio button out of four, and on
 * Next turns the user's choice back into a number for the later device write. Enter reads the
 * ItemValueResult that SupplyVoltageValueSimulation.Enter stored under "drilledSupplyLs", so that
 * page's read must have finished first. Codes map 0 to NotLimited, 1 to LowLimited, 2 to
 * HighLimited and 3 to Constant, and OnNext applies the same mapping in reverse. OnNext stores the
 * chosen code under "supplVoltageLsUserValue", where SupplyVoltagePDQStatus.OnNext picks it up and
 * writes it as supply_voltage_LS.
 */
namespace DTMWPGBL
{
    using SOLRELIO.Controls;
        using SOLRELIO.UI;
    using SOLRELIO.Data;
    using SOLRELIO.Util;

    /// <summary>
    /// class for  SupplyVoltageLimitStatus
    /// </summary>
    public class SupplyVoltageLimitStatus : MethodPage
    {
        #region Constructor

        /// <summary>
        /// Initializes an instance of SupplyVoltageLimitStatus page
        /// </summary>
        /// <param name="logger">logger to log the information</param>
        public SupplyVoltageLimitStatus(ILogger Logger)
            : base(Logger)
        {
        }

        #endregion Constructor

        /// <summary>
        /// Enter()
        /// </summary>
        public override void Enter()
        {
            // Without a controller nothing can be read or shown, so Enter only logs and returns;
            // it does not abort the simulation.
            if (Controller == null)
            {
                this._Log.Error("PressureLimitStatus :: Enter : Controlleris Null.");
                return;
            }

            // Receive Supply Voltage Limit status from the object
            ItemValueResult itemValueresult = this.Controller.GetObject("drilledSupplyLs") as ItemValueResult;
            // A missing status aborts the simulation through the abort method registered by name
            // in SupplyVoltageValueSimulation.Enter; the empty callback means nothing else runs
            // after the abort.
            if (itemValueresult == null || itemValueresult.Value == null)
            {
                _Log.Error("PressureLimitStatus :: Enter : itemValueresult or itemValueresult.Value is Null.");
                Wizard.ProcessAbortMethod("AbortSupplyVoltageSimulation", true, abortCallback =>
                {
                    return;
                });
                return;
            }
            // All four buttons are cleared first, so at most one is checked after the switch, and
            // none is checked when the code is outside 0 to 3.
            CheckRadioButton("NotLimited", false);
            CheckRadioButton("LowLimited", false);
            CheckRadioButton("HighLimited", false);
            CheckRadioButton("Constant", false);

            int drilledLimitStatus;
            // The value is parsed from its string form, so a boxed int, a short or the text "2"
            // are all accepted; text such as "2.0" fails and aborts.
            if (!int.TryParse(itemValueresult.Value.ToString(), out drilledLimitStatus))
            {
                _Log.Error(string.Format("PressureLimitStatus :: Enter : Failed to convert  Drilled Limit Status value {0} ", itemValueresult.Value));
                Wizard.ProcessAbortMethods(abortmethodcallback =>
                {
                    return;
                });
                return;
            }
            int lsValue = drilledLimitStatus;
            // Example: a device value of 2 parses to 2 and checks HighLimited only; a value of 5
            // matches no case and leaves all four buttons cleared.
            switch (lsValue)
            {
                case 0:
                    if (drilledLimitStatus.ToString() == "0")
                    {
                        CheckRadioButton("NotLimited", true);
                    }
                    break;
                case 1:
                    if (drilledLimitStatus.ToString() == "1")
                    {
                        CheckRadioButton("LowLimited", true);
                    }
                    break;
                case 2:
                    if (drilledLimitStatus.ToString() == "2")
                    {
                        CheckRadioButton("HighLimited", true);
                    }
                    break;
                case 3:
                    if (drilledLimitStatus.ToString() == "3")
                    {
                        CheckRadioButton("Constant", true);
                    }
                    break;
            }

            // Next and Cancel are offered only after the status is shown.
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
                _Log.Error("SupplyVoltageLimitStatus :: OnNext : Controller is Null.");
                return;
            }

            // -1 is stored if no button reads "True"; it passes the null check in
            // SupplyVoltagePDQStatus.OnNext and is written as the limit status.
            int limitedStatussimulated = -1;
            DataItem simulatedLimitedStatus = null;

            // Receive Simulated Limit Status from the User.
            simulatedLimitedStatus = this.Controller.GetItem("NotLimited") as DataItem;
            // Buttons are tested in the order NotLimited, LowLimited, HighLimited, Constant and
            // each match overwrites the code, so if several read "True" the last of them wins.
            if (simulatedLimitedStatus != null && simulatedLimitedStatus.UserValue != null
                && simulatedLimitedStatus.UserValue.ToString() == "True")
            {
                limitedStatussimulated = 0;
            }

            simulatedLimitedStatus = this.Controller.GetItem("LowLimited") as DataItem;
            if (simulatedLimitedStatus != null && simulatedLimitedStatus.UserValue != null
                && simulatedLimitedStatus.UserValue.ToString() == "True")
            {
                limitedStatussimulated = 1;
            }

            simulatedLimitedStatus = this.Controller.GetItem("HighLimited") as DataItem;
            if (simulatedLimitedStatus != null && simulatedLimitedStatus.UserValue != null
                 && simulatedLimitedStatus.UserValue.ToString() == "True")
            {
                limitedStatussimulated = 2;
            }

            simulatedLimitedStatus = this.Controller.GetItem("Constant") as DataItem;
            if (simulatedLimitedStatus != null && simulatedLimitedStatus.UserValue != null
                 && simulatedLimitedStatus.UserValue.ToString() == "True")
            {
                limitedStatussimulated = 3;
            }
            // Hot flags are cleared only after every button's user value has been read into the
            // local code.
            Controller.ClearAllHotItems();

            // Set the value Supply Voltage limit status to object
            Controller.SetObject("supplVoltageLsUserValue", limitedStatussimulated);

            // The wizard advances only after the code is stored, so the next page can read it.
            callback();
        }

        /// <summary>
        /// Check Radio Button
        /// </summary>
        /// <param name="name">name is object name</param>
        /// <param name="status">Status is true or false</param>
        private void CheckRadioButton(string name, bool status)
        {
            // Looks the control up by name and does nothing when it is missing or not a
            // RadioButton; the checked state is set through the button's data item.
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
    }
}
