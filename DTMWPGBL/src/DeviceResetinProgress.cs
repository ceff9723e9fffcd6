/*
 * Waits a fixed 18 seconds after a reset has been requested, then reads "join_status". It shows a
 * success or failure text from the resource provider in the "reset_progress" text block. Enter
 * starts the timer, and the Elapsed handler disposes of the timer and issues the read.
 */
using System;
using System.Linq;
using System.Text;
using System.Timers;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.UI;
using SOLRELIO.HART;
using SOLRELIO.Util;
using SOLRELIO.Data;

namespace DTMWPGBL
{
    public class DeviceResetinProgress : MethodPage
    {
        #region Constructor Method

        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceResetinProgress(ILogger logger)
            : base(logger)
        {
        }
        #endregion

        #region Private Fields

        /// <summary>
        /// Created on entry and set back to null by the first Elapsed call.
        /// </summary>
        System.Timers.Timer _Timer;

        /// <summary>
        /// Taken from the "reset_progress" control after the read completes.
        /// </summary>
        private StaticTextBlock _TextControl;
        #endregion

        #region Enter Method

        /// <summary>
        /// This method performs the actions once the page is entered.
        /// </summary>
        public override void Enter()
        {
            Wizard.SetActionButtonState(MethodPageButtonState.Next);
            Wizard.SetActionButtonState(MethodPageButtonState.Cancel);
            WaitForSixteenSeconds();
        }
        #endregion

        #region 18 Sec Delay

        /// <summary>
        /// Starts a timer that calls OnTimerElapsed
        /// after an 18 seconds wait.
        /// </summary>
        private void WaitForSixteenSeconds()
        {
            _Timer = new System.Timers.Timer();
            // 18 * 1000 = 18000 milliseconds.
            _Timer.Interval = 18 * 1000;
            _Timer.Enabled = true;
            // AutoReset keeps its default of true, so the timer would repeat. OnTimerElapsed stops
            // and disposes of it on the first tick, so the wait happens only once.
            _Timer.Start();
            _Log.Info("DeviceReset :: WaitForEighteenSeconds : WaitForEighteenSeconds ,Three Seconds Timer is Started.");
            _Timer.Elapsed += new ElapsedEventHandler(OnTimerElapsed);
        }

        /// <summary>
        /// Called on System timer event
        /// </summary>
        /// <param name="sender">Contains the reference to the timer</param>
        /// <param name="e">Contains the event args</param>
        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // The null check skips the teardown once the timer has already been released.
            if (_Timer != null)
            {
                _Timer.Stop();
                _Timer.Elapsed -= new ElapsedEventHandler(OnTimerElapsed);
                _Timer.Dispose();
                _Log.Info("DeviceReset :: WaitForEighteenSeconds : OnTimerElapsed ,Eighteen Seconds Timer got Disposed.");
                _Timer = null;
            }
            // Stays 0, which selects the success text, unless the read below sets it to 1.
            int joinStatus = 0;
            ItemCollection itemsToRead = new ItemCollection() { new Item("join_status") }; ;
            Controller.ReadAsync(new OperationContext(), itemsToRead, delegate(ReadResponse readResponse)
            {
                // Only a read that fails and still returns a "join_status" result with spec error
                // ERR_XMTR_SPECIFIC or ERR_BUSY counts as a failed reset. A good read, or a
                // failure with any other code, keeps 0 and shows the success text.
                if (StatusCode.IsGood(readResponse.Status) == false && readResponse.ResultCollection != null && readResponse.ResultCollection.Contains("join_status"))
                {
                    if (readResponse.ResultCollection["join_status"].StatusCode.SpecErrorCode == CommErrorCode.ERR_XMTR_SPECIFIC
                        || readResponse.ResultCollection["join_status"].StatusCode.SpecErrorCode == CommErrorCode.ERR_BUSY)
                    {
                        joinStatus = 1;
                    }
                }
                if (Controller == null || Controller.ResourceProvider == null)
                {
                    _Log.Error("DeviceReset :: OnTimerElapsed : Controller value is Null.");
                    return;
                }
                IControl resetProgress = Controller.GetControl("reset_progress");
                if (resetProgress == null)
                {
                    _Log.Error("DeviceReset :: OnTimerElapsed : reset_progress is Null.");
                    return;
                }
                string resetString = string.Empty;

                if (joinStatus == 0)
                {
                    resetString = Controller.ResourceProvider.GetString("device_reset_success_text");
                }
                else
                {
                    resetString = Controller.ResourceProvider.GetString("device_reset_fail_text");
                }

                // A missing resource string leaves both the page text and the buttons unchanged.
                if (string.IsNullOrEmpty(resetString))
                {
                    _Log.Error("DeviceReset :: OnTimerElapsed : resetString is Null.");
                    return;
                }
                // The button state is set before the cast, so it changes even if the control is
                // not a StaticTextBlock.
                Wizard.SetActionButtonState(MethodPageButtonState.OK);
                _TextControl = resetProgress as StaticTextBlock;
                if (_TextControl == null)
                {
                    _Log.Error("DeviceReset :: OnTimerElapsed : WaitPageStaticTextBlock is Null.");
                    return;
                }
                _TextControl.SetLabelText(resetString);
            });
        }
        #endregion
    }
}
