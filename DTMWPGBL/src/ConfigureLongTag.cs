/*
 * Wizard page that writes the Long_Tag value entered by the user back to the device. Enter
 * registers OperationCancelled as the abort page. OnNext locks the page, checks that a value was
 * entered and writes it asynchronously. On a good write status it queues EnterNetworkIDPage and
 * then calls callback.
 */
using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.Data;
using SOLRELIO.UI; 
using SOLRELIO.Util;

namespace DTMWPGBL
{
    /// <summary>
    /// Enter the Long tag of the device.
    /// </summary>
    class ConfigureLongTag : MethodPage
    {
     #region Constructor

        public ConfigureLongTag(ILogger Logger) : base(Logger)
        { }
     #endregion

     #region Override Methods

        public override void Enter()
        {
            Wizard.AddAbortMethod("OperationCancelled",true);
            base.Enter();
        }

        /// <summary>
        /// Write operation is done based on the text box value.
        /// </summary>
        /// <param name="callback">Indicates that the next method has been loaded</param>
        public override void OnNext(LoadNextCallback callback)
        {
            Wizard.IsWidgetEnabled = false;
            Wizard.SetActionButtonState(MethodPageButtonState.Disabled);

            // A missing controller only logs and returns, without abort handling and without
            // calling callback, so the page stays locked.
            if (Controller == null)
            {
                _Log.Error("AcknowledgeOverPressure :: OnNext : Controller is Null.",LogType.FileOnly);
                return;
            }

            // The value comes from the controller's Long_Tag item and is written unchanged; this
            // page does no length or content check.
            var longTag = Controller.GetItem("Long_Tag") as DataItem;
            if (longTag == null || longTag.UserValue == null)
            {
                _Log.Error("ConfigureLongTag :: OnNext : longTag Or longTag UserValue is Null.", LogType.FileOnly);
                Wizard.ProcessAbortMethods(abortmethodcallback => { return; });
                return;
            }

            var itemCollection = new ItemValueCollection();
            itemCollection.Add(new ItemValue("Long_Tag", longTag.UserValue));
            // The write uses a default OperationContext with no priority set, unlike the medium
            // priority reads elsewhere in this namespace.
            Controller.WriteAsync(new OperationContext(), itemCollection, delegate(SOLRELIO.Client.WriteResponse writeResponse)
                {
                    if (writeResponse == null || writeResponse.ResultCollection == null)
                    {
                        _Log.Error("ConfigureLongTag :: OnNext : UserValue is Null.", LogType.FileOnly);
                        Wizard.ProcessAbortMethods(abortmethodcallback => { return; });
                        return;
                    }

                    // Any status that is not good counts as a failure, including one that is not
                    // an error, which is stricter than the IsError check in
                    // AcknowledgeOverPressure.
                    if (!StatusCode.IsGood(writeResponse.Status))
                    {
                        // Only the failure path re-enables the action button before handing
                        // callback to the write-failure handling; the success path leaves it
                        // disabled.
                        this.Wizard.SetActionButtonState(MethodPageButtonState.Enable);
                        _Log.Error("ConfigureLongTag :: OnNext : Write is Failed", LogType.FileOnly);
                        Wizard.LoadAbortOrErrorPageAfterWriteFail(writeResponse, string.Empty, "OperationCancelled", "ErrorPage", callback);
                        return;
                    }
                    this.Wizard.AddMethodPage("EnterNetworkIDPage");
                    callback();
                    return;
                }
                );
        }
     #endregion
    }
}
