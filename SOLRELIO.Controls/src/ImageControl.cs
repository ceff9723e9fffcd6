/*
 * Configures a WPF Image from an ImageDefinition carried in the generic control definition.
 * Initialize checks the definition and loads the bitmap from the device package through
 * SetImageSource. It then stores the definition in a dependency property, applies margin, size and
 * alignment, and finally makes the control its own DataContext. Logger is called without a null
 * check on the failure paths and when no margin is given, so it must be assigned before
 * Initialize. Dispose only drops references. The Enabled and Visible setters hand their work to
 * the UI thread through the Dispatcher when they are called from another thread.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using SOLRELIO.UI;
using SOLRELIO.Device;

namespace SOLRELIO.Controls
{
    //Custom image control that associates with image definition
    public class ImageControl : Image, IControl
    {
        /// <summary>
        /// Dependency property so the current image definition can be bound to, with DataContext
        /// set to the control itself.
        /// </summary>
        public static readonly DependencyProperty CurrentStateDefinitionProperty = DependencyProperty.Register("CurrentStateDefinition", typeof(ImageDefinition), typeof(ImageControl), new UIPropertyMetadata());

        /// <summary>
        /// Backing flags for Enabled and Visible; both start false, and _Visible is never read back
        /// from Visibility, so it only reflects the last value set through Visible.
        /// </summary>
        public bool _Enabled;
        public bool _Visible;
        /// <summary>
        /// Delegate list behind the PropertyChanged accessors; OnPropertyChanged invokes it.
        /// </summary>
        protected PropertyChangedEventHandler _PropertyChanged;

        public Util.ILogger Logger { get; set; }

        public Common.ControlDefinition Definition { get; set; }

        public IWidgetController Controller { get; set; }

        public IClientDevice Device { get; set; }

        public ImageDefinition CurrentStateDefinition
        {
            // Reads go through the dependency property store, so a value applied by a binding or
            // style is also returned here.
            get { return (ImageDefinition)GetValue(CurrentStateDefinitionProperty); }
            set { SetValue(CurrentStateDefinitionProperty, value); }
        }

        /// <summary>
        /// Device and Device.Package must be set before this call, because the image is loaded from
        /// the package first.
        /// </summary>
        public void Initialize()
        {
            // A missing definition stops Initialize before any property, source or DataContext is
            // touched.
            if (Definition == null)
            {
                Logger.Error(String.Format("ImageControl:: Initialize : Failed to initialize. Definition is null"));
                return;
            }

            // The 'as' cast gives null for any ControlDefinition that is not an ImageDefinition,
            // so other definition types are logged and nothing is applied.
            ImageDefinition imageCtrlDefinition = Definition as ImageDefinition;
            if (imageCtrlDefinition == null)
            {
                Logger.Error(String.Format("ImageControl:: Initialize : Failed to typecast Control Definition as Image Definition. Image Definition is null"));
                return;
            }

            // The source is loaded before the definition is stored, so a load failure still leaves
            // CurrentStateDefinition set.
            SetImageSource(imageCtrlDefinition.ImageSource);
            CurrentStateDefinition = imageCtrlDefinition;
           
            //Initialize Margin
            SetMargin(imageCtrlDefinition);
            //Initialize Height and Width
            this.Height = imageCtrlDefinition.Height != -1 ? imageCtrlDefinition.Height : this.Height;
            // A size of -1 in the definition means keep the current size; any other value,
            // including 0, is applied.
            this.Width = imageCtrlDefinition.Width != -1 ? imageCtrlDefinition.Width : this.Width;
            //Initialize vertical and Horizontal alignment
            SetVerticalAlignment(imageCtrlDefinition.VerticalAlignment);
            // An unrecognised alignment string keeps the current alignment, since neither setter
            // has a fallback value.
            SetHorizontalAlignment(imageCtrlDefinition.HorizontalAlignment);

            // Set last, so an early return from a bad definition leaves the DataContext that was
            // inherited.
            this.DataContext = this;
        }
        /// <summary>
        /// Set margin for the image
        /// </summary>
        private void SetMargin(Common.ControlDefinition ctrlDefinition)
        {
            // A null or empty margin string leaves Margin unchanged and is only debug-logged.
            if (string.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                Logger.Debug("ImageControl::SetMargin: Failed to set Margin. No Margin definitions found");
                return;
            }

            // defaultMarginValue holds the bottom margin; margin text follows the
            // "left,top,right,bottom" form, for example "2,4,2,4".
            double defaultMarginValue = 0.0;
            // RemoveEmptyEntries drops blank fields, so "2,,4,2,4" still gives the four values
            // 2,4,2,4; fields past the fourth are ignored.
            string[] margins = ctrlDefinition.Margin.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            if (margins.Count() < 4)
            {
                Logger.Debug("ImageControl::SetMargin: Failed to set Margin. Margin definition is invalid");
                return;
            }

            double leftMargin;
            // Double.TryParse without a format provider uses the current culture's number format;
            // fields are parsed in order, and the first bad one ends the method.
            if (!Double.TryParse(margins[0].ToString(), out leftMargin))
            {
                Logger.Debug(string.Format("ImageControl::SetMargin: Failed to set Margin. Left margin data {0} is invalid", margins[0]));
                return;
            }
            double topMargin;
            if (!Double.TryParse(margins[1].ToString(), out topMargin))
            {
                Logger.Debug(string.Format("ImageControl::SetMargin: Failed to set Margin. Top margin data {0} is invalid", margins[1]));
                return;
            }
            double rightMargin;
            if (!Double.TryParse(margins[2].ToString(), out rightMargin))
            {
                Logger.Debug(string.Format("ImageControl::SetMargin: Failed to set Margin. Right margin data {0} is invalid", margins[2]));
                return;
            }

            if (!Double.TryParse(margins[3].ToString(), out defaultMarginValue))
            {
                Logger.Debug(string.Format("ImageControl::SetMargin: Failed to set Margin. Bottom margin data {0} is invalid", margins[3]));
                return;
            }
            // Margin is only assigned once all four fields have parsed, so a partly valid string
            // such as "2,4,x,4" never changes it.
            this.Margin = new Thickness(leftMargin, topMargin, rightMargin, defaultMarginValue);
        }

        private void SetHorizontalAlignment(string hAlignment)
        {
            if (!string.IsNullOrEmpty(hAlignment))
            {
                // ToLower makes the match case-insensitive, so "Center" works; a value such as
                // "middle" falls to default and keeps the current HorizontalAlignment.
                switch (hAlignment.ToLower())
                {
                    case "left":
                        this.HorizontalAlignment = HorizontalAlignment.Left;
                        break;
                    case "right":
                        this.HorizontalAlignment = HorizontalAlignment.Right;
                        break;
                    case "center":
                        this.HorizontalAlignment = HorizontalAlignment.Center;
                        break;
                    case "stretch":
                        this.HorizontalAlignment = HorizontalAlignment.Stretch;
                        break;
                    default:
                        break;
                }
            }
        }

        private void SetVerticalAlignment(string vAlignment)
        {
            if (!string.IsNullOrEmpty(vAlignment))
            {
                // Same rules as the horizontal case: case is ignored, and unknown values keep the
                // current VerticalAlignment.
                switch (vAlignment.ToLower())
                {
                    case "top":
                        this.VerticalAlignment = VerticalAlignment.Top;
                        break;
                    case "bottom":
                        this.VerticalAlignment = VerticalAlignment.Bottom;
                        break;
                    case "center":
                        this.VerticalAlignment = VerticalAlignment.Center;
                        break;
                    case "stretch":
                        this.VerticalAlignment = VerticalAlignment.Stretch;
                        break;
                    default:
                        break;
                }
            }
        }

        private void SetImageSource(String imageSource)
        {
            // Without a device or package nothing is loaded and Source keeps whatever it held
            // before.
            if (this.Device == null || this.Device.Package == null)
            {
                Logger.Error(String.Format("ImageControl::SetImageSource:Failed to set Image Source {0}. Device is Null", imageSource));
                return;
            }

            // OnLoad decodes the frame before the package stream is closed below.
            using (System.IO.Stream stream = this.Device.Package.GetFileStream(imageSource))
            {
                // A null stream for the resource name is logged, and Source is left as it was.
                if (stream != null)
                {
                    this.Source = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    stream.Close();
                }
                else
                {
                    Logger.Error(String.Format("ImageControl::SetImageSource:Failed to load Image Source. Unable to get stream object for the resource {0}", imageSource));
                }
            }
        }

        /// <summary>
        /// Close does no work for this control; references are released only in Dispose.
        /// </summary>
        public void Close()
        {

        }

        public void Dispose()
        {
            // Dispose(true) runs the release branch; SuppressFinalize then keeps the runtime from
            // queuing a finalizer call for this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public virtual void Dispose(bool disposable)
        {
            // Called with false, the method releases nothing.
            if (disposable)
            {
                // Clearing Source drops this control's reference to the decoded bitmap so it can
                // be collected once nothing else holds it.
                if (this.Source != null)
                {
                    this.Source = null;
                }
                if (this.Definition != null)
                {
                    this.Definition = null;
                }
                if (this.CurrentStateDefinition != null)
                {
                    // Setting the dependency property to null also pushes null to any bindings on
                    // CurrentStateDefinition.
                    this.CurrentStateDefinition = null;
                }
                if (this.Device != null)
                {
                    this.Device = null;
                }
                if (this.Controller != null)
                {
                    this.Controller = null;
                }
            }
        }

        /// <summary>
        /// Culture changes leave the image, its source and its definition untouched.
        /// </summary>
        public void OnCultureChanged(string culture)
        {
        }

        /// <summary>
        /// Raised when a property of this control changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _PropertyChanged += value; }
            remove { _PropertyChanged -= value; }
        }
        /// <summary>
        /// Notifies subscribers of the PropertyChanged event that the named property has changed
        /// </summary>
        protected void OnPropertyChanged(string info)
        {
            // The null check avoids invoking a delegate when no handler is attached.
            if (_PropertyChanged != null)
            {
                _PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        //Properties
        // Enabled and Visible added as a part of Interface Control
        public bool Enabled
        {
            get
            {
                return _Enabled;
            }
            set
            {
                // Enabled only stores the flag; unlike Visible it never changes IsEnabled and
                // raises no change event.
                if (!Dispatcher.CheckAccess())
                {
                    // Dispatcher.Invoke is synchronous, so the setter returns only after the UI
                    // thread has stored the flag.
                    this.Dispatcher.Invoke(new Action(() => this._Enabled = value));
                }
                else
                {
                    this._Enabled = value;
                }
            }
        }

        /// <summary>
        /// Visible changes Visibility but raises no PropertyChanged event, unlike the layout
        /// controls.
        /// </summary>
        public bool Visible
        {
            get
            {
                return _Visible;
            }
            set
            {
                // Unlike Enabled, the flag is stored on the calling thread, and only the
                // Visibility change is sent to the UI thread.
                _Visible = value;

                if (!Dispatcher.CheckAccess())
                {
                    // False maps to Collapsed rather than Hidden, so a hidden image takes no
                    // layout space; Invoke blocks until the UI thread has applied it.
                    this.Dispatcher.Invoke(new Action(() => this.Visibility = value ? Visibility.Visible : Visibility.Collapsed));
                }
                else
                {
                    this.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }
    }
}
