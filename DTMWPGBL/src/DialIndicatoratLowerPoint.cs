/*
 * Shows the lower calibration point of the dial indicator after a two-second wait screen, then
 * moves dial trimming on to the upper point. Enter sets the buttons to Busy, makes abort lead to
 * the dial calibration abort page and starts a timer. The timer callback disposes the timer, swaps
 * the wait layout for the lower calibration layout and returns the buttons to Default. OnNext
 * writes dial_trim_mode 0 and then 2, one after the other, before queuing
 * DialIndicatoratUpperPoint. Adjust leads to AdjustDialIndicatorLRV instead.
 */
using System.Timers;

using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.Data;
using SOLRELIO.UI;
using SOLRELIO.Util;

namespace DTMWPGBL
{
    public class DialIndicatoratLowerPoint : MethodPage
    {
        #region Private Members
        /// <summary>
        /// Created in WaitForTwoSeconds and set back to null in OnTimerElapsed, so null means no
        /// wait is pending.
        /// </summary>
        private System.Timers.Timer _Timer;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="DialIndicatoratLowerPoint" /> class.
        /// </summary>
        public DialIndicatoratLowerPoint (ILogger logger) : base(logger)
        {
        }

        /// <summary>
        /// Entered the page.
        /// </summary>
        public override void Enter ()
        {
            Wizard.SetActionButtonState(MethodPageButtonState.Disabled);
            Wizard.SetActionButtonState(MethodPageButtonState.Busy);
            Wizard.RemoveAbortMethod("OperationCancelled");
            // From here on, abort leads to DialCalibrationAbortPage until
            // CalibratePressureMeasurement.Enter switches it back to OperationCancelled.
            Wizard.AddAbortMethod("DialCalibrationAbortPage", true);
            WaitForTwoSeconds();
        }

        private void WaitForTwoSeconds ()
        {
            _Timer = new System.Timers.Timer();
            // Interval is in milliseconds, so 2000 gives the two-second wait; AutoReset keeps its
            // default of true, which is why OnTimerElapsed stops the timer itself.
            _Timer.Interval = 2000;
            _Timer.Enabled = true;
            _Timer.Start();

            _Log.Info("DialIndicatoratUpperPoint :: WaitForTwoSeconds : WaitForTwoSeconds ,Two Seconds Timer is Started.", LogType.Info);

            _Timer.Elapsed += new ElapsedEventHandler(OnTimerElapsed);
        }

        private void OnTimerElapsed (object sender, ElapsedEventArgs e)
        {
            // Stops, unsubscribes and disposes the timer on its first tick, then clears the field
            // so this cleanup runs at most once.
            if (_Timer != null)
            {
                _Timer.Stop();
                // A new delegate over the same method and instance compares equal, so this removes
                // the handler added in WaitForTwoSeconds.
                _Timer.Elapsed -= new ElapsedEventHandler(OnTimerElapsed);
                _Timer.Dispose();

                _Log.Info("DialIndicatoratUpperPoint :: WaitForTwoSeconds : OnTimerElapsed ,Two Seconds Timer got Disposed.", LogType.Info);

                _Timer = null;
            }

            if (Controller == null)
            {
                _Log.Error("DialIndicatoratUpperPoint :: OnTimerElapsed : Controller is Null", LogType.Info);
                return;
            }

            IControl dialAdjustWaitLayout = Controller.GetControl("DialAdjustWait");
            if (dialAdjustWaitLayout == null)
            {
                _Log.Error("DialIndicatoratLowerPoint :: OnTimerElapsed : Unable to get the DialAdjustWait value is Null.", LogType.Info);
                return;
            }
            // The wait layout is hidden before the calibration layout is looked up, so if
            // DialLowerCalibration is missing the page shows neither layout.
            dialAdjustWaitLayout.Visible = false;

            IControl dialLowerCalibrationLayout = Controller.GetControl("DialLowerCalibration");
            if (dialLowerCalibrationLayout == null)
            {
                _Log.Error("DialIndicatoratLowerPoint :: HandleVisible : Unable to get the DialLowerCalibration value is Null.", LogType.Info);
                return;
            }
            dialLowerCalibrationLayout.Visible = true;
            // Buttons go to Default, with Adjust, only when both layouts were found; any lookup failure
            // leaves them Busy.
            Wizard.SetActionButtonState(MethodPageButtonState.Default);
        }

        /// <summary>
        /// Called when [next].
        /// </summary>
        /// <param name="callback">The callback.</param>
        public override void OnNext (LoadNextCallback callback)
        {
            // The same collection is reused for the second write: it is cleared and refilled
            // inside the first write's callback.
            ItemValueCollection itemValue = new ItemValueCollection();
            itemValue.Add(new ItemValue("dial_trim_mode", 0));

            // The writes are chained: dial_trim_mode 2 goes out only after the write of 0 reports
            // a good status, and the upper point page is queued only after both succeed.
            Controller.WriteAsync(new OperationContext(), itemValue, writeResponse =>
            {
                if (writeResponse == null || writeResponse.ResultCollection == null)
                {
                    _Log.Error("DialIndicatoratLowerPoint :: OnNext : writeCompleted is null", LogType.Info);
                    // A missing response or result collection leads to the dial calibration abort
                    // page; the empty callback means nothing else runs afterwards.
                    Wizard.ProcessAbortMethod("DialCalibrationAbortPage", true, (abortCallback) =>
                        {
                            return;
                        });
                    return;
                }

                if (!StatusCode.IsGood(writeResponse.Status))
                {
                    _Log.Error(string.Format("DialIndicatoratLowerPoint :: OnNext : Write is Failed and Response status code is {0}", writeResponse.Status.Code), LogType.Info);
                    // A failed write passes OperationCancelled as the abort page here, unlike the
                    // missing response case above.
                    Wizard.LoadAbortOrErrorPageAfterWriteFail(writeResponse, string.Empty, "OperationCancelled", "ErrorPage", callback);
                    return;
                }

                itemValue.Clear();
                itemValue.Add(new ItemValue("dial_trim_mode", 2));

                Controller.WriteAsync(new OperationContext(), itemValue, writeResponse1 =>
                    {
                        if (writeResponse1 == null || writeResponse1.ResultCollection == null)
                        {
                            _Log.Error("DialIndicatoratLowerPoint :: OnNext : writeCompleted is null", LogType.Info);
                            Wizard.ProcessAbortMethod("DialCalibrationAbortPage", true, (abortCallback) =>
                                {
                                    return;
                                });
                            return;
                        }

                        if (!StatusCode.IsGood(writeResponse1.Status))
                        {
                            _Log.Error(string.Format("DialIndicatoratLowerPoint :: OnNext : Write is Failed and Response status code is {0}", writeResponse1.Status.Code), LogType.Info);
                            Wizard.LoadAbortOrErrorPageAfterWriteFail(writeResponse1, string.Empty, "OperationCancelled", "ErrorPage", callback);
                            return;
                        }

                        Wizard.AddMethodPage("DialIndicatoratUpperPoint");
                        callback.Invoke();
                    });
            });

        }

        /// <summary>
        /// Called when [adjust].
        /// </summary>
        /// <param name="callback">The callback.</param>
        public override void Adjust (LoadAdjustCallback callback)
        {
            // Adjust queues the LRV adjustment page without any device write.
            Wizard.AddMethodPage("AdjustDialIndicatorLRV");
            callback.Invoke();
        }

    }
}
