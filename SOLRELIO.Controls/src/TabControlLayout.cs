/*
 * Builds a tab control from a TabControlDefinition, creating one child control per tab definition
 * through the device's control factory and adding each as an item. Device, Controller, Logger and
 * Definition have to be set before Initialize, which applies MaxWidth and margins, runs
 * BuildLayout and then sets Enabled. Dispose disposes and clears the items on the UI thread before
 * it drops its references. Enabled and Visible push their values to IsEnabled and Visibility on
 * the UI thread and raise PropertyChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SOLRELIO.Common;
using SOLRELIO.UI;

namespace SOLRELIO.Controls
{
    public class TabControlLayout : TabControl, IControl
    {
        #region Data Members

        /// <summary>
        /// These are the backing fields for Enabled and Visible. They are public, so a direct write
        /// skips both the UI update and the PropertyChanged notification, and they start false
        /// until a setter runs.
        /// </summary>
        public bool _Enabled;
        public bool _Visible;
        /// <summary>
        /// This is the protected backing delegate for PropertyChanged, raised through
        /// OnPropertyChanged.
        /// </summary>
        protected PropertyChangedEventHandler _PropertyChanged;

        #endregion Data Members

        #region Properties

        public ControlDefinition Definition { get; set; }

        public Device.IClientDevice Device { get; set; }

        public IWidgetController Controller { get; set; }

        /// <summary>
        /// The error and debug paths below, SetMargin's included, all log through this, so it has
        /// to be set before Initialize.
        /// </summary>
        public Util.ILogger Logger { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Initialize layout from control definition
        /// </summary>
        public virtual void Initialize()
        {
            if (Definition == null)
            {
                Logger.Error(String.Format("TabControlLayout::Initialize: Failed to Initialize TabControl Layout. Definition is null"));
                return;
            }

            TabControlDefinition ctrl = Definition as TabControlDefinition;
            // Anything other than a TabControlDefinition stops here, before MaxWidth, margins,
            // tabs or Enabled are applied.
            if (ctrl == null)
            {
                Logger.Error(String.Format("TabControlLayout::Initialize: Failed to Initialize TabControl Layout. Unable to typecast Definition to TabControlDefinition"));
                return;
            }

            // Only a positive MaxWidth replaces the current one; 0 or a negative value keeps it.
            this.MaxWidth = Definition.MaxWidth > 0 ? Definition.MaxWidth : this.MaxWidth;
            SetMargin(ctrl);

            BuildLayout(ctrl);
            // Enabled comes from the definition after the build, even when the build stopped
            // early.
            this.Enabled = Definition.Enabled;
        }

        private void SetMargin(ControlDefinition ctrlDefinition)
        {
            // A missing margin is not treated as an error, so it logs at Debug level and keeps the
            // current Margin.
            if (string.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                Logger.Debug("TabControlLayout::SetMargin: Failed to set Margin. No Margin definitions found");
                return;
            }

            double defaultMarginValue = 0.0;
            // Empty entries are dropped, so '5,,10,5,0' is read as left 5, top 10, right 5 and
            // bottom 0.
            string[] margins = ctrlDefinition.Margin.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            // Fewer than four values leave the margin unchanged, so '5,10,5' is rejected; entries
            // after the fourth are ignored.
            if (margins.Count() < 4)
            {
                Logger.Debug("TabControlLayout::SetMargin: Failed to set Margin. Margin definition is invalid");
                return;
            }

            double leftMargin;
            // TryParse uses the current culture, and the first value that fails ends the method. A
            // margin is therefore applied only when all four values parse, as '5,10,5,0' does to
            // give Thickness(5,10,5,0).
            if (!Double.TryParse(margins[0].ToString(), out leftMargin))
            {
                Logger.Debug(string.Format("TabControlLayout::SetMargin: Failed to set Margin. Left margin data {0} is invalid", margins[0]));
                return;
            }
            double topMargin;
            if (!Double.TryParse(margins[1].ToString(), out topMargin))
            {
                Logger.Debug(string.Format("TabControlLayout::SetMargin: Failed to set Margin. Top margin data {0} is invalid", margins[1]));
                return;
            }
            double rightMargin;
            if (!Double.TryParse(margins[2].ToString(), out rightMargin))
            {
                Logger.Debug(string.Format("TabControlLayout::SetMargin: Failed to set Margin. Right margin data {0} is invalid", margins[2]));
                return;
            }

            // The bottom value is parsed into defaultMarginValue, which becomes the fourth
            // Thickness argument below.
            if (!Double.TryParse(margins[3].ToString(), out defaultMarginValue))
            {
                Logger.Debug(string.Format("TabControlLayout::SetMargin: Failed to set Margin. Bottom margin data {0} is invalid", margins[3]));
                return;
            }
            this.Margin = new Thickness(leftMargin, topMargin, rightMargin, defaultMarginValue);
        }

        /// <summary>
        /// Build the tab control layout
        /// </summary>
        /// <param name="layout"></param>
        private void BuildLayout(TabControlDefinition layout)
        {
            if (layout == null)
            {
                Logger.Error(String.Format("TabControlLayout::BuildLayout: Failed to build TabControl Layout. Layout Definition is null"));
                return;
            }

            // Children is enumerated untyped, and each element is cast in the loop.
            IEnumerable childrenControls = layout.Children;

            if (childrenControls == null)
            {
                Logger.Error(String.Format("TabControlLayout::BuildLayout: Failed to build TabControl Layout. Children control definition is null "));
                return;
            }

            if (Device == null || Device.ControlFactory == null || Controller == null)
            {
                Logger.Error(String.Format("TabControlLayout::BuildLayout: Failed to build TabControl Layout. Device or ControlFactory or Controller object is null"));
                return;
            }

            foreach (SOLRELIO.Configuration.IConfigurationElement item in childrenControls)
            {
                // This is a direct cast, so an element that is not a TabItemDefinition throws
                // InvalidCastException, while a null element reaches the check below.
                TabItemDefinition childControlDefinition = (TabItemDefinition)item;

                // A null element ends the whole build, and the tabs added before it stay in Items.
                if (childControlDefinition == null)
                {
                    Logger.Error(String.Format("TabControlLayout::Initialize: Failed to Initialize TabControl Layout. Children control definition is null"));
                    return;
                }

                IControl childControl = this.Device.ControlFactory.CreateControl(Controller, childControlDefinition);

                // A child that fails to build is skipped; later tabs are still added.
                if (childControl == null)
                {
                    Logger.Error(String.Format("TabControlLayout::AddControl: Failed to create control for the definition {0} ", childControlDefinition.Name));
                    continue;
                }
                // Tabs are added in the order of the definition's children.
                this.Items.Add(childControl);

            }
        }

        public void Close()
        {
            if (Device == null)
            {
                Logger.Error(String.Format("TabControlLayout::Close: Failed to Remove Control. Device object is null"));
                return;
            }
        }

        public void OnCultureChanged(string culture)
        {
        }

        /// <summary>
        /// Releasing any resources owned by TabControlLayout
        /// </summary>
        public void Dispose()
        {
            // The virtual Dispose(bool) does the work, so a subclass can extend the cleanup.
            // SuppressFinalize then stops the GC from running a finalizer for this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// call the appropriate methods to clean up 
        /// </summary>
        public virtual void Dispose(bool disposable)
        {
            if (disposable)
            {
                var delInvoker = new Action(() =>
                {
                if (Items != null)
                {
                    // The foreach casts each item to IControl and skips null entries, and the
                    // Clear after it removes every tab.
                    foreach (IControl control in Items)
                    {
                        if (control != null)
                        {
                            control.Dispose();
                        }
                    }
                    this.Items.Clear();
                }
                });

                // Items are read, disposed and cleared on the UI thread, so calls from other
                // threads are marshalled and block until it is done.
                if (Dispatcher.CheckAccess())
                    delInvoker();
                else
                    Dispatcher.Invoke(delInvoker);
                // Invoke is synchronous, so the items are already disposed before Device,
                // Controller and Definition are cleared. A later Initialize then finds Definition
                // null and only logs.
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

                // IsEnabled may only be set on the UI thread. From another thread Invoke runs the
                // assignment there and blocks until it is done, and PropertyChanged is raised
                // afterwards on the calling thread.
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
                    // The lambda captures value, and Invoke blocks until it runs, so the
                    // visibility applied is the one just set. False gives Collapsed, which also
                    // frees the layout space.
                    this.Dispatcher.Invoke(new Action(() => this.Visibility = value ? Visibility.Visible : Visibility.Collapsed));
                }
                else
                {
                    this.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                }
                OnPropertyChanged("Visible");
            }
        }

        #endregion Views_Logic
    }
}
