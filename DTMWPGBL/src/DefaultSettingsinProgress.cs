/*
 * Shows a progress indicator on entry, then after a 6000 ms System.Timers.Timer swaps it for the
 * restore option and enables Next. Enter disables Next and Help and calls WaitForFiveSeconds,
 * which stores the timer in the _Timer field. OnTimerElapsed reads that field, stops and disposes
 * the timer and clears the field, so the swap happens once. On Next, OnNext goes straight to the
 * RestoreCompleted page when keep_current_cal is true. Otherwise it calls HandleVisible to show
 * the in-progress control, writes 2 to device_variable_trim_code1, then reads
 * Restore_factory_trim, and only after both succeed adds RestoreCompleted and invokes the
 * callback.
 */
namespace DTMWPGBL
{
    using System;
    using System.Timers;
    using SOLRELIO.Client;
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;
    using SOLRELIO.Controls;
    using SOLRELIO.Data;
    using SOLRELIO.UI;
    using SOLRELIO.Util;    

    /// <summary>
    /// This method page allows the user to configure the process calibration values.
    /// </summary>
    public class DefaultSettingsinProgress : MethodPage
    {
        /// <summary>
        /// Timer that delays showing the restore option while default settings are applied.
        /// </summary>
        private System.Timers.Timer _Timer;
      
        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultSettingsinProgress" /> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        public DefaultSettingsinProgress(ILogger logger)
                         : base(logger)
        {
        }

        /// <summary>
        /// This is called when the method page is displayed.
        /// It disables the Next and Help buttons and starts the progress timer.
        /// </summary>
        public override void Enter()
        {
            // The widget is enabled, but Next and Help stay disabled until the timer handler
            // re-enables Next.
            base.Wizard.IsWidgetEnabled = true;
            base.Wizard.SetActionButtonState(MethodPageButtonState.NextDisabled);
            base.Wizard.SetActionButtonState(MethodPageButtonState.HelpDisabled);

            // Enter returns at once; swapping the controls and enabling Next happen later, in
            // OnTimerElapsed.
            WaitForFiveSeconds();
        }

        /// <summary>
        /// Starts the timer that ends the progress display.
        /// </summary>
        private void WaitForFiveSeconds()
        {
            // A new timer is created on each call and kept in _Timer, the field that
            // OnTimerElapsed checks and then clears.
            _Timer = new System.Timers.Timer();
            // Interval is in milliseconds, so the handler runs 6000 ms (six seconds) after the
            // timer starts.
            _Timer.Interval = 6000;
            // Setting Enabled to true already starts a System.Timers.Timer; the following Start
            // call has the same effect.
            _Timer.Enabled = true;
            _Timer.Start();
            _Log.Info("DefaultSettingsinProgress :: WaitForFiveSeconds : WaitForFiveSeconds ,Five Seconds Timer is Started.", LogType.FileAndDisplay);

            // Elapsed would repeat while AutoReset keeps its default of true, so OnTimerElapsed
            // stops the timer on its first run.
            _Timer.Elapsed += OnTimerElapsed;
        }

        /// <summary>
        /// Disposes the timer, hides the progress control and shows the restore option.
        /// </summary>
        /// <param name="sender">The timer.</param>
        /// <param name="e">The event data.</param>
        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Checking and then nulling _Timer makes any later call skip the teardown instead of
            // touching a disposed timer.
            if (_Timer != null)
            {
                _Timer.Stop();
                // Unsubscribing before Dispose drops the timer's reference to this page's handler.
                _Timer.Elapsed -= OnTimerElapsed;
                _Timer.Dispose();
                _Log.Info("DefaultSettingsinProgress :: OnTimerElapsed : OnTimerElapsed ,Five Seconds Timer got Disposed.", LogType.FileAndDisplay);
                _Timer = null;
            }

            // Each lookup below logs and returns early on null; in that case Next is never
            // enabled.
            if (Controller == null)
            {
                _Log.Error("DefaultSettingsinProgress :: OnTimerElapsed : Controller is Null", LogType.FileAndDisplay);
                return;
            }

            IControl control = Controller.GetControl("defaultsettingsprogress");
            if (control == null)
            {
                _Log.Error("DefaultSettingsinProgress :: OnTimerElapsed : Unable to get the defaultsettingsprogress is Null.", LogType.FileAndDisplay);
                return;
            }
            // The progress indicator is hidden before the restore option is made visible.
            control.Visible = false;

            IControl restoredefaultcalib = Controller.GetControl("restoretodefaultcalib");
            if (restoredefaultcalib == null)
            {
                _Log.Error("DefaultSettingsinProgress :: OnTimerElapsed : Unable to get the restoretodefaultcalib value is Null.", LogType.FileAndDisplay);
                return;
            }
            restoredefaultcalib.Visible = true;

            // Next is enabled only after both controls were found and toggled.
            Wizard.SetActionButtonState(MethodPageButtonState.NextEnabled);
        }

        /// <summary>
        /// This is called when the Next button is clicked.
        /// It writes the values to the device.
        /// </summary>
        /// <param name="callback">The callback that will advance to next page</param>
        public override void OnNext(LoadNextCallback callback)
        {
            // Input and Next/Help are disabled before the async chain starts, so another Next
            // cannot start a second write; Next is re-enabled on the failure branches and just
            // before advancing.
            Wizard.IsWidgetEnabled = false;
            Wizard.SetActionButtonState(MethodPageButtonState.NextDisabled);
            Wizard.SetActionButtonState(MethodPageButtonState.HelpDisabled);

            if (Controller == null)
            {
                _Log.Error("RestoreDefaultCalibration :: OnNext : Controller is Null", LogType.FileAndDisplay);
                return;
            }

            // keep_current_cal is read from the page's bound items; when it is present and true,
            // nothing is written to the device.
            DataItemCollection dataItems = Controller.BindableItemCollection;
            if (dataItems.Contains("keep_current_cal"))
            {
                // Convert.ToBoolean returns false for a null UserValue, so a null value goes on to
                // the write; text other than a boolean string throws.
                if (Convert.ToBoolean(dataItems["keep_current_cal"].UserValue))
                {
                    Wizard.AddMethodPage("RestoreCompleted");
                    callback.Invoke();
                    return;
                }
            }

            // The restore option is swapped for the in-progress control before the device write
            // starts.
            HandleVisible();

            ItemValueCollection values = new ItemValueCollection();
            // Writes the value 2 to device_variable_trim_code1; the write result is then looked up
            // by that same item name.
            values.Add(new ItemValue("device_variable_trim_code1", 2));
            Controller.WriteAsync(new OperationContext(), values, delegate(WriteResponse writeRespons)
            {
                // if sesstioon has been aborted
                if (writeRespons == null || writeRespons.ResultCollection == null)
                {
                    _Log.Error("RestoreDefaultCalibration :: OnNext : writeCompleted is null", LogType.FileAndDisplay);
                    Wizard.ProcessAbortMethod("OperationCancelled", true, delegate(bool abortCallback) { });
                    return;
                }

                // Only the per-item status of device_variable_trim_code1 decides success here,
                // while the log reports the response's overall status.
                if (!StatusCode.IsGood(writeRespons.ResultCollection["device_variable_trim_code1"].StatusCode))
                {
                    Wizard.SetActionButtonState(MethodPageButtonState.NextEnabled);
                    _Log.Error(string.Format("RestoreDefaultCalibration :: OnNext : Write is Failed and Response status code is {0}", writeRespons.Status.Code), LogType.FileAndLog);
                    // Next is re-enabled first, then the response and both page names,
                    // OperationCancelled and ErrorPage, are handed to the wizard.
                    Wizard.LoadAbortOrErrorPageAfterWriteFail(writeRespons, string.Empty, "OperationCancelled", "ErrorPage", callback);
                    return;
                }

                ItemCollection items = new ItemCollection();
                items.Add(new Item("Restore_factory_trim"));
                // The read of Restore_factory_trim is nested in the write callback, so it runs
                // only after a good write.
                Controller.ReadAsync(new OperationContext(), items, delegate(ReadResponse readResponse)
                {
                    // if sesstioon has been aborted
                    if (readResponse == null || readResponse.ResultCollection == null)
                    {
                        _Log.Error("RestoreDefaultCalibration :: OnNext : writeCompleted is null", LogType.FileAndLog);
                        Wizard.ProcessAbortMethod("OperationCancelled", true, delegate(bool abortCallback) { });
                        return;
                    }

                    // Unlike the write check, this tests the overall read status, not the status
                    // of the item's own result.
                    if (!StatusCode.IsGood(readResponse.Status))
                    {
                        Wizard.SetActionButtonState(MethodPageButtonState.NextEnabled);
                        _Log.Error(string.Format("RestoreDefaultCalibration :: OnNext : ReadAsync or  ReadAsync.ResultCollection is Null."), LogType.FileAndLog);
                        Wizard.LoadAbortOrErrorPageAfterReadFail(readResponse, string.Empty, "OperationCancelled", "ErrorPage", callback);
                        return;
                    }

                    // On success Next is re-enabled, RestoreCompleted is queued, and the callback
                    // advances to it.
                    Wizard.SetActionButtonState(MethodPageButtonState.NextEnabled);
                    Wizard.AddMethodPage("RestoreCompleted");
                    callback.Invoke();
                });
            });
        }

        /// <summary>
        /// Hides the restore option and shows the calibration progress control.
        /// </summary>
        private void HandleVisible()
        {
            // Each missing lookup returns early; if restoretodefaultcalib is missing,
            // defaultcalinprogress is never shown.
            if (Controller == null)
            {
                _Log.Error("RestoreToDefaultSettings :: HandleVisible : Controller is Null", LogType.FileAndDisplay);
                return;
            }
            
            IControl restorecal = Controller.GetControl("restoretodefaultcalib");
            if (restorecal == null)
            {
                _Log.Error("RestoreToDefaultSettings :: HandleVisible : Unable to get the restoretodefaultcalib is Null.", LogType.FileAndDisplay);
                return;
            }
            restorecal.Visible = false;

            IControl defaultcal = Controller.GetControl("defaultcalinprogress");
            if (defaultcal == null)
            {
                _Log.Error("RestoreToDefaultSettings :: HandleVisible : Unable to get the defaultcalinprogress value is Null.", LogType.FileAndDisplay);
                return;
            }
            defaultcal.Visible = true;
        }

    }
}
