using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace SOLRELIO.Controls
{
    public partial class PDQ : DataControl
    {
        /// <summary>
        /// Last device value shown as text, so the image file is only reloaded from the package
        /// when the quality state actually changes.
        /// </summary>
        string _OldValue = string.Empty;
        public PDQ()
        {
            InitializeComponent();
        }
        public override void Initialize()
        {
            base.Initialize();
            this.DataContext = this;
            // The indicator starts as "Good" until the first reading arrives.
            this.SetImageSource("Good.gif");
            this.SetMargin(this.Definition);
        }

        /// <summary>
        /// Will fire whenever the value of the CurrentDataItem variable of DataControl class get changed and could not get any notification if the value of CurrentDataItem DeviceValue property get changed.
        /// In every CommandMapping property value change of CurrentDataItem, CurrentDataItem get "Read" by calling ReadDataItem method and fires "DataItemRead" event. Hence need to subscribe DataItemRead
        /// event of DataControl for every control child which is inherting DataControl to get the notification of CommandMapping property value change of CurrentDataItem variable .
        /// </summary>
        protected override void OnDataItemRead()
        {          
            base.OnDataItemRead();
            if (this.DataItem != null&&this.DataItem.DeviceValue!=null&&_OldValue!=this.DataItem.DeviceValue.ToString())
            {
                _OldValue = this.DataItem.DeviceValue.ToString();
                // Quality codes 0 to 3 map to Bad, Degraded, Simulated and Good. Any other value,
                // including non-numeric text, shows Good.
                switch (this.DataItem.DeviceValue.ToString())
                {
                    case "0":
                        this.SetImageSource("Bad.gif");
                        break;
                    case "1":
                        this.SetImageSource("Degraded.gif");
                        break;
                    case "2":
                        this.SetImageSource("Simulated.gif");
                        break;
                    case "3":
                        this.SetImageSource("Good.gif");
                        break;
                    default:
                        this.SetImageSource("Good.gif");
                        break;
                }
            }
        }
        private void SetImageSource(string imageSource)
        {
            // Images are read from the device package, so without a device or package the image
            // stays as it was.
            if (this.Device == null || ((SOLRELIO.Device.IDeviceBase)this.Device).Package == null)
            {
                Logger.Error(string.Format("PDQ::SetImageSource: Failed to set image source for image {0}. Device is Null", imageSource), SOLRELIO.Util.LogType._FILE_ONLY);
                return;
            }
            // BitmapFrame.Create is given the open stream and the stream is disposed right after.
            using (var stream = ((SOLRELIO.Device.IDeviceBase)this.Device).Package.GetFileStream(imageSource))
            {
                if (stream != null)
                {
                    this.EnabledStatusSufixImage.Source = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    stream.Close();
                }
                else
                {
                    this._Log.Error(string.Format("DataControl::SetImageSource:Failed to load Image Source. " +
                        "Unable to get stream object for the resource {0}", imageSource), SOLRELIO.Util.LogType._FILE_ONLY);
                }
            }
        }

        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                // Clears the image source so the control no longer holds the loaded bitmap after
                // disposal.
                if (this.EnabledStatusSufixImage != null)
                    this.EnabledStatusSufixImage.Source = null;
            }
            base.Dispose(isDisposable);
        }
    }
}
