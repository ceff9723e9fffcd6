/*
 * Lets the user confirm restoring the default calibration, and Enter enables the widget and Next
 * at once. OnNext skips to the RestoreCompleted page when keep_current_cal is true. Otherwise
 * HandleVisible swaps the restore option for an in-progress control, then a write of 2 to
 * device_variable_trim_code1 and, once it succeeds, a read of Restore_factory_trim run in nested
 * callbacks. Only after both succeed is RestoreCompleted added and the callback invoked; null
 * responses go to the OperationCancelled abort method, bad statuses to the wizard's abort-or-error
 * page handling.
 */
namespace DTMWPGBL
{    
    using System;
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
    class RestoreDefaultCalibration : MethodPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RestoreDefaultCalibration" /> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        public RestoreDefaultCalibration(ILogger logger)
                         : base(logger)
        {
        }

        /// <summary>
        /// This is called when the method page is displayed.
        /// It enables the widget and the Next button.
        /// </summary>
        public override void Enter()
        {
            // No timer or device read comes first here; the page is ready for Next as soon as it
            // is shown.
            Wizard.IsWidgetEnabled = true;
            Wizard.SetActionButtonState(MethodPageButtonState.NextEnabled);
        }

        /// <summary>
        /// This is called when the Next button is clicked.
        /// It writes the values to the device.
        /// </summary>
        /// <param name="callback">The callback that will advance to next page</param>
        public override void OnNext(LoadNextCallback callback)
        {
            // Input and Next/Help are disabled while the async chain runs; only the failure
            // branches re-enable Next, while success moves on to the next page.
            Wizard.IsWidgetEnabled = false;
            Wizard.SetActionButtonState(MethodPageButtonState.NextDisabled);
            Wizard.SetActionButtonState(MethodPageButtonState.HelpDisabled);

            if (Controller == null)
            {
                _Log.Error("RestoreDefaultCalibration :: OnNext : Controller is Null", LogType.FileAndDisplay);
                return;
            }

            // When keep_current_cal exists and converts to true, nothing is written; a null
            // UserValue converts to false and continues to the write.
            DataItemCollection dataItems = Controller.BindableItemCollection;
            if (dataItems.Contains("keep_current_cal"))
            {
                if (Convert.ToBoolean(dataItems["keep_current_cal"].UserValue))
                {
                    Wizard.AddMethodPage("RestoreCompleted");
                    callback.Invoke();
                    return;
                }                
            }
            
            // This runs before the write, so the in-progress control is visible while the write
            // and read are pending.
            HandleVisible();

            ItemValueCollection values = new ItemValueCollection();
            values.Add(new ItemValue("device_variable_trim_code1", 2));
            // A null response or result collection counts as an aborted session and goes to the
            // OperationCancelled abort method without advancing.
            Controller.WriteAsync(new OperationContext(), values, delegate(WriteResponse writeRespons)
            {
                // if sesstioon has been aborted
                if (writeRespons == null || writeRespons.ResultCollection == null)
                {
                    _Log.Error("RestoreDefaultCalibration :: OnNext : writeCompleted is null", LogType.FileAndDisplay);
                    Wizard.ProcessAbortMethod("OperationCancelled", true, delegate(bool abortCallback) { });
                    return;
                }

                // Judges the item result for device_variable_trim_code1, found by indexing the
                // result collection with that name.
                if (!StatusCode.IsGood(writeRespons.ResultCollection["device_variable_trim_code1"].StatusCode))
                {
                    Wizard.SetActionButtonState(MethodPageButtonState.NextEnabled);
                    _Log.Error(string.Format("RestoreDefaultCalibration :: OnNext : Write is Failed and Response status code is {0}", writeRespons.Status.Code), LogType.FileAndLog);
                    Wizard.LoadAbortOrErrorPageAfterWriteFail(writeRespons, string.Empty, "OperationCancelled", "ErrorPage", callback);
                    return;
                }
                
                ItemCollection items = new ItemCollection();
                items.Add(new Item("Restore_factory_trim"));
                // Runs only after a good write; the read's overall status, not the item value,
                // decides success.
                Controller.ReadAsync(new OperationContext(), items, delegate(ReadResponse readResponse)
                {
                    // if sesstioon has been aborted
                    if (readResponse == null || readResponse.ResultCollection == null)
                    {
                        _Log.Error("RestoreDefaultCalibration :: OnNext : writeCompleted is null", LogType.FileAndDisplay);
                        Wizard.ProcessAbortMethod("OperationCancelled", true, delegate(bool abortCallback) { });
                        return;
                    }

                    if (!StatusCode.IsGood(readResponse.Status))
                    {
                        Wizard.SetActionButtonState(MethodPageButtonState.NextEnabled);
                        _Log.Error(string.Format("RestoreDefaultCalibration :: OnNext : ReadAsync or  ReadAsync.ResultCollection is Null."), LogType.FileAndLog);
                        Wizard.LoadAbortOrErrorPageAfterReadFail(readResponse, string.Empty, "OperationCancelled", "ErrorPage", callback);
                        return;
                    }
                  
                    // Unlike the failure branches, success leaves Next disabled and advances
                    // straight to RestoreCompleted.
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
            if (Controller == null)
            {
                _Log.Error("RestoreToDefaultSettings :: HandleVisible : Controller is Null", LogType.FileAndDisplay);
                return;
            }

            // restoretodefaultcalib must be found before defaultcalinprogress is shown; any
            // missing lookup just logs and returns.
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
