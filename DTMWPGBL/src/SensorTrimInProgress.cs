/*
 * Shows the result of the sensor trim and lets the user choose what to do next. Enter fills
 * trim_results from drilledPressureValue1 and drilledPressureUnitStr, both stored by
 * AppliedCalibration.OnNext, and starts a five-second timer. The timer's handler swaps the
 * PerfomingLowerTrim message for the CalibrateOptions control and enables Next. OnNext acts on the
 * first of three checked options, each of which writes high_power_timeout (option three also
 * writes a trim code) before routing to TrimSuccessPage or back to StabalizeMeasurement. Back is
 * turned off in Enter and Next is enabled only in the timer handler, so the options can't be
 * submitted before the timer fires.
 */
using System;
using System.Linq;
using System.Text;
using SOLRELIO.Device;
using SOLRELIO.Controls;
using SOLRELIO.Util;
using SOLRELIO.Data;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.UI;

using System.Timers;
using System.Windows;

namespace DTMWPGBL
{
    //---------------------------------------------------------------------
    // SensorTrimInProgress
    //---------------------------------------------------------------------

    public class SensorTrimInProgress : MethodPage
    {
        /// <summary>
        /// Created fresh on each Enter; the first Elapsed event disposes it and sets it to null.
        /// </summary>
        private System.Timers.Timer _Timer;

        public SensorTrimInProgress(ILogger logger) : base(logger)
        {

        }
        public override void Enter()
        {
            Wizard.SetActionButtonState(MethodPageButtonState.BackOff);
            Wizard.SetActionButtonState(MethodPageButtonState.HelpHide);

            // The timer starts before any checks, so the early returns below don't stop the
            // message swap; OnTimerElapsed does its own controller checks.
            WaitForFiveSeconds();

            if (Controller == null || Controller.Device == null)
            {
                _Log.Error("CalibrateOptions :: OnNext : Controller is Null");
                return;
            }


            // drilledPressureValue1 holds the value entered on AppliedCalibration; the unit string
            // is the label matched from pressure_units_enum there, and it may be empty.
            object objDrilledPressureValue = Controller.GetObject("drilledPressureValue1");
            object objDrilledPressureUnitStr = Controller.GetObject("drilledPressureUnitStr");

            if (objDrilledPressureValue == null || objDrilledPressureUnitStr == null)
            {
                _Log.Error("SensorTrimInProgress :: Enter : Drilled Pressure and Trim Unit Value is Null");
                Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate (bool abortCallback)
                {

                });
                return;
            }

            string staticText = string.Empty;
            staticText = ((SOLRELIO.Configuration.ConfigurationElement)Controller.GetControl("trim_results").Definition).Label;
            staticText = Controller.ResourceProvider.GetString(staticText);
            // Unlike the value check above, a missing text resource only logs and returns without
            // an abort page; the timer still fires and enables Next.
            if (string.IsNullOrEmpty(staticText))
            {
                _Log.Error("SensorTrimInProgress :: Enter : Trim Results string is Null");
                return;
            }

            // {0} takes the entered value and {1} the unit, so a "{0} {1}" format with "0.5" and
            // "bar" gives "0.5 bar".
            staticText = string.Format(staticText, objDrilledPressureValue, objDrilledPressureUnitStr);

            StaticTextBlock staticTextBlock = null;
            // A control of another type gives null here, and the text is left unset without
            // aborting.
            staticTextBlock = Controller.GetControl("trim_results") as StaticTextBlock;

            if (staticTextBlock == null)
            {
                _Log.Error("SensorTrimInProgress :: Enter : Trim Results string is Null");
                return;
            }
            staticTextBlock.txtStaticText.Text = staticText;
            Wizard.IsWidgetEnabled = true;

        }

        //---------------------------------------------------------------------
        // WaitForFiveSeconds
        //  Waits for five seconds to display the "Perfoming Lower Trim..." dynamic message.
        //---------------------------------------------------------------------
        private void WaitForFiveSeconds()
        {

            // The timer keeps the default AutoReset, so ticks would repeat every 5000 ms; the
            // handler stops and disposes it on the first tick, making it a one-shot delay. The
            // method returns at once rather than blocking, and the handler is attached well within
            // the first interval.
            _Timer = new System.Timers.Timer();
            _Timer.Interval = 5000;
            _Timer.Enabled = true;
            _Timer.Start();
            _Log.Info("SensorTrimInProgress :: WaitForFiveSeconds : WaitForFiveSeconds ,Five Seconds Timer is Started.");
            _Timer.Elapsed += new ElapsedEventHandler(OnTimerElapsed);
        }
        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Only the tick that still finds the timer tears it down, and the field is left null
            // so the next Enter creates a new one.
            if (_Timer != null)
            {
                _Timer.Stop();
                _Timer.Elapsed -= new ElapsedEventHandler(OnTimerElapsed);
                _Timer.Dispose();
                _Log.Info("SensorTrimInProgress :: WaitForFiveSeconds : OnTimerElapsed ,Three Seconds Timer got Disposed.");
                _Timer = null;
            }
            if (Controller == null)
            {
                _Log.Error("SensorTrimInProgress :: OnTimerElapsed : Controller is Null");
                return;
            }
            // If either control is missing, the handler returns before enabling Next, leaving Next
            // in its earlier state.
            IControl perfomingLowerTrimControl = Controller.GetControl("PerfomingLowerTrim");
            if (perfomingLowerTrimControl == null)
            {
                _Log.Error("SensorTrimInProgress :: OnTimerElapsed : Perfoming Lower Trim Control is Null");
                return;
            }
            perfomingLowerTrimControl.Visible = false;

            IControl calibrateOptionsControl = Controller.GetControl("CalibrateOptions");
            if (calibrateOptionsControl == null)
            {
                _Log.Error("SensorTrimInProgress :: OnTimerElapsed : Unable to get the Calibrate Options Control is Null.");
                return;
            }
            calibrateOptionsControl.Visible = true;
            // This is the only place on this page that enables Next.
            Wizard.SetActionButtonState(MethodPageButtonState.NextEnabled);


        }

        public override void OnNext(LoadNextCallback callback)
        {

            // Options are tested in order one, two, three; the first one present and true wins,
            // and if none is, OnNext returns without calling the callback, so the page stays.
            DataItemCollection bindableItemCollection = Controller.BindableItemCollection;
            // Convert.ToBoolean turns a null UserValue into false, so an unset option counts as
            // unchecked.
            if (bindableItemCollection.Contains("calibration_option1") && Convert.ToBoolean(bindableItemCollection["calibration_option1"].UserValue))
            {
                ItemValueCollection writeinput = new ItemValueCollection();
                // Option one writes 0 to high_power_timeout and judges success by the overall
                // response status.
                writeinput.Add(new ItemValue("high_power_timeout", 0));
                Controller.WriteAsync(new OperationContext(), writeinput, delegate (WriteResponse writeResponse)
                {
                    if (writeResponse == null || writeResponse.ResultCollection == null)
                    {
                        _Log.Error("SensorTrimInProgress :: OnNext : writeCompleted is null");
                        Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate (bool abortCallback)
                        {

                        });
                        return;
                    }
                    else if (!StatusCode.IsGood(writeResponse.Status))
                    {
                        _Log.Error(string.Format("SensorTrimInProgress :: OnNext : Write is Failed and Response status code is {0}", writeResponse.Status.Code));
                        Wizard.LoadAbortOrErrorPageAfterWriteFail(writeResponse, string.Empty, "PressureCalibrationAbortPage", "ErrorPage", callback);
                        return;
                    }
                    else
                    {
                        Wizard.AddMethodPage("TrimSuccessPage");
                        callback();
                        return;
                    }
                });
            }
            else if (bindableItemCollection.Contains("calibration_option2") && Convert.ToBoolean(bindableItemCollection["calibration_option2"].UserValue))
            {
                ItemValueCollection writeinput = new ItemValueCollection();
                // Option two writes 600, as PerfomLowerTrim does, and checks the item's own
                // status; on success it clears all pages and returns to StabalizeMeasurement for
                // another pass.
                writeinput.Add(new ItemValue("high_power_timeout", 600));
                Controller.WriteAsync(new OperationContext(), writeinput, delegate (WriteResponse writeRespons)
                {
                    if (writeRespons == null || writeRespons.ResultCollection == null)
                    {
                        _Log.Error("SensorTrimInProgress :: OnNext : writeCompleted is null");
                        Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate (bool abortCallback)
                        {

                        });
                        return;
                    }
                    else if (!StatusCode.IsGood(writeRespons.ResultCollection["high_power_timeout"].StatusCode))
                    {

                        _Log.Error(string.Format("SensorTrimInProgress :: OnNext : Write is Failed and Response status code is {0}", writeRespons.Status.Code));
                        Wizard.LoadAbortOrErrorPageAfterWriteFail(writeRespons, string.Empty, "PressureCalibrationAbortPage", "ErrorPage", callback);
                        return;
                    }
                    else
                    {
                        Wizard.RemoveAllPages();
                        Wizard.AddMethodPage("StabalizeMeasurement");
                        callback();
                        return;
                    }
                });
            }
            else if (bindableItemCollection.Contains("calibration_option3") && Convert.ToBoolean(bindableItemCollection["calibration_option3"].UserValue))
            {

                ItemValueCollection writeinput = new ItemValueCollection();
                // Option three writes trim code 2 to device_variable_trim_code1 together with
                // timeout 0 in one request; the overall status decides success.
                writeinput.Add(new ItemValue("device_variable_trim_code1", 2));
                writeinput.Add(new ItemValue("high_power_timeout", 0));

                Controller.WriteAsync(new OperationContext(), writeinput, delegate (WriteResponse writeResponse)
                {
                    if (writeResponse == null || writeResponse.ResultCollection == null)
                    {
                        _Log.Error("SensorTrimInProgress :: OnNext : writeCompleted is null");
                        Wizard.ProcessAbortMethod("PressureCalibrationAbortPage", true, delegate (bool abortCallback)
                        {

                        });
                        return;
                    }
                    else if (!StatusCode.IsGood(writeResponse.Status))
                    {
                        _Log.Error(string.Format("SensorTrimInProgress :: OnNext : Write is Failed and Response status code is {0}", writeResponse.Status.Code));
                        Wizard.LoadAbortOrErrorPageAfterWriteFail(writeResponse, string.Empty, "PressureCalibrationAbortPage", "ErrorPage", callback);
                        return;
                    }
                    else
                    {
                        Wizard.AddMethodPage("TrimSuccessPage");
                        callback();
                    }
                });
            }
        }
    }
}
