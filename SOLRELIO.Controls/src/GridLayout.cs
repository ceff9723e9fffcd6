/*
 * Builds a WPF grid from a GridDefinition. It makes ColumnCount columns and a first auto-height
 * row, then places the factory-created children from left to right in the current row. A shared
 * row and column cursor moves by each child's Prepend, Span and Append, and a child flagged IsLast
 * opens a new row and sends the cursor back to column 0. Initialize runs the build first, then
 * applies the margin text and the definition's enabled state. Enabled and Visible push their
 * values to WPF on the dispatcher thread and raise PropertyChanged, and Dispose disposes and
 * clears the children there before dropping the shared references.
 */
using System;
using System.Linq;
using SOLRELIO.UI;
using SOLRELIO.Common;
using SOLRELIO.Device;
using SOLRELIO.Util;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows.Input;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Implements the Grid Layout object (wraps the WPF Grid).
    /// </summary>
    public class GridLayout : Grid, IControl, IDisposable
    {
        #region Data members

        /// <summary>
        /// Holds the subscribers added through the PropertyChanged accessors; OnPropertyChanged
        /// invokes it.
        /// </summary>
        protected PropertyChangedEventHandler _PropertyChanged;
        /// <summary>
        /// Starts true, unlike in DockLayout; Initialize overwrites it with the definition's value.
        /// Writing these public fields directly skips both the WPF update and the notification.
        /// </summary>
        public bool _Enabled = true;
        public bool _Visible = true;
        #endregion

        #region IControl Members
        /// <summary>
        /// Gets / sets the control definition.
        /// </summary>
        public ControlDefinition Definition { get; set; }

        /// <summary>
        /// Gets / sets the controller object.
        /// </summary>
        public IWidgetController Controller { get; set; }

        /// <summary>
        /// Gets / sets the client device object.
        /// </summary>
        public IClientDevice Device { get; set; }

        /// <summary>
        /// Gets / sets the logger object.
        /// </summary>
        public ILogger Logger { get; set; }

        /// <summary>
        /// Gets / sets the enable status of the control.
        /// </summary>
        public bool Enabled
        {
            // Returns the cached field, not IsEnabled, so it shows the last value written through
            // this property.
            get
            {
                return _Enabled;
            }

            set
            {
                // Stored before the dispatcher call because the action reads the field.
                _Enabled = value;
                var delInvoker = new Action(() =>
                {
                    IsEnabled = _Enabled;
                });

                // IsEnabled may only be set on the grid's own thread, so calls from other threads
                // go through Dispatcher.Invoke and wait for it to finish.
                if (Dispatcher.CheckAccess())
                    delInvoker();
                else
                    Dispatcher.Invoke(delInvoker);
                // Notifies on the caller's thread after the UI change, even when the value is
                // unchanged.
                OnPropertyChanged("Enabled");
            }
        }

        /// <summary>
        /// Gets / sets the visibility status of the control.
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
                    // Collapsed removes the grid from layout entirely instead of just hiding it.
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

        #region Events

        /// <summary>
        /// Indicates if any of the properties within a Grid object has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Handlers are kept in the protected field so that OnPropertyChanged and
                // subclasses can reach them.
                _PropertyChanged += value;
            }

            remove
            {
                _PropertyChanged -= value;
            }
        }
        #endregion
        /// <summary>
        /// Constructor.
        /// </summary>
        public GridLayout()
        {
        }

        /// <summary>
        /// Invokes the property changed event.
        /// </summary>
        /// <param name="info">name of the property</param>
        protected void OnPropertyChanged(string info)
        {
            // The local copy keeps the call safe from a handler being removed after the null
            // check.
            PropertyChangedEventHandler handler = _PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(info));
            }
        }

        #region IControl Interface

        /// <summary>
        /// Initializes the Grid Layout.
        /// </summary>
        public void Initialize()
        {
            // The Logger is used without a check, so it has to be set before Initialize.
            if (Definition == null)
            {
                Logger.Error("GridLayout::Initialize: Failed to Initialize Grid Layout. Definition is null", LogType.FileOnly);
                return;
            }
            var grid = Definition as GridDefinition;
            if (grid == null)
            {
                Logger.Error("GridLayout::Initialize: Failed to Initialize Grid Layout. Unable to typecast Definition to GridDefinition", LogType.FileOnly);
                return;
            }

            // The result of the build is not checked, so the margin and the enabled state are
            // applied even after a build that stopped early.
            BuildLayout(grid);
            // Continue lets Tab go through the grid's cells and then on past the grid.
            KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Continue);
            SetMargin(grid);
            // Goes through the property, so IsEnabled is updated on the dispatcher thread and
            // PropertyChanged is raised.
            Enabled = Definition.Enabled;
        }

        /// <summary>
        /// Sets the margin for the given control
        /// </summary>
        /// <param name="ctrlDefinition">definition holding the margin text</param>
        private void SetMargin(ControlDefinition ctrlDefinition)
        {
            if (string.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                Logger.Debug("GridLayout::SetMargin: Failed to set Margin. No Margin definitions found", LogType.FileOnly);
                return;
            }

            double left, top, right, bottom = 0;
            // Empty entries are removed first, so "2,,4,2,4" still counts as four values.
            var margin = ctrlDefinition.Margin.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            // At least four values are needed; any after the fourth are ignored.
            if (margin.Count() < 4)
            {
                Logger.Debug("GridLayout::SetMargin: Failed to set Margin. Margin definition is invalid", LogType.FileOnly);
                return;
            }

            // The order is left, top, right, bottom, and each value is parsed with the current
            // culture. The first bad value leaves Margin unchanged.
            if (!double.TryParse(margin[0].ToString(), out left))
            {
                Logger.Debug(string.Format("GridLayout::SetMargin: Failed to set Margin. Left margin data {0} is invalid", margin[0]), LogType.FileOnly);
                return;
            }

            if (!double.TryParse(margin[1].ToString(), out top))
            {
                Logger.Debug(string.Format("GridLayout::SetMargin: Failed to set Margin. Top margin data {0} is invalid", margin[1]), LogType.FileOnly);
                return;
            }

            if (!double.TryParse(margin[2].ToString(), out right))
            {
                Logger.Debug(string.Format("GridLayout::SetMargin: Failed to set Margin. Right margin data {0} is invalid", margin[2]), LogType.FileOnly);
                return;
            }

            if (!double.TryParse(margin[3].ToString(), out bottom))
            {
                Logger.Debug(string.Format("GridLayout::SetMargin: Failed to set Margin. Bottom margin data {0} is invalid", margin[3]), LogType.FileOnly);
                return;
            }

            // For example "2,4,2,4" sets 2 left, 4 top, 2 right and 4 bottom.
            Margin = new Thickness(left, top, right, bottom);
        }

        /// <summary>
        /// connstruct the layout of the control.
        /// </summary>
        /// <param name="gridDefinition">grid definition holding the columns and child controls</param>
        private void BuildLayout(GridDefinition gridDefinition)
        {
            if (gridDefinition == null)
            {
                Logger.Error("GridLayout::BuildLayout: Failed to build Grid Layout. Layout Definition is null", LogType.FileOnly);
                return;
            }

            if (gridDefinition.Children == null)
            {
                Logger.Error("GridLayout::BuildLayout: Failed to build Grid Layout. Children control definition is null ", LogType.FileOnly);
                return;
            }

            // These are checked once before any column is made, so a missing dependency leaves the
            // grid completely empty.
            if (Device == null || Device.ControlFactory == null || Controller == null)
            {
                Logger.Error("GridLayout::BuildLayout: Failed to build Grid Layout. Device or ControlFactory or Controller object is null", LogType.FileOnly);
                return;
            }

            int row;
            // The loop adds one column per ColumnCount, so a ColumnCount of 0 or less adds none.
            for (row = 0; row < gridDefinition.ColumnCount; row++)
            {
                var column = new System.Windows.Controls.ColumnDefinition();
                // A Width of -1 gives each column an equal star share, so four columns get a
                // quarter of the width each. Any other Width gives every column a fixed 20 pixels.
                if (gridDefinition.Width == -1)
                {
                    column.Width = new GridLength(1, GridUnitType.Star);
                }
                else
                {
                    
                    column.Width = new GridLength(20, GridUnitType.Pixel);
                }
                    ColumnDefinitions.Add(column);  
            }

            // The first row is always present and sized to its tallest child.
            var rowDefinition = new System.Windows.Controls.RowDefinition();
            rowDefinition.Height = new GridLength(1, GridUnitType.Auto);
            RowDefinitions.Add(rowDefinition);

            // Cursor for the next free cell. It starts at row 0, column 0 and moves through every
            // child in order.
            int rows = 0;
            int columns = 0;

            foreach (var childElement in gridDefinition.Children)
            {
                // A null entry stops the build, and children already placed stay in the grid.
                var childDefinition = (ControlDefinition)childElement;
                if (childDefinition == null)
                {
                    Logger.Error(string.Format("GridLayout::AddControl: Failed to create control for the definition {0} ", gridDefinition.Name), LogType.FileOnly);
                    return;
                }

                // A control that is not a UIElement also comes back as null here and stops the
                // whole build.
                UIElement element = Device.ControlFactory.CreateControl(Controller, childDefinition) as UIElement;
                
                if (element == null)
                {
                    Logger.Error(string.Format("GridLayout::BuildLayout: Failed to build Grid Layout. Failed to create control for the definition {0} ", gridDefinition.Name), LogType.FileOnly);
                    return;
                }

                //For Prepends
                if(childDefinition.Prepend>0)
                {
                    TextBlock TxtPrepend = new TextBlock();
                    Grid.SetColumn(TxtPrepend,columns);
                    Grid.SetRow(TxtPrepend,rows);
                    Grid.SetColumnSpan(TxtPrepend,childDefinition.Prepend);
                    // The cursor skips Prepend columns, so from column 0 a Prepend of 2 puts the
                    // element at column 2.
                    columns+=childDefinition.Prepend;
                }
                
                //for setting the element in the grid
                Grid.SetColumn(element, columns);
                Grid.SetRow(element, rows);
                // Grid rejects a column span below 1, so Span must be at least 1. A column index
                // past the last column is placed in the last column by Grid.
                Grid.SetColumnSpan(element, childDefinition.Span);
                Children.Add(element);

                
                // For example, from column 1 with Span 2 the element covers columns 1 and 2, and
                // the cursor moves to 3.
                columns+=childDefinition.Span;

                //for appends
                if(childDefinition.Append>0)
                {
                    TextBlock TxtAppend = new TextBlock();
                    Grid.SetColumn(TxtAppend,columns);
                    Grid.SetRow(TxtAppend,rows);
                    Grid.SetColumnSpan(TxtAppend,childDefinition.Append);
                    // Append columns are skipped after the element, so with Append 1 the cursor
                    // above would move on to 4.
                    columns+=childDefinition.Append;
                }

                //last element of a row starts a new row
                if(childDefinition.IsLast)
                {
                    // Each IsLast child adds a new auto-height row, so a final IsLast child leaves
                    // an empty trailing row that has no height.
                    var rowDef = new System.Windows.Controls.RowDefinition();
                    rowDef.Height = new GridLength(1, GridUnitType.Auto);
                    RowDefinitions.Add(rowDef);
                    rows++;
                    // The next child starts at the left edge of the new row.
                    columns = 0;
                }
            }
        }

        /// <summary>
        /// Closes and releases the Grid Layout resources.
        /// </summary>
        public void Close()
        {
            if (Device == null)
            {
                Logger.Error("GridLayout::Close: Failed to Remove Control. Device object is null", LogType.FileOnly);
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

        #region IDisposable Members

        /// <summary>
        /// Disposes the memory allocated to this object.
        /// </summary>
        public void Dispose()
        {
            // Releases the children and references, then tells the runtime that no finalizer work
            // is left.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Disposes the memory allocated to this object.
        /// </summary>
        /// <param name="disposable">the container for the destructed object</param>
        public virtual void Dispose(bool disposable)
        {
            if (disposable)
            {
                // The children are enumerated and cleared inside one action that runs on the
                // grid's dispatcher thread.
                var delInvoker = new Action(() =>
                {
                if (Children != null)
                {
                    // Each child is read through the IControl interface and disposed through
                    // IDisposable.
                    foreach (IControl child in Children)
                    {
                        if (child != null)
                        {
                            ((IDisposable)child).Dispose();
                        }
                    }

                    // Clearing happens after the loop, because changing the collection during the
                    // foreach would throw.
                    Children.Clear();
                }
                });

                // Runs the action directly on the owning thread, otherwise waits for it through
                // Dispatcher.Invoke.
                if (Dispatcher.CheckAccess())
                    delInvoker();
                else
                    Dispatcher.Invoke(delInvoker);
            }
            // These lines sit outside the disposable check, so the references are dropped whether
            // true or false is passed.
            if (Device != null)
            {
                Device = null;
            }
            Controller = null;
            Definition = null;
        }
        #endregion
    }
}
