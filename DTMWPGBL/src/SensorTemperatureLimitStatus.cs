/*
 * Shows a stored limit status as four radio buttons and saves the user's choice back as a number.
 * Enter reads the drilledtempLs object, which SensorTemperatureValueSimulation sets in the
 * controller as an ItemValueResult. It clears all four buttons, parses the value and checks the
 * button for 0 NotLimited, 1 LowLimited, 2 HighLimited or 3 Constant. OnNext maps the buttons'
 * bound items back to that number and stores it as temperatureLsUserValue for the following pages.
 */
namespace DTMWPGBL
{
	using SOLRELIO.Common;
	using SOLRELIO.Configuration;
    using SOLRELIO.Client;
	using SOLRELIO.Controls;
	using SOLRELIO.Util;
	using SOLRELIO.UI;
	using SOLRELIO.Data;

    /// <summary>
    /// This method page allows the user to simulate the drilled sensor temperature Limits
    /// </summary>
    public class SensorTemperatureLimitStatus : MethodPage
    {
        #region "Constructor"
        /// <summary>
        /// Initializes a new instance of the <see cref="SensorTemperatureLimitStatus" /> class.
        /// </summary>        
        /// <param name="Logger">ILogger instance to be used for logging internal events.</param>
        public SensorTemperatureLimitStatus(ILogger Logger)
            : base(Logger)
        {
        }
        #endregion
        /// <summary>
        /// This is called when the method page is displayed.
        /// It checks the radio button that matches the stored limit status.
        /// </summary>     
        public override void Enter()
        {
            if (Controller == null)
            {
                _Log.Error("SensorTemperatureLimitStatus :: Enter : Controlleris Null.", LogType.FileAndDisplay);
                return;
            }

            // The as cast yields null if the stored object is missing or is not an
            // ItemValueResult; either case aborts through AbortSensorTemperatureSimulation.
            ItemValueResult itemvalueresult = Controller.GetObject("drilledtempLs") as ItemValueResult;
            if(itemvalueresult == null || itemvalueresult.Value == null)
            {
                _Log.Error("SensorTemperatureLimitStatus :: Enter : itemValueresult or itemValueresult.Value is Null.", LogType.FileAndDisplay);
                Wizard.ProcessAbortMethod("AbortSensorTemperatureSimulation", true, delegate(bool abortCallback) { });
                return;
            }

            // All four buttons are cleared first, so at most the one matching the current value
            // ends up checked.
            CheckRadioButton("NotLimited", false);
            CheckRadioButton("LowLimited", false);
            CheckRadioButton("HighLimited", false);
            CheckRadioButton("Constant", false); 

            int limitstatusvalue;
            // The value is turned into text and parsed with int.TryParse, so a stored 2 or "2"
            // gives 2, while "2.0" fails and calls ProcessAbortMethods.
            if (!int.TryParse(itemvalueresult.Value.ToString(), out limitstatusvalue))
            {
                _Log.Error(string.Format("SensorTemperatureLimitStatus :: Enter : Failed to convert  Drilled Limit Status value {0} ", itemvalueresult.Value), LogType.FileAndLog);
                Wizard.ProcessAbortMethods(delegate(bool abortmethodcallback) { });
                return;
            }
            int limitstatus = limitstatusvalue;
            // A value outside 0 to 3 matches no case and leaves every button unchecked, but Next
            // is still enabled below.
            switch (limitstatus)
            {
                case 0:
                    if (limitstatusvalue.ToString() == "0")
                    {
                        CheckRadioButton("NotLimited", true);
                    }
                    break;
                case 1:
                    if (limitstatusvalue.ToString() == "1")
                    {
                        CheckRadioButton("LowLimited", true);
                    }
                    break;
                case 2:
                    if (limitstatusvalue.ToString() == "2")
                    {
                        CheckRadioButton("HighLimited", true);
                    }
                    break;
                case 3:
                    if (limitstatusvalue.ToString() == "3")
                    {
                        CheckRadioButton("Constant", true);
                    }
                    break;
            }
                       
            // Next and the widget are enabled only after the value has parsed.
            Wizard.SetActionButtonState(MethodPageButtonState.NextEnabled);
            Wizard.IsWidgetEnabled = true;              
        }

        /// <summary>
        /// This is called when the Next button is clicked.
        /// It stores the selected limit status for the following pages.
        /// </summary>
        /// <param name="callback">The callback that will advance to next page</param>
        public override void OnNext(LoadNextCallback callback)
        {
            if (Controller == null)
            {
                _Log.Error("SensorTemperatureLimitStatus :: OnNext : Controller is Null.", LogType.FileAndDisplay);
                return;
            }

            // limitvalue stays -1 and is stored as -1 when no button's bound item reads "True".
            int limitvalue=-1;
            DataItem dataitem = null;

            // Items are checked in order 0 to 3 and each match overwrites limitvalue, so if
            // several read "True", the last one wins, for example Constant gives 3.
            dataitem = Controller.GetItem("NotLimited") as DataItem;
            // The test compares against the exact text "True", which is what a boolean true gives
            // from ToString.
            if (dataitem != null && dataitem.UserValue != null && dataitem.UserValue.ToString() == "True")
            {
                limitvalue = 0;
            }
            dataitem = Controller.GetItem("LowLimited") as DataItem;
            if (dataitem != null && dataitem.UserValue != null && dataitem.UserValue.ToString() == "True")
            { 
                limitvalue = 1; 
            }           
            dataitem = Controller.GetItem("HighLimited") as DataItem;
            if (dataitem != null && dataitem.UserValue != null && dataitem.UserValue.ToString() == "True")
            {
               limitvalue = 2;
            }           
            dataitem = Controller.GetItem("Constant") as DataItem;
            if (dataitem != null && dataitem.UserValue != null && dataitem.UserValue.ToString() == "True")
            {
               limitvalue = 3;
            } 

            // Hot items are cleared before the choice is stored, and then the callback advances
            // with temperatureLsUserValue set.
            Controller.ClearAllHotItems();
            Controller.SetObject("temperatureLsUserValue",limitvalue);
            callback.Invoke();
        }

        /// <summary>
        /// Set the Radio Button initial state
        /// </summary>
        private void CheckRadioButton(string name, bool status)
        {
            IControl control1 = Controller.GetControl(name);
            if (control1 != null)
            {
                RadioButton rdbtn1 = control1 as RadioButton;
                if(rdbtn1 != null)
                rdbtn1.SetDataItemChecked(status);
            }
        }

     }
}
