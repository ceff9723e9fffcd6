using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SOLRELIO.Util;
using SOLRELIO.Device;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Represents a class for the standard window control.
    /// </summary>
    public class WindowControl : Window, IDisposable
    {
        #region Protected Data Members

        /// <summary>
        /// Logger object.
        /// </summary>
        protected ILogger _Logger;

        #endregion Protected Data Members

        #region Constructor

        /// <summary>
        /// Window Control Constructor
        /// </summary>
        /// <param name="device">local pointer to device Interface</param>
        public WindowControl(IClientDevice device)
        {
            // The device must not be null; its logger is needed before any other step can report
            // errors.
            _Logger = device.Logger;
            var app = Application.Current;
            if (app != null)
            {
                // TryFindResource returns null instead of throwing when the resource is missing.
                var appIcon = app.TryFindResource("ApplicationIcon");
                if (appIcon == null)
                {
                    _Logger.Error("WindowControl :: Application could not find Application Icon",LogType.FileOnly);
                }
                else
                {
                    // If the resource is not an ImageSource, the icon is set to null without a log
                    // entry.
                    Icon = appIcon as ImageSource;
                }
                
                if (app.Windows != null && app.Windows.Count > 0)
                {
                    // The first application window becomes the owner only if it is a
                    // WindowControl; otherwise the owner is null.
                    Owner = app.Windows[0] as WindowControl;
                }
                else
                {
                    // This branch runs when the application has no open windows, not when the icon
                    // cast fails.
                    _Logger.Error("WindowControl :: Failed to typecast Application Icon as ImageSource. Icon is Null.", LogType.FileOnly);
                }
            }
            ShowInTaskbar = true;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Loaded += WindowLoaded;
            Closing += WindowClosing;
            Unloaded += WindowUnloaded;
            KeyDown += WindowKeyDown;
            Closed += WindowClosed;
            // Activate and Focus are called before the window is shown.
            Activate();
            Focus();
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            // Dispose forces a full collection and blocks until it completes, so it is costly on
            // the calling thread.
            GC.Collect();
            GC.WaitForFullGCComplete();
        }

        /// <summary>
        /// Disposes the memory allocated to this object.
        /// </summary>
        /// <param name="disposable">the container for the destructed object</param>
        protected virtual void Dispose(bool disposable)
        {
            if (disposable)
            {
                // Every handler attached in the constructor is detached here, allowing the window
                // to be collected.
                Loaded -= WindowLoaded;
                KeyDown -= WindowKeyDown;
                Closing -= WindowClosing;
                Closed -= WindowClosed;
                Unloaded -= WindowUnloaded;
            }
        }

        #endregion

        /// <summary>
        /// Load window event
        /// </summary>
        public virtual void WindowLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Handler for the key press event.
        /// </summary>
        public virtual void WindowKeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the window; subclasses that override this handler must call the base
            // method to keep that behavior.
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        /// <summary>
        /// Override this method for cleanup operations.
        /// </summary>
        public virtual void WindowClosing(object sender, CancelEventArgs e)
        {
        }

        /// <summary>
        /// Override this method for close operations.
        /// </summary>
        public virtual void WindowClosed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Override this method for unload operations.
        /// </summary>
        public virtual void WindowUnloaded(object sender, RoutedEventArgs e)
        {
            // Detaching on unload stops the closing and closed handlers from running if the window
            // is closed after unloading.
            Closing -= WindowClosing;
            Unloaded -= WindowUnloaded;
            Closed -= WindowClosed;
        }
    }
}
