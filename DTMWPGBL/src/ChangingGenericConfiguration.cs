/*
 * Configures the device's burst settings from a wizard page by writing a fixed set of items and
 * then reading them back, and shows one of several result panels. Enter sets the wizard buttons
 * and calls ConfigureGenericOptimization. That method builds the write and read collections and
 * the readBack lambda, and only then starts the asynchronous write. The write callback decides the
 * outcome. A null reply aborts. The nearest-value status and a good status each set a flag and
 * start the read. Any other failure shows an error message and sets _errorMessage. OnNext later
 * turns _errorMessage into the choice of the next page.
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
    /// Inherits from <see cref="SOLRELIO.Controls.MethodPage" /> for implementing configure custom burst method page.
    /// </summary>
    internal class ChangingGenericConfiguration : MethodPage
    {
        #region Member variables

        /// <summary>
        /// Raw write status that is handled apart from every other non-good status. Instead of the
        /// error-message path, it leads to the read-back and the BurstRateNearest panel.
        /// </summary>
        private const uint NearestValueStatus = 8;

        /// <summary>
        /// Set only by the write callback when the write status equals NearestValueStatus. The
        /// read callback reads it to decide whether to show BurstRateNearest.
        /// </summary>
        private bool _isDisplayError = false;

        /// <summary>
        /// Set to true only by the write callback on a good status. The read callback then hides
        /// GenericConfig and shows BurstRateOne.
        /// </summary>
        private bool _isDisplay = false;

        /// <summary>
        /// Becomes 1 only after the error label has been filled in. Any other value, including the
        /// default 0, sends OnNext to MethodCompletePage.
        /// </summary>
        private int _errorMessage;

        #endregion

        #region Constructor

        public ChangingGenericConfiguration(ILogger logger) : base(logger) { }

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
            ConfigureGenericOptimization();
        }

        /// <summary>
        /// Invoked when Next button is clicked.
        /// </summary>
        /// <param name="callback">The callback invoked to load the next <see cref="IMethodPage"/> in the wizard.</param>
        public override void OnNext(LoadNextCallback callback)
        {
            // The value 1 means the write failed and its message was shown. A good write, a
            // nearest-value write, or an error path that returned early because a control was
            // missing all leave 0 and lead to MethodCompletePage.
            if (this._errorMessage == 1)
            {
                Wizard.AddMethodPage("OperationCancelled");
            }
            else
            {
                Wizard.AddMethodPage("MethodCompletePage");
            }

            // Invoked after AddMethodPage, so the wizard loads the page that was just queued.
            callback.Invoke();
        }

        #endregion

        #region Member functions

        /// <summary>
        /// This method used to write configure custom burst method values.
        /// </summary>
        private void ConfigureGenericOptimization()
        {
            // Captured once so the same value is written to both update periods and their
            // maximums, and restored to "update_rate" after a nearest-value reply.
            object updaterateLocal = Controller.GetValue("update_rate");

            // The collection holds 19 items. Burst mode 2 and event notification are disabled.
            // Both update periods and both maximums get the same captured rate. Both trigger modes
            // are disabled. Messages 0 and 1 get command numbers 9 and 48. Burst modes 0 and 1 are
            // enabled, and they are added last.
            ItemValueCollection valuesToWrite = new ItemValueCollection();
            valuesToWrite.Add(new ItemValue("compat_burst_mode_2", ConfigureUpdateRate.DISABLE));
            valuesToWrite.Add(new ItemValue("event_notification_control_n", ConfigureUpdateRate.DISABLE));
            valuesToWrite.Add(new ItemValue("compat_update_per_0", updaterateLocal));
            valuesToWrite.Add(new ItemValue("compat_max_update_per_0", updaterateLocal));
            valuesToWrite.Add(new ItemValue("compat_update_per_1", updaterateLocal));
            valuesToWrite.Add(new ItemValue("compat_max_update_per_1", updaterateLocal));
            valuesToWrite.Add(new ItemValue("compat_burst_trig_mode_0", ConfigureUpdateRate.DISABLE));
            valuesToWrite.Add(new ItemValue("compat_burst_trig_mode_1", ConfigureUpdateRate.DISABLE));
            valuesToWrite.Add(new ItemValue("compat_burst_cmd_0", ConfigureUpdateRate.COMMAND_NUMBER_9));
            valuesToWrite.Add(new ItemValue("compat_burst_cmd_1", ConfigureUpdateRate.COMMAND_NUMBER_48));
            // The seven _0 variable slots, 0 to 6, each get a different device variable code. This
            // page writes no _1 variable slots.
            valuesToWrite.Add(new ItemValue("compat_burst_vars_0_0", DeviceVariableCodes.DEV_VAR_PRESSURE));
            valuesToWrite.Add(new ItemValue("compat_burst_vars_1_0", DeviceVariableCodes.DEV_VAR_CUSTOM_SCALE));
            valuesToWrite.Add(new ItemValue("compat_burst_vars_2_0", DeviceVariableCodes.DEV_VAR_SNSR_TEMP));
            valuesToWrite.Add(new ItemValue("compat_burst_vars_3_0", DeviceVariableCodes.DEV_VAR_ELEC_TEMP));
            valuesToWrite.Add(new ItemValue("compat_burst_vars_4_0", DeviceVariableCodes.DEV_VAR_SUPPLY));
            valuesToWrite.Add(new ItemValue("compat_burst_vars_5_0", DeviceVariableCodes.DEV_VAR_PCNT_RNG));
            valuesToWrite.Add(new ItemValue("compat_burst_vars_6_0", DeviceVariableCodes.DEV_VAR_ANALOG_OUTPUT));
            valuesToWrite.Add(new ItemValue("compat_burst_mode_0", ConfigureUpdateRate.WIRELESS_HART_ENABLED));
            valuesToWrite.Add(new ItemValue("compat_burst_mode_1", ConfigureUpdateRate.WIRELESS_HART_ENABLED));
            // The read below starts only after this callback has set its flags.
            Action readBack = null;
            // The write is wrapped in a lambda so that readBack can be assigned further down
            // before the write starts. The callback captures the readBack variable rather than its
            // current value, so it sees the assignment made at the readBack definition.
            Action startWrite = () => Controller.WriteAsync(new OperationContext(), valuesToWrite, (writeResponse) =>
            {
                // With a null reply or a null result collection there is nothing to classify. The
                // page aborts to OperationCancelled without setting any flag or reading back.
                if ((writeResponse == null) || (writeResponse.ResultCollection == null))
                {
                    _Log.Error("ChangingGenericConfiguration :: OnTimerElapsed : WriteAsync or  WriteAsync.ResultCollection is Null.");
                    Wizard.ProcessAbortMethod("OperationCancelled", true, (abortCallback) => { return; });
                    return;
                }

                // A non-good status splits three ways. The nearest-value status only sets a flag.
                // Any other status looks for an item classified "error" and shows its message. A
                // good status falls through and sets _isDisplay.
                if (!StatusCode.IsGood(writeResponse.Status))
                {
                    // This compares the raw status value with NearestValueStatus, not a
                    // classification.
                    if (writeResponse.Status == NearestValueStatus)
                    {
                        this._isDisplayError = true;
                        readBack();
                    }
                    else
                    {
                        // Next is disabled while the failure message is gathered and shown.
                        Wizard.SetActionButtonState(MethodPageButtonState.NextDisabled);
                        // Looks for the first non-null result whose classification matches
                        // "error", ignoring case. For example, with results [good, warning, error]
                        // it picks the third. The result serves only as an existence check: if
                        // none matches, the page aborts. The message itself comes from the loop
                        // below.
                        ItemResult itemValueResult = writeResponse.ResultCollection.ToList().Where(RC => RC != null && RC.StatusCode != null && !string.IsNullOrEmpty(RC.StatusCode.Classification) && RC.StatusCode.Classification.ToLower().Equals("error")).FirstOrDefault();

                        if (itemValueResult == null)
                        {
                            _Log.Error("ChangingGenericConfiguration :: OnTimerElapsed : itemValueResult is null");
                            Wizard.ProcessAbortMethod("OperationCancelled", true, (abortCallback) => { return; });
                            return;
                        }
                        String displayMessage = string.Empty;
                        string classification;
                        // Goes through every result. A null result logs and requests an abort. A
                        // result with an empty message is only logged. For an "error" result, the
                        // message is translated through ResourceProvider and the loop stops at the
                        // first one. Without a provider, the raw message is kept and the loop goes
                        // on, so the last error result's raw message is the one shown.
                        foreach (ItemResult item in writeResponse.ResultCollection)
                        {
                            if (item == null)
                            {
                                _Log.Error("ChangingGenericConfiguration :: OnTimerElapsed : Itemresult is null.");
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
                                        _Log.Debug("ChangingGenericConfiguration :: OnTimerElapsed : Device or ResourceProvided is null.");
                                    }
                                    else
                                    {
                                        displayMessage = Controller.ResourceProvider.GetString(item.StatusCode.Message);
                                        break;
                                    }
                                }
                            }
                        }

                        // Each missing control below logs and returns before _errorMessage is set.
                        // Next stays disabled and OnNext would still choose MethodCompletePage.
                        IControl errorMessageControl = Controller.GetControl("ErrorMessage");
                        if (errorMessageControl == null)
                        {
                            _Log.Error("ChangingGenericConfiguration :: OnTimerElapsed : ErrorMessage control is null.");
                            return;
                        }
                        Wizard.SetActionButtonState(MethodPageButtonState.NextDisabled);
                        IControl controlDisable = Controller.GetControl("GenericConfig");
                        StaticTextBlock staticTextBlock = errorMessageControl as StaticTextBlock;

                        if (controlDisable == null)
                        {
                            _Log.Error("ChangingGenericConfiguration :: OnTimerElapsed : GenericConfig control is null.");
                            return;
                        }
                        // The configuration section is hidden before the label is checked, so it
                        // stays hidden even if the label cast fails.
                        controlDisable.Visible = false;
                        if (staticTextBlock == null)
                        {
                            _Log.Error("ChangingGenericConfiguration :: OnTimerElapsed : staticTextBlock  is null.");
                            return;
                        }
                        staticTextBlock.SetLabelText(displayMessage);
                        // Set only after the label text is in place, so OnNext goes to
                        // OperationCancelled only when the message was actually shown.
                        _errorMessage = 1;
                        Wizard.SetActionButtonState(MethodPageButtonState.Enter);
                    }
                    // Every non-good status returns here, so neither the error path nor the
                    // nearest-value path reaches _isDisplay.
                    return;
                }
                _isDisplay = true;
                readBack();
            });

            // read after configured
            ItemCollection readItemCollection = new ItemCollection();
            // The read collection holds the same 19 items as the write, in a different order.
            readItemCollection.Add(new Item("compat_update_per_0"));
            readItemCollection.Add(new Item("compat_max_update_per_0"));
            readItemCollection.Add(new Item("compat_update_per_1"));
            readItemCollection.Add(new Item("compat_max_update_per_1"));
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
            // readBack is assigned here, after startWrite was defined and before it is invoked. A
            // write callback that fires afterwards therefore calls this read.
            readBack = () => Controller.ReadAsync(new OperationContext(), readItemCollection, (readResponse) =>
            {
                // A null reply or a null result collection aborts to OperationCancelled, and
                // neither panel is shown.
                if ((readResponse == null) || (readResponse.ResultCollection == null))
                {
                    _Log.Error("ChangingGenericConfiguration :: ReadItems : ReadAsync or  ReadAsync.ResultCollection is Null.");
                    Wizard.ProcessAbortMethod("OperationCancelled", true, (abortCallback) => { return; });
                    return;
                }
                // The page stops here only when StatusCode.IsError reports the read status. Finish
                // is disabled and the pending methods are aborted through ProcessAbortMethods,
                // without naming a page.
                if (StatusCode.IsError(readResponse.Status))
                {
                    Wizard.SetActionButtonState(MethodPageButtonState.FinishDisabled);
                    _Log.Error("ChangingGenericConfiguration :: ReadItems : Read faild.");
                    Wizard.ProcessAbortMethods((abortmethodcallback) => { return; });
                    return;
                }
                // The button state is set before a panel is chosen. Each branch below then sets
                // NextDisabled again.
                Wizard.SetActionButtonState(MethodPageButtonState.Enter);
                // The nearest-value branch hides GenericConfig and shows BurstRateNearest. A
                // missing control logs and returns before update_rate is restored.
                if (this._isDisplayError)
                {
                    Wizard.SetActionButtonState(MethodPageButtonState.NextDisabled);
                    IControl genericConfigSectionControl = Controller.GetControl("GenericConfig");
                    if (genericConfigSectionControl == null)
                    {
                        _Log.Error("ChangingBurstRate :: Enter : GenericConfig control value is null");
                        return;
                    }
                    genericConfigSectionControl.Visible = false;
                    IControl nearestBurstrate = Controller.GetControl("BurstRateNearest");
                    if (nearestBurstrate == null)
                    {
                        _Log.Error("ChangingBurstRate :: Enter : BurstRateNearest control value is null");
                        return;
                    }
                    nearestBurstrate.Visible = true;
                    // The value read before the write is stored back into "update_rate" after the
                    // nearest-value reply.
                    Controller.SetValue("update_rate", updaterateLocal);
                }
                // Only one of the two flags is set by a single write, because they are assigned in
                // separate branches of the write callback.
                if (this._isDisplay)
                {
                    Wizard.SetActionButtonState(MethodPageButtonState.NextDisabled);
                    IControl genericConfigSectionControl = Controller.GetControl("GenericConfig");
                    if (genericConfigSectionControl == null)
                    {
                        _Log.Error("ChangingBurstRate :: Enter : GenericConfig control value is null");
                        return;
                    }
                    genericConfigSectionControl.Visible = false;
                    IControl burstrateOne = Controller.GetControl("BurstRateOne");
                    if (burstrateOne == null)
                    {
                        _Log.Error("ChangingBurstRate :: Enter : BurstRateOne control value is null");
                        return;
                    }
                    burstrateOne.Visible = true;
                }
            });
            // Starts the write last, once readBack and both collections exist.
            startWrite();
        }

        #endregion
    }
}
