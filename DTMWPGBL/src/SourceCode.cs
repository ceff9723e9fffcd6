namespace DTMWPGBL
{
    #region SupplyVoltageSimulationStatus.cs
    using System;
    using System.Linq;
    using System.Text;
    using SOLRELIO.Client;
    using SOLRELIO.Common;
    using SOLRELIO.Controls;
    using SOLRELIO.Data;
    using SOLRELIO.Delegates;
    using SOLRELIO.UI;
    using SOLRELIO.Util;
    /// <summary>
    /// This is Supply voltage simulation status Method class 
    /// It will load the status of the Simulation from the device
    /// </summary>
    public class SupplyVoltageSimulationStatus : MethodPage
    {
        #region Constructors

        /// <summary>
        /// This is the constructor for the SupplyVoltageSimulationStatus class.
        /// </summary>
        /// <param name="Logger">object for ILogger.</param>
        public SupplyVoltageSimulationStatus(ILogger Logger)
            : base(Logger)
        {
        }
        #endregion
        
        #region Methods
        /// <summary>
        /// This is the Enter method for the SupplyVoltageSimulationStatus class.
        /// This will be loaded when the Display is loaded.
        /// Here we will disable te Next and Cancel button until the Hardware completes the operation
        /// </summary>
        public override void Enter()
        {
            // Disabling first and then resetting keeps Next and Cancel unusable until the read
            // callback below re-enables them.
            Wizard.SetActionButtonState(MethodPageButtonState.Disabled);
            Wizard.SetActionButtonState(MethodPageButtonState.Reset);
            ItemCollection itemCollection = new ItemCollection();
            itemCollection.Add(new Item("drilled_supply_voltage_value"));
            itemCollection.Add(new Item("drilled_supply_voltage_units"));
            itemCollection.Add(new Item("drilled_supply_voltage_PDQ"));
            itemCollection.Add(new Item("drilled_supply_voltage_LS"));
            // Everything below runs in the read callback, so the page stays inert until the device
            // answers or an abort is raised.
            Controller.ReadAsync(new OperationContext(), itemCollection, readresponse =>
            {
                // A missing response or result list means no status can be shown, so the named
                // abort method is run instead of leaving the page blank.
                if (readresponse == null || readresponse.ResultCollection == null)
                {
                    _Log.Error("SupplyVoltageSimulationStatus :: Enter : readresponse or readresponse.ResultCollection is Null.", LogType.FileOnly);
                    //// Go to Abort Method.
                    Wizard.ProcessAbortMethod("AbortSupplyVoltageSimulation", true, abortCallback => { });
                    return;
                }

                // A read that reports an error status only keeps the buttons disabled and logs;
                // unlike the null cases it does not start the abort method.
                if (StatusCode.IsError(readresponse.Status))
                {
                    Wizard.SetActionButtonState(MethodPageButtonState.Disabled);
                    _Log.Error(string.Format("SupplyVoltageSimulationStatus :: Enter : Read is Failed, Read Response status code {0}", readresponse.Status.Code), LogType.FileOnly);
                    return;
                }

                // Results are matched by item name, so the order in which the four items were
                // requested does not matter.
                ItemValueResult supplyValueResult = readresponse.ResultCollection.Where(RC => RC.Name == "drilled_supply_voltage_value").FirstOrDefault();
                if (supplyValueResult == null || supplyValueResult.Value == null)
                {
                    _Log.Error("SupplyVoltageSimulationStatus :: Enter : supplyValueResult or supplyValueResult.Value is Null.", LogType.FileOnly);
                    //// Go to Abort Method.
                    Wizard.ProcessAbortMethod("AbortSupplyVoltageSimulation", true, abortCallback => { });
                    return;
                }

                ItemValueResult supplyUnitsResult = readresponse.ResultCollection.Where(RC => RC.Name == "drilled_supply_voltage_units").FirstOrDefault();
                if (supplyUnitsResult == null || supplyUnitsResult.Value == null)
                {
                    _Log.Error("SupplyVoltageSimulationStatus :: Enter : supplyUnitsResult or supplyUnitsResult.Value is Null.", LogType.FileOnly);
                    //// Go to Abort Method.
                    Wizard.ProcessAbortMethod("AbortSupplyVoltageSimulation", true, abortCallback => { });
                    return;
                }

                if (Controller == null)
                {
                    _Log.Error("SupplyVoltageSimulationStatus :: Enter : Controller is Null.", LogType.FileOnly);
                    return;
                }

                // The raw units value is turned into an enum label for this item and then into
                // resource text; an empty result makes the page abort all registered abort
                // methods.
                string supplyUnitEnum = Controller.ResourceProvider.GetString(Controller.Device.FDADeviceConfiguration.GetEnumLabel(supplyUnitsResult.Name, supplyUnitsResult.Value.ToString()));
                if (string.IsNullOrEmpty(supplyUnitEnum))
                {
                    _Log.Error("SupplyVoltageSimulationStatus :: Enter : enumText string is Null.", LogType.FileOnly);
                    //// Essential Information is lost, So Go to Abort Method.
                    Wizard.ProcessAbortMethods(abortmethodcallback => { });
                    return;
                }

                ItemValueResult supplyLsResult = readresponse.ResultCollection.Where(RC => RC.Name == "drilled_supply_voltage_LS").FirstOrDefault();
                if (supplyLsResult == null || supplyLsResult.Value == null)
                {
                    _Log.Error("SupplyVoltageSimulationStatus :: Enter : supplyLsResult or supplyLsResult.Value is Null.", LogType.FileOnly);
                    //// Go to Abort Method.
                    Wizard.ProcessAbortMethod("AbortSupplyVoltageSimulation", true, abortCallback => { });
                    return;
                }

                // The LS value goes through the same label and resource lookup as the units.
                string lsEnumText = Controller.ResourceProvider.GetString(Controller.Device.FDADeviceConfiguration.GetEnumLabel(supplyLsResult.Name, supplyLsResult.Value.ToString()));
                if (string.IsNullOrEmpty(lsEnumText))
                {
                    _Log.Error("SupplyVoltageSimulationStatus :: Enter : lsEnumText string is Null.", LogType.FileOnly);
                    //// Essential Information is lost, So Go to Abort Method.
                    Wizard.ProcessAbortMethods(abortmethodcallback => { });
                    return;
                }

                ItemValueResult supplyPdqResult = readresponse.ResultCollection.Where(RC => RC.Name == "drilled_supply_voltage_PDQ").FirstOrDefault();
                if (supplyPdqResult == null || supplyPdqResult.Value == null)
                {
                    _Log.Error("SupplyVoltageSimulationStatus :: Enter : supplyPdqResult or supplyPdqResult.Value is Null.", LogType.FileOnly);
                    //// Go to Abort Method.
                    Wizard.ProcessAbortMethod("AbortSupplyVoltageSimulation", true, abortCallback => { });
                    return;
                }

                // The PDQ value goes through the same label and resource lookup as the units.
                string pdqEnumText = Controller.ResourceProvider.GetString(Controller.Device.FDADeviceConfiguration.GetEnumLabel(supplyPdqResult.Name, supplyPdqResult.Value.ToString()));
                if (string.IsNullOrEmpty(pdqEnumText))
                {
                    _Log.Error("SupplyVoltageSimulationStatus :: Enter : pdqEnumText string is Null.", LogType.FileOnly);
                    //// Essential Information is lost, So Go to Abort Method.
                    Wizard.ProcessAbortMethods(abortmethodcallback => { });
                    return;
                }

                // The 0.00 format takes effect only when Value holds a numeric type; a string
                // value is inserted as it is. For example, a double of 24.5 becomes "Value fixed
                // at 24.50" followed by the units, PDQ and LS texts.
                string simulationStatus = string.Format("Value fixed at {0:0.00} {1}  {2} {3}", supplyValueResult.Value, supplyUnitEnum, pdqEnumText, lsEnumText);
                if (string.IsNullOrEmpty(simulationStatus))
                {
                    _Log.Error("SupplyVoltageSimulationStatus :: Enter : simulationStatus string is Null.", LogType.FileOnly);
                    //// Essential Information is lost, So Go to Abort Method.
                    Wizard.ProcessAbortMethods(abortmethodcallback => { });
                    return;
                }

                if (Controller == null)
                {
                    _Log.Error("SupplyVoltageSimulationStatus :: OnNext : Controller is Null.", LogType.FileOnly);
                    return;
                }

                // The status text is shown through a StaticTextBlock registered under this name;
                // any other control type aborts because the status could not be displayed.
                IControl staticControl = Controller.GetControl("SimulationStatusText");
                if (staticControl == null)
                {
                    _Log.Error("SupplyVoltageSimulationStatus :: OnNext : staticControl is Null.", LogType.FileOnly);
                    //// Essential Information is lost, So Go to Abort Method.
                    Wizard.ProcessAbortMethods(abortmethodcallback => { });
                    return;
                }

                StaticTextBlock staticText = staticControl as StaticTextBlock;
                if (staticText == null)
                {
                    _Log.Error("SupplyVoltageSimulationStatus :: OnNext : staticText is Null.", LogType.FileOnly);
                    //// Essential Information is lost, So Go to Abort Method.
                    Wizard.ProcessAbortMethods(abortmethodcallback => { });
                    return;
                }

                staticText.txtStaticText.Text = simulationStatus;
                // The apply section is hidden and the status section shown only after the text is
                // set, so the user never sees an empty status.
                this.HideOrShowControl("SimulationApply", false);
                this.HideOrShowControl("SimulationStatus", true);
                Wizard.IsWidgetEnabled = true;
                // The buttons are enabled only on the full success path; every failure above
                // returns with them still disabled.
                Wizard.SetActionButtonState(MethodPageButtonState.Enabled);
            });
        }

        /// <summary>
        /// This is the OnNext method for the SupplyVoltageSimulationStatus class.
        /// This will be loaded when the Next button is pressed.
        /// </summary>
        /// <param name="callback">object for LoadNextCallback.</param>
        public override void OnNext(LoadNextCallback callback)
        {
            if (Controller == null)
            {
                _Log.Error("SupplyVoltageSimulationStatus :: OnNext : Controller is Null.", LogType.FileOnly);
                return;
            }

            // The "Yes" item carries the user's choice; only a UserValue whose text is exactly
            // "True" counts as yes.
            DataItem dataItem = Controller.GetItem("Yes") as DataItem;

            if (!(dataItem == null) && !(dataItem.UserValue == null) && dataItem.UserValue.ToString() == "True")
            {
                // Cached controls are cleared and the PDQ page is removed before the value page is
                // added, so the user can enter a new simulated value.
                Controller.ClearControlDictionary();
                Wizard.RemovePage("SupplyVoltagePDQPage");
                Wizard.AddMethodPage("SupplyVoltageValuePage");
            }
            else
            {
                // Any other choice, including a missing item or value, leads to ending the
                // simulation.
                Wizard.AddMethodPage("DisableSupplyVoltageSimulation");
            }

            // Navigation happens only through this callback; the early return when Controller is
            // null leaves the wizard on this page.
            callback.Invoke();
        }

        /// <summary>
        /// This is utility method to enable or disable the controls according to the requirement.
        /// </summary>
        /// <param name="name">Name of the control.</param>
        /// <param name="status">Visibility status.</param>
        private void HideOrShowControl(string name, bool status)
        {
            // Only StackLayout controls are shown or hidden; a missing name or another control
            // type is silently ignored.
            IControl control = Controller.GetControl(name);

            if (control != null)
            {
                StackLayout layout = control as StackLayout;
                if (layout != null)
                {
                    layout.Visible = status;
                }
            }
        }
        #endregion
    }
    #endregion
}

namespace DTMWPGBL
{
    #region DisableSupplyVoltageSimulation.cs
    using System;
    using System.Linq;
    using System.Text;
    using SOLRELIO.Client;
    using SOLRELIO.Common;
    using SOLRELIO.Controls;
    using SOLRELIO.Data;
    using SOLRELIO.Delegates;
    using SOLRELIO.UI;
    using SOLRELIO.Util;
    /// <summary>
    /// This is Disable supply voltage simulation Method class .
    /// It will be called when next button pressed from the SupplyVoltageSimulationStatus class
    /// It will disable the Simulation.
    /// </summary>
    public class DisableSupplyVoltageSimulation : MethodPage
    {
        #region Constructors

        /// <summary>
        /// This is the constructor for the DisableSupplyVoltageSimulation class.
        /// </summary>
        /// <param name="Logger">object for ILogger.</param>
        public DisableSupplyVoltageSimulation(ILogger Logger)
            : base(Logger)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// This is the Enter method for the DisableSupplyVoltageSimulation class.
        /// This will be loaded when the Display is loaded.
        /// Here we are disabling the Simulation.
        /// </summary>
        public override void Enter()
        {
            // The buttons stay locked while the write is in flight.
            Wizard.SetActionButtonState(MethodPageButtonState.Disabled);
            Wizard.SetActionButtonState(MethodPageButtonState.Reset);
            // Both values go in one write, so the device gets the timeout and the control code
            // together.
            ItemValueCollection itemValueCollection = new ItemValueCollection();
            itemValueCollection.Add(new ItemValue("high_power_timeout", 600));
            itemValueCollection.Add(new ItemValue("supply_voltage_simulate_control_code", 0));
            Controller.WriteAsync(new OperationContext(), itemValueCollection, writeResponse =>
            {
                if (writeResponse == null || writeResponse.ResultCollection == null)
                {
                    _Log.Error("DisableSupplyVoltageSimulation :: Enter : writeResponse or writeResponse.ResultCollection is Null.", LogType.FileOnly);
                    //// Go to Abort Method.
                    Wizard.ProcessAbortMethod("AbortSupplyVoltageSimulation", true, abortCallback => { });
                    return;
                }

                if (Controller == null)
                {
                    _Log.Error("DisableSupplyVoltageSimulation :: Enter : Controller is Null", LogType.FileOnly);
                    return;
                }

                IControl staticControl = Controller.GetControl("SimulationStatusText");
                if (StatusCode.IsError(writeResponse.Status))
                {
                    // The write status can report an error while no single item is classified
                    // "error"; in that case there is no message to show, so the abort method runs.
                    ItemResult itemValueResult = writeResponse.ResultCollection.ToList().Where(RC => ((RC != null) && (RC.StatusCode != null) && (!string.IsNullOrEmpty(RC.StatusCode.Classification))) && (RC.StatusCode.Classification.ToLower().Equals("error"))).FirstOrDefault();
                    if (itemValueResult == null)
                    {
                        _Log.Error("DisableSupplyVoltageSimulation :: Enter : itemValueResult is Null.", LogType.FileOnly);
                        //// Go to Abort Method.
                        Wizard.ProcessAbortMethod("AbortSupplyVoltageSimulation", true, abortCallback => { });
                        return;
                    }

                    string message = string.Empty;
                    // The first item classified "error" that has a non-empty message supplies the
                    // text; null items and items without messages are only logged.
                    foreach (ItemResult itemResult in writeResponse.ResultCollection)
                    {
                        if (itemResult == null)
                        {
                            _Log.Error("DisableSupplyVoltageSimulation :: Enter : Item result is null.", LogType.FileOnly);
                        }
                        else if (string.IsNullOrEmpty(itemResult.StatusCode.Message))
                        {
                            _Log.Error(string.Format("DisableSupplyVoltageSimulation :: Enter : {0} status message is empty.", itemResult.Name), LogType.FileOnly);
                        }
                        else
                        {
                            string classification = itemResult.StatusCode.Classification;
                            if (classification.ToLower().Equals("error"))
                            {
                                if (Controller ==  null && Controller.ResourceProvider ==  null)
                                {
                                    break;
                                }

                                message = Controller.ResourceProvider.GetString(itemResult.StatusCode.Message);
                                break;
                            }
                        }  
                    }

                    if (staticControl == null)
                    {
                        _Log.Error("DisableSupplyVoltageSimulation :: Enter : Controller is Null", LogType.FileOnly);
                        return;
                    }

                    StaticTextBlock staticText = staticControl as StaticTextBlock;

                    // The failure text is shown only when a message was found. Setting
                    // "badResponse" is what makes MethodComplete later report the method as
                    // cancelled.
                    if (staticText != null && !string.IsNullOrEmpty(message))
                    {
                        staticText.SetLabelText(message);
                        Controller.SetObject("badResponse", 1);
                    }

                    // After a failed write the buttons are re-enabled so the user can move on to
                    // the completion page.
                    Wizard.SetActionButtonState(MethodPageButtonState.Enabled);
                    return;
                }

                // On success the page shows the return-to-normal text from resources instead of a
                // device message.
                string simulationMessage = Controller.ResourceProvider.GetString("simulate_variable_return_normal_text");
                if (staticControl == null)
                {
                    _Log.Error("DisableSupplyVoltageSimulation :: Enter : Controller is Null", LogType.FileOnly);
                    return;
                }

                StaticTextBlock statusText = staticControl as StaticTextBlock;

                if (statusText != null && !string.IsNullOrEmpty(simulationMessage))
                {
                    statusText.SetLabelText(simulationMessage);
                }

                // Enabling and then resetting matches the end state the abort page sets on entry.
                Wizard.SetActionButtonState(MethodPageButtonState.Enabled);
                Wizard.SetActionButtonState(MethodPageButtonState.Reset);
            });
        }
        #endregion
    }
    #endregion
}

namespace DTMWPGBL
{
    #region AbortSupplyVoltageSimulation.cs
    using System;
    using System.Linq;
    using System.Text;
    using SOLRELIO.Common;
    using SOLRELIO.Controls;
    using SOLRELIO.Data;
    using SOLRELIO.UI;
    using SOLRELIO.Util;

    /// <summary>
    /// This is Abort class
    /// This will be called when the Cancel button is pressed.
    /// </summary>
    public class AbortSupplyVoltageSimulation : MethodPage
    {
        #region Constructors
        /// <summary>
        /// This is the constructor for the Abort class.
        /// </summary>
        /// <param name="logger">Object for ILogger.</param>
        public AbortSupplyVoltageSimulation(ILogger logger)
            : base(logger)
        {
        }
        #endregion
        #region Methods
        /// <summary>
        /// This is the Enter method for the Abort class.
        /// It will enable the action buttons.
        /// </summary>
        public override void Enter()
        {
            // The abort page has no device work, so the buttons are usable at once.
            Wizard.SetActionButtonState(MethodPageButtonState.Enabled);
            Wizard.SetActionButtonState(MethodPageButtonState.Reset);
        }

        /// <summary>
        /// This is the OnNext method for the Abort class.
        /// </summary>
        /// <param name="callback">Object for LoadNextCallback.</param>
        public override void OnNext(LoadNextCallback callback)
        {
            // All queued pages are dropped so that the only step after the abort is ending the
            // simulation.
            Wizard.RemoveAllPages();
            Wizard.AddMethodPage("DisableSupplyVoltageSimulation");
            callback.Invoke();
        }
        #endregion
    }
    #endregion
}

namespace DTMWPGBL
{
    #region MethodComplete.cs
    using System;
    using System.Linq;
    using System.Text;
    using SOLRELIO.Common;
    using SOLRELIO.Controls;
    using SOLRELIO.Data;
    using SOLRELIO.UI;
    using SOLRELIO.Util;

    /// <summary>
    /// This is Method complete
    /// This will be called to complete the Method
    /// </summary>
    public class MethodComplete : MethodPage
    {
        #region Constructors
        /// <summary>
        /// This is the constructor for the Method complete class.
        /// </summary>
        /// <param name="logger">Object for ILogger.</param>
        public MethodComplete(ILogger logger)
            : base(logger)
        {
        }
        #endregion
        #region Methods
        /// <summary>
        /// This is the Enter method for the Method complete class.
        /// </summary>
        public override void Enter()
        {
            if (Controller == null)
            {
                _Log.Error("MethodComplete :: Enter : Controller is Null", LogType.FileOnly);
                return;
            }

            // Any non-null "badResponse" object, which DisableSupplyVoltageSimulation sets after a
            // failed write, switches the completion text to the cancelled message; otherwise the
            // page keeps its default text.
            object responseObject = Controller.GetObject("badResponse");
            if (responseObject != null)
            {
                string completeMessage = "Method Cancelled";
                IControl doneBlock = Controller.GetControl("Completepage");

                if (doneBlock !=  null)
                {
                    StaticTextBlock doneBlockText = doneBlock as StaticTextBlock;

                    if (doneBlockText != null && !string.IsNullOrEmpty("cancelledText"))
                    {
                        doneBlockText.txtStaticText.Text = completeMessage;
                    }
                }
            }
        }
        #endregion
    }
    #endregion
}

namespace DTMWPGBL
{
    #region CalibrateOptions.cs
    using System;
    using System.Linq;
    using System.Text;
    using SOLRELIO.Client;
    using SOLRELIO.Common;
    using SOLRELIO.Controls;
    using SOLRELIO.Data;
    using SOLRELIO.Delegates;
    using SOLRELIO.UI;
    using SOLRELIO.Util;

    /// <summary>
    /// Represents the following event
    /// Select Method Option    CalibrateOptions
    /// </summary>
    class CalibrateOptions : MethodPage
    {
        #region private fields
        /// <summary>
        /// Set by OnCancel and read in the write callback of OnNext, so a write that finishes after
        /// Cancel does not navigate on its own.
        /// </summary>
        private bool _IsCalcelButtonClicked;
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the CalibrateOptions class.
        /// </summary>
        /// <param name="logger">The <see cref="ILogger"/> to use.</param>
        public CalibrateOptions(ILogger logger)
            : base(logger)
        {
        }
        #endregion
        #region Methods

        /// <summary>
        /// This gets called when the page is initially displayed.
        /// </summary>
        public override void Enter()
        {
            Wizard.IsWidgetEnabled = true;
            // Registering "OperationCancelled" here gives later abort calls on this flow a page to
            // run.
            Wizard.AddAbortMethod("OperationCancelled", true);
            Wizard.SetActionButtonState(MethodPageButtonState.Enabled);
        }

        /// <summary>
        /// This method gets called when the Next button is pressed.
        /// In this method it will load the argumented page depending on the status of the radio button.
        /// If the response code is good it loads "StabalizeMeasurement" page otherwise it loads the
        /// Abort method.
        /// </summary>
        /// <param name="callback">An instance of <see cref="LoadNextCallback"/> used to move to another page.</param>
        public override void OnNext(LoadNextCallback callback)
        {
            // The options are locked while the choice is processed and the write is pending.
            Wizard.IsWidgetEnabled = false;

            if (Controller == null)
            {
                _Log.Error("CalibrateOptions :: OnNext : Controller is Null", LogType.FileOnly);
                return;
            }

            DataItemCollection bindedColl = Controller.BindableItemCollection;
            // The key is checked before indexing. Convert.ToBoolean gives false for a null value,
            // parses "True" or "False" text, and throws for any other text.
            if (bindedColl.Contains("CalibrateDialIndicator") && Convert.ToBoolean(bindedColl["CalibrateDialIndicator"].UserValue))
            {
                // The dial gauge path needs no device write, so it moves on at once with the
                // action buttons hidden.
                Wizard.SetActionButtonState(MethodPageButtonState.Hidden);
                Wizard.AddMethodPage("DialGaugeWarningPage");
                callback.Invoke();
            }
            else
            {
                // The pages are cleared before the write, so only the page added in the callback
                // or the abort and error pages follow.
                Wizard.RemoveAllPages();
                var valColl = new ItemValueCollection();
                valColl.Add(new ItemValue("high_power_timeout", 600));
                // StopOnError makes the controller stop the operation at the first failing item.
                OperationContext oCon = new OperationContext() { OperationMode = OperationMode.StopOnError };               
                Controller.WriteAsync(oCon, valColl, writeRespons =>
                {
                    if (writeRespons == null || writeRespons.ResultCollection == null)
                    {
                        _Log.Error("CalibrateOptions :: OnNext : writeCompleted is null", LogType.FileOnly);
                        Wizard.ProcessAbortMethod("OperationCancelled", true,abortCallback=>{});
                        return;
                    }
                    // Success is judged from the timeout item's own status code rather than from
                    // the overall response status.
                    if (!StatusCode.IsGood(writeRespons.ResultCollection["high_power_timeout"].StatusCode))
                    {
                        _Log.Error(string.Format("CalibrateOptions :: OnNext : Write is Failed and Response status code is {0}", writeRespons.Status.Code), LogType.FileOnly);
                        // If Cancel was pressed while the write was pending, the error page is
                        // skipped and the cancel flow already queued by OnCancel continues.
                        if (!_IsCalcelButtonClicked)
                        {
                            Wizard.LoadAbortOrErrorPageAfterWriteFail(writeRespons, string.Empty,"OperationCancelled","ErrorPage",callback);
                            return;
                        }
                    }
                    else if (!_IsCalcelButtonClicked)
                    {
                        // The stabilize step is queued only when the write succeeded and the user
                        // has not cancelled.
                        Wizard.AddMethodPage("StabalizeMeasurement");
                        callback.Invoke();
                    }
                });
            }
        }
        /// <summary>
        /// This method is to load the argumented page depending on cancel button is clicked.
        /// Loads the "OperationCancelled" page when clicked on the CancelButton.
        /// </summary>
        /// <param name="callback">An instance of <see cref="LoadCancelCallback"/> that has to be invoked with this method. </param>
        public override void OnCancel(LoadCancelCallback callback)
        {
            _Log.Info("SelectUnitMeasure :: OnCancel: CancelFlow is added.", LogType.FileOnly);
            // The flag is set before the cancel page is queued, so a write callback that runs
            // later sees it.
            _IsCalcelButtonClicked = true;
            Wizard.AddMethodPage("OperationCancelled");
            callback.Invoke();
        }
        #endregion
    }
    #endregion
}
