/*
 * Starts dial trimming: it reads the device's dial update rate, sets it to 2 when needed, switches
 * dial_trim_mode to 1 and then reads dial_locks before queuing DialIndicatoratLowerPoint. Device
 * calls go through ReadItems or WriteItems, which abort to OperationCancelled when the response or
 * its result collection is missing and otherwise pass the response to a nested callback, so each
 * step starts only after the previous one completes. The original rate is saved on the controller
 * under _dialUpdateRate and dialUpdateRateValue for DialIndicatoratUpperPoint to restore. If the
 * trim mode write fails with spec error code 13, it is retried as 0 then 1. OnCancel sets a flag
 * that keeps later callbacks from navigating.
 */
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.Data;
using SOLRELIO.Delegates;
using SOLRELIO.UI;
using SOLRELIO.Util;

namespace DTMWPGBL
{
    internal class IndicateDialGauge : MethodPage
    {
        #region Private Members
        /// <summary>
        /// Set by OnCancel and not cleared in this class; the navigation and error page loads
        /// inside the asynchronous callbacks check it, so responses that arrive after Cancel do not
        /// move the wizard on.
        /// </summary>
        private bool _IsCalcelButtonClicked;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="IndicateDialGauge" /> class.
        /// </summary>
        public IndicateDialGauge (ILogger logger) : base(logger)
        {
        }

        /// <summary>
        /// Called when [next].
        /// </summary>
        /// <param name="callback">The callback.</param>
        public override void OnNext (LoadNextCallback callback)
        {
            // Filled after the read: first dial_update_rate 2 when needed, then dial_trim_mode 1,
            // so both go out in a single write.
            ItemValueCollection writeItemCollection = new ItemValueCollection();

            ItemCollection readItemCollection = new ItemCollection();
            readItemCollection.Add(new Item("dial_update_rate"));
            // -1 is only an initial value; int.TryParse overwrites it.
            int dialUpdateRate = -1;
            ReadItems(readItemCollection, (readResultCallback) =>
                {
                    if (StatusCode.IsGood(readResultCallback.Status))
                    {
                        // The value is parsed through its string form; text that is not an integer
                        // leads to the abort below unless Cancel was already clicked.
                        if (!int.TryParse(readResultCallback.ResultCollection["dial_update_rate"].Value.ToString(), out dialUpdateRate))
                        {
                            _Log.Error("DeviceLockedPage :: OnNext : ReadAsync or  ReadAsync.ResultCollection is Null.", LogType.Info);

                            if (!_IsCalcelButtonClicked)
                            {
                                Wizard.ProcessAbortMethod("OperationCancelled", true, (abortCallback) =>
                                    {
                                        return;
                                    });

                                return;
                            }
                        }

                        if (Controller == null || Controller.Device == null)
                        {
                            _Log.Error("DeviceLockedPage :: OnNext : Controller is Null", LogType.Info);

                            return;
                        }

                        // Example: a read of 0 adds dial_update_rate 2 and stores _dialUpdateRate
                        // true and dialUpdateRateValue 0; a read of 2 writes nothing for the rate
                        // and stores false, so DialIndicatoratUpperPoint skips the restore.
                        if (dialUpdateRate != 2)
                        {
                            writeItemCollection.Add(new ItemValue("dial_update_rate", 2));
                            Controller.SetObject("_dialUpdateRate", true);
                            Controller.SetObject("dialUpdateRateValue", dialUpdateRate);
                        }
                        else
                        {
                            Controller.SetObject("_dialUpdateRate", false);
                        }

                        // Trim mode 1 is always written, together with the rate change when one
                        // was added.
                        writeItemCollection.Add(new ItemValue("dial_trim_mode", 1));
                        WriteItems(writeItemCollection, (writeResultCallback) =>
                            {
                                if (StatusCode.IsGood(writeResultCallback.Status))
                                {
                                    // On a good status the dial_locks read must complete before
                                    // DialIndicatoratLowerPoint is queued.
                                    readItemCollection.Clear();
                                    readItemCollection.Add(new Item("dial_locks"));
                                    ReadItems(readItemCollection, (readResultCallback1) =>
                                        {
                                            if (readResultCallback1 == null || readResultCallback1.ResultCollection == null)
                                            {
                                                _Log.Error("IndicateDialGauge :: OnNext : ReadAsync or  ReadAsync.ResultCollection is Null.", LogType.Info);
                                                Wizard.ProcessAbortMethod("OperationCancelled", true, (abortCallback) =>
                                                    {
                                                        return;
                                                    });

                                                return;
                                            }

                                            // The page navigates only if Cancel was not clicked
                                            // while the requests were running.
                                            if (!_IsCalcelButtonClicked)
                                            {
                                                Wizard.AddMethodPage("DialIndicatoratLowerPoint");
                                                callback.Invoke();
                                            }
                                        });
                                }
                                else if (writeResultCallback.ResultCollection["dial_trim_mode"].StatusCode.SpecErrorCode == 13)
                                {
                                    // Reached when the combined write failed with spec error code
                                    // 13 on dial_trim_mode: the page writes trim mode 0 and then 1
                                    // again, each step only after the previous one succeeded.
                                    writeItemCollection.Clear();
                                    // The collection is cleared first, so the retry sends only
                                    // dial_trim_mode and not the dial_update_rate entry of the
                                    // first write.
                                    writeItemCollection.Add(new ItemValue("dial_trim_mode", 0));

                                    WriteItems(writeItemCollection, (writeResultCallback1) =>
                                        {
                                            if (StatusCode.IsGood(writeResultCallback1.Status))
                                            {
                                                writeItemCollection.Clear();
                                                // The second retry step repeats the original trim
                                                // mode 1 request.
                                                writeItemCollection.Add(new ItemValue("dial_trim_mode", 1));
                                                WriteItems(writeItemCollection, (writeResultCallback2) =>
                                                    {
                                                        if (StatusCode.IsGood(writeResultCallback2.Status))
                                                        {
                                                            readItemCollection.Clear();
                                                            readItemCollection.Add(new Item("dial_locks"));
                                                            // After the retry succeeds, the same dial_locks read
                                                            // and navigation follow as on the direct path.
                                                            ReadItems(readItemCollection, (readResultCallback1) =>
                                                                {
                                                                    if (readResultCallback1 == null || readResultCallback1.ResultCollection == null)
                                                                    {
                                                                        _Log.Error("IndicateDialGauge :: OnNext : ReadAsync or  ReadAsync.ResultCollection is Null.", LogType.Info);
                                                                        // When Cancel was already clicked, this falls
                                                                        // through to the check below, which also skips
                                                                        // navigation.
                                                                        if (!_IsCalcelButtonClicked)
                                                                        {
                                                                            Wizard.ProcessAbortMethod("OperationCancelled", true, (abortCallback) =>
                                                                                {
                                                                                    return;
                                                                                });

                                                                            return;
                                                                        }
                                                                    }

                                                                    if (!_IsCalcelButtonClicked)
                                                                    {
                                                                        Wizard.AddMethodPage("DialIndicatoratLowerPoint");
                                                                        callback.Invoke();
                                                                    }
                                                                });
                                                        }
                                                        else
                                                        {
                                                            _Log.Error(string.Format("IndicateDialGauge :: OnNext : Write is Failed and Response status code is {0}", writeResultCallback2.Status.Code), LogType.Info);
                                                            if (!_IsCalcelButtonClicked)
                                                            {
                                                                // A failing write in the retry chain stops the chain
                                                                // and loads the abort or error page, unless Cancel
                                                                // was clicked.
                                                                Wizard.LoadAbortOrErrorPageAfterWriteFail(writeResultCallback2, string.Empty, "OperationCancelled", "ErrorPage", callback);
                                                            }
                                                        }
                                                    });
                                            }
                                            else
                                            {
                                                _Log.Error(string.Format("IndicateDialGauge :: OnNext : Write is Failed and Response status code is {0}", writeResultCallback1.Status.Code), LogType.Info);
                                                if (!_IsCalcelButtonClicked)
                                                {
                                                    Wizard.LoadAbortOrErrorPageAfterWriteFail(writeResultCallback1, string.Empty, "OperationCancelled", "ErrorPage", callback);
                                                }
                                            }
                                        });
                                }
                                else
                                {
                                    // Any write failure other than spec error code 13 goes
                                    // straight to the abort or error page.
                                    _Log.Error(string.Format("IndicateDialGauge :: OnNext : Write is Failed and Response status code is {0}", writeResultCallback.Status.Code), LogType.Info);
                                    if (!_IsCalcelButtonClicked)
                                    {
                                        Wizard.LoadAbortOrErrorPageAfterWriteFail(writeResultCallback, string.Empty, "OperationCancelled", "ErrorPage", callback);
                                    }
                                }
                            });
                    }
                    else
                    {
                        // A read with a bad status disables the buttons before the abort or error
                        // page is chosen from the read response.
                        Wizard.SetActionButtonState(MethodPageButtonState.Disabled);

                        _Log.Error("IndicateDialGauge :: OnNext : ReadAsync or  ReadAsync.ResultCollection is Null.", LogType.Info);

                        if (!_IsCalcelButtonClicked)
                        {
                            Wizard.LoadAbortOrErrorPageAfterReadFail(readResultCallback, string.Empty, "OperationCancelled", "ErrorPage", callback);
                        }
                    }
                });
        }


        /// <summary>
        /// Called when [back].
        /// </summary>
        public override void OnBack ()
        {
            // Restores the Enabled state that the read failure branch of OnNext may have set to
            // Disabled.
            Wizard.SetActionButtonState(MethodPageButtonState.Enabled);
            Wizard.IsWidgetEnabled = true;
        }

        /// <summary>
        /// Wraps Controller.ReadAsync. A null Controller only logs and returns without calling
        /// readResultCallback, and a missing response or result collection aborts to
        /// OperationCancelled. As a result, the callback always receives a non-null response with a
        /// result collection.
        /// </summary>
        private void ReadItems (ItemCollection itemCollection, ReadResultCallback readResultCallback)
        {
            if (Controller == null)
            {
                _Log.Info("DeviceLockedPage :: ReadItems : ReadAsync ,Controller is Null.", LogType.Info);

                return;
            }

            Controller.ReadAsync(new OperationContext(), itemCollection, readResponse =>
                {
                    if (readResponse == null || readResponse.ResultCollection == null)
                    {
                        _Log.Info("DeviceLockedPage :: ReadItems : ReadAsync ,readResponse or  readResponse.ResultCollection is Null.", LogType.Info);
                        Wizard.ProcessAbortMethod("OperationCancelled", true, (abortCallback) =>
                            {
                                return;
                            });

                        return;
                    }

                    readResultCallback(readResponse);
                });
        }

        /// <summary>
        /// Same contract as ReadItems, but for WriteAsync: the callback runs only with a non-null
        /// response and result collection, and a null Controller stops the flow with just a log
        /// entry.
        /// </summary>
        private void WriteItems (ItemValueCollection itemValue, WriteResultCallback writeResultCallback)
        {
            if (Controller == null)
            {
                _Log.Info("DeviceLockedPage :: WriteItems : WriteAsync ,Controller is Null.", LogType.Info);

                return;
            }

            Controller.WriteAsync(new OperationContext(), itemValue, writeResponse =>
                {
                    if (writeResponse == null || writeResponse.ResultCollection == null)
                    {
                        _Log.Error("DeviceLockedPage :: OnNext : writeCompleted is null", LogType.Info);

                        Wizard.ProcessAbortMethod("OperationCancelled", true, (abortCallback) =>
                            {
                                return;
                            });

                        return;
                    }

                    writeResultCallback(writeResponse);
                });
        }

        /// <summary>
        /// Called when [cancel].
        /// </summary>
        /// <param name="callback">The callback.</param>
        public override void OnCancel (LoadCancelCallback callback)
        {
            _Log.Info("SelectUnitMeasure :: OnCancel: CancelFlow is added.", LogType.Info);
            // The flag is set before the cancel page is queued, so any read or write still running
            // finds it set when its callback runs; the requests themselves keep running.
            _IsCalcelButtonClicked = true;
            Wizard.AddMethodPage("OperationCancelled");
            callback.Invoke();
        }

        /// <summary>
        /// Continuations for ReadItems and WriteItems; OnNext nests them so the device calls run
        /// strictly one after another.
        /// </summary>
        public delegate void ReadResultCallback (ReadResponse response);

        public delegate void WriteResultCallback (WriteResponse response);
    }
}
