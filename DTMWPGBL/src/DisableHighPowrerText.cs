/*
 * Runs one wizard step that turns off a device power setting. Enter leaves only Previous active
 * and registers an abort method. OnNext swaps the visible panels, then chains two async calls: a
 * read of power_mode and, only if that read's status is good, a write of 0 to the same item. On
 * success it queues the PowerModeDisabled page and invokes the wizard callback. A bad status on
 * either call hands control to the wizard's abort-or-error routing instead.
 */
using System;

using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.Data;
using SOLRELIO.Client;
using SOLRELIO.Device;
using SOLRELIO.Delegates;
using SOLRELIO.UI;
using SOLRELIO.Util;


namespace DTMWPGBL
{
    class DisableHighPowrerText : MethodPage
    {
        #region Public Methods
        public DisableHighPowrerText(ILogger logger)
            : base(logger)
        {
        }

        /// <summary>
        /// Called when the page is shown; registering OperationCancelled here makes it available to
        /// the ProcessAbortMethod call in OnNext's null-write path.
        /// </summary>
        public override void  Enter()
        {
            //UI enabled
            Wizard.SetActionButtonState(MethodPageButtonState.PreviousEnabled);
            Wizard.AddAbortMethod("OperationCancelled", true);
        }

        /// <summary>
        /// Buttons are put into the busy state before any device call. Each exit from the callbacks
        /// either restores Previous before routing on or, for a null write response, runs the abort
        /// method.
        /// </summary>
        public override void OnNext(LoadNextCallback callback)
        {
            //UI disabled
            Wizard.SetActionButtonState(MethodPageButtonState.NextDisabled);
            //UI disabled and UI progress
            Wizard.SetActionButtonState(MethodPageButtonState.Busy);
            
            //Add HPM message visible
            HandleVisible();

            // Only the status of this power_mode read is used; the value read back is not
            // inspected before the write.
            ItemCollection itemCollection = new ItemCollection();
            itemCollection.Add(new Item("power_mode"));
            Controller.ReadAsync(new OperationContext(), itemCollection, delegate(SOLRELIO.Client.ReadResponse readResponse)
            {
                //Read Communication Failed Response
                if (!StatusCode.IsGood(readResponse.Status))
                {
                    _Log.Error(String.Format("DisableHighPowrerText :: OnNext : Write is Failed and Response status code is {0}", readResponse.Status.Code), LogType.InternalServiceIO);
                    // Previous is restored first, since the busy state set above would otherwise
                    // remain in place.
                    Wizard.SetActionButtonState(MethodPageButtonState.PreviousEnabled);
                    Wizard.LoadAbortOrErrorPageAfterReadFail(readResponse, string.Empty, "OperationCancelled", "ErrorPage", callback);
                    return;
                }

                ItemValueCollection itemValueCollection = new ItemValueCollection();
                itemValueCollection.Add(new ItemValue("power_mode", 0));
                // This call is nested in the read callback, so the write only starts once the read
                // has come back with a good status.
                Controller.WriteAsync(new OperationContext(), itemValueCollection, new DeviceWriteCallback(delegate(SOLRELIO.Client.WriteResponse writeRespons)
                {
                    //Read write null Response
                    if (writeRespons == null || writeRespons.ResultCollection == null)
                    {
                        _Log.Error("DisableHighPowrerText :: OnNext writeRespons ResultCollection is null", LogType.InternalServiceIO);
                        // On a null response the callback is not invoked; the OperationCancelled
                        // abort method registered in Enter runs instead.
                        Wizard.ProcessAbortMethod("OperationCancelled", true, delegate(bool abortCallback) { });
                        return;
                    }
                    // Checks the per-item status for power_mode rather than the overall response
                    // status.
                    if (!StatusCode.IsGood(writeRespons.ResultCollection["power_mode"].StatusCode))
                    {
                        _Log.Error(String.Format("DisableHighPowrerText :: OnNext : Write is Failed and Response status code is {0}", writeRespons.Status.Code), LogType.InternalServiceIO);
                        Wizard.SetActionButtonState(MethodPageButtonState.PreviousEnabled);
                        Wizard.LoadAbortOrErrorPageAfterWriteFail(writeRespons, string.Empty, "OperationCancelled", "ErrorPage", callback);
                        return;
                    }
                    //enable previous button
                    Wizard.SetActionButtonState(MethodPageButtonState.PreviousEnabled);
                    // The next page is queued first, then callback lets the wizard proceed from
                    // this step.
                    Wizard.AddMethodPage("PowerModeDisabled");
                    callback.Invoke();
                    return;
                }));
                
                return;
            });
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Hides DisableHighLayout, then shows PowerModeLayout, stopping at the first missing
        /// control. If DisableHighLayout is absent, neither panel changes. If only PowerModeLayout
        /// is absent, the first panel is hidden with nothing shown in its place.
        /// </summary>
        private void HandleVisible()
        {
            if (Controller == null)
            {
                _Log.Error("DisableHighPowrerText :: HandleVisible : Controller is Null", LogType.InternalServiceIO);
                return;
            }
            //Disable panel
            IControl DisableLayout = Controller.GetControl("DisableHighLayout");
            if (DisableLayout == null)
            {
                _Log.Error("DisableHighPowrerText :: HandleVisible : Unable to get the DisableHighLayout is Null.", LogType.InternalServiceIO);
                return;
            }
            DisableLayout.Visible = false;

            //Enable Panel 
            IControl PowerModeLayout = Controller.GetControl("PowerModeLayout");
            if (PowerModeLayout == null)
            {
                _Log.Error("DisableHighPowrerText :: HandleVisible : Unable to get the PowerModeLayout value is Null.", LogType.InternalServiceIO);
                return;
            }
            PowerModeLayout.Visible = true;
           
        }
        #endregion
    }
}
