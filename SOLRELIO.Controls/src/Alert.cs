/*
 * Builds the view model for one alert from its AlertDefinition and the client device. The
 * constructor copies the name and loads the image from the device package. Initialize must run
 * before the alert is used. It checks that device, UI configuration and definition are present,
 * builds the link collection, sets CanInclude from the IncludeIf feature-set match, and creates
 * the optional additional-info widget. Text, Description and Resolution are looked up through the
 * device resource provider each time they are read. AlertGroup.UpdateAlerts drives Visible, and
 * Dispose releases the links and the widget.
 */
namespace SOLRELIO.Controls
{
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;

    using SOLRELIO.Common;
    using SOLRELIO.Configuration;
    using SOLRELIO.Core;
    using SOLRELIO.Device;
    using SOLRELIO.UI;
    using SOLRELIO.Util;

    /// <summary>
    /// Alert
    /// </summary>
    public class Alert : SOLRELIOBase
    {
        // Fields ///////////////////////////////////////////////////////
        private IClientDevice       _Device;
       
        /// <summary>
        /// Acknowledged and Active are plain flags. Their setters raise no property change
        /// notification, unlike the other properties.
        /// </summary>
        private bool                _Acknowledged;
        private bool                _Active;

        /// <summary>
        /// Starts Collapsed, so the first AlertGroup.UpdateAlerts that shows the alert sees it as
        /// previously hidden and activates its AlertContent widget.
        /// </summary>
        private Visibility          _Visible                = Visibility.Collapsed;
        private string              _Name                   = string.Empty;
        /// <summary>
        /// Loaded once in the constructor. It stays null when the definition names no image or the
        /// package stream can't be opened.
        /// </summary>
        private System.Windows.Media.ImageSource  _ImageSource;
        /// <summary>
        /// Stays null unless Initialize finds child elements in the definition, so readers of
        /// AlertLinks must allow null.
        /// </summary>
        private AlertLinkCollection _AlertLinks             = null;

        private string              _AdditionalInfoWidget   = string.Empty;
        /// <summary>
        /// Filled by Initialize from the definition's AdditionalInfoWidget name. It is null when
        /// none is configured or creation fails.
        /// </summary>
        private IWidget             _AlertContent;

        // Constructors /////////////////////////////////////////////////
        public Alert(AlertDefinition alertDefinition, IClientDevice device, ILogger logger) : base(logger) 
        {
            // Stored before GetImageSource runs, because that method reads the image from
            // _Device.Package.
            this._Device = device;
            // With a null definition, Name stays empty, no image is loaded and Definition stays
            // null, so a later Initialize logs an error and returns false.
            if (alertDefinition != null)
            {
                this.Definition = alertDefinition;
                 
                this._Name = alertDefinition.Name;
                
                // Find the Image Resource
                if (string.IsNullOrEmpty(alertDefinition.ImageSource) == false)
                {
                    // A failed load is logged inside GetImageSource and leaves the image null. The
                    // constructor does not fail.
                    this._ImageSource = this.GetImageSource(alertDefinition.ImageSource);
                }
            }
        }  

        // Properties ///////////////////////////////////////////////////

        public string Name                                              { get { return this._Name; }                            set { this._Name = value;               this.OnPropertyChanged("Name");                 } }

        // --ImageSource
        public System.Windows.Media.ImageSource ImageSource             { get { return this._ImageSource; }                     set { this._ImageSource = value;        this.OnPropertyChanged("ImageSource");          } }

        // --AlertLinks 
        public AlertLinkCollection AlertLinks                           { get { return this._AlertLinks; }                      set { this._AlertLinks = value;         this.OnPropertyChanged("AlertLinks");           } }

        /// <summary>
        /// Gets or Sets the Additional Info Content
        /// </summary>
        public string AdditionalInfoWidget                              { get { return this._AdditionalInfoWidget; }            set { this._AdditionalInfoWidget = value;this.OnPropertyChanged("AdditionalInfoWidget");        } }

        public IWidget AlertContent                                     { get { return this._AlertContent; }                    set { this._AlertContent = value;       this.OnPropertyChanged("AlertContent");         } }

        /// <summary>
        /// Gets or Sets the AlertDefinition
        /// </summary>
        public AlertDefinition Definition                               { get; set; }

        /// <summary>
        /// Gets or Sets the boolean value indicating Can include or Not
        /// </summary>
        public bool CanInclude                                          { get; set; }

        // --Visiblity
        public Visibility Visible                                       { get { return this._Visible; }                         set { this._Visible = value;            this.OnPropertyChanged("Visible");}}

        // --Acknowledged
        public bool Acknowledged                                        { get { return this._Acknowledged; }                    set { this._Acknowledged = value; } }

        // --Active
        public bool Active                                              { get { return this._Active; }                          set { this._Active = value; } }

        // --Label
        public string Text                                              
        { 
            // The label is resolved on every read rather than cached, so it follows whatever
            // strings the resource provider currently returns.
            get 
            { 
                // With an alert code, the code is prefixed. For example, code "E12" and a label
                // resolving to "Low paper" give "E12: Low paper".
                if ((this._Device != null) && (this._Device.ResourceProvider != null) && (!string.IsNullOrEmpty(this.Definition.AlertCode)))
                {
                    return this.Definition.AlertCode + ": " + this._Device.ResourceProvider.GetString(this.Definition.Label); 
                }
                else
                {
                    // An empty or missing AlertCode gives the resolved label alone.
                    return this._Device.ResourceProvider.GetString(this.Definition.Label);
                }
            } 
        }

        // --Description
        public string Description                                       { get { return this._Device.ResourceProvider.GetString(this.Definition.Description); }        }

        // --Resolution
        public string Resolution                                        { get { return this._Device.ResourceProvider.GetString(this.Definition.Resolution); } }

        // Methods //////////////////////////////////////////////////////
        /// <summary>
        /// Initialize
        /// </summary>
        public bool Initialize()
        {   
            // Each prerequisite check below returns false at the first one that fails, after
            // logging which one it was. No later step runs.
            bool initialized = false;

            // Device 
            if (this._Device == null)
            {
                this._Log.Error("Alert :: Initialize : Failed to initialize. Device is Null", LogType.FileOnly);
                return initialized;
            }

            // Device Configuration
            if (this._Device.UIConfiguration == null)
            {
                this._Log.Error("Alert :: Initialize : Failed to initialize. Device Configuration is Null", LogType.FileOnly);
                return initialized;
            }

            // Definition
            if (this.Definition == null)
            {
                this._Log.Error("Alert :: Initialize : Failed to initialize. Alert Definition is Null", LogType.FileOnly);
                return initialized;
            }

            // Links are only built when the definition has children. Otherwise AlertLinks keeps
            // its previous value, null on a fresh alert.
            if (this.Definition.Children.Count > 0)
            {
                this._AlertLinks = new AlertLinkCollection(this.Definition, this._Device, this._Log);
            }

            // IncludeIf
            this.CanInclude = (string.IsNullOrEmpty(Definition.IncludeIf) || ((IDeviceBase)this._Device).IsFeatureSetMatch(Definition.IncludeIf)) ? true : false;

            // AdditionalInfo Widget
            if (string.IsNullOrEmpty(this.Definition.AdditionalInfoWidget) == false)
            {
                {
                    // The widget definition is looked up by name. A result of another type also
                    // becomes null through the cast and takes the error branch.
                    WidgetDefinition widgetConfiguration = this._Device.UIConfiguration.GetWidgetDefinition(this.Definition.AdditionalInfoWidget) as WidgetDefinition;
               
                    if (widgetConfiguration != null)
                    {
                        IWidget widget = this._Device.ControlFactory.CreateWidget(this._Device, widgetConfiguration);
                    
                        if (widget != null)
                        {
                            // The widget is named after the definition's widget name, not after
                            // the alert.
                            widget.WidgetName = this.Definition.AdditionalInfoWidget;

                            // do not show close icon
                            widget.EnableCloseWidget = false; 
                        }

                        // The assignment raises a property change, so bound views pick up the new
                        // content.
                        this.AlertContent = widget;
                    }
                    else
                    {
                        // A missing widget definition is only logged. Initialize still returns
                        // true.
                        this._Log.Error(string.Format("Alert :: Initialize : Failed to get Widget Definition for Widget {0}.  Widget Definition is Null", this.Definition.AdditionalInfoWidget), LogType.FileOnly);
                    }
                }
            }

            // Reaching here means success even if the additional-info widget could not be created.
            initialized = true;
            return initialized;
        }

        /// <summary>
        /// Gets the Image Resource
        /// </summary>
        /// <param name="resource">Resource Path</param>
        /// <returns>Image Resource</returns>
        private System.Windows.Media.ImageSource GetImageSource(string resource)
        {
            // Both the device and its package are needed, because the image file is read from the
            // package.
            if (this._Device == null || this._Device.Package == null)
            {
                // The message says the device is null, but this branch is also taken when only the
                // Package is null.
                this._Log.Error(string.Format("Alert::GetImageSource:Failed to get Image Source {0}. Device is Null", resource), LogType.FileOnly);
                return null;
            }
            
            // The using block disposes the stream on every path, including the null-stream branch.
            using (Stream imageStreamSource = this._Device.Package.GetFileStream(resource))
            {
                if (imageStreamSource != null)
                {
                    // Load Image
                    BitmapImage _Image = new BitmapImage();
                    _Image.BeginInit();
                    // OnLoad makes EndInit read the whole stream into memory, so the image stays
                    // valid after the stream is closed below.
                    _Image.CacheOption = BitmapCacheOption.OnLoad; 
                    _Image.StreamSource = imageStreamSource;
                    _Image.EndInit();
                    // Freezing makes the bitmap read-only, which lets WPF use it from threads
                    // other than the one that created it.
                    _Image.Freeze();
                    // The explicit Close is followed by the using block's Dispose as well.
                    imageStreamSource.Close();

                    return _Image;
                }
                else
                {
                    // Logs the missing stream and returns null, so the alert shows no image.
                    this._Log.Error(string.Format("Alert::GetImageSource:Failed to load Image Source. Unable to get stream object for the resource {0}", resource), LogType.FileOnly);
                    return null;
                }
            }
        }
    
        /// <summary>
        /// Disposes
        /// </summary>
        /// <param name="disposable">is Disposable</param>
        protected override void Dispose(bool disposable)
        {
            // Managed members are released only on an explicit Dispose, not from a finalizer path.
            if (disposable)
            {
                if (this._AlertLinks != null)
                {
                    // The link collection is disposed and then released, so AlertLinks reads null
                    // afterwards.
                    this._AlertLinks.Dispose();
                    this._AlertLinks = null;
                }

                if (this._AlertContent != null)
                {
                    // Only a concrete Widget exposes a Controller. Its controller is removed from
                    // the device before the widget itself is disposed.
                    Widget widget = this._AlertContent as Widget;
                    if (widget != null)
                    {
                        this._Device.RemoveWidget(widget.Controller);
                    }

                    // Any IWidget is disposed, whether or not it was a Widget.
                    this._AlertContent.Dispose();
                    this._AlertContent = null;
                }

                if (this.Definition != null)
                {
                    // Text, Description and Resolution read Definition, so they must not be read
                    // after disposal.
                    this.Definition = null;
                }
            }

            // The base class cleanup runs last, after this alert's own members are released.
            base.Dispose(disposable);
        }
    }
}
