/*
 * Reads the simulated pressure back from the device, shows it as one status line, and lets the
 * user simulate again or stop. Enter reads drilled_pressure_value, _units, _PDQ and _LS in one
 * asynchronous read. In the callback, each number except the value becomes text via the device
 * configuration's enum label and the resource provider. The results are combined into "Value fixed
 * at ..." on the control SimulationStatusText. The SimulationApply panel is then swapped for
 * SimulationStatus and the widget that PressurePDQStatus.OnNext disabled is re-enabled. OnNext
 * returns to PressureValuePage when the "Yes" item is True, and otherwise queues
 * DisablePressureSimulation.
 */
using System;
using System.Linq;
using SOLRELIO.UI;
using SOLRELIO.Data;
using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.Client;

namespace DTMWPGBL
{
    /// <summary>
    /// This page will handle the pressure simulation.
    /// </summary>
    public class PressureSimulationStatus : MethodPage
    {
        #region Constructor

        /// <summary>
        /// Initialises a new instance of the PressureSimulationStatus page class
        /// </summary>
        /// <param name="Logger">The logger</param>
        public PressureSimulationStatus(SOLRELIO.Util.ILogger Logger)
            : base(Logger)
        {
        }

        #endregion

        #region Public Method

        /// <summary>
        /// Overrides the Enter to control behaviour when a designated page is entered.
        /// It reads the simulated pressure value, unit, PDQ and limit status and displays them.
        /// </summary>
        public override void Enter()
        {
            // Button states are set before the read starts, so they hold while the device reply is
            // pending.
            Wizard.SetActionButtonState(MethodPageButtonState.Back);
            Wizard.SetActionButtonState(MethodPageButtonState.Cancel | MethodPageButtonState.Next);

            ItemCollection dataItems = new ItemCollection();
            dataItems.Add(new Item("drilled_pressure_value"));
            dataItems.Add(new Item("drilled_pressure_units"));
            dataItems.Add(new Item("drilled_pressure_PDQ"));
            dataItems.Add(new Item("drilled_pressure_LS"));

            // The lambda runs when the device answers; Enter returns straight after starting the
            // read.
            Controller.ReadAsync(new OperationContext(), dataItems, (readresponse) =>
             {
                 // Without a controller, device or device resource provider the reply is dropped
                 // after logging, with no abort and no change to the page.
                 if (Controller == null || Controller.Device == null || Controller.Device.ResourceProvider == null)
                 {
                     _Log.Error("PressureSimulationStatus :: Enter : Controller is Null.");
                     return;
                 }
                 // A reply with no per-item results runs the AbortPressureSimulation abort method.
                 if (readresponse == null || readresponse.ResultCollection == null)
                 {
                     _Log.Error("PressureSimulationStatus :: Enter : readresponse or readresponse.ResultCollection is Null.");
                     Wizard.ProcessAbortMethod("AbortPressureSimulation", true, (abortCallback) => { });
                     return;
                 }
                 // A failed read is only logged: Back is set, no abort runs, and the panels and
                 // label stay as they were.
                 if (StatusCode.IsError(readresponse.Status))
                 {
                     Wizard.SetActionButtonState(MethodPageButtonState.Back);
                     _Log.Error(string.Format("PressureSimulationStatus :: Enter : Read is Failed, Read Response status code {0}", readresponse.Status.Code));
                     return;
                 }
                 // Results are found by name, so the order of the read items does not matter. A
                 // missing result or null value for the value, unit, limit status or PDQ runs the
                 // AbortPressureSimulation abort method.
                 ItemValueResult pressValueResult = readresponse.ResultCollection.Where((RC) => RC.Name == "drilled_pressure_value").FirstOrDefault();
                 if (pressValueResult == null || pressValueResult.Value == null)
                 {
                     _Log.Error("PressureSimulationStatus :: Enter : pressValueResult or pressValueResult.Value is Null.");
                     Wizard.ProcessAbortMethod("AbortPressureSimulation", true, (abortCallback) => { });
                     return;
                 }
                 ItemValueResult pressUnitResult = readresponse.ResultCollection.Where((RC) => RC.Name == "drilled_pressure_units").FirstOrDefault();
                 if (pressUnitResult == null || pressUnitResult.Value == null)
                 {
                     _Log.Error("PressureSimulationStatus :: Enter : pressValueResult or pressValueResult.Value is Null.");
                     Wizard.ProcessAbortMethod("AbortPressureSimulation", true, (abortCallback) => { });
                     return;
                 }

                 // The unit number becomes display text in two steps: the device configuration
                 // maps the item name and value text to an enum label, and the resource provider
                 // translates that label; empty text runs all abort methods.
                 string pressEnumText = Controller.ResourceProvider.GetString(Controller.Device.FDADeviceConfiguration.GetEnumLabel(pressUnitResult.Name, pressUnitResult.Value.ToString()));
                 if (string.IsNullOrEmpty(pressEnumText))
                 {
                     _Log.Error("PressureSimulationStatus :: Enter : enumText string is Null.");
                     Wizard.ProcessAbortMethods((abortmethodcallback) => { });
                     return;
                 }
                 ItemValueResult pressLsResult = readresponse.ResultCollection.Where((RC) => RC.Name == "drilled_pressure_LS").FirstOrDefault();
                 if (pressLsResult == null || pressLsResult.Value == null)
                 {
                     _Log.Error("PressureSimulationStatus :: Enter : pressLsResult or pressLsResult.Value is Null.");
                     Wizard.ProcessAbortMethod("AbortPressureSimulation", true, (abortCallback) => { });
                     return;
                 }
                 // The limit status goes through the same two-step label lookup as the unit; empty
                 // text runs all abort methods.
                 string lsEnumText = Controller.ResourceProvider.GetString(Controller.Device.FDADeviceConfiguration.GetEnumLabel(pressLsResult.Name, pressLsResult.Value.ToString()));
                 
                 if (string.IsNullOrEmpty(lsEnumText))
                 {
                     _Log.Error("ZeroVerificationResult :: Enter : lsEnumText string is Null.");
                     Wizard.ProcessAbortMethods((abortmethodcallback) => { });
                     return;
                 }
                 ItemValueResult pressPdqResult = readresponse.ResultCollection.Where((RC) => RC.Name == "drilled_pressure_PDQ").FirstOrDefault();
                 if (pressPdqResult == null || pressPdqResult.Value == null)
                 {
                     _Log.Error("PressureSimulationStatus :: Enter : pressPdqResult or pressPdqResult.Value is Null.");
                     Wizard.ProcessAbortMethod("AbortPressureSimulation", true, (abortCallback) => { });
                     return;
                 }
                 // The PDQ value uses the same two-step label lookup; empty text runs all abort
                 // methods.
                 string pdqEnumText = Controller.ResourceProvider.GetString(Controller.Device.FDADeviceConfiguration.GetEnumLabel(pressPdqResult.Name, pressPdqResult.Value.ToString()));

                 if (string.IsNullOrEmpty(pdqEnumText))
                 {
                     _Log.Error("PressureSimulationStatus :: Enter : pdqEnumText string is Null.");
                     Wizard.ProcessAbortMethods((abortmethodcallback) => { });
                     return;
                 }

                 // The PDQ text comes before the limit-status text, unlike the read order. With
                 // value 12.5, unit text U, PDQ text P and limit text L the line is "Value fixed
                 // at 12.5 U  P L", with two spaces after the unit.
                 string simulationStatus = String.Format("Value fixed at {0} {1}  {2} {3}",
                     pressValueResult.Value, pressEnumText, pdqEnumText, lsEnumText);

                 if (string.IsNullOrEmpty(simulationStatus))
                 {
                     _Log.Error("PressureSimulationStatus :: Enter : simulationStatus string is Null.");
                     Wizard.ProcessAbortMethods((abortmethodcallback) => { });
                     return;
                 }

                 // A missing label control, or one that is not a StaticTextBlock, runs all abort
                 // methods, so the panels are not switched and the widget stays disabled.
                 IControl staticControl = Controller.GetControl("SimulationStatusText");
                 if (staticControl == null)
                 {
                     _Log.Error("PressureSimulationStatus :: Enter : staticControl string is Null.");
                     Wizard.ProcessAbortMethods((abortmethodcallback) => { });
                     return;
                 }
                 StaticTextBlock staticText = staticControl as StaticTextBlock;
                 if (staticText == null)
                 {
                     _Log.Error("PressureSimulationStatus :: Enter : staticText string is Null.");
                     Wizard.ProcessAbortMethods((abortmethodcallback) => { });
                     return;
                 }
                 // The text goes straight into the block's inner txtStaticText rather than through
                 // SetLabelText as in DisablePressureSimulation.
                 staticText.txtStaticText.Text = simulationStatus;
                 // Hide the apply section and show the simulation status
                 HideOrShowControl("SimulationApply", false);
                 HideOrShowControl("SimulationStatus", true);
                 // Re-enables the widget that PressurePDQStatus.OnNext disabled before its write,
                 // and leaves only Cancel offered.
                 Wizard.IsWidgetEnabled = true;
                 Wizard.SetActionButtonState(MethodPageButtonState.Cancel);
             });
        }

        /// <summary>
        /// Overrides the OnNext to control behaviour when a designated page is navigated next.
        /// It will go back to the PressureValuePage if Yes is selected, otherwise
        /// it will navigate to the DisablePressureSimulation page.
        /// </summary>
        /// <param name="callback"></param>
        public override void OnNext(LoadNextCallback callback)
        {
            // Without a controller, OnNext returns without calling callback, so the wizard does
            // not move on.
            if (this.Controller == null)
            {
                _Log.Error("PressureSimulationStatus :: OnNext : Controller is Null.");
                return;
            }
            // Anything but the UserValue text "True", including a missing item, counts as No.
            SOLRELIO.Controls.DataItem item = Controller.GetItem("Yes") as SOLRELIO.Controls.DataItem;
            if (item != null && item.UserValue != null && item.UserValue.ToString() == "True")
            {
                // For another round, the control dictionary is cleared and the PDQ page removed
                // before PressureValuePage is queued, so the earlier selections are not reused.
                Controller.ClearControlDictionary();
                Wizard.RemovePage("PressurePDQPage");
                Wizard.AddMethodPage("PressureValuePage");
            }
            else
            {
                // DisablePressureSimulation is added without removing other queued pages, unlike
                // PressurePDQStatus.OnNext, which clears them all.
                Wizard.AddMethodPage("DisablePressureSimulation");
            }
            // callback runs in both branches, once the next page has been queued.
            callback();
        }

        #endregion

        #region Helper Method

        /// <summary>
        /// Used to hide or show the control
        /// </summary>
        /// <param name="name">The name of the control.</param>
        /// <param name="status">The Visible property of the control.</param>
        public void HideOrShowControl(string name, bool status)
        {
            // A missing control, or one that is not a StackLayout, is skipped without logging;
            // this public copy works like the private helper in PressurePDQStatus.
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
