using System;
using SOLRELIO.UI;
using SOLRELIO.Controls;
using SOLRELIO.Common;
using SOLRELIO.Client;
using SOLRELIO.Data;

namespace DTMWPGBL
{
    /// <summary>
    /// This page will handle the restore default settings functionality.
    /// </summary>  
    class RestoreDefaultSettings :MethodPage
    {
        #region Constructor

        /// <summary>
        /// Initialises a new instance of the RestoreDefaultSettings page class
        /// </summary>
        /// <param name="logger">The logger</param>
        public RestoreDefaultSettings(SOLRELIO.Util.ILogger logger)
            :base (logger)
        {
        }

        #endregion

        #region Public Method

        /// <summary>
        /// Overrides the Enter to control behaviour when a designated page is entered. And Handle the Several Cancel Event
        /// </summary>
        public override void Enter()
        {
            // The OperationCancelled abort method is registered on entry so a cancel from this
            // point runs it.
            Wizard.IsWidgetEnabled = true;
            Wizard.AddAbortMethod("OperationCancelled", true);
            Wizard.SetActionButtonState(MethodPageButtonState.Cancel);
        }

        /// <summary>
        /// Overrides the OnNext to control behaviour when a designated page is navigated next.
        /// Calls the RestoreToDefaultCalibration page if keep current configuration is checked,
        /// otherwise writes the default level and calls the DefaultSettingsinProgress page
        /// </summary>
        /// <param name="callback"></param>
        public override void OnNext(LoadNextCallback callback)
        {

            // Back is replaced at once by Cancel and Next.
            Wizard.SetActionButtonState(MethodPageButtonState.Back);
            Wizard.SetActionButtonState(MethodPageButtonState.Cancel | MethodPageButtonState.Next);
            if (this.Controller == null)
            {
                _Log.Error("RestoreDefaultSettings :: OnNext : Controller is Null");
                return;
            }
            DataItemCollection dataItemCollection = Controller.BindableItemCollection;
            // If keep_current_config is checked nothing is written here and the calibration
            // restore page comes next; a missing item counts as unchecked.
            if (dataItemCollection.Contains("keep_current_config") && Convert.ToBoolean(dataItemCollection["keep_current_config"].UserValue))
            {
                Wizard.AddMethodPage("RestoreToDefaultCalibration");
                callback();
                return;
            }
            
            ItemValueCollection WriteParameters = new ItemValueCollection();
            // Writes default_level 1 to start the restore of defaults.
            WriteParameters.Add(new ItemValue("default_level", 1));
            Controller.WriteAsync(new OperationContext(), WriteParameters, (writeRespons) =>
                    {
                        if (writeRespons == null || writeRespons.ResultCollection == null)
                        {
                            _Log.Error("RestoreDefaultSettings :: OnNext : writeCompleted is null");
                            Wizard.ProcessAbortMethod("OperationCancelled",true, (abortCallback) => { });
                            return;
                        }
                        // Success is judged by the default_level item's own status rather than the
                        // overall response status.
                        if (!StatusCode.IsGood(writeRespons.ResultCollection["default_level"].StatusCode))
                        {
                            Wizard.SetActionButtonState(MethodPageButtonState.Cancel);
                            _Log.Error(string.Format("RestoreDefaultSettings :: OnNext : Write is Failed and Response status code is {0}", writeRespons.Status.Code));
                            Wizard.LoadAbortOrErrorPageAfterWriteFail(writeRespons, string.Empty, "OperationCancelled", "ErrorPage", callback);
                            return;
                        }
                        // The progress page is added only after a good write.
                        Wizard.AddMethodPage("DefaultSettingsinProgress");
                        callback();
                        return;
                    }
            );
        }

        #endregion
        
    } 
}
