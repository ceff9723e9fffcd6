using System;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.Data;
using SOLRELIO.UI;
using SOLRELIO.HART;
using SOLRELIO.Util;

namespace DTMWPGBL
{
    /// <summary>
    /// Helps to decide the flow as whether to go to user configuration
    /// errors page(if the configuration errors could be read) or method cancel page
    /// (if the read failed)
    /// </summary>
    class DetailsMethodGetFlow : MethodPage
    {
        #region Constructor

        ///<summary>
        ///Constructor
        ///</summary>
        public DetailsMethodGetFlow(ILogger logger)
            : base(logger)
        {
        }
        #endregion

        #region Get Flow Method

        /// <summary>
        /// This gets the flow of method by reading the configuration errors.
        /// If they are read successfully they are stored and the flow goes to
        /// the configuration error page, else it goes to the method cancel page.
        /// </summary>
        /// <param name="callback">passes the page name</param>
        public override void GetFlow(GenericCallback callback)
        {
            ItemCollection items = new ItemCollection();
            items.Add(new Item("configuration_errors"));
            // Runs at background priority. The callback always reports a page name, except when
            // Controller is null.
            Controller.ReadAsync(new OperationContext() { Priority = SOLRELIO.Core.Priorities.Background },
                items, delegate(SOLRELIO.Client.ReadResponse readResponse)
                {
                    // readResponse is used unchecked, so a null response would throw here before
                    // any page is chosen.
                    if (!StatusCode.IsGood(readResponse.Status))
                    {
                        _Log.Info("DetailsMethodGetFlow :: GetFlow : readResponse is null");
                        callback("MethodCancelPage");
                        return;
                    }
                    // A missing or null "configuration_errors" item counts the same as a failed
                    // read.
                    if (readResponse.ResultCollection.Contains("configuration_errors") == false || readResponse.ResultCollection["configuration_errors"].Value == null)
                    {
                        _Log.Error("DetailsMethodGetFlow :: GetFlow : ReadAsync or  ReadAsync.ResultCollection is Null.");
                        callback("MethodCancelPage");
                        return;
                    }

                    // Stays -1 only if TryParse fails, and that case returns early, so -1 is never
                    // stored.
                    int parseconfigurationErrors = -1; //-1 showing invalid text
                    if (int.TryParse(readResponse.ResultCollection["configuration_errors"].Value.ToString(), out parseconfigurationErrors) == false)
                    {
                        _Log.Error("DetailsMethodGetFlow :: GetFlow : ReadAsync or  ReadAsync.ResultCollection is Null.");
                        callback("MethodCancelPage");
                        return;
                    }
                    if (Controller == null)
                    {
                        _Log.Error("DetailsMethodGetFlow :: GetFlow : Controller is Null");
                        return;
                    }
                    // Stored for DisplayConfigurationErrors, which reads this object back and
                    // converts it to ushort.
                    Controller.SetObject("configuration_errors", parseconfigurationErrors);

                    callback("DisplayConfigurationErrors");
                }); 
        }
        #endregion
    }
}
