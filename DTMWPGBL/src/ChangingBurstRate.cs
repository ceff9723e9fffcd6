/*
 * Writes the value held in the "update_rate" item to four compat update-period items as soon as
 * the page is entered, then reads those items back along with the related burst settings, and
 * shows the outcome by changing which controls are visible. A good write shows "BurstRateOne", and
 * a write status of 8 shows "BurstRateNearest". Any other failed write hides "BurstRate" and shows
 * the device's error text in "ErrorMessage". The write callback sets one of two flags that the
 * read callback checks afterwards. A third field carries the failed-write case over to OnNext,
 * which chooses the next page.
 */
using System;
using System.Linq;
using System.Text;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Delegates;
using SOLRELIO.UI;
using SOLRELIO.Util;

namespace DTMWPGBL
{
    internal class ChangingBurstRate : MethodPage
    {
        #region Constructor
        public ChangingBurstRate(ILogger logger)
            : base(logger)
        {
        }
        #endregion

        #region Private Field
        /// <summary>
        /// Set by the write callback when the write returns status 8; it tells the read-back
        /// callback to show "BurstRateNearest" and to store the rate again.
        /// </summary>
        bool _isDisplayError;
        /// <summary>
        /// Set by the write callback when the write status is good; it tells the read-back callback
        /// to show "BurstRateOne".
        /// </summary>
        bool _isDisplay;
        /// <summary>
        /// Set to 1 only after a failed write whose error text has been shown, so that OnNext adds
        /// "OperationCancelled" instead of "MethodCompletePage". It stays 0 on every other path.
        /// </summary>
        int _errorMessage;
        #endregion

        #region enter

        /// <summary>
        /// Called when the [Changing Burst Rate] page is entered.
        /// </summary>
        public override void Enter()
        {
            Wizard.IsWidgetEnabled = true;
            // Next is enabled once the outcome of the write is known.
            Wizard.SetActionButtonState(MethodPageButtonState.Load);
            Wizard.SetActionButtonState(MethodPageButtonState.Cancel);
            ConfigureChangingBurstRate();
        }
        #endregion

        #region OnNext
        /// <summary>
        /// Performs actions when the next button is pressed in the method.
        /// </summary>
        public override void OnNext(LoadNextCallback callback)
        {
            // Only the value 1 is tested, so any other value, including the initial 0, leads to
            // the completion page.
            if (_errorMessage == 1)
            {
                Wizard.AddMethodPage("OperationCancelled");
            }
            else
            {
                Wizard.AddMethodPage("MethodCompletePage");
            }
            callback();
        }
        #endregion

        #region Configure New Burst Rate
        /// <summary>
        /// Configures the New Burst Rate.
        /// </summary>
        private void ConfigureChangingBurstRate()
        {
            // Read once before the write and captured by both callbacks, so the status-8 path
            // later stores this same object again with SetValue.
            object updateRateLocal = Controller.GetValue("update_rate");
            //write all variables.
            ItemValueCollection itemvalues = new ItemValueCollection()
            {
                //Burst devices write update rate
              new ItemValue("compat_update_per_0",updateRateLocal),
                //Write to maximum update rate for a burst message
              new ItemValue("compat_max_update_per_0",updateRateLocal),
              //Write to update rate for a burst message
               new ItemValue("compat_update_per_1",updateRateLocal),
               //Write to maximum update rate for a burst message
               new ItemValue("compat_max_update_per_1",updateRateLocal)
            };
            // The read below starts only after this callback has set _isDisplayError or
            // _isDisplay.
            Action readBack = null;
            // The call is wrapped in an Action so it runs only at the end of the method, after
            // readBack has been assigned. The callback therefore cannot find readBack null, even
            // if WriteAsync completes synchronously.
            Action startWrite = () => Controller.WriteAsync(new OperationContext(), itemvalues, delegate(WriteResponse writeResponse)
            {
                // A missing response or result list aborts to "OperationCancelled" before either
                // flag is set, so no read follows.
                if (writeResponse == null || writeResponse.ResultCollection == null)
                {
                    _Log.Error("ChangingBurstRate :: ConfigureChangingBurstRate : WriteAsync or  WriteAsync.ResultCollection is Null.");
                    Wizard.ProcessAbortMethod("OperationCancelled", true, abortCallback => { });
                    return;
                }
                if (!StatusCode.IsGood(writeResponse.Status))
                {
                    // Status 8 is not shown as an error: the read-back still runs, and the page
                    // later switches to the "BurstRateNearest" view.
                    if (writeResponse.Status == 8u)
                    {
                        _isDisplayError = true;
                        readBack();
                        return;
                    }
                    else
                    {
                    Wizard.SetActionButtonState(MethodPageButtonState.OK);

                    // Finds the first non-null result whose classification is "error" in any
                    // letter case. It only decides whether there is an error to show; the text
                    // itself comes from the loop below.
                    ItemResult itemValueResult = writeResponse.ResultCollection.ToList<ItemResult>().Where((RC) => (RC != null && RC.StatusCode != null && !string.IsNullOrEmpty(RC.StatusCode.Classification) && RC.StatusCode.Classification.ToLower().Equals("error"))).FirstOrDefault();
                    // A failed overall status with no item classified as an error leaves nothing
                    // to show the user, so the method aborts.
                    if (itemValueResult == null)
                    {
                        _Log.Error("ChangingBurstRate :: ConfigureChangingBurstRate : itemValueResult is null");
                        Wizard.ProcessAbortMethod("OperationCancelled", true, abortCallback => { });
                        return;
                    }
                    string errorMessage = string.Empty;
                    string cl;
                    // Example: results [A good, B error "msg_b", C error "msg_c"] with a
                    // ResourceProvider present give the localized text of "msg_b", and the loop
                    // stops there. Without a ResourceProvider the loop keeps going and the raw
                    // "msg_c" is shown, because each error overwrites errorMessage.
                    foreach (ItemResult result in writeResponse.ResultCollection)
                    {
                        // A null entry starts the abort, but the loop carries on with the
                        // remaining results.
                        if (result == null)
                        {
                            _Log.Error("ChangingBurstRate :: ConfigureChangingBurstRate : Itemresult is null.");
                            Wizard.ProcessAbortMethod("OperationCancelled", true, abortCallback => { });
                            continue;
                        }
                        // Results with no message are skipped, so an error item with an empty
                        // message adds no text.
                        if (string.IsNullOrEmpty(result.StatusCode.Message))
                        {
                            _Log.Error(string.Format("ChangingBurstRate :: ConfigureChangingBurstRate : Itemresult is null.", result.Name));
                            continue;
                        }
                        cl = result.StatusCode.Classification;
                        if (cl.ToLower().Equals("error"))
                        {
                            if (Controller == null || Controller.ResourceProvider == null)
                            {
                                errorMessage = result.StatusCode.Message;
                                _Log.Debug("ChangingBurstRate :: ConfigureChangingBurstRate : Device or ResourceProvided is null.");
                                continue;
                            }
                            // The message is used as a resource key, and the first localized error
                            // ends the search.
                            errorMessage = Controller.ResourceProvider.GetString(result.StatusCode.Message);
                            break;
                        }
                    }
                    // If any control below is missing, the method returns early and _errorMessage
                    // stays 0.
                    IControl errorControl = Controller.GetControl("ErrorMessage");
                    if (errorControl == null)
                    {
                        _Log.Error("ChangingBurstRate :: ConfigureChangingBurstRate : ErrorMessage is null.");
                        return;
                    }
               
                    Wizard.SetActionButtonState(MethodPageButtonState.OK);
                    IControl controlDisable = Controller.GetControl("BurstRate");
                    if (controlDisable == null)
                    {
                        _Log.Error("ChangingBurstRate :: ConfigureChangingBurstRate : controlDisable is null.");
                        return;
                    }
                    controlDisable.Visible = false;
                    StaticTextBlock staticTextBlock = errorControl as StaticTextBlock;
                    if (staticTextBlock == null)
                    {
                        _Log.Error("ChangingBurstRate :: ConfigureChangingBurstRate : staticTextBlock is null.");
                        return;
                    }
                    staticTextBlock.SetLabelText(errorMessage);
                    // Set only after the text has been placed, so OnNext routes to
                    // "OperationCancelled" only when the user has seen the error.
                    _errorMessage = 1;
                    Wizard.SetActionButtonState(MethodPageButtonState.Enter);
                    return;
                }
                }
                // Reached only on a good write status, because the status-8 case has already
                // returned after setting the other flag.
                _isDisplay = true;
                readBack();
                return;
            });

            // Reads back the four written items together with the burst mode, command, trigger and
            // variable items and "event_notification_control_n". Only the response status is
            // checked; the values are not inspected here.
            ItemCollection itemsToRead = new ItemCollection()
            {
                new Item("compat_update_per_0"),
                new Item("compat_max_update_per_0"),
                new Item("compat_update_per_1"),
                new Item("compat_max_update_per_1"),
                new Item("compat_burst_mode_0"),
                new Item("compat_burst_mode_1"),
                new Item("compat_burst_mode_2"),
                new Item("compat_burst_cmd_0"),
                new Item("compat_burst_cmd_1"),
                new Item("compat_burst_trig_mode_0"),
                new Item("compat_burst_trig_mode_1"),
                new Item("compat_burst_vars_0_0"),
                new Item("compat_burst_vars_1_0"),
                new Item("compat_burst_vars_2_0"),
                new Item("compat_burst_vars_3_0"),
                new Item("compat_burst_vars_4_0"),
                new Item("compat_burst_vars_5_0"),
                new Item("compat_burst_vars_6_0"),
                new Item("event_notification_control_n")
            };
            // Called only from the write callback, after one of the two flags has been set.
            readBack = () => Controller.ReadAsync(new OperationContext(), itemsToRead, delegate(ReadResponse readResponse)
            {
                if (readResponse == null || readResponse.ResultCollection == null)
                {
                    _Log.Error("ChangingBurstRate :: ReadItems : ReadAsync or  ReadAsync.ResultCollection is Null.");
                    Wizard.ProcessAbortMethod("OperationCancelled", true, abortCallback => { });
                    return;
                }
                // Uses IsError rather than IsGood, so a read whose status is not good but is not
                // an error still goes on to the display step.
                if (StatusCode.IsError(readResponse.Status))
                {
                    Wizard.SetActionButtonState(MethodPageButtonState.Next);
                    _Log.Error("ChangingBurstRate :: ReadItems : Read faild.");
                    Wizard.ProcessAbortMethod("OperationCancelled", true, abortCallback => { });
                    return;
                }
                Wizard.SetActionButtonState(MethodPageButtonState.Enter);
                if (_isDisplayError)
                {
                    Wizard.SetActionButtonState(MethodPageButtonState.OK);
                    IControl enableControl = Controller.GetControl("BurstRate");
                    if (enableControl == null)
                    {
                        _Log.Error("ChangingBurstRate :: Enter : BurstRate control is null");
                        return;
                    }
                    enableControl.Visible = false;
                    IControl disableControl = Controller.GetControl("BurstRateNearest");
                    if (disableControl == null)
                    {
                        _Log.Error("ChangingBurstRate :: Enter : BurstRateNearest control is null");
                        return;
                    }
                    disableControl.Visible = true;

                    // Stores the value captured before the write back into "update_rate".
                    Controller.SetValue("update_rate", updateRateLocal);

                }
                // This is not an else branch: both flags are checked, and neither flag is ever
                // cleared after use.
                if (_isDisplay)
                {
                    Wizard.SetActionButtonState(MethodPageButtonState.OK);
                    IControl controlDisable = Controller.GetControl("BurstRate");
                    if (controlDisable == null)
                    {
                        _Log.Error("ChangingBurstRate :: Enter : BurstRate control is null");
                        return;
                    }
                    controlDisable.Visible = false;
                    IControl controlEnable = Controller.GetControl("BurstRateOne");
                    if (controlEnable == null)
                    {
                        _Log.Error("ChangingBurstRate :: Enter : BurstRateOne control is null");
                        return;
                    }
                    controlEnable.Visible = true;
                }
            });
            startWrite();
        }
        #endregion
    }
}
