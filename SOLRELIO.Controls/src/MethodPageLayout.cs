/*
 * Hosts a method page by turning its definition into one root control that becomes this control's
 * Content. Device, Controller, Logger and Definition have to be assigned before Initialize.
 * Initialize checks the definition type and passes it to BuildLayout, which asks the device's
 * control factory to create the first layout of the page's view. Dispose releases that root
 * control and drops the references. Enabled and Visible mirror their values onto IsEnabled and
 * Visibility on the UI thread and raise PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SOLRELIO.Common;
using SOLRELIO.UI;

namespace SOLRELIO.Controls
{
    public class MethodPageLayout : ContentControl, IControl
    {
        #region Data Members

        /// <summary>
        /// These are the backing fields for Enabled and Visible. They start false, so the getters
        /// report false until a setter runs, and a direct write skips both the UI update and the
        /// change notification.
        /// </summary>
        public bool _Enabled;
        public bool _Visible;
        /// <summary>
        /// This is the backing delegate for the PropertyChanged event, kept protected so that
        /// derived classes can raise it through OnPropertyChanged.
        /// </summary>
        protected PropertyChangedEventHandler _PropertyChanged;

        #endregion Data Members

        #region Properties

        public ControlDefinition Definition { get; set; }

        public IWidgetController Controller { get; set; }

        public Device.IClientDevice Device { get; set; }

        /// <summary>
        /// The failure paths in Initialize, BuildLayout and Close all log through this, so it has
        /// to be assigned before they are called.
        /// </summary>
        public Util.ILogger Logger { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Initialize layout from control definition
        /// </summary>
        public void Initialize()
        {
            if (Definition == null)
            {
                Logger.Error(String.Format("MethodPageLayout::Initialize: Failed to Initialize MethodPage Layout. Definition is null"));
                return;
            }

            // Only a MethodPageLayoutDefinition can be built; any other definition type logs and
            // leaves Content unchanged.
            MethodPageLayoutDefinition ctrl = Definition as MethodPageLayoutDefinition;
            if (ctrl == null)
            {
                Logger.Error(String.Format("MethodPageLayout::Initialize: Failed to Initialize MethodPage Layout. Unable to typecast Definition to MethodPageDefinition"));
                return;
            }

            BuildLayout(ctrl);
            
        }

        /// <summary>
        /// Build the method page layout
        /// </summary>
        /// <param name="layout"></param>
        private void BuildLayout(MethodPageLayoutDefinition layout)
        {
            if (layout == null)
            {
                Logger.Error(String.Format("MethodPageLayout::BuildLayout: Failed to build MethodPage Layout. Layout Definition is null"));
                return;
            }

            // Children is required even though only View.Children is read below, and a null in any
            // of the three stops the build.
            if (layout.Children == null || layout.View == null || layout.View.Children == null)
            {
                Logger.Error(String.Format("MethodPageLayout::BuildLayout: Failed to build MethodPage Layout. Children control definition is null "));
                return;
            }

            // Only the first child of the view is built, and it has to be a LayoutDefinition. With
            // a layout definition followed by a label definition, only the layout becomes content.
            // With the label first, as yields null and nothing is built.
            LayoutDefinition firstLayoutDef = layout.View.Children.FirstOrDefault() as LayoutDefinition;
            if (firstLayoutDef == null)
            {
                Logger.Error(String.Format("MethodPageLayout::BuildLayout: Failed to build MethodPage Layout. Children control definition is null "));
                return;
            }

            if (Device == null || Device.ControlFactory == null || Controller == null)
            {
                Logger.Error(String.Format("MethodPageLayout::BuildLayout: Failed to build MethodPage Layout. Device or ControlFactory or Controller object is null"));
                return;
            }

          
            IControl rootControl = Device.ControlFactory.CreateControl(Controller, firstLayoutDef);
            // A null result leaves any earlier Content in place.
            if (rootControl == null)
            {
                Logger.Error(String.Format("MethodPageLayout::BuildLayout: Failed to build MethodPage Layout. Failed to create control for the definition {0} ", firstLayoutDef.Name));
                return;
            }
            // Replacing Content does not dispose an earlier root; only Dispose releases the
            // current one.
            this.Content = rootControl;
        }

        public void Close()
        {
            if (Device == null)
            {
                Logger.Error(String.Format("MethodPageLayout::Close: Failed to Remove Control. Device object is null"));
                return;
            }
        }

        public void OnCultureChanged(string culture)
        {
        }

        /// <summary>
        /// Releasing any resources owned by MethodPageLayout
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) does the cleanup, and SuppressFinalize then tells the GC that no
            // finalizer needs to run for this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// call the appropriate methods to clean up 
        /// </summary>
        private void Dispose(bool disposable)
        {
            if (disposable)
            {
                // Only a Content that implements IControl is disposed, and Content itself stays
                // assigned.
                if (Content != null)
                {
                    IControl objects = Content as IControl;
                    if (objects != null)
                    {
                        objects.Dispose();
                        objects = null;
                    }
                }
                // The references are cleared last, so a later Initialize finds Definition null and
                // only logs.
                if (Device != null)
                {
                    Device = null;
                }
                Controller = null;
                Definition = null;
            }
        }

        #endregion Methods

        #region Views_Logic

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _PropertyChanged += value; }
            remove { _PropertyChanged -= value; }
        }

        protected void OnPropertyChanged(string info)
        {
            if (_PropertyChanged != null)
            {
                _PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public bool Enabled
        {
            get
            {
                return _Enabled;
            }
            set
            {
                _Enabled = value;

                // WPF properties may only be set on the UI thread. From another thread the
                // assignment is marshalled with Invoke, which blocks until it has run, and
                // PropertyChanged is then raised on the calling thread.
                if (!Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(new Action(() => this.IsEnabled = _Enabled));
                }
                else
                {
                    this.IsEnabled = _Enabled;
                }
                OnPropertyChanged("Enabled");
            }
        }

        public bool Visible
        {
            get
            {
                return _Visible;
            }
            set
            {
                _Visible = value;

                if (!Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(new Action(() => this.Visibility = value ? Visibility.Visible : Visibility.Collapsed));
                }
                else
                {
                    // False maps to Collapsed rather than Hidden, so the page also gives up its
                    // layout space.
                    this.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                }
                OnPropertyChanged("Visible");
            }
        }

        #endregion Views_Logic
    }
}
