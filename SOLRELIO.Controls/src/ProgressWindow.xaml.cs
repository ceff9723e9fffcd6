using System;
using System.IO;
using System.Windows.Controls;
using SOLRELIO.Device;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : UserControl, IDisposable
    {
        #region Datamember

        /// <summary>
        /// Instance of IClientDevice
        /// </summary>
        private IClientDevice _Device;

        #endregion                     

        /// <summary>
        /// initializes ProgressWindow
        /// </summary>
        /// <param name="device">instance of IClientDevice</param>
        public ProgressWindow(IClientDevice device)
        {
            // The image element must exist before Initialize loads the cursor into it, so the
            // component tree is built first.
            InitializeComponent();
            _Device = device;

            Initialize();
        }

        /// <summary>
        /// Initializes graphical ProgressWindow
        /// </summary>
        private void Initialize()
        {
            // With no device or no package the control shows only the message text and no
            // animation.
            if (_Device != null && _Device.Package != null)
            {
                // The stream is disposed right after InitializeImage returns, so the image control
                // must take what it needs from it during that call.
                using(Stream stream = _Device.Package.GetFileStream("ProgressCursor.gif"))
                {
                    this.AnimatedImage.InitializeImage(stream);
                }
            }            
        }

        /// <summary>
        /// Disposes the animated image
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the animated image
        /// </summary>
        /// <param name="isDisposable">Flag To represent if Object is disposable or not</param>
        protected void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                // The field is cleared after disposal so a second Dispose call skips it.
                if (this.AnimatedImage != null)
                {
                    this.AnimatedImage.Dispose();
                    this.AnimatedImage = null;
                }
            }
        }
    }
}
