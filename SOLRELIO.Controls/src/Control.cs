/*
 * Provides a base WPF user control that holds a definition, a controller, a client device and a
 * logger for derived controls. Enabled, Visible and Dispose check the dispatcher, and when called
 * off the UI thread they run their work there with a blocking Invoke. Initialize subscribes to the
 * device's language changes, and Dispose(true) removes that subscription along with the Loaded
 * handler. Derived types fill in the empty virtual hooks. ApplyControlState runs when the control
 * loads and, for LabelControl instances, when ControlType changes.
 */
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Device;
using SOLRELIO.Localization;
using SOLRELIO.UI;
using SOLRELIO.Util;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SOLRELIO.Controls
{
    public class Control : UserControl, IControl, IDisposable, INotifyPropertyChanged
    {
        protected ILogger _Log;

        /// <summary>
        /// The Enabled and Visible getters read these fields. The setters write them as well as
        /// updating IsEnabled and Visibility.
        /// </summary>
        public bool _Enabled;

        public bool _Visible;

        /// <summary>
        /// Backing delegate for PropertyChanged; it is null while nothing is subscribed.
        /// </summary>
        private PropertyChangedEventHandler _PropertyChanged;

        public ControlDefinition Definition
        {
            get; set;
        }

        /// <summary>
        /// Defaults to Wave, and every change runs ControlStyleChangedCallback.
        /// </summary>
        public static readonly DependencyProperty ControlTypeProperty = DependencyProperty.Register("ControlType", typeof(ControlStyle), typeof(Control), new UIPropertyMetadata(ControlStyle.Wave, new PropertyChangedCallback(ControlStyleChangedCallback)));

        public ControlStyle ControlType
        {
            get
            {
                return (ControlStyle)GetValue(ControlTypeProperty);
            }
            set
            {
                SetValue(ControlTypeProperty, value);
            }
        }

        public IWidgetController Controller
        {
            get; set;
        }

        public IClientDevice Device
        {
            get; set;
        }

        public ILogger Logger
        {
            get
            {
                return _Log;
            }
            set
            {
                _Log = value;
            }
        }

        /// <summary>
        /// The field is written before the switch to the UI thread, so the getter reports the new
        /// value at once. Invoke waits until IsEnabled has been set.
        /// </summary>
        public virtual bool Enabled
        {
            get
            {
                return _Enabled;
            }
            set
            {
                _Enabled = value;
                if (!base.Dispatcher.CheckAccess())
                {
                    base.Dispatcher.Invoke(() => { IsEnabled = value; });
                }
                else
                {
                    IsEnabled = value;
                }
            }
        }

        /// <summary>
        /// True maps to Visible and false to Collapsed. Collapsed also removes the control from
        /// layout, not just from view.
        /// </summary>
        public virtual bool Visible
        {
            get
            {
                return _Visible;
            }
            set
            {
                _Visible = value;
                if (!base.Dispatcher.CheckAccess())
                {
                    base.Dispatcher.Invoke(() => { Visibility = (value ? Visibility.Visible : Visibility.Collapsed); });
                }
                else
                {
                    base.Visibility = (value ? Visibility.Visible : Visibility.Collapsed);
                }
            }
        }

        /// <summary>
        /// Loaded can fire more than once, for example when the control is added to a visual tree
        /// again, and ApplyControlState runs each time.
        /// </summary>
        public Control()
        {
            base.Loaded += new RoutedEventHandler(OnControlLoaded);
        }

        /// <summary>
        /// Runs Dispose(true) on the UI thread, because it detaches handlers from the control's own
        /// events.
        /// </summary>
        public void Dispose()
        {
            if (!base.Dispatcher.CheckAccess())
            {
                base.Dispatcher.Invoke(delegate
                {
                    Dispose(true);
                    GC.SuppressFinalize(this);
                });
            }
            else
            {
                this.Dispose(true);
                System.GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// The language handler is removed, and Device cleared, only when both Device and its
        /// ResourceProvider are set; otherwise Device keeps its value. Definition and Controller
        /// are cleared in every case.
        /// </summary>
        protected virtual void Dispose(bool disposable)
        {
            if (disposable)
            {
                base.Loaded -= new RoutedEventHandler(OnControlLoaded);
                if ((Device == null ? false : Device.ResourceProvider != null))
                {
                    Device.ResourceProvider.LanguageChanged -= new LanguageChangedDelegate(OnCultureChanged);
                    Device = null;
                }
                Definition = null;
                Controller = null;
            }
        }

        private void OnControlLoaded(object sender, RoutedEventArgs e)
        {
            ApplyControlState();
        }

        public virtual void OnCultureChanged(string culture)
        {
        }

        public virtual void SetWriteStatus(ItemResult result)
        {
        }

        public virtual void SetWriteStatus(StatusCode statusCode)
        {
        }

        /// <summary>
        /// Device and its ResourceProvider must be set first, or this throws
        /// NullReferenceException. Each call adds one more subscription, so after two calls
        /// OnCultureChanged runs twice per change, while Dispose removes only one.
        /// </summary>
        public virtual void Initialize()
        {
            Device.ResourceProvider.LanguageChanged += new LanguageChangedDelegate(OnCultureChanged);
        }

        public virtual void Close()
        {
        }

        /// <summary>
        /// Only LabelControl instances react here; for any other type, a ControlType change does
        /// nothing in this callback.
        /// </summary>
        public static void ControlStyleChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LabelControl dependencyObject = d as LabelControl;
            if (dependencyObject != null)
            {
                dependencyObject.ApplyControlState();
            }
        }

        protected virtual void ApplyControlState()
        {
        }

        /// <summary>
        /// Combine and Remove return new delegates, so handlers are added and removed by replacing
        /// the field.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                this._PropertyChanged = (PropertyChangedEventHandler)Delegate.Combine(this._PropertyChanged, value);
            }
            remove
            {
                this._PropertyChanged = (PropertyChangedEventHandler)Delegate.Remove(this._PropertyChanged, value);
            }
        }

        /// <summary>
        /// With no subscribers the field is null and no event is raised.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this._PropertyChanged != null)
            {
                this._PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
