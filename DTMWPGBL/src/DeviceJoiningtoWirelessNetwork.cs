/*
 * Waits a fixed period after the page is entered, then reads the device's join status and, on a
 * good read, replaces the text of a static text control with a success message from resources.
 * Enter sets the action button and starts the wait. The timer's Elapsed handler disposes the timer
 * and issues a high-priority asynchronous read, and the read callback decides the final button
 * state. The button returns to Normal only when the read, control lookup, resource string and cast
 * all succeed. A bad read aborts the method, while any other failure logs and leaves the page
 * busy.
 */
using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.UI;
using SOLRELIO.Util;

namespace DTMWPGBL
{
    /// <summary>
    /// This class implements a WPF Page which derives from MethodPage.
    /// </summary>
    public class DeviceJoiningtoWirelessNetwork : MethodPage
    {
        /// <summary>
        /// Created for each wait and set back to null once it fires, which is what the null check
        /// in the handler tests before stopping and disposing it.
        /// </summary>
        private System.Timers.Timer _Timer;
        private StaticTextBlock _TextControl;

        public DeviceJoiningtoWirelessNetwork(ILogger logger)
            : base(logger)
        {
        }
        /// <summary>
        /// Executed when this method is first loaded and entered by the wizard.
        /// Use this to initialize your page.
        /// </summary>
        public override void Enter()
        {
            _Log.Info("DeviceJoiningtoWirelessNetwork :: Enter : Enter set the button state into Initial.");
            Wizard.SetActionButtonState(MethodPageButtonState.Initial);
            WaitForEightteenSeconds();
        }

        /// <summary>
        /// The timer gets a 15000 ms interval and no synchronizing object, so System.Timers.Timer
        /// raises Elapsed on a thread-pool thread; the handler and the read callback it starts run
        /// there, not on the thread that called Enter.
        /// </summary>
        private void WaitForEightteenSeconds()
        {
            Wizard.SetActionButtonState(MethodPageButtonState.Initial);
            Wizard.SetActionButtonState(MethodPageButtonState.Busy);
            _Timer = new System.Timers.Timer();
            _Timer.Interval = 15000;
            _Timer.Enabled = true;
            _Timer.Start();
            _Log.Info("DeviceJoiningtoWirelessNetwork :: WaitForEightteenSeconds : WaitForThreeSeconds ,Three Seconds Timer is Started.");
            _Timer.Elapsed += OnTimerElapsed;
        }

        private void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (_Timer != null)
            {
                // Stop and unsubscribe make the wait one-shot; AutoReset keeps its default of
                // true, so without them the handler would repeat the read every 15 seconds.
                _Timer.Stop();
                _Timer.Elapsed -= OnTimerElapsed;
                _Timer.Dispose();
                _Log.Info("DeviceJoiningtoWirelessNetwork :: WaitForEightteenSeconds : OnTimerElapsed ,Three Seconds Timer got Disposed.");
                _Timer = null;
            }

            ItemCollection joinStatusItems = new ItemCollection();
            joinStatusItems.Add(new SOLRELIO.Data.Item("join_status"));
            IWidgetController controller = Controller;
            OperationContext context = new OperationContext();
            context.Priority = Priorities.High;

            // Only the read's status is inspected; the returned join_status value is not used to
            // choose the message.
            controller.ReadAsync(context, joinStatusItems, delegate (SOLRELIO.Client.ReadResponse readResponse)
            {
                if (!StatusCode.IsGood(readResponse.Status))
                {
                    Wizard.SetActionButtonState(MethodPageButtonState.Initial);
                    _Log.Error("DeviceJoiningtoWirelessNetwork :: OnTimerElapsed : ReadAsync or  ReadAsync.ResultCollection is Null.");
                    Wizard.ProcessAbortMethods(delegate (bool abortmethodcallback) { });
                    return;
                }

                // From here each failure logs and returns without resetting the button, leaving it
                // Busy from the wait.
                if (Controller == null || Controller.ResourceProvider == null)
                {
                    _Log.Error("DeviceJoiningtoWirelessNetwork :: OnTimerElapsed : Controller value is Null.");
                    return;
                }

                IControl joinControl = Controller.GetControl("join_starting");
                if (joinControl == null)
                {
                    _Log.Error("DeviceJoiningtoWirelessNetwork :: Enter : RadiobuttonSimulationPage is Null");
                    return;
                }

                string successText = Controller.ResourceProvider.GetString("join_success_text");
                if (string.IsNullOrEmpty(successText))
                {
                    _Log.Error("DeviceJoiningtoWirelessNetwork :: OnTimerElapsed : join_success_text is Null.");
                    return;
                }

                _TextControl = joinControl as StaticTextBlock;
                if (_TextControl == null)
                {
                    _Log.Error("DeviceJoiningtoWirelessNetwork :: OnTimerElapsed : WaitPageStaticTextBlock is Null.");
                    return;
                }

                _TextControl.SetLabelText(successText);
                Wizard.SetActionButtonState(MethodPageButtonState.Normal);
            });
        }
    }
}
