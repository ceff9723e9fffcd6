/*
 * Configures burst message 0 from a wizard page by writing a small set of items, reading back a
 * wider set, and showing a result panel. Enter sets the wizard buttons and calls
 * ConfigureVelledexConfiguration. That method prepares both collections and the readBack lambda,
 * then starts the asynchronous write. The write callback treats the nearest-value status and a
 * good status as success paths that set a flag and read back. Other failures fill the ErrorMessage
 * label and set _errorMessage. The read callback uses the flags to swap VelledexConfig for
 * BurstRateNearest or BurstRateOne. OnNext picks the next page from _errorMessage.
 */
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.Data;
using SOLRELIO.Util;
using SOLRELIO.UI;
using SOLRELIO.Delegates;
using System;
using System.Linq;

namespace DTMWPGBL
{
    /// <summary>
    /// Inherits from <see cref="SOLRELIO.Controls.MethodPage" /> for implementing velledex configure custom burst method page.
    /// </summary>
    internal class ChangingVelledexConfiguration : MethodPage
    {
        #region Member variables

        /// <summary>
        /// Raw write status handled apart from other non-good statuses. It leads to the read-back
        /// and the BurstRateNearest panel.
        /// </summary>
        private const uint NearestValueStatus = 8;

        /// <summary>
        /// Set to true only when the write status equals NearestValueStatus. The read callback then
        /// shows BurstRateNearest and restores update_rate.
        /// </summary>
        private bool _isDisplayError = false;

        /// <summary>
        /// Set to true only on a good write status. The read callback then shows BurstRateOne.
        /// </summary>
        private bool _isDisplay = false;

        /// <summary>
        /// Becomes 1 only after the error label has been filled in. Any other value, including the
        /// default 0, sends OnNext to MethodCompletePage.
        /// </summary>
        private int _errorMessage;

        #endregion

        #region Constructor

        public ChangingVelledexConfiguration(ILogger logger) : base(logger)
        {
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Sets the properties of IMethodPage before being displayed.
        /// </summary>
        public override void Enter()
        {
            // Cancel is enabled before the asynchronous write starts; Next stays disabled while
            // the device operation is pending.
            Wizard.IsWidgetEnabled = true;

            // Disabling finish button
            Wizard.SetActionButtonState(MethodPageButtonState.FinishDisabled);

            // Enabling Cancel button; Next is enabled once the outcome of the write is known
            Wizard.SetActionButtonState(MethodPageButtonState.Load);

            // Write burst mode parameters
            ConfigureVelledexConfiguration();
        }

        /// <summary>
        /// Invoked when Next button is clicked.
        /// </summary>
        /// <param name="callback">The callback invoked to load the next <see cref="IMethodPage"/> in the wizard.</param>
        public override void OnNext(LoadNextCallback callback)
        {
            // The value 1 means the failure message was shown. Good writes, nearest-value writes
            // and early returns on missing controls all lead to MethodCompletePage.
            if (this._errorMessage == 1)
            {
                Wizard.AddMethodPage("OperationCancelled");
            }
            else
            {
                Wizard.AddMethodPage("MethodCompletePage");
            }

            // Invoked after the page is queued, so the wizard moves to it.
            callback.Invoke();
        }

        #endregion

        #region Member functions

        /// <summary>
        /// This method used to write configure custom burst method values.
        /// </summary>
        private void ConfigureVelledexConfiguration()
        {
            // Read once and used for both period items of burst message 0. It is also written back
            // to "update_rate" after a nearest-value reply.
            object updaterateLocal = Controller.GetValue("update_rate");

            // Eight items. Burst modes 1 and 2 and event notification are disabled. Message 0 gets
            // the captured rate for its period and its maximum, a disabled trigger and
            // COMMAND_NUMBER. Burst mode 0 is enabled, and it is added last.
            ItemValueCollection valuesToWrite = new ItemValueCollection();
            valuesToWrite.Add(new ItemValue("compat_burst_mode_1", ConfigureUpdateRate.DISABLE));
            valuesToWrite.Add(new ItemValue("compat_burst_mode_2", ConfigureUpdateRate.DISABLE));
            valuesToWrite.Add(new ItemValue("event_notification_control_n", ConfigureUpdateRate.DISABLE));
            valuesToWrite.Add(new ItemValue("compat_update_per_0", updaterateLocal));
            valuesToWrite.Add(new ItemValue("compat_max_update_per_0", updaterateLocal));
            valuesToWrite.Add(new ItemValue("compat_burst_trig_mode_0", ConfigureUpdateRate.DISABLE));
            valuesToWrite.Add(new ItemValue("compat_burst_cmd_0", ConfigureUpdateRate.COMMAND_NUMBER));
            valuesToWrite.Add(new ItemValue("compat_burst_mode_0", ConfigureUpdateRate.WIRELESS_HART_ENABLED));
            // The read below starts only after this callback has set its flags.
            Action readBack = null;
            // The write is wrapped in a lambda so that readBack, captured as a variable, is
            // assigned before the write starts. The callback then calls the assigned read.
            Action startWrite = () => Controller.WriteAsync(new OperationContext(), valuesToWrite, (writeResponse) =>
            {
                // A null reply or a null result collection aborts to OperationCancelled without
                // reading back.
                if ((writeResponse == null) || (writeResponse.ResultCollection == null))
                {
                    _Log.Error("ChangingVelledexConfiguration :: OnTimerElapsed : WriteAsync or  WriteAsync.ResultCollection is Null.");
                    Wizard.ProcessAbortMethod("OperationCancelled", true, (abortCallback) => { return; });
                    return;
                }

                // The nearest-value status only sets a flag. Other failures show the first
                // translatable error message. A good status sets _isDisplay.
                if (!StatusCode.IsGood(writeResponse.Status))
                {
                    // The raw status is compared with NearestValueStatus, not a classification.
                    if (writeResponse.Status == NearestValueStatus)
                    {
                        this._isDisplayError = true;
                        readBack();
                    }
                    else
                    {
                        Wizard.SetActionButtonState(MethodPageButtonState.NextDisabled);
                        // First non-null result classified "error", ignoring case. It is used only
                        // to decide whether to abort; the loop below chooses the message text.
                        ItemResult itemValueResult = writeResponse.ResultCollection.ToList().Where(RC => RC != null && RC.StatusCode != null && !string.IsNullOrEmpty(RC.StatusCode.Classification) && RC.StatusCode.Classification.ToLower().Equals("error")).FirstOrDefault();

                        if (itemValueResult == null)
                        {
                            _Log.Error("ChangingVelledexConfiguration :: OnTimerElapsed : itemValueResult is null");
                            Wizard.ProcessAbortMethod("OperationCancelled", true, (abortCallback) => { return; });
                            return;
                        }

                        string displayMessage = string.Empty;
                        string classification;
                        // A null result logs and requests an abort, and the loop continues. An
                        // empty message is only logged. The first "error" message that can be
                        // translated through ResourceProvider ends the loop. Without a provider,
                        // raw messages keep overwriting displayMessage, so the last one is shown.
                        foreach (ItemResult item in writeResponse.ResultCollection)
                        {
                            if (item == null)
                            {
                                _Log.Error("ChangingVelledexConfiguration :: OnTimerElapsed : Itemresult is null.");
                                Wizard.ProcessAbortMethod("OperationCancelled", true, (abortCallback) => { return; });
                            }
                            else if (string.IsNullOrEmpty(item.StatusCode.Message))
                            {
                                _Log.Error(string.Format("ChangingGenericConfiguration :: OnTimerElapsed : Itemresult is null.", item.Name));
                            }
                            else
                            {
                                classification = item.StatusCode.Classification;
                                if (classification.ToLower().Equals("error"))
                                {
                                    if (Controller == null || Controller.ResourceProvider == null)
                                    {
                                        displayMessage = item.StatusCode.Message;
                                        _Log.Debug("ChangingVelledexConfiguration :: OnTimerElapsed : Device or ResourceProvided is null.");
                                    }
                                    else
                                    {
                                        displayMessage = Controller.ResourceProvider.GetString(item.StatusCode.Message);
                                        break;
                                    }
                                }
                            }
                        }

                        // Each missing control logs and returns before _errorMessage is set, so
                        // OnNext would still choose MethodCompletePage.
                        IControl errorMessageControl = Controller.GetControl("ErrorMessage");
                        if (errorMessageControl == null)
                        {
                            _Log.Error("ChangingVelledexConfiguration :: OnTimerElapsed : ErrorMessage is null.");
                            return;
                        }
                        Wizard.SetActionButtonState(MethodPageButtonState.NextDisabled);
                        IControl controlDisable = Controller.GetControl("VelledexConfig");
                        StaticTextBlock staticTextBlock = errorMessageControl as StaticTextBlock;
                        if (controlDisable == null)
                        {
                            _Log.Error("ChangingVelledexConfiguration :: OnTimerElapsed : controlDisable is null.");
                            return;
                        }
                        // The configuration section is hidden before the label cast is checked.
                        controlDisable.Visible = false;
                        if (staticTextBlock == null)
                        {
                            _Log.Error("ChangingVelledexConfiguration :: OnTimerElapsed : staticTextBlock is null.");
                            return;
                        }
                        staticTextBlock.SetLabelText(displayMessage);
                        // Set only after the label is filled, so OnNext goes to OperationCancelled
                        // only when the message was displayed.
                        _errorMessage = 1;
                        Wizard.SetActionButtonState(MethodPageButtonState.Enter);
                    }
                    // Non-good statuses never reach _isDisplay.
                    return;
                }
                _isDisplay = true;
                readBack();
            });

            // read after configured
            ItemCollection readItemCollection = new ItemCollection();
            // Reads 17 items. Besides the eight written, it reads burst message 1's command and
            // trigger mode and the seven _0 variable slots, which this page does not write.
            readItemCollection.Add(new Item("compat_update_per_0"));
            readItemCollection.Add(new Item("compat_max_update_per_0"));
            readItemCollection.Add(new Item("compat_burst_mode_0"));
            readItemCollection.Add(new Item("compat_burst_mode_1"));
            readItemCollection.Add(new Item("compat_burst_mode_2"));
            readItemCollection.Add(new Item("compat_burst_cmd_0"));
            readItemCollection.Add(new Item("compat_burst_cmd_1"));
            readItemCollection.Add(new Item("compat_burst_trig_mode_0"));
            readItemCollection.Add(new Item("compat_burst_trig_mode_1"));
            readItemCollection.Add(new Item("compat_burst_vars_0_0"));
            readItemCollection.Add(new Item("compat_burst_vars_1_0"));
            readItemCollection.Add(new Item("compat_burst_vars_2_0"));
            readItemCollection.Add(new Item("compat_burst_vars_3_0"));
            readItemCollection.Add(new Item("compat_burst_vars_4_0"));
            readItemCollection.Add(new Item("compat_burst_vars_5_0"));
            readItemCollection.Add(new Item("compat_burst_vars_6_0"));
            readItemCollection.Add(new Item("event_notification_control_n"));
            // Assigned before startWrite runs, so the write callback calls this read.
            readBack = () => Controller.ReadAsync(new OperationContext(), readItemCollection, (readResponse) =>
            {
                // A null reply or a null result collection aborts to OperationCancelled.
                if ((readResponse == null) || (readResponse.ResultCollection == null))
                {
                    _Log.Error("ChangingVelledexConfiguration :: ReadItems : ReadAsync or  ReadAsync.ResultCollection is Null.");
                    Wizard.ProcessAbortMethod("OperationCancelled", true, (abortCallback) => { return; });
                    return;
                }
                // A status that StatusCode.IsError reports disables Finish and aborts to
                // OperationCancelled. Otherwise the page goes on to pick a panel.
                if (StatusCode.IsError(readResponse.Status))
                {
                    Wizard.SetActionButtonState(MethodPageButtonState.FinishDisabled);
                    _Log.Error("ChangingVelledexConfiguration :: ReadItems : Read failed.");
                    Wizard.ProcessAbortMethod("OperationCancelled", true, (abortCallback) => { return; });
                    return;
                }
                // Set before a panel is chosen. Each branch below sets NextDisabled again.
                Wizard.SetActionButtonState(MethodPageButtonState.Enter);

                // A missing control logs and returns before update_rate is restored.
                if (this._isDisplayError)
                {
                    Wizard.SetActionButtonState(MethodPageButtonState.NextDisabled);
                    IControl genericConfigSectionControl = Controller.GetControl("VelledexConfig");
                    if (genericConfigSectionControl == null)
                    {
                        _Log.Error("ChangingVelledexConfiguration :: Enter : VelledexConfig control value is null");
                        return;
                    }
                    genericConfigSectionControl.Visible = false;
                    IControl nearestBurstrate = Controller.GetControl("BurstRateNearest");

                    if (nearestBurstrate == null)
                    {
                        _Log.Error("ChangingVelledexConfiguration :: Enter : BurstRateNearest control value is null");
                        return;
                    }
                    nearestBurstrate.Visible = true;
                    // Restores the rate captured before the write into "update_rate" after a
                    // nearest-value reply.
                    Controller.SetValue("update_rate", updaterateLocal);
                }
                // Exclusive with the branch above, because the write callback sets at most one of
                // the two flags.
                if (this._isDisplay)
                {
                    Wizard.SetActionButtonState(MethodPageButtonState.NextDisabled);
                    IControl genericConfigSectionControl = Controller.GetControl("VelledexConfig");
                    if (genericConfigSectionControl == null)
                    {
                        _Log.Error("ChangingVelledexConfiguration :: Enter : VelledexConfig control is null");
                        return;
                    }
                    genericConfigSectionControl.Visible = false;
                    IControl burstrateOne = Controller.GetControl("BurstRateOne");

                    if (burstrateOne == null)
                    {
                        _Log.Error("ChangingVelledexConfiguration :: Enter : BurstRateOne control is null");
                        return;
                    }
                    burstrateOne.Visible = true;
                }
            });
            // Starts the write only after readBack and both collections are ready.
            startWrite();
        }

        #endregion
    }
}
