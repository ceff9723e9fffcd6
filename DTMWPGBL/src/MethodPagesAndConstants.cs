/*
 * Wizard pages for a pressure zero-calibration flow, an abort page and a dial-trim completion
 * page, plus tables of integer codes that the pages compare against or write. In the zero flow,
 * SetHighPowerTime reads the drilled pressure value and units, shows them, writes
 * high_power_timeout 600 and only then offers Next. Its Next writes the pressure trim items and
 * either queues the page named SelectCalibrationOptions or, for three groups of error codes,
 * restarts at ApplyZeroPressureGauge. SelectCalibrationOption waits five seconds, reads the trim
 * results, reveals the option control and enables Next; the chosen option either resets
 * high_power_timeout to 0 or moves to LinearFlowPage. Every device access is asynchronous, so each
 * next step runs inside the completion delegate, and the wizard callback is called only after the
 * page list has been changed.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using DTMWPGBL;


using SOLRELIO.Controls;
using SOLRELIO.Data;
using SOLRELIO.Common;
using SOLRELIO.Delegates;
using SOLRELIO.Util;
using SOLRELIO.Client;
using SOLRELIO.Configuration;
using SOLRELIO.UI;
using SOLRELIO.Device;
using SOLRELIO.HART;

namespace DTMWPGBL
{
    /// <summary>
    /// Waits four seconds after entry, then replaces the text of the dial_trim_disable_in_progress
    /// control with the MethodCompleted resource string and switches the action button to Finish. A
    /// missing controller, resource provider, control or string is logged, and the page is then
    /// left without the Finish state.
    /// </summary>
    public class DisableDialCalibration : MethodPage
    {
        /// <summary>
        /// Exists only between WaitForFourSeconds and the first Elapsed event; the handler stops,
        /// disposes and nulls it, and the null check there keeps a later handler run from touching
        /// the disposed timer.
        /// </summary>
        private System.Timers.Timer _Timer;
        /// <summary>
        /// Set on each elapse to the wait control cast to StaticTextBlock; it is null when that
        /// control is of another type, which stops the text update.
        /// </summary>
        private SOLRELIO.Controls.StaticTextBlock _TextControl;

        /// <summary>
        /// The logger goes to MethodPage, which supplies the _Log field that every page in this
        /// file writes to.
        /// </summary>
        public DisableDialCalibration(ILogger logger)
            : base(logger) { }

        public override void Enter()
        {
            // No Next or Finish state is set on entry, so within this class only OnTimerElapsed
            // grants Finish.
            this.Wizard.SetActionButtonState(MethodPageButtonState.Hidden);
            this.Wizard.SetActionButtonState(MethodPageButtonState.Visible);
            WaitForFourSeconds();
        }

        private void WaitForFourSeconds()
        {
            this._Timer = new System.Timers.Timer();
            // 4000 ms. AutoReset keeps its default of true, so the timer would fire every four
            // seconds if the handler did not stop it.
            this._Timer.Interval = 4000;
            this._Timer.Enabled = true;
            this._Timer.Start();
            _Log.Info("DisableDialCalibration :: WaitForFourSeconds : WaitForFourSeconds ,Two Seconds Timer is Started.");
            // System.Timers.Timer raises Elapsed on a thread-pool thread when no
            // SynchronizingObject is set, so OnTimerElapsed runs off the UI thread.
            this._Timer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimerElapsed);
        }

        private void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (this._Timer != null)
            {
                this._Timer.Stop();
                // A newly created delegate still removes the handler added in WaitForFourSeconds,
                // because delegate equality compares the target and the method.
                this._Timer.Elapsed -= new System.Timers.ElapsedEventHandler(OnTimerElapsed);
                this._Timer.Dispose();

                _Log.Info("DisableDialCalibration :: OnTimerElapsed : OnTimerElapsed ,Two Seconds Timer got Disposed.");
                this._Timer = null;
            }
            // Checked before the control lookup, because both GetControl and
            // ResourceProvider.GetString are reached through the controller.
            if (this.Controller == null || this.Controller.ResourceProvider == null)
            {
                _Log.Error("DisableDialCalibration :: OnTimerElapsed : Controller value is Null.");
                return;
            }

            IControl _WaitPage = this.Controller.GetControl("dial_trim_disable_in_progress");
            if (_WaitPage == null)
            {
                _Log.Error("DisableDialCalibration :: OnTimerElapsed : Controller Item is Null.");
                return;
            }
            // The as cast yields null for a control that is not a StaticTextBlock; that case is
            // tested only after the resource string, so a missing string is reported first.
            this._TextControl = _WaitPage as StaticTextBlock;
            string _ResetText = this.Controller.ResourceProvider.GetString("MethodCompleted");

            if (string.IsNullOrEmpty(_ResetText))
            {
                _Log.Error("DisableDialCalibration :: OnTimerElapsed : reset String is Null.");
                return;
            }

            if (_TextControl == null)
            {
                _Log.Error("DisableDialCalibration :: OnTimerElapsed : WaitPageStaticTextBlock is Null.");
                return;
            }

            _TextControl.SetLabelText(_ResetText);
            // Finish is set only after the label text has changed, so the method can be finished
            // only once the completion text is shown.
            this.Wizard.SetActionButtonState(MethodPageButtonState.Finish);
        }
    }

    // On abort, return the high power timeout to its default.
    public class PressureCalibrationAbortPage : MethodPage
    {
        public PressureCalibrationAbortPage(ILogger logger)
            : base(logger) { }

        public override void Enter()
        {
            // Next is set before Visible, the reverse of the order the zero pages use, and no
            // pages are removed here, so OnNext alone decides where the wizard goes.
            Wizard.SetActionButtonState(MethodPageButtonState.Next);
            Wizard.SetActionButtonState(MethodPageButtonState.Visible);
        }

        /// <summary>
        /// Writes 0 to high_power_timeout. A good status queues MethodCompletePage and calls
        /// callback to advance. A null response or null result collection aborts to
        /// MethodCancelPage without calling callback. A bad status hands callback to
        /// LoadAbortOrErrorPageAfterWriteFail, with MethodCancelPage and ErrorPage as the two
        /// candidate pages.
        /// </summary>
        public override void OnNext(LoadNextCallback callback)
        {
            var _WriteItems = new ItemValueCollection();
            _WriteItems.Add(new ItemValue("high_power_timeout", 0));
            base.Controller.WriteAsync(new OperationContext(), _WriteItems, delegate(WriteResponse writeResponse)
            {
                if (writeResponse == null || writeResponse.ResultCollection == null)
                {
                    _Log.Error("PressureCalibrationAbortPage :: OnNext : writeCompleted is null");
                    {
                        // The abort delegate is empty, so nothing on this page reacts to the
                        // outcome of the abort.
                        Wizard.ProcessAbortMethod("MethodCancelPage", true, delegate(bool abortCallback) { });

                        return;
                    }
                }
                if (!StatusCode.IsGood(writeResponse.Status))
                {
                    _Log.Error(string.Format("PressureCalibrationAbortPage :: OnNext : Write is Failed and Response status code is {0}", writeResponse.Status.Code));
                    Wizard.LoadAbortOrErrorPageAfterWriteFail(writeResponse, string.Empty, "MethodCancelPage", "ErrorPage", callback);
                    return;
                }
                else
                {
                    // Unlike the zero pages, the page list is not cleared first, so
                    // MethodCompletePage is added to any pages already queued.
                    Wizard.AddMethodPage("MethodCompletePage");
                    callback();
                    return;
                }
            });
        }
    }

    #region Constants
    /// <summary>
    /// These are static fields rather than const, so callers read their values at run time and do
    /// not embed them when compiled.
    /// </summary>
    public class PhysicalSignallingCodes
    {
        public static int WIRELESS_HART = 4;
        public static int SPECIAL = 6;
    }

    /// <summary>
    /// Consecutive codes 0 to 6, one per named mode.
    /// </summary>
    public class WirelessModes
    {
        public static int IDLE = 0;
        public static int ACTIVESEARCH = 1;
        public static int NEGOTIATING = 2;
        public static int QUARANTINED = 3;
        public static int OPERATIONAL = 4;
        public static int SUSPENDED = 5;
        public static int DEEPSLEEP = 6;
    }

    public class DeviceStatus
    {
        public static int WIRELESS_HART_SIGNAL = 8;
        public static int ONE = 5;
        public static int Seven = 7;
        public static int DATA = 0;
    }

    /// <summary>
    /// Two separate ranges, 0 to 4 and 243 to 245. DEV_VAR_PRESSURE (2) is the value that the zero
    /// pages write as device_variable_trim_code and device_variable_trim_code1.
    /// </summary>
    public class DeviceVariableCodes
    {
        public static int DEV_VAR_SUPPLY = 0;
        public static int DEV_VAR_ELEC_TEMP = 1;
        public static int DEV_VAR_PRESSURE = 2;
        public static int DEV_VAR_CUSTOM_SCALE = 3;
        public static int DEV_VAR_SNSR_TEMP = 4;
        public static int DEV_VAR_PM_LIFE = 243;
        public static int DEV_VAR_PCNT_RNG = 244;
        public static int DEV_VAR_ANALOG_OUTPUT = 245;
    }

    public class SimulationModes
    {
        public static int SIMULATIONNORMAL = 0;
        public static int SIMULATIONFIXED = 1;
    }

    public class FastUpdateRate
    {
        /// <summary>
        /// 600 equals the number SetHighPowerTime writes to high_power_timeout, but that write uses
        /// a literal, so changing this field does not change the write.
        /// </summary>
        public static int TIMEINTERVAL = 600;
    }
    public class ConfigureUpdateRate
    {
        public static int WIRELESS_HART_ENABLED = 2;
        public static int COMMAND_NUMBER = 178;
        public static int COMMAND_NUMBER_48 = 48;
        public static int DISABLE = 0;
        public static int ENABLE = 1;
        public static int COMMAND_NUMBER_9 = 9;
    }

    /// <summary>
    /// this class has constants defined that are used for extracting from the configuration file.
    /// </summary>
    public class DTMWPGConstants
    {
        /// <summary>
        /// Kept as a string constant, so anything compared with it is compared as text, not as a
        /// number.
        /// </summary>
        public const string DeviceTypeID = "9836";
    }    

    /// <summary>
    /// Compared directly against WriteResponse.Status in SetHighPowerTime.OnNext. MISC_WARNING and
    /// UpdateTime share 0x0008, so a status of 8 matches both names and the two cannot be told
    /// apart.
    /// </summary>
    public class DORTEVIKErrorCodes
    {
        public const int CAN_NOT_LOCK_DEVICE = 0x000B;   /* configuration locked */
        public const int MISC_WARNING = 0x0008;
        /// <summary>
        /// 0x0d is 13; it is grouped with CommErrorCode.MULTIDROP_MODE when a failed trim write is
        /// routed back to ApplyZeroPressureGauge.
        /// </summary>
        public const int MODE_ERROR13= 0x0d;

        public const int UpdateTime = 0x0008;
        /// <summary>
        /// Together with APPLIED_VALUE_TOO_LOW (0x000A, i.e. 10), this value sends a failed trim
        /// write back to ApplyZeroPressureGauge.
        /// </summary>
        public const int APPLIED_VALUE_TOO_HIGH = 0x0009;   /* Cannot Apply Zero - Pressure Too High */
        public const int APPLIED_VALUE_TOO_LOW = 0x000A;
    }
    #endregion

    /// <summary>
    /// This method allows the user to set the length of time the device will remain in high power mode.
    /// </summary>
    class SetHighPowerTime : SOLRELIO.Controls.MethodPage
    {
        public SetHighPowerTime(ILogger logger) : base(logger) { }

        /// <summary>
        /// Registers ZeroCancelled as the abort page before the read starts. Next stays unavailable
        /// until the high_power_timeout write inside ReadPressureValues succeeds.
        /// </summary>
        public override void Enter()
        {
            this.Wizard.SetActionButtonState(MethodPageButtonState.Hidden);
            this.Wizard.SetActionButtonState(MethodPageButtonState.Visible);
            this.Wizard.AddAbortMethod("ZeroCancelled", true);
            ReadPressureValues();
        }

        /// <summary>
        /// Writes the trim request: variable code DEV_VAR_PRESSURE (2), one supported trim point
        /// and a trim value of 0.0. A good status clears the page list and queues
        /// SelectCalibrationOptions. A bad status matching parameter too large or too small,
        /// applied value 9 or 10, multidrop mode or 13 clears the list and queues
        /// ApplyZeroPressureGauge. Any other bad status goes to LoadAbortOrErrorPageAfterWriteFail.
        /// </summary>
        public override void OnNext(LoadNextCallback callback)
        {
            this.Wizard.SetActionButtonState(MethodPageButtonState.Hidden);
            this.Wizard.SetActionButtonState(MethodPageButtonState.Visible);

            ItemValueCollection items1 = new ItemValueCollection();
            items1.Add(new ItemValue("device_variable_trim_code", DeviceVariableCodes.DEV_VAR_PRESSURE));
            items1.Add(new ItemValue("pressure_trim_points_supported",1));
            items1.Add(new ItemValue("trim_pressure_value", 0.0));
            // The warning is swapped for the in-progress control before the write starts, so the
            // in-progress control is visible while the device works; this method does not hide it
            // again on any outcome.
            this.Controller.HideControl("ApplyZeroPressurewarn");
            this.Controller.ShowControl("performingZeroInProgress");
            this.Controller.WriteAsync(new OperationContext(), items1, delegate(WriteResponse writeResponse)
            {
                if (writeResponse == null || writeResponse.ResultCollection == null)
                {
                    _Log.Error("SetHighPowerTime :: OnNext : writeCompleted is null");
                    {
                        Wizard.ProcessAbortMethod("ZeroCancelled", true, delegate(bool abortCallback) { });

                        return;
                    }
                }
                if (!StatusCode.IsGood(writeResponse.Status))
                {
                    // Status is compared with CommErrorCode values cast to uint and with plain int
                    // codes; for example, a status of 9 fails this test, matches
                    // APPLIED_VALUE_TOO_HIGH and takes the second branch.
                    if (writeResponse.Status == (uint)CommErrorCode.ERR_PARAMETER_TOO_LARGE || writeResponse.Status == (uint)CommErrorCode.ERR_PARAMETER_TOO_SMALL)
                    {
                        // Clearing the list before adding makes ApplyZeroPressureGauge the only
                        // queued page, so callback moves straight to it; the next two branches do
                        // the same.
                        Wizard.RemoveAllPages();
                        Wizard.AddMethodPage("ApplyZeroPressureGauge");
                        callback();
                        return;
                    }
                    else if (writeResponse.Status == DORTEVIKErrorCodes.APPLIED_VALUE_TOO_HIGH || writeResponse.Status == DORTEVIKErrorCodes.APPLIED_VALUE_TOO_LOW)
                    {
                        Wizard.RemoveAllPages();
                        Wizard.AddMethodPage("ApplyZeroPressureGauge");
                        callback();
                        return;
                    }
                    else if (writeResponse.Status == (uint)CommErrorCode.MULTIDROP_MODE || writeResponse.Status == DORTEVIKErrorCodes.MODE_ERROR13)
                    {
                        Wizard.RemoveAllPages();
                        Wizard.AddMethodPage("ApplyZeroPressureGauge");
                        callback();
                        return;

                    }
                    else
                    {
                        _Log.Error(string.Format("SetHighPowerTime :: OnNext : Write is Failed and Response status code is {0}", writeResponse.Status.Code));
                        // Receives callback so that the helper can advance the wizard to
                        // ZeroCancelled or ErrorPage; this method returns without calling callback
                        // itself.
                        Wizard.LoadAbortOrErrorPageAfterWriteFail(writeResponse, string.Empty, "ZeroCancelled", "ErrorPage", callback);
                        return;
                    }
                }
                else
                {
                    Wizard.RemoveAllPages();
                    Wizard.AddMethodPage("SelectCalibrationOptions");
                    callback();
                    return;
                }
            });
        }

        /// <summary>
        /// Reads drilled_pressure_value and drilled_pressure_units, formats them into
        /// stabalize_zero_measurement_text, shows the result in MessagePage in place of
        /// MessagePage1, and only then writes high_power_timeout 600. Missing or unparsable read
        /// values abort to ZeroCancelled. A missing controller, resource string or text control is
        /// only logged and leaves Next unset.
        /// </summary>
        public void ReadPressureValues()
        {
            EnumerationDefinition _EnumerationDefinition;
            // Filled by TryParse inside the read callback; 0.0 is only its value before parsing.
            float _DrilledPressureValue = 0.0f;
            string _DrilledPressureTrimUnits = string.Empty;

            SOLRELIO.Data.ItemCollection readItems = new SOLRELIO.Data.ItemCollection();
            readItems.Add(new Item("drilled_pressure_value"));
            readItems.Add(new Item("drilled_pressure_units"));

            base.Controller.ReadAsync(new OperationContext(), readItems, delegate(ReadResponse readResponse)
            {
                if (readResponse == null || readResponse.ResultCollection == null)
                {
                    _Log.Error("ReadPressureValues :: Enter : ReadAsync or  ReadAsync.ResultCollection is Null.");
                    {
                        Wizard.ProcessAbortMethod("ZeroCancelled", true, delegate(bool abortCallback) { });

                        return;
                    }
                }

                // Each value is tested for presence and a non-null Value before the indexer below
                // reads its Value.
                if (!readResponse.ResultCollection.Contains("drilled_pressure_value") || readResponse.ResultCollection["drilled_pressure_value"].Value == null)
                {
                    _Log.Error("ReadPressureValues :: Enter : ReadAsync or  ReadAsync.ResultCollection is Null.");
                    {
                        Wizard.ProcessAbortMethod("ZeroCancelled", true, delegate(bool abortCallback) { });
                        return;
                    }
                }
                // The value is turned into text and parsed back with float.TryParse, which uses
                // the current culture; for example, 12.5 gives the text "12.5" and parses to
                // 12.5f, while non-numeric text aborts to ZeroCancelled.
                if (!float.TryParse(readResponse.ResultCollection["drilled_pressure_value"].Value.ToString(), out _DrilledPressureValue))
                {
                    _Log.Error("ReadPressureValues:: Enter :Failed to convert drilled_pressure_value value to float type for the parameter.");
                    {
                       Wizard.ProcessAbortMethod("ZeroCancelled", true, delegate(bool abortCallback) { });
                        return;
                    }
                 }

                if (!readResponse.ResultCollection.Contains("drilled_pressure_units") || readResponse.ResultCollection["drilled_pressure_units"].Value == null)
                {
                    _Log.Error("ReadPressureValues :: Enter : ReadAsync or  ReadAsync.ResultCollection is Null.");
                    {
                        Wizard.ProcessAbortMethod("ZeroCancelled", true, delegate(bool abortCallback) { });

                        return;
                    }
                }

                if (this.Controller == null || this.Controller.ResourceProvider == null)
                {
                    _Log.Error("ReadPressureValues :: Enter : Controller is Null.");
                    return;
                }
                // Units arrive as an enumeration code. The loop picks the first
                // pressure_units_enum child whose Value text equals the read code's text and uses
                // the resource string for that child's Label. If no child matches, the units text
                // stays empty and the message shows the value alone.
                _EnumerationDefinition = this.Controller.Device.GetEnumeration("pressure_units_enum");
                foreach (IConfigurationElement iObj in _EnumerationDefinition.Children)
                {
                    EnumItemDefinition enumItemDefinition = (EnumItemDefinition)iObj;

                    if (enumItemDefinition != null && enumItemDefinition.Value == readResponse.ResultCollection["drilled_pressure_units"].Value.ToString() && this.Controller != null && this.Controller.ResourceProvider != null)
                    {
                        _DrilledPressureTrimUnits = this.Controller.ResourceProvider.GetString(enumItemDefinition.Label);
                        break;
                    }
                }
                 
                   StaticTextBlock textControl = null;
                    string userText = string.Empty;
                    userText = this.Controller.ResourceProvider.GetString("stabalize_zero_measurement_text");

                    if (string.IsNullOrEmpty(userText))
                    {
                        _Log.Error("ReadPressureValues :: userText string is Null");
                        return;
                    }
                    // The value fills placeholder {0} and the units text fills {1}; with a
                    // template "{0} {1}", a value of 0.5 and a label resolving to "psi" give "0.5
                    // psi".
                    userText = string.Format(userText,_DrilledPressureValue, _DrilledPressureTrimUnits);
                   textControl = this.Controller.GetControl("MessagePage") as StaticTextBlock;

                    if (textControl == null)
                    {
                        _Log.Error("ReadPressureValues :: textControl string is Null");
                        return;
                    }
                    textControl.txtStaticText.Text = userText;
                // MessagePage replaces MessagePage1 only after its text is set, so the control
                // appears already filled.
                this.Controller.HideControl("MessagePage1");
                this.Controller.ShowControl("MessagePage");

                    var items2 = new ItemValueCollection();
                    // This write is nested in the read callback and starts only after the message
                    // is displayed, so the read and the write never overlap.
                    items2.Add(new ItemValue("high_power_timeout", 600));
                    this.Controller.WriteAsync(new OperationContext(), items2, delegate(WriteResponse writeResponse) 
                    {

                        if (writeResponse == null || writeResponse.ResultCollection == null)
                        {
                            _Log.Error("SetHighPowerTime :: Enter : writeCompleted is null");
                            {
                                Wizard.ProcessAbortMethod("ZeroCancelled", true, delegate(bool abortCallback) { });

                                return;
                            }
                        }
                        if (!StatusCode.IsGood(writeResponse.Status))
                        {

                            // On a bad status the action button is hidden and no abort is started,
                            // so the page stays without Next.
                            this.Wizard.SetActionButtonState(MethodPageButtonState.Hidden);
                            _Log.Error(string.Format("SetHighPowerTime :: Enter : Write is Failed and Response status code is {0}", writeResponse.Status.Code));
                            return;
                        }
                        else
                        {
                        // Next is offered only here, once high_power_timeout has been written
                        // successfully.
                        this.Wizard.SetActionButtonState(MethodPageButtonState.Next);
                            return;
                        }
                });

            });

        }

        
    }


    /// <summary>
    /// Display calibration results to user show user options for what they would like to do next.
    /// 1. Apply Zero
    /// 2. Linear
    /// 3. Adjust
    /// </summary>
    class SelectCalibrationOption : SOLRELIO.Controls.MethodPage
    {
        /// <summary>
        /// Created in WaitForFiveSeconds and released and nulled on the first elapse, which then
        /// starts the result read.
        /// </summary>
        private System.Timers.Timer _Timer;
        public SelectCalibrationOption(ILogger logger) : base(logger) { }

        /// <summary>
        /// Starts the five-second wait and enables the wizard widget at once; Next is set later, by
        /// ReadPressureValues, after the results are shown.
        /// </summary>
        public override void Enter()
        {
            this.Wizard.SetActionButtonState(MethodPageButtonState.Hidden);
            this.Wizard.SetActionButtonState(MethodPageButtonState.Visible);
            WaitForFiveSeconds();
            Wizard.IsWidgetEnabled = true;
        }

        private void WaitForFiveSeconds()
        {
            this._Timer = new System.Timers.Timer();
            // 5000 ms. As on the dial page, Elapsed runs on a thread-pool thread, so
            // ReadPressureValues starts from that thread.
            this._Timer.Interval = 5000;
            this._Timer.Enabled = true;
            this._Timer.Start();
            _Log.Info("SelectCalibrationOption :: WaitForFiveSeconds : WaitForFiveSeconds ,Five Seconds Timer is Started.");
            this._Timer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimerElapsed);
        }

        private void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (this._Timer != null)
            {
                this._Timer.Stop();
                this._Timer.Elapsed -= new System.Timers.ElapsedEventHandler(OnTimerElapsed);
                this._Timer.Dispose();

                _Log.Info("SelectCalibrationOption :: OnTimerElapsed : OnTimerElapsed ,Five Seconds Timer got Disposed.");
                this._Timer = null;
            }
            // The read runs even when _Timer was already null, so every elapse that reaches this
            // handler starts a read.
            ReadPressureValues();
        }
        /// <summary>
        /// Checks calibration_option1, 2 and 3 in that order and acts on the first whose UserValue
        /// converts to true; Convert.ToBoolean turns a null UserValue into false. If none is true,
        /// the method returns without calling callback and the wizard stays on this page.
        /// </summary>
        public override void OnNext(LoadNextCallback callback)
        {
            if (this.Controller == null || this.Controller.BindableItemCollection == null)
            {
                _Log.Error("SelectCalibrationOption :: OnTimerElapsed : Controller is Null");
                return;
            }
            DataItemCollection _ControllerDataItems = this.Controller.BindableItemCollection;

            // Option 1 only resets high_power_timeout to 0 before queuing zerosuccesspage; this
            // branch does not clear the page list first.
            if (_ControllerDataItems.Contains("calibration_option1") && Convert.ToBoolean(_ControllerDataItems["calibration_option1"].UserValue))
            {
                
                ItemValueCollection items = new ItemValueCollection();
                items.Add(new ItemValue("high_power_timeout", 0));
                this.Controller.WriteAsync(new OperationContext(), items, delegate(WriteResponse HighpowerTimeOutwriteResponse)
                {
                    if (HighpowerTimeOutwriteResponse == null || HighpowerTimeOutwriteResponse.ResultCollection == null)
                    {
                        _Log.Error("ZeroMethGetFlow :: OnNext : writeCompleted is null");
                        {
                            Wizard.ProcessAbortMethod("ZeroCancelled", true, delegate(bool abortCallback) { });

                            return;
                        }
                    }

                    if (!StatusCode.IsGood(HighpowerTimeOutwriteResponse.Status))
                    {
                        _Log.Error(string.Format("ZeroMethGetFlow :: OnNext : Write is Failed and Response status code is {0}", HighpowerTimeOutwriteResponse.Status.Code));
                        Wizard.LoadAbortOrErrorPageAfterWriteFail(HighpowerTimeOutwriteResponse, string.Empty, "ZeroCancelled", "ErrorPage", callback);
                        return;
                    }
                    else
                    {
                        Wizard.AddMethodPage("zerosuccesspage");
                        callback();
                        return;
                    }
                });
            }
            else if (_ControllerDataItems.Contains("calibration_option2") && Convert.ToBoolean(_ControllerDataItems["calibration_option2"].UserValue))
            {
                // Option 2 makes no device write; clearing the list leaves LinearFlowPage as the
                // only queued page.
                Wizard.RemoveAllPages();
                Wizard.AddMethodPage("LinearFlowPage");
                callback();
                return;
            }
            else if (_ControllerDataItems.Contains("calibration_option3") && Convert.ToBoolean(_ControllerDataItems["calibration_option3"].UserValue))
            {

                // Option 3 first writes DEV_VAR_PRESSURE (2) to device_variable_trim_code1. Only
                // on success does it reuse the same collection for high_power_timeout 0 and then
                // queue zerosuccesspage. A failure of either write ends the chain at that write.
                ItemValueCollection writeItems = new ItemValueCollection();
                writeItems.Add(new ItemValue("device_variable_trim_code1", DeviceVariableCodes.DEV_VAR_PRESSURE));
                this.Controller.WriteAsync(new OperationContext(), writeItems, delegate(WriteResponse writeResponse)
                {
                    if (writeResponse == null || writeResponse.ResultCollection == null)
                    {
                        _Log.Error("ZeroMethGetFlow :: OnNext : writeCompleted is null");
                        {
                            Wizard.ProcessAbortMethod("ZeroCancelled", true, delegate(bool abortCallback) { });

                            return;
                        }
                    }
                    if (!StatusCode.IsGood(writeResponse.Status))
                    {
                        _Log.Error(string.Format("ZeroMethGetFlow :: OnNext : Write is Failed and Response status code is {0}", writeResponse.Status.Code));
                        Wizard.LoadAbortOrErrorPageAfterWriteFail(writeResponse, string.Empty, "ZeroCancelled", "ErrorPage", callback);
                        return;
                    }
                    else
                    {
                        // Cleared so that the second write carries only high_power_timeout and not
                        // the trim code again.
                        writeItems.Clear();
                        writeItems.Add(new ItemValue("high_power_timeout", 0));
                        this.Controller.WriteAsync(new OperationContext(), writeItems, delegate(WriteResponse HighpowerTimeOutwriteResponse)
                            {
                                if (HighpowerTimeOutwriteResponse == null || HighpowerTimeOutwriteResponse.ResultCollection == null)
                                {
                                    _Log.Error("ZeroMethGetFlow :: OnNext : writeCompleted is null");
                                    {
                                        Wizard.ProcessAbortMethod("ZeroCancelled", true, delegate(bool abortCallback) { });

                                        return;
                                    }
                                }

                                if (!StatusCode.IsGood(HighpowerTimeOutwriteResponse.Status))
                                {
                                    _Log.Error(string.Format("ZeroMethGetFlow :: OnNext : Write is Failed and Response status code is {0}", HighpowerTimeOutwriteResponse.Status.Code));
                                    Wizard.LoadAbortOrErrorPageAfterWriteFail(HighpowerTimeOutwriteResponse, string.Empty, "ZeroCancelled", "ErrorPage", callback);
                                    return;
                                }
                                else
                                {
                                    Wizard.AddMethodPage("zerosuccesspage");
                                    callback();
                                    return;
                                } 
                            });
                    }
                });
            }
        }

          /* Function to Read the pressure value after the zero calibration is performed sucessfully*/
           public void ReadPressureValues()
           {
               EnumerationDefinition _EnumerationDefinition;
               float _DrilledPressureValue = 0.0f;
               string _DrilledPressureTrimUnits = string.Empty;
               // This runs from the timer handler, after Enter; Next is set only at the end of the
               // read callback.
               this.Wizard.SetActionButtonState(MethodPageButtonState.Hidden);
               this.Wizard.SetActionButtonState(MethodPageButtonState.Visible);

               SOLRELIO.Data.ItemCollection readItems = new SOLRELIO.Data.ItemCollection();
               readItems.Add(new Item("drilled_pressure_value"));
               readItems.Add(new Item("drilled_pressure_units"));

               base.Controller.ReadAsync(new OperationContext(), readItems, delegate(ReadResponse readResponse)
               {
                   if (readResponse.ResultCollection == null)
                   {
                       _Log.Error("ReadPressureValues :: ReadPressureValues : ReadAsync or  ReadAsync.ResultCollection is Null.");
                       {
                           Wizard.ProcessAbortMethod("ZeroCancelled", true, delegate(bool abortCallback) { });

                           return;
                       }
                   }

                   if (!readResponse.ResultCollection.Contains("drilled_pressure_value") || readResponse.ResultCollection["drilled_pressure_value"].Value == null)
                   {
                       _Log.Error("ReadPressureValues :: ReadPressureValues : ReadAsync or  ReadAsync.ResultCollection is Null.");
                       {
                           Wizard.ProcessAbortMethod("ZeroCancelled", true, delegate(bool abortCallback) { });

                           return;
                       }
                   }
                   // The same culture-dependent text round trip as in SetHighPowerTime; a
                   // non-numeric value aborts to ZeroCancelled.
                   if (!float.TryParse(readResponse.ResultCollection["drilled_pressure_value"].Value.ToString(), out _DrilledPressureValue))
                   {
                       _Log.Error("ReadPressureValues :: ReadPressureValues : ReadAsync or  ReadAsync.ResultCollection is Null.");
                       {
                           Wizard.ProcessAbortMethod("ZeroCancelled", true, delegate(bool abortCallback) { });

                           return;
                       }
                   }

                   if (!readResponse.ResultCollection.Contains("drilled_pressure_units") || readResponse.ResultCollection["drilled_pressure_units"].Value == null)
                   {
                       _Log.Error("ReadPressureValues :: ReadPressureValues : ReadAsync or  ReadAsync.ResultCollection is Null.");
                       {
                           Wizard.ProcessAbortMethod("ZeroCancelled", true, delegate(bool abortCallback) { });

                           return;
                       }
                   }

                   if (this.Controller == null)
                   {
                       _Log.Error("ReadPressureValues :: Controller is Null");
                       return;
                   }
                   // The units lookup works as in SetHighPowerTime: the first child whose Value
                   // text matches the read code supplies the label, and otherwise the units text
                   // stays empty.
                   _EnumerationDefinition = this.Controller.Device.GetEnumeration("pressure_units_enum");
                   foreach (IConfigurationElement iObj in _EnumerationDefinition.Children)
                   {
                       EnumItemDefinition enumItemDefinition = (EnumItemDefinition)iObj;

                       if (enumItemDefinition != null && enumItemDefinition.Value == readResponse.ResultCollection["drilled_pressure_units"].Value.ToString() && this.Controller != null && this.Controller.ResourceProvider != null)
                       {
                           _DrilledPressureTrimUnits = this.Controller.ResourceProvider.GetString(enumItemDefinition.Label);
                           break;
                       }
                   }
                   StaticTextBlock textControl = null;
                   string userText = string.Empty;
                   userText = this.Controller.ResourceProvider.GetString("trim_results_text");

                   if (string.IsNullOrEmpty(userText))
                   {
                       _Log.Error("ReadPressureValues :: userText string is Null");
                       return;
                   }
                   // Fills trim_results_text with the value as {0} and the units as {1}; for
                   // example, 0.02 and a label resolving to "psi" become "0.02 psi" in a "{0} {1}"
                   // template.
                   userText = string.Format(userText, _DrilledPressureValue, _DrilledPressureTrimUnits);
                   textControl = this.Controller.GetControl("MessagePage") as StaticTextBlock;

                   if (textControl == null)
                   {
                       _Log.Error("ReadPressureValues :: textControl string is Null");
                       return;
                   }
                   textControl.txtStaticText.Text = userText;

                   if (this.Controller == null)
                   {
                       _Log.Error("SelectCalibrationOption :: OnTimerElapsed : Controller is Null");
                       return;
                   }

                   // The in-progress control is hidden and the option control shown only after the
                   // result text is set; if either control is missing, the method logs and returns
                   // before Next is set.
                   IControl _MsgPageWaitPage = this.Controller.GetControl("performingZeroInProgress");
                   if (_MsgPageWaitPage == null)
                   {
                       _Log.Error("SelectCalibrationOption :: OnTimerElapsed : Unable to get the performingZeroInProgress is Null.");
                       return;
                   }
                   _MsgPageWaitPage.Visible = false;

                   IControl _MethodCompltePage = this.Controller.GetControl("SelectCalibOption");
                   if (_MethodCompltePage == null)
                   {
                       _Log.Error("SelectCalibrationOption :: OnTimerElapsed : Unable to get the SelectCalibOption value is Null.");
                       return;
                   }
                   _MethodCompltePage.Visible = true;
                   // Next is enabled last, so OnNext can be reached only once the results and the
                   // options are on screen.
                   this.Wizard.SetActionButtonState(MethodPageButtonState.Next);
               });
           }
    }

    /* This class handles the following conditions of apply zero pressure gauge
    *  Error Message -0010: Check if Pressure amount exceeds 10% of sensor limits
    *  Error Message -0011: Device is in bad State or Fault.
    *  Error Message -0013: Device is in Mode Error or Multidrop.*/

    class ApplyZeroPressureGauge : SOLRELIO.Controls.MethodPage
    {
        public ApplyZeroPressureGauge(ILogger logger) : base(logger) { }

        /// <summary>
        /// Offers Next and then clears the wizard's queued pages; this page adds no page of its
        /// own.
        /// </summary>
        public override void Enter()
        {
            Wizard.SetActionButtonState(MethodPageButtonState.Next);
            Wizard.RemoveAllPages();
        }
    }
}
