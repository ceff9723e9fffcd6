/*
 * Shows the upper calibration point of the dial indicator after a two-second wait, then ends dial
 * trimming and restores the dial update rate before pressure calibration. The timer logic is the
 * same as on the lower-point page but uses the DialAdjustWait1 and DialUpperCalibration layouts,
 * and Enter leaves the abort methods unchanged. OnNext writes dial_trim_mode 0 and then reads the
 * _dialUpdateRate and dialUpdateRateValue objects that IndicateDialGauge stored on the controller.
 * When the rate was changed, it writes the saved value back to dial_update_rate before queuing
 * CalibratePressureMeasurement. Adjust leads to AdjustDialIndicatorURV.
 */
using System.Timers;

using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.Data;
using SOLRELIO.UI;
using SOLRELIO.Util;

namespace DTMWPGBL
{
    public class DialIndicatoratUpperPoint : MethodPage
    {
        #region Private Members
        /// <summary>
        /// Holds the pending two-second wait timer between Enter and its first Elapsed event; it is
        /// null once that event has cleaned it up.
        /// </summary>
        private System.Timers.Timer _Timer;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="DialIndicatoratUpperPoint" /> class.
        /// </summary>
        public DialIndicatoratUpperPoint (ILogger logger) : base(logger)
        {
        }

        /// <summary>
        /// Entered the page.
        /// </summary>
        public override void Enter ()
        {
            Wizard.SetActionButtonState(MethodPageButtonState.Disabled);
            // Busy stays until OnTimerElapsed finds both layouts and sets Default; a missing
            // layout leaves the buttons Busy.
            Wizard.SetActionButtonState(MethodPageButtonState.Busy);
            WaitForTwoSeconds();
        }

        private void WaitForTwoSeconds ()
        {
            _Timer = new System.Timers.Timer();
            // 2000 ms; with AutoReset left at true the timer would keep firing, so OnTimerElapsed
            // stops and disposes it on the first tick.
            _Timer.Interval = 2000;
            _Timer.Enabled = true;
            _Timer.Start();

            _Log.Info("DialIndicatoratUpperPoint :: WaitForTwoSeconds : WaitForTwoSeconds ,Two Seconds Timer is Started.", LogType.Info);

            _Timer.Elapsed += new ElapsedEventHandler(OnTimerElapsed);
        }

        private void OnTimerElapsed (object sender, ElapsedEventArgs e)
        {
            if (_Timer != null)
            {
                _Timer.Stop();
                _Timer.Elapsed -= new ElapsedEventHandler(OnTimerElapsed);
                _Timer.Dispose();
                _Log.Info("DialIndicatoratUpperPoint :: OnTimerElapsed : OnTimerElapsed ,Two Seconds Timer got Disposed.", LogType.Info);
                _Timer = null;
            }

            if (Controller == null)
            {
                _Log.Error("DialIndicatoratUpperPoint :: OnTimerElapsed : Controller is Null", LogType.Info);
                return;
            }

            // This page uses the DialAdjustWait1 layout, not the DialAdjustWait layout of the
            // lower-point page.
            IControl dialAdjustWaitLayout = Controller.GetControl("DialAdjustWait1");
            if (dialAdjustWaitLayout != null)
            {
                // Hidden before DialUpperCalibration is looked up, so a missing upper layout
                // leaves neither layout visible.
                dialAdjustWaitLayout.Visible = false;

                IControl dialUpperCalibrationLayout = Controller.GetControl("DialUpperCalibration");
                if (dialUpperCalibrationLayout != null)
                {
                    dialUpperCalibrationLayout.Visible = true;
                }

                if (dialUpperCalibrationLayout == null)
                {
                    _Log.Error("DialIndicatoratUpperPoint :: OnTimerElapsed : Unable to get the DialUpperCalibrationLayout value is Null.", LogType.Info);
                    return;
                }
            }
            else
            {
                _Log.Error("DialIndicatoratUpperPoint :: OnTimerElapsed : Unable to get the DialAdjustWait1Layout is Null.", LogType.Info);
                return;
            }
            // Reached only when both layouts were found; each lookup failure returns earlier with
            // the buttons still Busy.
            Wizard.SetActionButtonState(MethodPageButtonState.Default);
        }


        /// <summary>
        /// Called when [next].
        /// </summary>
        /// <param name="callback">The callback.</param>
        public override void OnNext (LoadNextCallback callback)
        {
            ItemValueCollection itemValue = new ItemValueCollection();
            itemValue.Add(new ItemValue("dial_trim_mode", 0));

            // The trim mode write comes first; the update rate is restored only after this write
            // reports a good status.
            Controller.WriteAsync(new OperationContext(), itemValue, writeResponse =>
                {
                    if (writeResponse == null || writeResponse.ResultCollection == null)
                    {
                        _Log.Error("DialIndicatoratUpperPoint :: OnNext : writeCompleted is null", LogType.Info);
                        Wizard.ProcessAbortMethod("DialCalibrationAbortPage", true, (abortCallback) =>
                            {
                                return;
                            });

                        return;
                    }

                    if (!SOLRELIO.Common.StatusCode.IsGood(writeResponse.Status))
                    {
                        _Log.Error(string.Format("DialIndicatoratUpperPoint :: OnNext : Write is Failed and Response status code is {0}", writeResponse.Status.Code), LogType.Info);
                        Wizard.LoadAbortOrErrorPageAfterWriteFail(writeResponse, string.Empty, "OperationCancelled", "ErrorPage", callback);
                        return;
                    }

                    // This check and the null checks below log and return without invoking the
                    // callback, so the wizard stays on this page.
                    if (Controller == null || Controller.Device == null)
                    {
                        _Log.Error("CalibrateOptions :: OnNext : Controller is Null", LogType.Info);
                        return;
                    }

                    // IndicateDialGauge.OnNext stores true here when it changed the rate to 2, and
                    // false when the rate was already 2.
                    object dialUpdateRate = Controller.GetObject("_dialUpdateRate");
                    if (dialUpdateRate == null)
                    {
                        _Log.Error("CalibrateOptions :: OnNext : _dialUpdateRate value is Null", LogType.Info);
                        return;
                    }

                    bool isSkipped;
                    // The stored bool prints as "True" or "False", which bool.TryParse accepts
                    // without regard to case; any other text leaves isSkipped false and skips the
                    // restore.
                    bool.TryParse(dialUpdateRate.ToString(), out isSkipped);

                    if (isSkipped == true)
                    {
                        // Holds the rate that was read before IndicateDialGauge set it to 2; for
                        // example, a saved 0 is written back as dial_update_rate 0.
                        object value = Controller.GetObject("dialUpdateRateValue");
                        if (value == null)
                        {
                            _Log.Error("CalibrateOptions :: OnNext : dialUpdateRateValue value is Null", LogType.Info);
                            return;
                        }

                        // The collection from the trim write is cleared, so only dial_update_rate
                        // is sent.
                        itemValue.Clear();
                        itemValue.Add(new ItemValue("dial_update_rate", value));

                        Controller.WriteAsync(new OperationContext(), itemValue, writeResponse1 =>
                            {
                                if (writeResponse1 == null || writeResponse1.ResultCollection == null)
                                {
                                    _Log.Error("DialIndicatoratUpperPoint :: OnNext : writeCompleted is null", LogType.Info);
                                    Wizard.ProcessAbortMethod("DialCalibrationAbortPage", true, (abortCallback) =>
                                        {
                                            return;
                                        });
                                    return;
                                }

                                if (!StatusCode.IsGood(writeResponse1.Status))
                                {
                                    _Log.Error(string.Format("DialIndicatoratUpperPoint :: OnNext : Write is Failed and Response status code is {0}", writeResponse1.Status.Code), LogType.Info);
                                    // A failed restore write uses DialCalibrationAbortPage as the
                                    // abort page, while the earlier trim write uses
                                    // OperationCancelled.
                                    Wizard.LoadAbortOrErrorPageAfterWriteFail(writeResponse1, string.Empty, "DialCalibrationAbortPage", "ErrorPage", callback);
                                    return;
                                }

                                Wizard.AddMethodPage("CalibratePressureMeasurement");
                                callback.Invoke();
                            });
                    }
                    else
                    {
                        // With no saved rate to restore, the page advances right after the trim
                        // write.
                        Wizard.AddMethodPage("CalibratePressureMeasurement");
                        callback.Invoke();
                    }
                });
        }

        /// <summary>
        /// Called when [adjust].
        /// </summary>
        /// <param name="callback">The callback.</param>
        public override void Adjust (LoadAdjustCallback callback)
        {
            // Adjust queues the URV adjustment page without any device write.
            Wizard.AddMethodPage("AdjustDialIndicatorURV");
            callback.Invoke();
        }
    }
}
