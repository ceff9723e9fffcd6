/*
 * Drives a wizard page that acknowledges an over pressure condition on the device. Enter unlocks
 * the page and registers OperationCancelled as the abort page. OnNext locks the page again and
 * reads the ClearPressureIndication checkbox. It then either moves straight to
 * AcknowledgePressureCancelled or reads clear_over_pressure from the device and branches on the
 * read status. Every path that moves on queues the next page with Wizard.AddMethodPage before
 * invoking callback, or hands callback to the wizard's failure handling.
 */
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
    /// <summary>
    /// Acknowledge the over pressure condition. 
    /// </summary>
    public class AcknowledgeOverPressure : MethodPage
    {
        #region Constructor
        public AcknowledgeOverPressure(ILogger Logger) : base(Logger)
        { }
        #endregion

        #region Override Methods
        /// <summary>
        /// enter to the method.
        /// </summary>
        public override void Enter()
        {
            Wizard.IsWidgetEnabled = true;
            // The abort page is registered on entry, before any OnNext path can call
            // ProcessAbortMethods.
            Wizard.AddAbortMethod("OperationCancelled",true);
            Wizard.SetActionButtonState(MethodPageButtonState.Enable);
        }

        /// <summary>
        /// Reads the clear over pressure item from the device when the acknowledge checkbox is checked.
        /// </summary>
        /// <param name="callback">Indicates that the next method has been loaded</param>
        public override void OnNext(LoadNextCallback callback)
        {
            // Locks the button and widget first, so the checkbox cannot change and Next cannot be
            // pressed again while the asynchronous read is outstanding.
            Wizard.SetActionButtonState(MethodPageButtonState.Disabled);
            Wizard.IsWidgetEnabled = false;
            // A missing controller only logs and returns, without abort handling and without
            // calling callback.
            if (Controller == null)
            {
                _Log.Error("AcknowledgeOverPressure :: OnNext : Controller is Null.",LogType.FileOnly);
                return;
            }

            var OverPressureCheckBox = Controller.GetItem("ClearPressureIndication") as DataItem;
            if (OverPressureCheckBox == null || OverPressureCheckBox.UserValue == null)
            {
                _Log.Error("AcknowledgeOverPressure :: OnNext : dataitem or  dataitem.UserValue is Null.", LogType.FileOnly);
                Wizard.ProcessAbortMethods(abortmethodcallback => { return; });
                return;
            }
            // UserValue must hold a boxed bool, because any other type makes this cast throw
            // InvalidCastException. An unchecked box skips the device read entirely.
            if (!(bool)OverPressureCheckBox.UserValue)
            {
                 this.Wizard.AddMethodPage("AcknowledgePressureCancelled");
                 callback();
                 return;
            }

            // Only the status of this read is used; the value returned for clear_over_pressure is
            // never inspected.
            var itemCollection = new ItemCollection();
            itemCollection.Add(new Item("clear_over_pressure"));
            Controller.ReadAsync(new OperationContext() { Priority = Priorities.Medium }, itemCollection,
                delegate(ReadResponse readResponse)
                {
                    if (readResponse == null || readResponse.ResultCollection == null)
                    {
                        _Log.Error("AcknowledgeOverPressure :: OnNext : readResponse or readResponse.ResultCollection is Null.",LogType.FileOnly);
                        Wizard.ProcessAbortMethods(abortmethodcallback => { return; });
                        return;
                    }

                    // Only statuses that IsError flags take the failure path, which receives
                    // callback along with the abort and error page names. Any other status counts
                    // as success.
                    if (StatusCode.IsError(readResponse.Status))
                    {
                        _Log.Info(string.Format("AcknowledgeOverPressure :: OnNext : Failed to read , response code is {0}.",readResponse.Status.Code), LogType.FileOnly);
                        Wizard.LoadAbortOrErrorPageAfterReadFail(readResponse, string.Empty, "OperationCancelled", "ErrorPage", callback);
                        return;
                    }

                    this.Wizard.AddMethodPage("AcknowledgePressureComplete");
                    callback();
                    return;
                }
                 );
        }
        #endregion
    }
}
