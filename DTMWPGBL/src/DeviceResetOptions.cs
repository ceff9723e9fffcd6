/*
 * Lets the user either skip a device reset or carry it out. OnNext ends the method at once when
 * the "CancelReset" item is set. Otherwise it reads "wireless_mode", switches the page to its
 * progress view, and writes 1 to "DeviceReset", first writing "shed_time" when the mode is 4. Each
 * path that sends the reset then queues "DeviceResetinProgress", which checks the outcome.
 */
using System;
using System.Linq;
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
    class DeviceResetOptions : MethodPage
    {
        #region Constructor Method

        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceResetOptions(ILogger logger)
            : base(logger)
        {
        }
        #endregion

        #region Enter & OnNext Methods

        ///<summary>
        ///This is called once the page is entered.
        ///</summary>
        public override void Enter()
        {
            Wizard.IsWidgetEnabled = true;
            Wizard.AddAbortMethod("OperationCancelled", true);
            Wizard.SetActionButtonState(MethodPageButtonState.OK);
        }

        ///<summary>
        ///This is called once the next button is pressed.
        ///This is used to reset the device
        ///</summary>
        public override void OnNext(LoadNextCallback callback)
        {
            // Widgets are disabled before any check, so the reset choice stays fixed while the
            // read and writes run.
            Wizard.IsWidgetEnabled = false;
            if (Controller == null)
            {
                _Log.Error("DeviceResetOptions :: OnNext : Controller is Null");
                return;
            }
            DataItemCollection bindableItems = Controller.BindableItemCollection;
            // A missing "CancelReset" item counts as not cancelled, and a null user value converts
            // to false, so in both cases the reset goes ahead.
            if (bindableItems.Contains("CancelReset") && Convert.ToBoolean(bindableItems["CancelReset"].UserValue) == true)
            {
                Wizard.AddMethodPage("MethodCompletePage");
                callback();
                return;
            }
            Wizard.SetActionButtonState(MethodPageButtonState.Next);
            Wizard.SetActionButtonState(MethodPageButtonState.Cancel);
            ItemCollection itemsToRead = new ItemCollection() { new Item("wireless_mode") };
            // Starts at -1 and is overwritten by TryParse, which leaves 0 when parsing fails; that
            // path aborts before the value is used.
            int wirelessMode = -1;
            Controller.ReadAsync(new OperationContext(), itemsToRead, delegate(ReadResponse readResponse)
                {
                    // A failed read passes the response and this page's callback to the wizard,
                    // which chooses between "OperationCancelled" and "ErrorPage".
                    if (StatusCode.IsGood(readResponse.Status) == false)
                    {
                        Wizard.SetActionButtonState(MethodPageButtonState.OK);
                        _Log.Error(string.Format("DeviceResetOptions :: OnNext : Write is Failed and Response status code is {0}", readResponse.Status.Code));
                        Wizard.LoadAbortOrErrorPageAfterReadFail(readResponse, string.Empty, "OperationCancelled", "ErrorPage", callback);
                        return;
                    }
                    // The indexer expects "wireless_mode" to be in the results; a null value
                    // aborts the method.
                    if (readResponse.ResultCollection["wireless_mode"].Value == null)
                    {
                        _Log.Error("DeviceResetOptions :: OnNext : ReadAsync or  ReadAsync.ResultCollection is Null.");
                        Wizard.ProcessAbortMethod("OperationCancelled", true, abortCallback => { });
                        return;
                    }
                    if (int.TryParse(readResponse.ResultCollection["wireless_mode"].Value.ToString(), out wirelessMode) == false)
                    {
                        _Log.Error("DeviceResetOptions :: GetFlow : ReadAsync or  ReadAsync.ResultCollection is Null.");
                        Wizard.ProcessAbortMethod("OperationCancelled", true, abortCallback => { });
                        return;
                    }
                    // The page switches to the progress view before any write, so the view is
                    // visible while the writes run.
                    HandleVisible();
                    // Only mode 4 gets the extra "shed_time" write with the fixed value shown;
                    // every other parsed mode goes straight to the reset below.
                    if (wirelessMode == 4)
                    {
                        ItemValueCollection itemvalues = new ItemValueCollection()
                        {
                            new ItemValue("shed_time",115200000)
                        };
                        // The reset is sent only after this write reports a good status. A failed
                        // write takes the same abort-or-error route as a failed read.
                        Controller.WriteAsync(new OperationContext(), itemvalues, delegate(WriteResponse writeResponse)
                        {
                            if (StatusCode.IsGood(writeResponse.Status) == false)
                            {
                                Wizard.SetActionButtonState(MethodPageButtonState.OK);
                                _Log.Error(string.Format("DeviceResetOptions :: OnNext : Write is Failed and Response status code is {0}",
                                    writeResponse.Status.Code));
                                Wizard.LoadAbortOrErrorPageAfterWriteFail(writeResponse, string.Empty, "OperationCancelled", "ErrorPage", callback);
                                return;
                            }
                            if (writeResponse == null || writeResponse.ResultCollection == null)
                            {
                                _Log.Error("DeviceResetOptions :: OnNext : writeCompleted is null");
                                Wizard.ProcessAbortMethod("OperationCancelled", true, abortCallback => { });
                                return;
                            }
                            // The same collection is reused: after Clear it holds only
                            // "DeviceReset" = 1, so "shed_time" is not written a second time.
                            itemvalues.Clear();
                            itemvalues.Add(new ItemValue("DeviceReset", 1));
                            // The response to the reset write is not examined. The progress page
                            // is queued whatever comes back, and that page checks "join_status"
                            // later.
                            Controller.WriteAsync(new OperationContext(), itemvalues, delegate(WriteResponse writeResponse1)
                            {
                                Wizard.AddMethodPage("DeviceResetinProgress");
                                callback();
                            });
                        });
                        return;
                    }
                    ItemValueCollection itemvalues1 = new ItemValueCollection()
                        {
                            new ItemValue("DeviceReset",1)
                        };
                    
                    // Same reset write and next page as the mode-4 path, without the "shed_time"
                    // step.
                    Controller.WriteAsync(new OperationContext(), itemvalues1, delegate(WriteResponse writeResponse1)
                    {
                        Wizard.AddMethodPage("DeviceResetinProgress");
                        callback();
                    });
                });
        }
        #endregion

        #region HandleVisible

        /// <summary>
        /// Set the visbility of Widgets in this page.
        /// </summary>
        private void HandleVisible()
        {
            // Each missing control ends the method early; if "Resetoption" is missing,
            // "resetprogress" is left unchanged too.
            if (Controller == null)
            {
                _Log.Error("RestoreToDefaultSettings :: HandleVisible : Controller is Null");
                return;
            }

            IControl resetOption = Controller.GetControl("Resetoption");
            if (resetOption == null)
            {
                _Log.Error("DeviceResetOptions :: HandleVisible : Unable to get the Resetoption is Null.");
                return;
            }
            resetOption.Visible = false;

            IControl resetProgress = Controller.GetControl("resetprogress");
            if (resetProgress == null)
            {
                _Log.Error("DeviceResetOptions :: HandleVisible : Unable to get the resetprogress value is Null.");
                return;
            }
            resetProgress.Visible = true;
        }
        #endregion
    }
}
