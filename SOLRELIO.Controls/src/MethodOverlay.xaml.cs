/*
 * Shows one method widget inside a popup and reports when that widget finishes. The constructor
 * keeps the device and logger, loads the header icon from the device package and subscribes to
 * language changes. LaunchMethodWidget looks up a MethodWidgetDefinition by name, has the device's
 * control factory build the widget, hooks its finish event, puts it into popupContent, starts it
 * and sets the localized title. When the widget signals finish, OnMethodFinish raises
 * CloseMethodOverlayClicked with the widget as sender. Dispose unhooks the finish handler and the
 * language subscription and empties the content.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using SOLRELIO.Device;
using SOLRELIO.Common;
using SOLRELIO.Util;
using SOLRELIO.Client;
using SOLRELIO.Configuration;
using SOLRELIO.Delegates;
using System.Windows.Threading;
using System.Text;

namespace SOLRELIO.Controls
{
    public partial class MethodOverlay : UserControl, IDisposable
    {
        #region Events and Delegates

        /// <summary>
        /// Backing delegate for CloseMethodOverlayClicked; OnMethodFinish invokes it only when
        /// someone has subscribed.
        /// </summary>
        private CloseMethodOverlayEventHandler _CloseMethodOverlayClicked;

        public event CloseMethodOverlayEventHandler CloseMethodOverlayClicked
        {
            add { _CloseMethodOverlayClicked += value; }
            remove { _CloseMethodOverlayClicked -= value; }
        }
        #endregion

        #region Private Fields
        private IClientDevice _Device;               
        private ILogger Logger;
        #endregion

        #region Public Properties

        public UI.IDPIContainer _Container
        {
            get;
            set;
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Logger is assigned before SetIcon because SetIcon logs through it. The language
        /// subscription dereferences device.ResourceProvider without a check, so the device and its
        /// provider must be non-null.
        /// </summary>
        public MethodOverlay(IClientDevice device, ILogger log)
        {
            InitializeComponent();
            _Device = device;
            Logger = log;
            SetIcon("devicesmall.ico");
            _Device.ResourceProvider.LanguageChanged += new Localization.LanguageChangedDelegate(OnLanguageChanged);
        }

        #endregion

        #region Private/Protected methods               

        private void OnLanguageChanged(string culture)
        {
            
        }

        /// <summary>
        /// The icon is read from the device package. BitmapCacheOption.OnLoad decodes the whole
        /// image while the stream is still open, so the image stays valid after the using block
        /// closes the stream. If the device, the package or the stream is missing, the error is
        /// logged and imgIcon keeps its current source.
        /// </summary>
        protected void SetIcon(string fileName)
        {
            if (this._Device == null || this._Device.Package == null)
            {
                Logger.Error(String.Format("OverlayPopup :: GetImageSource : Failed to load Image Source {0}. Device is Null", fileName), LogType.FileOnly);
                return;
            }

            using (var stream = this._Device.Package.GetFileStream(fileName))
            {
                if (stream != null)
                {
                    this.imgIcon.Source = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    stream.Close();
                }
                else
                {
                    Logger.Error(String.Format("OverlayPopup::GetImageSource:Failed to load Image Source. Unable to get stream object for the resource {0}", fileName), LogType.FileOnly);
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Each failed check logs and returns before popupContent is touched, so a failed launch
        /// leaves the previous content in place. The finish handler, logger, name and close flag
        /// are all set before Launch runs, so a finish signalled during Launch is still received.
        /// </summary>
        public void LaunchMethodWidget(String widgetName)
        {
            if (this._Device == null || this._Device.ResourceProvider == null || this._Device.UIConfiguration == null ||
                this._Device.ControlFactory == null)
            {
                Logger.Error(String.Format("MethodOverlayWidget :: LaunchMethodWidget : Failed to launch method widget for {0}. Device or Configuration is Null", widgetName), LogType.FileOnly);
                return;
            }

            // The as-cast turns a definition of any other type into null, which the next check
            // catches.
            MethodWidgetDefinition methdefn = this._Device.UIConfiguration.GetWidgetDefinition(widgetName) as MethodWidgetDefinition;

            if (methdefn == null)
            {
                Logger.Error("MethodOverlayWidget :: LaunchMethodWidget : Failed to create MethodWidgetDefinition.", LogType.FileOnly);
                return;
            }
            MethodWidget methodObject = this._Device.ControlFactory.CreateWidget(this._Device, methdefn) as MethodWidget;
                        
            if(methodObject == null)
            {
                Logger.Error("MethodOverlayWidget :: LaunchMethodWidget : Failed to create method widget.", LogType.FileOnly);
                return;
            }

            methodObject.FinishMethodClicked += new OverlayFinishMethodEventHandler(OnMethodFinish);
            methodObject.Logger = Logger;
            methodObject.WidgetName = widgetName;
            methodObject.EnableCloseWidget = true;

            popupContent.Content = methodObject;

            methodObject.Launch();

            // The definition label is passed as a resource key and resolved in SetTitle.
            this.SetTitle(methdefn.Label);

        }

        /// <summary>
        /// When a resource provider is available the title is treated as a resource key and
        /// translated; otherwise the raw text is shown.
        /// </summary>
        private void SetTitle(string title)
        {
           if (this._Device != null && this._Device.ResourceProvider != null)
           {
               this.txtTitle.Text = this._Device.ResourceProvider.GetString(title);
           }
           else
           {
               this.txtTitle.Text = title;
           }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Forwards the widget as sender; the current page argument is not used.
        /// </summary>
        private void OnMethodFinish(object sender, IWPGMethodPage currentPage)
        {
            if (_CloseMethodOverlayClicked != null)
            {
                _CloseMethodOverlayClicked(sender);
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Runs the managed cleanup, then forces a full collection and waits for it.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.Collect();
            GC.WaitForFullGCComplete();
        }

        /// <summary>
        /// A false argument does nothing. The finish handler is detached from any hosted
        /// MethodWidget, but the widget itself is disposed only when it has a Controller.
        /// </summary>
        private void Dispose(bool isDisposable)
        {
            if (!isDisposable)
                return;

            if (popupContent.Content is MethodWidget)
            {
                MethodWidget menu = popupContent.Content as MethodWidget;

                if (menu != null)
                {

                    menu.FinishMethodClicked -= OnMethodFinish;
                    if (menu.Controller != null)
                    {
                        menu.Dispose();
                        menu = null;
                    }
                }

            }

            if (this._Device != null && this._Device.ResourceProvider != null)
            {
                this._Device.ResourceProvider.LanguageChanged -= this.OnLanguageChanged;
            }

            if (popupContent != null)
            {
                popupContent.Content = null;
            }

        }

        #endregion
    }
}
