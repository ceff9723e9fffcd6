/*
 * Shows one image from the device package, picked by the current value of an enumerated data item,
 * with a transparent button on top that opens a navigation widget tied to that enumeration.
 * Initialize binds the data item, sizes and aligns the canvas, subscribes to the item's
 * PropertyChanged and loads the image of the definition's default state. Later property changes
 * pick the enum entry whose Value matches the device value and load its image. Decoding runs on
 * the control's dispatcher thread, and calls from other threads are reposted there. A click walks
 * the same enumeration to choose between LaunchMethod and LaunchPopup, and each of these
 * deactivates the controller before the device opens the widget.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Device;
using SOLRELIO.Util;
using SOLRELIO.Configuration;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Image State Control
    /// </summary>
    public partial class ImageState : DataControl
    {
        /// <summary>
        /// Icon
        /// </summary>
        private Image _Icon = new Image();

        /// <summary>
        /// Canvas.
        /// </summary>
        private Canvas _Canvas = new Canvas();

        /// <summary>
        /// Image Button
        /// </summary>
        public Button _ImageButton = new Button();

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageState"/> class.
        /// </summary>
        public ImageState()
        {
            // The markup setup runs first, and Content is assigned at the end of the constructor,
            // so the code-built canvas is what the control displays.
            InitializeComponent();

            // Uniform keeps the decoded image's aspect ratio when it is scaled.
            _Icon.Stretch = Stretch.Uniform;

            // This is a fixed 90 by 20 hit area. Opacity 0 hides the button but it still receives
            // clicks, so that part of the image acts as the button.
            _ImageButton.Width = 90;
            _ImageButton.Height = 20;
            _ImageButton.Opacity = 0;
            _ImageButton.Click += new RoutedEventHandler(OnClick);
            // The button sits at 88,45 in canvas coordinates, and Z-index 1 puts it above the icon
            // (default 0) so it gets mouse input there. These offsets do not follow the canvas
            // size set in Initialize.
            Canvas.SetLeft(_ImageButton, 88);
            Canvas.SetTop(_ImageButton, 45);
            Panel.SetZIndex(_ImageButton, 1);


            _Canvas.Children.Add(_Icon);
            _Canvas.Children.Add(_ImageButton);

            Content = _Canvas;
        }

        /// <summary>
        /// Apply Control State.
        /// </summary>
        protected override void ApplyControlState()
        {
        }

        /// <summary>
        /// Initializes data control state.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // Get data item on data control.
            if (Definition == null)
            {
                _Log.Error("ImageState:: Initialize : Failed to initialize. Definition is null", LogType.FileOnly);
                return;
            }

            // SetDataItem resolves the DataItem property from the definition's item, and
            // everything after this depends on that being non-null.
            this.SetDataItem(Definition.DataItem);

            if (DataItem == null)
            {
                _Log.Error(string.Format("ImageState:: Initialize : Failed to initialize for Definition. DataItem is null", Definition), LogType.FileOnly);
                return;
            }
            // Register bindable item
            DataItem.PropertyChanged += new PropertyChangedEventHandler(DataItemPropertyChanged);

            // Apply layout properties
            ImageStateDefinition imageStateDefinition = Definition as ImageStateDefinition;
            // The PropertyChanged subscription happens before this check, so the image still
            // follows the data item when the definition is not an ImageStateDefinition and the
            // layout steps are skipped.
            if (imageStateDefinition == null || imageStateDefinition.Type == null)
            {
                _Log.Error("ImageState:: Initialize : Failed to typecast Control Definition as Image State Definition. Image State Definition is null", LogType.FileOnly);
                return;
            }

            // Set margins.
            _Canvas.Height = imageStateDefinition.Height != -1 ? imageStateDefinition.Height : _Canvas.Height;
            // A stored size of -1 means the size is not set, so the canvas keeps its current
            // height or width for that dimension.
            _Canvas.Width = imageStateDefinition.Width != -1 ? imageStateDefinition.Width : _Canvas.Width;
            this.SetMargin(imageStateDefinition);

            // Set horizontal alignment.
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            // Center is assigned first and the definition's alignment is passed on afterwards, so
            // Center stands unless that call changes it; the vertical alignment below follows the
            // same pattern.
            this.SetHorizontalAlignment(imageStateDefinition.HorizontalAlignment);

            // Set vertical alignment.
            VerticalAlignment = System.Windows.VerticalAlignment.Center;
            this.SetVerticalAlignment(imageStateDefinition.VerticalAlignment);

            // Data Context.
            DataContext = this;

            // Set default ImageSource
            if (imageStateDefinition != null && !string.IsNullOrEmpty(imageStateDefinition.DefaultState) && this.Device != null && this.DataItem != null && this.DataItem.Definition != null && !string.IsNullOrEmpty(this.DataItem.Definition.Enum))
            {
                // A default image needs a non-empty DefaultState and an enumeration name on the
                // item's definition; without them the icon stays empty until a data item change
                // loads an image.
                EnumerationDefinition enumDefinition = this.Device.GetEnumeration(this.DataItem.Definition.Enum);
                if (enumDefinition == null)
                {
                    _Log.Error(string.Format("ImageState:: Initialize : Unable to initialize default image state, EnumItemDefinition is null for the DataItem {0}", this.DataItem.Definition.Name), LogType.FileOnly);
                    return;
                }

                // The first child whose Name equals DefaultState is used, compared
                // case-sensitively: DefaultState "Off" matches a child named "Off" but not "off".
                IConfigurationElement configurationElement = enumDefinition.Children.Where(EI => EI.Name.Equals(imageStateDefinition.DefaultState)).FirstOrDefault();
                if (configurationElement == null)
                {
                    _Log.Error(string.Format("ImageState:: Initialize : Failed to initialize default image state, Unable to get the defaultState from the Enumeration of DataItem {0}", this.DataItem.Definition.Name), LogType.FileOnly);
                    return;
                }

                EnumItemDefinition eID = configurationElement as EnumItemDefinition;
                // The matched entry must be an EnumItemDefinition with an ImageSource path into
                // the device package; otherwise no default image is loaded.
                if (eID == null || string.IsNullOrEmpty(eID.ImageSource))
                {
                    _Log.Error(string.Format("ImageState:: Initialize : Failed to initialize default image state, Typecasting failed from IConfigurationElement to EnumItemDefinition for the dataItem {0}", this.DataItem.Definition.Name), LogType.FileOnly);
                    return;
                }

                this.SetImageSource(eID.ImageSource);
            }
        }

        /// <summary>
        /// Sets an image at device runtime for the control.
        /// </summary>
        /// <param name="fileName">image file path</param>
        public void SetImageSource(string fileName)
        {
            // Update Image Source
            if (Device == null || Device.Package == null)
            {
                _Log.Error(string.Format("ImageState::GetImageSource:Failed to load Image Source {0}. Device is Null", fileName), LogType.FileOnly);
                return;
            }

            // Off the dispatcher thread, the call is reposted and this method returns at once, so
            // callers cannot assume the image has changed when it returns. Queued calls at the
            // same priority run in posting order, so the last file requested is the one shown.
            if (this.Dispatcher.CheckAccess())
            {
                // GetFileStream gave no stream for this path, so the icon keeps whatever image it
                // already had.
                using (Stream stream = Device.Package.GetFileStream(fileName))
                {
                    if (stream == null)
                    {
                        _Log.Error(string.Format("ImageState::GetImageSource:Failed to load Image Source. Unable to get stream object for the resource {0}", fileName), LogType.FileOnly);
                        return;
                    }

                    // OnLoad decodes the frame before the using block disposes the stream.
                    _Icon.Source = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    stream.Close();
                }
            }
            else
            {
               // The lambda captures fileName, and the reposted call passes CheckAccess because it
               // then runs on the dispatcher thread.
               this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => { this.SetImageSource(fileName); }));
            }
        }

        /// <summary>
        /// Closes the control and de-initializes control specific data.
        /// </summary>
        public override void Close()
        {
            base.Close();
        }

        /// <summary>
        /// Called when the culture has changed.
        /// </summary>
        /// <param name="culture">string.The updated culture.</param>
        public override void OnCultureChanged(string culture)
        {
            base.OnCultureChanged(culture);
        }

        /// <summary>
        /// Called when a DataItem has changed; changes the image source if necessary.
        /// </summary>
        /// <param name="sender">The DataItem.</param>
        /// <param name="e">The DataItem event arguments.</param>
        protected override void DataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This runs for every PropertyChanged on the item, whichever property changed, and it
            // needs a device value and an enumeration name before it can pick an image.
            if (DataItem == null || DataItem.DeviceValue == null || DataItem.Definition == null || DataItem.Definition.Enum == null)
            {
                _Log.Error("ImageState:: Initialize : Failed to initialize image state, DataItem or DataItem.Definition is null", LogType.FileOnly);
                return;
            }

            EnumerationDefinition enumDefinition = Device.GetEnumeration(DataItem.Definition.Enum);
            if (enumDefinition == null)
            {
                _Log.Error(string.Format("ImageState:: Initialize : Failed to initialize image state, EnumItemDefinition is null for the DataItem {0}", DataItem.Definition.Name), LogType.FileOnly);
                return;
            }

            // Inside this ForEach lambda, return only ends the current element, so a bad entry is
            // logged and the remaining entries are still checked.
            enumDefinition.Children.ToList().ForEach(EI =>
            {
                if (EI != null && EI is EnumItemDefinition)
                {
                    EnumItemDefinition eID = EI as EnumItemDefinition;
                    if (eID == null || string.IsNullOrEmpty(eID.ImageSource))
                    {
                        _Log.Error(string.Format("ImageState:: Initialize : Failed to initialize image state, Typecasting failed from IConfigurationElement to EnumItemDefinition for the dataItem {0}", DataItem.Definition.Name), LogType.FileOnly);
                        return;
                    }

                    // Both sides are lowered before comparing, so a device value TRUE matches an
                    // entry Value "true". Every matching entry calls SetImageSource, so when
                    // values repeat, the later entry's image is the one left showing.
                    if (eID.Value.ToLower().Equals(DataItem.DeviceValue.ToString().ToLower()))
                    {
                       this.SetImageSource(eID.ImageSource);
                    }
                }
            });
        }

        /// <summary>
        /// Handles the image state control on click event.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">The event arguments.</param>
        private void OnClick(object sender, RoutedEventArgs e)
        {
            // The button stays disabled while the click is handled and is turned back on after the
            // loop, so further clicks are ignored in the meantime.
            _ImageButton.IsEnabled = false;
            if (Device == null || Controller == null || Controller.Device == null || Definition == null)
            {
                Logger.Error("ImageState::OnClick:Image Button Click event failed. Device or Controller is null", LogType.FileOnly);
                return;
            }

            // Navigation targets come from the same enumeration that drives the image, where each
            // entry may name a NavigationWidget.
            EnumerationDefinition enumDefinition = Device.GetEnumeration(this.DataItem.Definition.Enum);
            if (enumDefinition == null)
            {
                _Log.Error(string.Format("ImageState::OnClick:Unable to initialize default image state, EnumItemDefinition is null for the DataItem {0}", this.DataItem.Definition.Name), LogType.FileOnly);
                return;
            }

            // Entries are checked in enumeration order, and the first one that launches anything
            // ends the loop, so order decides the target. For example, with device value "2" and
            // entries A (Value "1"), NotConnected (Value "0") and B (Value "2"), A is skipped,
            // NotConnected opens its popup and B is never reached.
            foreach (IConfigurationElement configurationElement in enumDefinition.Children)
            {
                if (configurationElement != null && configurationElement is EnumItemDefinition)
                {
                    EnumItemDefinition eID = configurationElement as EnumItemDefinition;
                    // An entry without a NavigationWidget has nothing to launch and is skipped.
                    if (eID == null || string.IsNullOrEmpty(eID.NavigationWidget))
                    {
                        _Log.Debug(string.Format("ImageState::OnClick:Failed to initialize default image state, Typecasting failed from IConfigurationElement to EnumItemDefinition for the dataItem {0}", this.DataItem.Definition.Name), LogType.FileOnly);
                        continue;
                    }

                    // This comparison is exact and case-sensitive, unlike the lowered comparison
                    // used for images. A missing device value counts as no match. On no match,
                    // only an entry named simActive with Value "true" (which opens a method
                    // widget) or one named NotConnected (which opens a popup) still acts.
                    if (DataItem == null || DataItem.DeviceValue == null || DataItem.DeviceValue.ToString() != eID.Value)
                    {
                        if (eID.Name == "simActive" && eID.Value == "true")
                        {
                            LaunchMethod(eID.NavigationWidget);
                            break;
                        }
                        else if (eID.Name == "NotConnected")
                        {
                            LaunchPopup(eID.NavigationWidget);
                            break;
                        }
                        else
                        {
                            continue;
                        }
                    }

                    // For the entry that matches the current value, the widget's kind decides: a
                    // MethodWidgetDefinition goes through LaunchMethod, and anything for which
                    // this cast yields null opens as a popup.
                    MethodWidgetDefinition MethodWidgetDefinition = Device.UIConfiguration.GetWidgetDefinition(eID.NavigationWidget) as MethodWidgetDefinition;
                    if (MethodWidgetDefinition == null)
                    {
                        LaunchPopup(eID.NavigationWidget);
                        break;
                    }
                    else
                    {
                        LaunchMethod(eID.NavigationWidget);
                        break;
                    }
                }
            }
            _ImageButton.IsEnabled = true;
        }

        /// <summary>
        /// Launch Popup.
        /// </summary>
        /// <param name="navigationWidget">The Navigation widget.</param>
        private void LaunchPopup(string navigationWidget)
        {
            if (Controller == null || Device == null)
            {
                _Log.Debug(string.Format("ImageState::LaunchPopup:Unable to launch popup {0}, Controller or Device is null", navigationWidget), LogType.FileOnly);
                return;
            }

            // The controller is deactivated before the device opens the popup, and LaunchMethod
            // keeps the same order.
            Controller.Deactivate();
            Device.LaunchPopup(navigationWidget);
        }

        /// <summary>
        /// Launch Method.
        /// </summary>
        /// <param name="navigationWidget">The Navigation widget.</param>
        private void LaunchMethod(string navigationWidget)
        {
            if (Controller == null || Device == null)
            {
                _Log.Debug(string.Format("ImageState::LaunchMethod:Unable to launch method widget {0}, Controller or Device is null", navigationWidget), LogType.FileOnly);
                return;
            }

            Controller.Deactivate();
            Device.LaunchMethod(navigationWidget);
        }

        /// <summary>
        /// Disposes.
        /// </summary>
        /// <param name="isDisposable">Releases the click handler and the image source when set to <c>true</c>.</param>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (_ImageButton != null)
                {
                    // A new delegate over the same instance method compares equal to the one added
                    // in the constructor, so this removal detaches that handler.
                    _ImageButton.Click -= new RoutedEventHandler(OnClick);
                }
                if (_Icon != null)
                {
                    // Clearing Source drops the icon's reference to the decoded bitmap.
                    _Icon.Source = null;
                }
            }

            base.Dispose(isDisposable);
        }
    }
}
