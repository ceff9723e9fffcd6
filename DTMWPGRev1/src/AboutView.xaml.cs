using System;
using System.Windows;
using System.Windows.Controls;

using DTMWPGRev1;
using SOLRELIO.Util;
using SOLRELIO.Controls;

namespace DTMWPGRev1
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : UserControl, IActiveXView
    {
        #region Private Fields

        /// <summary>
        /// Holds IDeviceLibrary instance. 
        /// </summary>
        private IWPGDeviceDtm _Dtm;

        /// <summary>
        /// Holds Logger instance. 
        /// </summary>
        private ILogger _Log = null;

        /// <summary>
        /// Backing delegate for the Close event. OnCancel invokes it when the Close button is
        /// pressed.
        /// </summary>
        private CloseEventDelegate _OnClose;

        /// <summary>
        /// Holds InvokeId instance. 
        /// </summary>
        private string _InvokeId = string.Empty;

        #endregion Private Fields

        #region Public Delegates And Events

        /// <summary>
        /// Holds ColseEvent instance. 
        /// </summary>
        public event CloseEventDelegate Close
        {
            add { _OnClose += value; }
            remove { _OnClose -= value; }
        }

        #endregion Public Delegates And Events

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AboutView" /> class.
        /// </summary>
        /// <param name="dtm">The Dtm.</param>
        /// <param name="invokeId">The invoke id.</param>
        /// <param name="logger">The logger instance.</param>
        public AboutView(IWPGDeviceDtm dtm, string invokeId, ILogger logger)
        {
            this.InitializeComponent();
            _Log = logger;
            _Dtm = dtm;
            _InvokeId = invokeId;
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Initializes the specified menu name.
        /// </summary>
        /// <param name="menuName">Name of the menu.</param>
        /// <returns></returns>
        public bool Initialize(string menuName)
        {
            // Returns false only if labeling fails. The menu name is not used.
            bool returnValue = false;

            returnValue = ApplyLabel();
            if (!returnValue)
            {
                _Log.Error(string.Format("AboutView::Initialize: Failed to initialize About View, failed to get string for {0} and {1}", "res_DeviceName", "res_Version"));
                return returnValue;
            }

            return returnValue;
        }

        /// <summary>
        /// Applies the label.
        /// </summary>
        private bool ApplyLabel()
        {
            bool returnValue = false;
            // Both labels come from the DTM's ParameterLabel data. This method always returns
            // true, whatever those lookups return.
            deviceName.Text = _Dtm.GetDTMData("ParameterLabel", "res_DeviceName");
            version.Text = _Dtm.GetDTMData("ParameterLabel", "res_Version");
            returnValue = true;
            return returnValue;
        }

        /// <summary>
        /// Called when [online state changed].
        /// </summary>
        /// <param name="state">if set to <c>true</c> [state].</param>
        public void OnOnlineStateChanged(bool state)
        {
        }

        /// <summary>
        /// Refreshes this instance.
        /// </summary>
        public void Refresh()
        {
        }

        /// <summary>
        /// Prepares to release.
        /// </summary>
        /// <returns></returns>
        public bool PrepareToRelease()
        {
            return true;
        }


        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="isDisposable">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected void Dispose(Boolean isDisposable)
        {
            // Clearing the image source and field releases the bitmap reference when the view is
            // disposed. Nothing else in the view is disposed.
            if (isDisposable)
            {
                if (this.image != null)
                {
                    if (this.image.Source != null)
                    {
                        this.image.Source = null;
                    }
                    this.image = null;
                }
            }
        }
        #endregion Public Methods

        #region Event Handlers

        /// <summary>
        /// Called when [cancel].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // A null check is needed because no handler may be attached to Close.
            if (_OnClose != null)
            {
                _OnClose();
            }
        }

        #endregion Events Handlers
    }
}
