using System;
using System.Windows.Controls;
using System.Linq;
using System.Reflection;
using System.Windows;

using SOLRELIO.UI;
using SOLRELIO.Util;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Base class for NavigationAbortMethod and DefaultAbortMethod.
    /// </summary>
    public class AbortMethod :IDisposable
    {
        protected IWidgetController _Controller;
        
        /// <summary>
        /// Logging Object.
        /// </summary>
        protected ILogger _Log;
        
        #region Ctor

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="log">Log Objects</param>
        public AbortMethod(IWidgetController controller, ILogger log)
        {
            _Controller = controller;
            _Log = log;
        }
        #endregion

        /// <summary>
        /// To Execute the Abort method from Method Controller.
        /// </summary>
        /// <param name="method">Method type.</param>
        /// <param name="methodName">Method name.</param>
        /// <param name="resultCallback">Call back funcation</param>
        public void ExecuteAbortMethod(object method, string methodName, AbortMethodCallback resultCallback)
        { 
                // The method argument must not be null, because GetType on a null reference
                // throws.
                Type methodType = method.GetType();

                if (methodType != null)
                {
                    // GetMethod finds only public methods by exact name, and overloaded names
                    // throw AmbiguousMatchException.
                    MethodInfo methodInfo = methodType.GetMethod(methodName);

                    if (methodInfo != null)
                    {
                        // The method is invoked with no arguments. A result that is not an
                        // IAsyncResult ends here without calling resultCallback.
                        IAsyncResult asyncResult = methodInfo.Invoke(this, null) as IAsyncResult;

                        if (asyncResult != null && asyncResult.AsyncWaitHandle!=null)
                        {
                            // Blocks the calling thread with no timeout until the operation
                            // signals its handle.
                            asyncResult.AsyncWaitHandle.WaitOne();

                            if (asyncResult.IsCompleted)
                            {
                                // resultCallback is only ever called with true, so callers get no
                                // call at all on failure.
                                resultCallback(true);
                            }
                        }
                    }
                    else
                    {
                        // After this error, resultCallback is not called.
                        _Log.Error(string.Format("AbortMethod::ExecuteAbortMethod:Failed to execute {0} method, unable to retrieve from DTM BL",methodName));
                    }
                }
                else  // END if (methodType != null)
                {
                    _Log.Error(string.Format("AbortMethod::ExecuteAbortMethod:Failed to execute {0} method, unable to get the methodType",methodName));
                }
         }

        #region IDisposable
        
        /// <summary>
        ///  Dispose resources
        /// </summary>
        public void Dispose()
        {
            // Derived classes release their resources by overriding Dispose(bool).
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose resources
        /// </summary>
        /// <param name="isDisposable">If true then resource have to dispose.</param>
        protected virtual void Dispose(bool isDisposable)
        {
        }
        #endregion //IDisposable

    }
}
