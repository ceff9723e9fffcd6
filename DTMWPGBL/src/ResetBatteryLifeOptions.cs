/*
 * Applies a yes-or-no battery reset choice from the page's bound data. Enter enables the widget
 * and Previous and registers an abort method. OnNext locks the UI and checks the bound item
 * Resetbattery. If it is true, OnNext writes 1 to InstallNewPower and queues
 * InstalledBatteryLifeSuccessed on success; otherwise it queues InstalledBatteryLifeCanceled
 * straight away. Write failures go to the wizard's abort-or-error routing.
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
    class ResetBatteryLifeOptions : MethodPage
    {
        #region Public Methods

        public ResetBatteryLifeOptions(ILogger logger)
            : base(logger)
        {
        }

        public override void Enter()
        {
            //UI enabled
            Wizard.IsWidgetEnabled = true;
            Wizard.AddAbortMethod("OperationCancelled", true);
            Wizard.SetActionButtonState(MethodPageButtonState.PreviousEnabled);
        }

        public override void OnNext(LoadNextCallback callback)
        {
            // Input is disabled before the choice is read and stays disabled through the async
            // write.
            Wizard.IsWidgetEnabled = false;
            //UI disabled
            Wizard.SetActionButtonState(MethodPageButtonState.NextDisabled);
            //UI disabled and UI progress
            Wizard.SetActionButtonState(MethodPageButtonState.Busy);
            

                if (Controller == null)
                {
                    // With no controller, the method returns without queuing a page or invoking
                    // callback.
                    _Log.Info(("ResetBatteryLifeOptions :: ReadItems : ReadAsync or  ReadAsync.ResultCollection is Null."), LogType.InternalServiceIO);
                    return;
                }
                DataItemCollection DataItemCollection = Controller.BindableItemCollection;
                // A missing Resetbattery item counts as not chosen. Convert.ToBoolean turns a null
                // UserValue into false and accepts a bool or the text "True"; other text throws
                // FormatException.
                if ((DataItemCollection.Contains("Resetbattery") &&
                    Convert.ToBoolean(DataItemCollection["Resetbattery"].UserValue)))
                {
                    ItemValueCollection itemValueCollectionone = new ItemValueCollection();
                    itemValueCollectionone.Add(new ItemValue("InstallNewPower", 1));
                    Controller.WriteAsync(new OperationContext(), itemValueCollectionone, new DeviceWriteCallback(delegate(SOLRELIO.Client.WriteResponse writeResponse)
                    {
                        //Read write null Response
                        if (writeResponse == null || writeResponse.ResultCollection == null)
                        {
                            _Log.Error("ResetBatteryLifeOptions :: OnNext : writeCompleted is null", LogType.InternalServiceIO);
                            // On a null response all registered abort methods run, and callback is
                            // not invoked.
                            Wizard.ProcessAbortMethods(delegate(bool abortmethodcallback) { });
                            return;
                        }
                        if (!StatusCode.IsGood(writeResponse.Status))
                        {
                            _Log.Error(String.Format("ResetBatteryLifeOptions :: OnNext : Write is Failed and Response status code is {0}", writeResponse.Status.Code), LogType.InternalServiceIO);
                            // Unlike the null case, a bad status is passed to the wizard's error
                            // routing together with callback.
                            Wizard.LoadAbortOrErrorPageAfterWriteFail(writeResponse, string.Empty, "OperationCancelled", "ErrorPage", callback);
                            return;
                        }
                        Wizard.AddMethodPage("InstalledBatteryLifeSuccessed");
                        callback.Invoke();
                        return;
                    }));
                }
                else
                {
                    // Declining the reset skips the device write entirely.
                    Wizard.AddMethodPage("InstalledBatteryLifeCanceled");
                    callback.Invoke();
                }
        }


        #endregion
    }
}
