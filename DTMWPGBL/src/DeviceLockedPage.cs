/*
 * Wizard pages that lock or unlock a device and simulate a pressure value, with each page moving
 * the flow on by adding the name of the next page to the wizard. DeviceLockedPage turns the Next
 * button on after a timer, then writes a lock code chosen from the "lock" controller object, reads
 * back lock status items and picks the following page from them. PressureSimulationWarning sets
 * "pressManualFixed" and adds PressureValuePage. PressureValueSimulation reads the drilled
 * pressure items and stores the LS and PDQ results as "drilledLs" and "drilledPdq".
 * PressureLimitStatus needs "drilledLs" to have been stored first, or it aborts; its OnNext turns
 * the checked radio button into "pressLsUserValue".
 */
using System;
using System.Linq;
using System.Text;
using SOLRELIO.Controls;
using SOLRELIO.UI;
using SOLRELIO.Data;
using SOLRELIO.Device;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Util;
using System.Timers;
using SOLRELIO.Client;
using SOLRELIO.Delegates;
using DPIHART = SOLRELIO.HART;


namespace DTMWPGBL
{
    public class DeviceLockedPage : MethodPage
    {
        #region Private Members
        /// <summary>
        /// Timer that turns the Next button on; it is set in WaitForFiveSeconds and set back to
        /// null by OnTimerElapsed, so a second Elapsed event does not dispose it twice.
        /// </summary>
        private Timer _Timer = null;

        #endregion

        #region Public Members

        public DeviceLockedPage(ILogger logger)
            : base(logger)
        {

        }
        public delegate void ReadResultCallback(SOLRELIO.Client.ReadResponse response);

        #endregion

        #region Overrides
        public override void Enter()
        {
            // Only Cancel is offered on entry; Next comes later, from the timer handler.
            Wizard.SetActionButtonState(MethodPageButtonState.Cancel);
            // The OperationCancelled abort method is what ProcessAbortMethods runs when a device
            // call below fails.
            Wizard.AddAbortMethod("OperationCancelled", true);
            WaitForFiveSeconds();
            this.Wizard.IsWidgetEnabled = true;
        }

        public override void OnNext(LoadNextCallback callback)
        {
            // The widget is disabled and the buttons changed before the device calls, so the page
            // cannot be used again while the write and reads are still pending.
            this.Wizard.IsWidgetEnabled = false;
            this.Wizard.SetActionButtonState(MethodPageButtonState.Finish);
            this.Wizard.SetActionButtonState(MethodPageButtonState.Cancel);
            if (Controller == null)
            {
                _Log.Error("DeviceLockedPage :: OnNext : Controller is Null", LogType.APPLICATION);
                return;
            }

            // A controller that is not dirty takes the device write-and-read path; a dirty one
            // goes straight to MethodCompletePage with Save.
            if (Controller.IsDirty == false)
            {
                ItemValueCollection ivcDeviceLockData = new ItemValueCollection();
                int value = -1;
                object _value = Controller.GetObject("lock");
                // TryParse sets value to 0 when parsing fails, so the -1 start value never reaches
                // the test below. For example, "lock" = "1" writes 0, while "0" or "abc" writes 3.
                Int32.TryParse(_value.ToString(), out value);
                if (value != 0)
                {
                    ivcDeviceLockData.Add(new ItemValue("lock_device_code", 0));
                }
                else
                {
                    ivcDeviceLockData.Add(new ItemValue("lock_device_code", 3));
                }


                // High priority write of lock_device_code; all later page choices are made inside
                // this callback after the device answers.
                Controller.WriteAsync(new OperationContext { Priority = Priorities.High }, ivcDeviceLockData, new SOLRELIO.Delegates.DeviceWriteCallback((SOLRELIO.Client.WriteResponse writeResponse) =>
                {
                    // A missing response or result collection runs the abort methods instead of
                    // moving on, and callback is not invoked.
                    if (writeResponse == null || writeResponse.ResultCollection == null)
                    {
                        _Log.Error("DeviceLockedPage :: OnNext : writeCompleted is null", LogType.APPLICATION);
                        this.Wizard.ProcessAbortMethods(new AbortMethodCallback(abortmethodcallback => { }));
                        return;
                    }

                    // A write status of exactly 0x0000000B takes the branch that reads the three
                    // lock status items; any other status goes through the good/bad check in the
                    // else branch.
                    if (writeResponse.ResultCollection["lock_device_code"].StatusCode == 0x0000000B)
                    {

                        var readIC = new ItemCollection();
                        readIC.Add(new Item("lock_device_status_code2"));
                        readIC.Add(new Item("lock_device_status_code4"));
                        readIC.Add(new Item("lock_device_status_codes"));
                        // Three status items are requested, but only lock_device_status_codes is
                        // used to choose the next page.
                        Controller.ReadAsync(new OperationContext(), readIC, new SOLRELIO.Delegates.DeviceReadCallback((readResponse) =>
                        {
                            if (readResponse == null || readResponse.ResultCollection == null)
                            {
                                _Log.Error("EnterNetworkIDandJoinKey :: OnNext : UserValue is Null.", LogType.APPLICATION);
                                this.Wizard.ProcessAbortMethods(new AbortMethodCallback(abortmethodcallback => { }));

                                return;
                            }

                            // A read with a bad status goes to the abort or error page through the
                            // wizard, which also receives callback.
                            if (StatusCode.IsGood(readResponse.Status) == false)
                            {
                                _Log.Info("DeviceLockedPage :: OnNext : ReadAsync ,readResponse or  readResponse.ResultCollection is Null.", LogType.APPLICATION);
                                Wizard.LoadAbortOrErrorPageAfterReadFail(readResponse, string.Empty, "OperationCancelled", "ErrorPage", callback);
                                return;
                            }

                            // Both a missing item and a null value abort, because the value is
                            // parsed to an integer next.
                            if (readResponse.ResultCollection.Contains("lock_device_status_codes") == false || readResponse.ResultCollection["lock_device_status_codes"].Value == null)
                            {
                                _Log.Info("DeviceLockedPage :: OnNext : lock_device_status_codes Item doesn't contain or ResultCollection value is Null.", LogType.APPLICATION);
                                this.Wizard.ProcessAbortMethods(new AbortMethodCallback(abortmethodcallback => { }));

                                return;
                            }

                            int status = -1;

                            // TryParse needs the value's text to be a plain integer; text such as
                            // "0x14" fails and aborts.
                            bool success = Int32.TryParse(readResponse.ResultCollection["lock_device_status_codes"].Value.ToString(), out status);
                            if (success == false)
                            {
                                _Log.Error("DeviceLockedPage :: OnNext : ReadAsync or  ReadAsync.ResultCollection is Null.", LogType.APPLICATION);
                                this.Wizard.ProcessAbortMethods(new AbortMethodCallback(abortmethodcallback => { }));

                                return;
                            }
                            // Bit 16 is tested before bit 4, so it wins. For example, status 20
                            // (16 + 4) gives LockedByGateway, 4 gives PrimaryMasterLock, and 0 or
                            // 8 gives SecondaryMasterLock.
                            if ((status & 16) == 16)
                            {
                                Wizard.AddMethodPage("LockedByGateway");

                            }
                            else if ((status & 4) == 4)
                                Wizard.AddMethodPage("PrimaryMasterLock");
                            else
                                Wizard.AddMethodPage("SecondaryMasterLock");

                            // callback runs only after a page has been added, so the wizard loads
                            // the page chosen here.
                            callback();
                        }));
                    }
                    else
                    {
                        // This covers every write status other than 0x0000000B. A bad status goes
                        // to the abort or error page; a good one goes on to read
                        // lock_device_status_code0.
                        if (StatusCode.IsGood(writeResponse.ResultCollection["lock_device_code"].StatusCode) == false)
                        {
                            _Log.Error(string.Format("DeviceLockedPage :: OnNext : Write is Failed and Response status code is {0}", writeResponse.Status.Code), LogType.APPLICATION);
                            Wizard.LoadAbortOrErrorPageAfterWriteFail(writeResponse, String.Empty, "OperationCancelled", "ErrorPage", callback);
                            return;
                        }
                        var itemCollection = new ItemCollection();
                        itemCollection.Add(new Item("lock_device_status_code0"));

                        Controller.ReadAsync(new OperationContext(), itemCollection, new SOLRELIO.Delegates.DeviceReadCallback((readResponse) =>
                        {
                            // Unlike the other read callback, this one checks the overall status
                            // first and the result collection after.
                            if (StatusCode.IsGood(readResponse.Status) == false)
                            {
                                _Log.Info("DeviceLockedPage :: OnNext : ReadAsync ,readResponse or  readResponse.ResultCollection is Null.", LogType.APPLICATION);
                                Wizard.LoadAbortOrErrorPageAfterReadFail(readResponse, string.Empty, "OperationCancelled", "ErrorPage", callback);
                                return;
                            }

                            if (readResponse.ResultCollection.Contains("lock_device_status_code0") == false || readResponse.ResultCollection["lock_device_status_code0"].Value == null)
                            {
                                _Log.Info("DeviceLockedPage :: OnNext : lock_device_status_codes Item doesn't contain or ResultCollection value is Null.", LogType.APPLICATION);
                                this.Wizard.ProcessAbortMethods(new AbortMethodCallback(abortmethodcallback => { }));

                                return;
                            }

                            // The lock state is compared as text, so its value's ToString form
                            // decides the page.
                            string lockState = readResponse.ResultCollection["lock_device_status_code0"].Value.ToString();
                            if (string.IsNullOrEmpty(lockState))
                            {
                                _Log.Info("DeviceLockedPage :: OnNext : lockState is Null.", LogType.APPLICATION);
                                Wizard.LoadAbortOrErrorPageAfterReadFail(readResponse, string.Empty, "OperationCancelled", "ErrorPage", callback);
                                return;
                            }
                            // The test ignores case, so "False" and "false" both give
                            // DeviceIsUnLocked; any other non-empty text, such as "True" or "1",
                            // gives DeviceIsLocked.
                            if (lockState.ToLower() == "false")
                            {
                                Wizard.AddMethodPage("DeviceIsUnLocked");
                            }
                            else
                            {
                                Wizard.AddMethodPage("DeviceIsLocked");
                            }
                            // Next is set again before callback, because OnNext set the buttons to
                            // Finish and Cancel earlier.
                            Wizard.SetActionButtonState(MethodPageButtonState.Next);
                            callback();
                        }));
                    }
                }));

            }
            else
            {
                Wizard.AddMethodPage("MethodCompletePage");
                this.Wizard.SetActionButtonState(MethodPageButtonState.Save);
                callback.Invoke();
            }
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Starts a timer with a 4000 ms interval; its handler turns Next on. The handler is
        /// attached after Start, which is before the first tick at that interval.
        /// </summary>
        private void WaitForFiveSeconds()
        {
            _Timer = new Timer();
            _Timer.Interval = 1000 * 4;
            _Timer.Enabled = true;
            _Timer.Start();
            _Log.Info("DeviceReset :: WaitForFiveSeconds : Five Seconds Timer is Started.", LogType.APPLICATION);
            _Timer.Elapsed += OnTimerElapsed;
        }
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so this handler runs apart
        /// from the thread that called Enter.
        /// </summary>
        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (_Timer != null)
            {
                // The timer repeats by default, so it is stopped, unhooked and disposed to make
                // the Next change happen once.
                _Timer.Stop();
                _Timer.Elapsed -= OnTimerElapsed;
                _Timer.Dispose();
                _Log.Info("DeviceReset :: WaitForFiveSeconds : OnTimerElapsed ,Five Seconds Timer got Disposed.", LogType.APPLICATION);
                _Timer = null;
            }
            // This runs even when _Timer is already null, so a late second event sets Next again.
            this.Wizard.SetActionButtonState(MethodPageButtonState.Next);
        }
        #endregion
    }

    public class PressureSimulationWarning : MethodPage
    {
        public PressureSimulationWarning(ILogger Logger)
            : base(Logger)
        {
        }
        public override void Enter()
        {

            // The manual-fixed flag is stored as 1 as soon as the warning is shown, before the
            // user confirms.
            Controller.SetObject("pressManualFixed", 1);
            this.Wizard.AddAbortMethod("OperationCancelled", true);
            this.Wizard.IsWidgetEnabled = true;
        }
        public override void OnNext(LoadNextCallback callback)
        {
            // The cancel abort method added in Enter is removed before the pressure page is
            // queued, so it will no longer run from later pages.
            this.Wizard.RemoveAbortMethod("OperationCancelled");
            this.Wizard.AddMethodPage("PressureValuePage");
            callback.Invoke();
        }
    }

    public class PressureValueSimulation : MethodPage
    {
        /// <summary>
        /// Last pressure value parsed from the device in Enter; OnNext puts it back into the item
        /// when the user's entry is rejected. It stays 0.0f until a read succeeds.
        /// </summary>
        float _drilledPressure_value = 0.0f;
        public PressureValueSimulation(ILogger Logger)
            : base(Logger)
        {
        }
        public override void Enter()
        {
            // The widget stays disabled and only Finish is shown until the read callback enables
            // the widget and sets Next.
            this.Wizard.IsWidgetEnabled = false;
            this.Wizard.SetActionButtonState(MethodPageButtonState.Finish);
            Wizard.AddAbortMethod("AbortPressureSimulation", true);
            var output_PressIC = new ItemCollection();
            output_PressIC.Add(new Item("drilled_pressure_value"));
            output_PressIC.Add(new Item("drilled_pressure_units"));
            output_PressIC.Add(new Item("drilled_pressure_PDQ"));
            output_PressIC.Add(new Item("drilled_pressure_LS"));

            // One read gets value, units, PDQ and LS together; each failure below aborts and
            // leaves the widget disabled.
            Controller.ReadAsync(new OperationContext(), output_PressIC, new SOLRELIO.Delegates.DeviceReadCallback((readresponse) =>
            {
                if (readresponse == null || readresponse.ResultCollection == null)
                {
                    _Log.Error("PressureValueSimulation :: Enter : readresponse or  readresponse.ResultCollection is Null.", LogType.APPLICATION);
                    this.Wizard.ProcessAbortMethods(new AbortMethodCallback(abortmethodcallback => { }));
                    return;
                }
                if (readresponse.ResultCollection.Contains("drilled_pressure_value") == false)
                {
                    _Log.Error("PressureValueSimulation :: Enter : readresponse or  readresponse.ResultCollection is Null.", LogType.APPLICATION);
                    this.Wizard.ProcessAbortMethods(new AbortMethodCallback(abortmethodcallback => { }));
                    return;
                }
                // Only a status that StatusCode.IsError reports stops the page here; statuses that
                // are neither good nor error carry on.
                if (StatusCode.IsError(readresponse.Status) == true)
                {
                    _Log.Error(string.Format("PressureValueSimulation :: Enter : Read is Failed , StatusCode is {0}", readresponse.Status.Code), LogType.APPLICATION);
                    this.Wizard.ProcessAbortMethods(new AbortMethodCallback(abortmethodcallback => { }));
                    return;
                }
                if (readresponse.ResultCollection["drilled_pressure_value"].Value == null)
                {
                    _Log.Error("PressureValueSimulation :: Enter : readresponse or  readresponse.ResultCollection is Null.", LogType.APPLICATION);
                    this.Wizard.ProcessAbortMethods(new AbortMethodCallback(abortmethodcallback => { }));
                    return;
                }
                // The parsed value goes straight into the field, so a later OnNext restore uses
                // this device reading.
                if (float.TryParse(readresponse.ResultCollection["drilled_pressure_value"].Value.ToString(), out _drilledPressure_value) == false)
                {
                    _Log.Error("PressureValueSimulation :: Enter : _drilledPressure_value is Null.", LogType.APPLICATION);
                    this.Wizard.ProcessAbortMethods(new AbortMethodCallback(abortmethodcallback => { }));
                    return;
                }

                // Where with FirstOrDefault gives null when LS is not in the results, and the null
                // check below covers that case.
                ItemValueResult itemValueResult = readresponse.ResultCollection.Where(R1 => R1.Name == "drilled_pressure_LS").FirstOrDefault();
                if (itemValueResult == null || itemValueResult.Value == null)
                {
                    _Log.Error("PressureValueSimulation :: Enter : itemValueResult.Value is null", LogType.APPLICATION);
                    Wizard.ProcessAbortMethods(new AbortMethodCallback(abortmethodcallback => { }));
                    return;
                }
                if (Controller == null)
                {
                    _Log.Error("PressureValueSimulation :: OnNext : Controller is Null", LogType.APPLICATION);
                    return;
                }
                // The whole LS result is stored, not only its value; PressureLimitStatus.Enter
                // reads "drilledLs" back as an ItemValueResult.
                this.Controller.SetObject("drilledLs", itemValueResult);

                itemValueResult = readresponse.ResultCollection.Where(RC => RC.Name == "drilled_pressure_PDQ").FirstOrDefault();
                if (itemValueResult == null || itemValueResult.Value == null)
                {
                    _Log.Error("PressureValueSimulation :: Enter : itemValueResult.Value is null", LogType.APPLICATION);
                    Wizard.ProcessAbortMethods(new AbortMethodCallback(abortmethodcallback => { }));
                    return;
                }
                this.Controller.SetObject("drilledPdq", itemValueResult);

                // Every returned result is copied into its matching DataItem as the device value,
                // so the pressure field shows what was read. Names with no DataItem are skipped.
                foreach (ItemValueResult itemValue in readresponse.ResultCollection)
                {
                    if (itemValue != null)
                    {
                        DataItem dataItem = this.Controller.GetItem(itemValue.Name) as DataItem;
                        if (dataItem != null)
                        {
                            dataItem.SetDeviceValue(itemValue);
                        }

                    }

                }

                this.Wizard.IsWidgetEnabled = true;
                this.Wizard.SetActionButtonState(MethodPageButtonState.Next);
            }));
        }
        public override void OnNext(LoadNextCallback callback)
        {

            if (Controller == null)
            {
                _Log.Error("PressureValueSimulation :: OnNext : Controller is Null", LogType.APPLICATION);
                return;
            }
            // The user's entry is checked through the DataItem's UserValue, not through the read
            // result.
            DataItem pressItem = Controller.GetItem("drilled_pressure_value") as DataItem;
            if (pressItem == null || pressItem.UserValue == null)
            {
                _Log.Error("PressureValueSimulation :: OnNext : pressItem or pressItem.UserValue is Null.", LogType.APPLICATION);
                return;
            }

            // An empty entry shows a warning and puts the last device value back. It returns
            // without callback, so the wizard stays on this page with Next enabled.
            if (pressItem.UserValue.Equals(String.Empty))
            {
                String parameterName = string.Empty;
                if (pressItem.Definition != null)
                    parameterName = pressItem.Definition.Label;
                else
                    parameterName = pressItem.Name;

                string UnitString = Controller.ResourceProvider.GetString(pressItem.Name);
                System.Windows.MessageBox.Show(string.Format("{0} \n\nParameter : {1}", (Controller.Device as IDeviceBase).ResourceProvider.GetString("empty_value_not_allowed_label"), (Controller.Device as IDeviceBase).ResourceProvider.GetString(pressItem.Definition.Label)), "Warning", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);

                pressItem.SetUserValue(_drilledPressure_value);
                pressItem.IsHot = false;

                this.Wizard.SetActionButtonState(MethodPageButtonState.Next);
                return;
            }

            // Input that is invalid or the text "NaN" is handled the same way as an empty entry,
            // with a different message resource.
            if (pressItem.IsInvalidData || pressItem.UserValue.ToString() == "NaN")
            {
                String parameterName = string.Empty;
                if (pressItem.Definition != null)
                    parameterName = pressItem.Definition.Label;
                else
                    parameterName = pressItem.Name;

                string UnitString = Controller.ResourceProvider.GetString(pressItem.Name);
                System.Windows.MessageBox.Show(string.Format("{0} \n\nParameter : {1}", (Controller.Device as IDeviceBase).ResourceProvider.GetString("res_CharacterDoesNotMatchInputMask"), (Controller.Device as IDeviceBase).ResourceProvider.GetString(pressItem.Definition.Label)), "Warning", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                pressItem.SetUserValue(_drilledPressure_value);
                pressItem.IsHot = false;
                this.Wizard.SetActionButtonState(MethodPageButtonState.Next);
                return;
            }
            // Only an accepted entry is stored as "pressureUserValue" before the wizard moves on.
            Controller.SetObject("pressureUserValue", pressItem.UserValue);
            callback.Invoke();
        }



    }

    public class PressureLimitStatus : MethodPage
    {
        public PressureLimitStatus(ILogger Logger)
            : base(Logger)
        {

        }
        public override void Enter()
        {
            if (Controller == null)
            {
                _Log.Error("PressureLimitStatus :: Enter : Controlleris Null.", LogType.APPLICATION);
                return;
            }

            // "drilledLs" is the ItemValueResult stored by PressureValueSimulation.Enter; if it is
            // missing or has no value, the page aborts.
            ItemValueResult itemValueresult = Controller.GetObject("drilledLs") as ItemValueResult;
            if (itemValueresult == null || itemValueresult.Value == null)
            {
                _Log.Error("PressureLimitStatus :: Enter : itemValueresult or itemValueresult.Value is Null.", LogType.APPLICATION);
                this.Wizard.ProcessAbortMethods(new AbortMethodCallback(abortmethodcallback => { }));
                return;
            }
            // All four radio buttons are cleared first, so only the one matching the device value
            // ends up checked.
            this.CheckRadioButton("NotLimited", false);
            this.CheckRadioButton("LowLimited", false);
            this.CheckRadioButton("HighLimited", false);
            this.CheckRadioButton("Constant", false);
            int currentValue = 0;
            if (Int32.TryParse(itemValueresult.Value.ToString(), out currentValue) == false)
            {
                _Log.Error(string.Format("PressureLimitStatus :: Enter : Failed to convert  Drilled Limit Status value {0} ", itemValueresult.Value), LogType.APPLICATION);
                this.Wizard.ProcessAbortMethods(new AbortMethodCallback(abortmethodcallback => { }));
                return;
            }
            // Values 0 to 3 map in order to NotLimited, LowLimited, HighLimited and Constant. Any
            // other value, such as 5, leaves all four unchecked, but Next is still enabled.
            switch (currentValue)
            {
                case 00:
                    if (00 == currentValue)
                        this.CheckRadioButton("NotLimited", true);
                    break;
                case 01:
                    if (01 == currentValue)
                        this.CheckRadioButton("LowLimited", true);
                    break;
                case 02:
                    if (02 == currentValue)
                        this.CheckRadioButton("HighLimited", true);
                    break;
                case 03:
                    if (03 == currentValue)
                        this.CheckRadioButton("Constant", true);
                    break;
            }
            Wizard.SetActionButtonState(MethodPageButtonState.Next);
            this.Wizard.IsWidgetEnabled = true;
        }
        public override void OnNext(LoadNextCallback callback)
        {
            if (Controller == null)
            {
                _Log.Error("PressureLimitStatus :: OnNext : Controller is Null.", LogType.APPLICATION);
                return;
            }
            int newValue = -1;

            // The buttons are checked in order and a later "True" overwrites an earlier one. If
            // none is "True", newValue stays -1. For example, if both LowLimited and Constant were
            // True, the result would be 3.
            DataItem dataItem = null;
            dataItem = Controller.GetItem("NotLimited") as DataItem;
            if (dataItem != null && dataItem.UserValue != null && dataItem.UserValue.ToString() == "True")
                newValue = 0;
            dataItem = Controller.GetItem("LowLimited") as DataItem;
            if (dataItem != null && dataItem.UserValue != null && dataItem.UserValue.ToString() == "True")
                newValue = 1;
            dataItem = Controller.GetItem("HighLimited") as DataItem;
            if (dataItem != null && dataItem.UserValue != null && dataItem.UserValue.ToString() == "True")
                newValue = 2;
            dataItem = Controller.GetItem("Constant") as DataItem;
            if (dataItem != null && dataItem.UserValue != null && dataItem.UserValue.ToString() == "True")
                newValue = 3;

            // Hot items are cleared before the chosen limit status is stored as
            // "pressLsUserValue".
            Controller.ClearAllHotItems();
            Controller.SetObject("pressLsUserValue", newValue);
            callback.Invoke();
        }

        #region Private Methods
        /// <summary>
        /// Sets the checked state through the control's data item; a missing control, or one that
        /// is not a RadioButton, is ignored silently.
        /// </summary>
        private void CheckRadioButton(string name, bool status)
        {
            SOLRELIO.UI.IControl control = this.Controller.GetControl(name);
            if (control != null)
            {
                RadioButton buttonItem = control as RadioButton;

                if (buttonItem != null)
                {
                    buttonItem.SetDataItemChecked(status);
                }
            }
        }
        #endregion
    }
}
