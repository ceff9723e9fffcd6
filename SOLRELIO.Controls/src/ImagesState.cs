/*
 * Shows one image out of several, chosen by the current value of a data item. Initialize binds the
 * control to the item named in its definition and subscribes to that item's PropertyChanged. It
 * then sizes and places the icon from an ImageStateDefinition. On each later change,
 * DataItemPropertyChanged compares the device value's text with the Value of each ImageDefinition
 * child. On a match it loads that child's image from the device package into the icon and stores
 * the child's navigation event in Tag. Dispose removes the subscription again.
 */
using SOLRELIO.Common;
using SOLRELIO.Util;
using SOLRELIO.Core;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Class for Images State Control and related activities.
    /// </summary>
    public class ImagesState : DataControl
    {
        #region fields

        /// <summary>
        /// Gets or sets the Icon.
        /// </summary>
        public Image _Icon = new Image();
        #endregion

        #region Ctor
        /// <summary>
        /// Creates the control with a uniformly stretched icon as content.
        /// </summary>
        public ImagesState()
        {
            // Uniform stretch keeps the image's aspect ratio inside whatever Height and Width
            // Initialize assigns later.
            _Icon.Stretch = Stretch.Uniform;
            Content = _Icon;
        }
        #endregion

        #region implementation overrides
        
        /// <summary>
        /// Applies control state if the program has entered (or left) a state
        /// where the control has to do actions.
        /// </summary>
        protected override void ApplyControlState()
        {
        }

        /// <summary>
        /// ImagesStateControl Implementation of <see cref="IControl.Initialize"/>
        /// </summary>
        public override void Initialize()
        {
            // The base call comes first because the checks below read Definition and then
            // DataItem, which SetDataItem fills from the definition.
            base.Initialize();
            if (Definition == null)
            {
                Logger.Error("ImagesState:: Initialize : Failed to initialize. Definition is null", LogType.DebugOnly);
                return;
            }

            SetDataItem(Definition.DataItem);
            if (DataItem == null)
            {
                Logger.Error(string.Format("ImagesState:: Initialize : Failed to initialize for Definition. DataItem is null", Definition), LogType.DebugOnly);
                return;
            }
            // The handler is attached before the cast below is checked, so it stays attached even
            // when that cast fails; DataItemPropertyChanged repeats the cast and logs when it
            // fails.
            DataItem.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(DataItemPropertyChanged);
            ImageStateDefinition imageStateDefinition = Definition as ImageStateDefinition;
            if (imageStateDefinition == null || imageStateDefinition.Type == null)
            {
                Logger.Error("ImagesState:: Initialize : Failed to typecast Control Definition as Image State Definition. Image State Definition is null", LogType.DebugOnly);
                return;
            }
            
            // A definition size of -1 means keep the icon's current size; for example Height -1
            // and Width 32 leave the height unchanged and set the width to 32.
            _Icon.Height = imageStateDefinition.Height != -1 ? imageStateDefinition.Height : _Icon.Height;
            _Icon.Width = imageStateDefinition.Width != -1 ? imageStateDefinition.Width : _Icon.Width;
            SetMargin(imageStateDefinition);
            SetVerticalAlignment(imageStateDefinition.VerticalAlignment);
            SetHorizontalAlignment(imageStateDefinition.HorizontalAlignment);
            // The control is its own data context, so bindings inside it resolve against this
            // control's properties rather than against the data item.
            this.DataContext = this;
        }

        /// <summary>
        /// Method to set source for the image.
        /// </summary>
        /// <param name="fileName">string containing the name of the image.</param>
        protected virtual void SetImageSource(string fileName)
        {
            // Images are read from the device package, so without a device or package nothing can
            // load and the current icon stays as it is.
            if (Device == null || Device.Package == null)
            {
                _Log.Error(string.Format("ImageStateControl::GetImageSource:Failed to load Image Source {0}. Device is Null", fileName),LogType.DebugOnly);
                return;
            }
            // The stream may be null when the package has no such file; a using block accepts a
            // null resource, and the else branch logs it.
            using (Stream stream = Device.Package.GetFileStream(fileName))
            {
                if (stream != null)
                {
                    // BitmapCacheOption.OnLoad decodes the whole image at once, so the image stays
                    // valid after the stream is closed and disposed here.
                    _Icon.Source = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    stream.Close();
                }
                else
                {
                    _Log.Error(string.Format("ImageStateControl::GetImageSource:Failed to load Image Source. Unable to get stream object for the resource {0}", fileName));
                }
            }
        }

        /// <summary>
        /// ImageStateControl specific close operations.
        /// </summary>
        public override void Close()
        {
            base.Close();
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// ImageStateControl specific dispose operations. 
        /// </summary>
        /// <param name="disposable">Option property to be used with Dispose method</param>
        protected override void Dispose(bool disposable)
        {
            // Detaching from the data item stops it from calling back into a disposed control and
            // from holding a reference to it.
            if (disposable)
            {
                //unsubscribing to the Events.
                if (DataItem != null)
                {
                    DataItem.PropertyChanged -= DataItemPropertyChanged;
                }
                if (Definition != null)
                {
                    Definition = null;
                }
            }
            base.Dispose(disposable);
        }

        #endregion

        /// <summary>
        /// Called when culture is changed.
        /// </summary>
        /// <param name="culture">New Culture</param>
        public override void OnCultureChanged(string culture)
        {
            base.OnCultureChanged(culture);
        }

        #region Event Handlers

        /// <summary>
        /// Method to Update Image State.
        /// </summary>
        /// <param name="sender">Object that initiated the call back function</param>
        /// <param name="e">EventArgs</param>
        protected override void DataItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Without a device value there is nothing to match against, so the icon keeps its last
            // image.
            if (Definition != null && DataItem != null && DataItem.DeviceValue != null)
            {
                ImageStateDefinition imageStateDefinition = Definition as ImageStateDefinition;
                if (imageStateDefinition == null)
                {
                    Logger.Error("ImagesState:: DataItem_PropertyChanged : Failed to typecast Control Definition as Image State Definition. Image State Definition is null", LogType.DebugOnly);
                    return;
                }
                // The loop does not stop at the first match, so when several children share a
                // Value each one loads in turn and the last one stays shown.
                foreach (ImageDefinition imageDefinition in imageStateDefinition.Children)
                {
                    // The match is exact text equality of ToString against Value; for example a
                    // device value of 2 matches "2" but not "2.0" or " 2".
                    if (imageDefinition != null && !string.IsNullOrEmpty(imageDefinition.Value) && DataItem.DeviceValue.ToString() == imageDefinition.Value)
                    {
                        // PropertyChanged can be raised off the UI thread, while Source and Tag
                        // must be set on the dispatcher's thread; Invoke blocks until the lambda
                        // has run there.
                        if (!Dispatcher.CheckAccess())
                        {
                            Dispatcher.Invoke(() =>
                            {
                                if (!string.IsNullOrEmpty(imageDefinition.ImageSource))
                                {
                                    SetImageSource(imageDefinition.ImageSource);
                                    this.Tag = imageDefinition.NavigationEvent;
                                }
                            });
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(imageDefinition.ImageSource))
                            {
                                SetImageSource(imageDefinition.ImageSource);
                                this.Tag = imageDefinition.NavigationEvent;
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
