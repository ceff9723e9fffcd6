/*
 * Builds a docking panel from a DockLayoutDefinition. Initialize checks the definition,
 * BuildLayout creates each child through the device's control factory via AddControl, and then the
 * margin text and the enabled state are applied. A nested DockLayout child whose Name is not
 * "Layout" is placed inside a scroll viewer, and the Dock side from its definition is attached to
 * that wrapper. The caller sets Definition, Device, Controller and Logger before Initialize; a
 * failed step is logged and ends early instead of throwing. Dispose walks the children on the
 * dispatcher thread, disposes each IControl found directly or inside a wrapper, clears the panel
 * and drops the shared references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.UI;
using SOLRELIO.Common;
using SOLRELIO.Device;
using SOLRELIO.Util;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Implements the Dock Layout object (wraps the WPF DockPanel).
    /// </summary>
    public class DockLayout : DockPanel, IControl, IDisposable
    {
        #region Private Data members

        /// <summary>
        /// Backing value for Enabled, false until Initialize or a caller sets the property. Writing
        /// this public field directly skips the IsEnabled update and the PropertyChanged
        /// notification.
        /// </summary>
        public bool _Enabled = false;

        /// <summary>
        /// Visibility status of the control.
        /// </summary>
        public bool _Visible = false;

        /// <summary>
        /// Dictionary for the dock types.
        /// </summary>
        private Dictionary<string, Dock> _DockDictionary = null;

        /// <summary>
        /// Holds the subscribers added through the PropertyChanged event accessors;
        /// OnPropertyChanged reads it.
        /// </summary>
        protected PropertyChangedEventHandler _PropertyChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Initialize casts this to DockLayoutDefinition and gives up with a logged error if it is
        /// null or of another type.
        /// </summary>
        public ControlDefinition Definition { get; set; }
        /// <summary>
        /// BuildLayout needs this set, and AddControl also needs its ControlFactory, to create the
        /// child controls.
        /// </summary>
        public IClientDevice Device { get; set; }
        /// <summary>
        /// Passed to the control factory for every child; AddControl logs an error and creates
        /// nothing when it is null.
        /// </summary>
        public IWidgetController Controller { get; set; }
        /// <summary>
        /// Every failure path calls this without a null check, so it has to be set before
        /// Initialize, SetMargin or BuildLayout run.
        /// </summary>
        public ILogger Logger { get; set; }

        /// <summary>
        /// Get or Set the enable status of the control.
        /// </summary>
        public bool Enabled
        {
            // Returns the cached field, not the WPF IsEnabled value, so it reflects the last value
            // written through this property.
            get
            {
                return _Enabled;
            }

            set
            {
                // The field is stored first because the UI action below reads _Enabled, not the
                // value argument.
                _Enabled = value;
                var delInvoker = new Action(() =>
                {
                    IsEnabled = _Enabled;
                });

                // IsEnabled is a dependency property that may only be changed on the panel's own
                // thread, so other threads marshal through Dispatcher.Invoke, which blocks until
                // the update has run.
                if (Dispatcher.CheckAccess())
                    delInvoker();
                else
                    Dispatcher.Invoke(delInvoker);
                // Raised on the caller's thread after the UI update, even when the value did not
                // change.
                OnPropertyChanged("Enabled");
            }
        }

        /// <summary>
        /// Get or Set the visibility status of the control.
        /// </summary>
        public bool Visible
        {
            get
            {
                return _Visible;
            }

            set
            {
                _Visible = value;
                var delInvoker = new Action(() =>
                {
                    // Collapsed rather than Hidden, so the panel also gives up its layout space in
                    // the parent.
                    Visibility = value == true ? Visibility.Visible : Visibility.Collapsed;
                });

                if (Dispatcher.CheckAccess())
                    delInvoker();
                else
                    Dispatcher.Invoke(delInvoker);
                OnPropertyChanged("Visible");
            }
        }
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public DockLayout()
        {
            // Maps the Dock text from a child definition to the WPF value. Lookups are
            // case-sensitive, so "left" is not found and that child keeps the DockPanel default
            // side.
            _DockDictionary = new Dictionary<string, Dock>() { { "Left", Dock.Left }, { "Right", Dock.Right }, { "Top", Dock.Top }, { "Bottom", Dock.Bottom } };
        }

        #region Event Handlers

        /// <summary>
        /// Indicates if any of the properties within a Dock object has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // The event stores its handlers in the protected field so that OnPropertyChanged
                // can invoke them.
                _PropertyChanged += value;
            }

            remove
            {
                _PropertyChanged -= value;
            }
        }
        #endregion

        /// <summary>
        /// Invokes the property changed event.
        /// </summary>
        /// <param name="info">name of the property</param>
        protected void OnPropertyChanged(string info)
        {
            // The handler list is copied to a local first, so a handler removed between the null
            // check and the call cannot turn into a null invocation.
            PropertyChangedEventHandler handler = _PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(info));
            }
        }

        #region IControl Members

        /// <summary>
        /// Initializes the Dock Layout.
        /// </summary>
        
        public void Initialize()
        {
            // Without a definition nothing is built, and the margin and the enabled state stay as
            // they were.
            if (Definition == null)
            {
                Logger.Error("DockLayout::Initialize: Failed to Initialize Dock Layout. Definition is null", LogType.FileOnly);
                return;
            }
            var layout = Definition as DockLayoutDefinition;

            if (layout == null)
            {
                Logger.Error("DockLayout::Initialize: Failed to Initialize Dock Layout. Unable to typecast Definition to DockLayoutDefinition", LogType.FileOnly);
                return;
            }

            // The children are built first. BuildLayout reports no result, so the margin and the
            // enabled state below are still applied when it stops early.
            BuildLayout(layout);
            // With Continue, Tab moves through the docked children and then on to the next element
            // after the panel.
            KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Continue);
            SetMargin(layout);
            // Takes the enabled state from the definition through the Enabled property.
            Enabled = Definition.Enabled;
        }

        /// <summary>
        /// Sets the margin for the given control
        /// </summary>
        /// <param name="ctrlDefinition">definition holding the margin text</param>
        private void SetMargin(ControlDefinition ctrlDefinition)
        {
            // A missing or empty Margin text leaves the current Margin unchanged.
            if (string.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                Logger.Debug("DockLayout::SetMargin: Failed to set Margin. No Margin definitions found", LogType.FileOnly);
                return;
            }

            // The first three values are assigned by the TryParse calls below before they are
            // read.
            double left, top, right, bottom = 0;
            // Empty entries are dropped, so "5,,10,5,10" still yields four values. Each part is
            // parsed with the current culture and may carry surrounding spaces.
            var margin = ctrlDefinition.Margin.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            // Fewer than four values are rejected; any entries after the fourth are ignored.
            if (margin.Count() < 4)
            {
                Logger.Debug("DockLayout::SetMargin: Failed to set Margin. Margin definition is invalid", LogType.FileOnly);
                return;
            }

            // The values are read in the order left, top, right, bottom; the first one that fails
            // to parse stops the method.
            if (!double.TryParse(margin[0].ToString(), out left))
            {
                Logger.Debug(string.Format("DockLayout::SetMargin: Failed to set Margin. Left margin data {0} is invalid", margin[0]), LogType.FileOnly);
                return;
            }

            if (!double.TryParse(margin[1].ToString(), out top))
            {
                Logger.Debug(string.Format("DockLayout::SetMargin: Failed to set Margin. Top margin data {0} is invalid", margin[1]), LogType.FileOnly);
                return;
            }

            if (!double.TryParse(margin[2].ToString(), out right))
            {
                Logger.Debug(string.Format("DockLayout::SetMargin: Failed to set Margin. Right margin data {0} is invalid", margin[2]), LogType.FileOnly);
                return;
            }

            if (!double.TryParse(margin[3].ToString(), out bottom))
            {
                Logger.Debug(string.Format("DockLayout::SetMargin: Failed to set Margin. Bottom margin data {0} is invalid", margin[3]), LogType.FileOnly);
                return;
            }

            // Reached only when all four parse; for example "5,10,5,10" gives 5 left, 10 top, 5
            // right and 10 bottom.
            Margin = new Thickness(left, top, right, bottom);
        }

        /// <summary>
        /// connstruct the layout of the control
        /// </summary>
        /// <param name="layout">dock layout definition holding the child controls.</param>
        private void BuildLayout(DockLayoutDefinition layout)
        {
            if (layout == null)
            {
                Logger.Error("DockLayout::BuildLayout: Failed to build Dock Layout. Layout Definition is null", LogType.FileOnly);
                return;
            }

            // Stops before LastChildFill is applied, so the panel keeps the WPF default for it.
            if (layout.Children == null)
            {
                Logger.Error("DockLayout::BuildLayout: Failed to build Dock Layout. Children control definition is null ", LogType.FileOnly);
                return;
            }
            // Set before the Device check, so it takes effect even when no child can be created.
            LastChildFill = layout.IsLastChildFill;
            if (Device == null)
            {
                Logger.Error("DockLayout::BuildLayout: Failed to build Dock Layout. Device object is null", LogType.FileOnly);
                return;
            }

            foreach (var childElement in layout.Children)
            {
                // An element that is not a ControlDefinition makes this cast throw; a null entry
                // stops the loop, and the children already added stay in the panel.
                var childDefinition = (ControlDefinition)childElement;
                if (childDefinition == null)
                {
                    Logger.Error("DockLayout::BuildLayout: Failed to build Dock Layout. Children control definition is null", LogType.FileOnly);
                    return;
                }

                // A child the factory cannot create is only logged inside AddControl, and the loop
                // goes on with the next definition.
                AddControl(childDefinition);
            }
        }

        /// <summary>
        /// Adds the control to the existing layout.
        /// </summary>
        /// <param name="controlDefinition">definition of the control to add</param>
        private void AddControl(ControlDefinition controlDefinition)
        {
            if (Device == null || Device.ControlFactory == null || Controller == null)
            {
                Logger.Error(string.Format("DockLayout::AddControl: Failed to create control for the definition {0}. Device or ControlFactory or Controller object is null", controlDefinition.Name), LogType.FileOnly);
                return;
            }

            // The factory receives the controller together with the child's definition and returns
            // the control, or null.
            IControl element = Device.ControlFactory.CreateControl(Controller,controlDefinition);

            // Returning here skips only this child; BuildLayout continues with the others.
            if (element == null)
            {
                Logger.Error(string.Format("DockLayout::AddControl: Failed to create control for the definition {0} ", controlDefinition.Name), LogType.FileOnly);
                return;
            }
             
              
                //Nested dock layouts other than "Layout" are wrapped in a scroll viewer.
                if ((controlDefinition.Name != "Layout") && controlDefinition.TypeOf == "DockLayout")
                {
                    ScrollViewer scrollViewer = new ScrollViewer();
                    scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                    scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    scrollViewer.PageRight();
                    // The content scrolls by logical items where the child supports it, and by
                    // pixels otherwise.
                    scrollViewer.CanContentScroll = true;
                    // The created DockLayout becomes the wrapper's content, and Dispose later
                    // finds it there to dispose it.
                    scrollViewer.Content = element;
                    
                    // The Dock value is attached to the wrapper, because DockPanel reads it only
                    // from its direct children. A missing or unknown value leaves the wrapper on
                    // the default left side.
                    if (!string.IsNullOrEmpty(controlDefinition.Dock) && _DockDictionary.ContainsKey(controlDefinition.Dock))
                    {
                       DockPanel.SetDock(scrollViewer, _DockDictionary[controlDefinition.Dock]);
                    }
                    else
                    {
                        Logger.Debug(string.Format("DockLayout::AddControl: Failed to set the Dock for {0} ", controlDefinition.Name), LogType.FileOnly);
                    }

                // The wrapper, not the element itself, becomes the panel's child.
                Children.Add(scrollViewer);
                }
                else
                {
                    // This method attaches no Dock value to an unwrapped child.
                    Children.Add(element as UIElement);
                }
        }

        /// <summary>
        /// Closes and releases the Dock Layout resources.
        /// </summary>
        public void Close()
        {
            if (Device == null)
            {
                Logger.Error("DockLayout::Close: Failed to Remove Control. Device object is null", LogType.FileOnly);
                return;
            }
        }
        #endregion

        #region IBase Members

        /// <summary>
        /// Sets the language depending on the culture.
        /// </summary>
        /// <param name="culture">four letter string indicating the language used and country.</param>
        public void OnCultureChanged(string culture)
        {
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Disposes the memory allocated to this object.
        /// </summary>
        public void Dispose()
        {
            // Passing true releases the children and references; SuppressFinalize then tells the
            // runtime that no finalizer work is left for this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the memory allocated to this object.
        /// </summary>
        /// <param name="disposable">the container for the destructed object</param>
        private void Dispose(bool disposable)
        {
            if (disposable)
            {
                // The whole walk runs inside one action, because the children belong to the
                // panel's dispatcher thread.
                var delInvoker = new Action(() =>
                {
                if (Children != null)
                {
                    // A child is either a control added directly or a ScrollViewer wrapper made by
                    // AddControl for a nested DockLayout.
                    foreach (UIElement child in Children)
                    {
                        if (child != null)
                        {
                            IControl childControl = null;
                            if (child is IControl)
                            {
                                childControl = child as IControl;
                                
                            }
                            else if (child is ScrollViewer)
                            {
                                // For a wrapper, the control to dispose is its content, not the
                                // scroll viewer.
                                ScrollViewer scrollViewer = child as ScrollViewer;
                                if (scrollViewer != null)
                                {
                                    childControl = scrollViewer.Content as IControl;
                                }
                            }

                            // Children that are neither an IControl nor a wrapper around one are
                            // only removed by the Clear below.
                            if (childControl != null)
                            {
                                ((IDisposable)childControl).Dispose();
                                childControl = null;
                            }
                        }
                    }

                    // The collection is cleared after the loop, because removing children while
                    // the foreach enumerates them would throw.
                    Children.Clear();
                }
                });

                // Children are read, disposed and cleared on the dispatcher thread.
                if (Dispatcher.CheckAccess())
                    delInvoker();
                else
                    Dispatcher.Invoke(delInvoker);

                if (Device != null)
                {
                    Device = null;
                }
                // The references are dropped after the children have been released, so the
                // dispatcher action above still runs on a complete object.
                Controller = null;
                Definition = null;
            }
        }


        #endregion
    }
}
