/*
 * A DataGrid that builds its columns and rows from a TableLayoutDefinition instead of a bound data
 * source. Initialize checks the definition, applies size, margin and alignments, and then
 * BuildLayout reads the "Header" element to add template columns and the "Body" element to build
 * one collection of UI elements per row. Each column's cell template binds to an index of the row
 * collection, so the element at position n in a row is shown by the column bound to [n]. The built
 * rows are kept in CustomRows and become the ItemsSource only if at least one was made. Enabled,
 * Visible and RefreshLayout marshal to the dispatcher thread when called from another thread.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using DataGrid = System.Windows.Controls.DataGrid;
using DataGridColumn = System.Windows.Controls.DataGridColumn;
using DataGridLength = System.Windows.Controls.DataGridLength;
using DataGridLengthUnitType = System.Windows.Controls.DataGridLengthUnitType;
using DataGridTemplateColumn = System.Windows.Controls.DataGridTemplateColumn;

namespace SOLRELIO.Controls
{
    public partial class Table : DataGrid, SOLRELIO.UI.IControl
    {
        #region Private Members

        /// <summary>
        /// Backing value returned by the Enabled getter; the setter updates it together with
        /// IsEnabled.
        /// </summary>
        public bool _Enabled;
        /// <summary>
        /// Backing value returned by the Visible getter.
        /// </summary>
        public bool _Visible;
        /// <summary>
        /// Holds one inner collection per body row, with the created cell elements in order. The
        /// template columns bind by index into these inner collections, and Initialize assigns the
        /// outer collection as ItemsSource.
        /// </summary>
        private ObservableCollection<ObservableCollection<UIElement>> CustomRows = new ObservableCollection<ObservableCollection<UIElement>>();


        #endregion

        #region Variable Declration and Properties
        //Generic Control Definition Property
        public SOLRELIO.Common.ControlDefinition Definition
        {
            get;
            set;
        }

        //Widget controller Property
        public SOLRELIO.UI.IWidgetController Controller
        {
            get;
            set;
        }
        //Device instance Property
        public SOLRELIO.Device.IClientDevice Device
        {
            get;
            set;
        }

        /// <summary>
        /// Initialize and the build steps call Logger without a null check, so it must be assigned
        /// before Initialize runs.
        /// </summary>
        public SOLRELIO.Util.ILogger Logger
        {
            get;
            set;
        }
        //Enables the control 
        public bool Enabled
        {
            get
            {
                return _Enabled;
            }
            set
            {
                // Enabled stores the flag and updates IsEnabled; Initialize sets
                // IsEnabled straight from the definition.
                if (!Dispatcher.CheckAccess())
                {
                    // Off the UI thread the update runs synchronously through Dispatcher.Invoke,
                    // because IsEnabled is a dependency property that may only be set on the
                    // dispatcher's thread.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        _Enabled = value;
                        this.IsEnabled = value;
                    }));

                    return;
                }

                _Enabled = value;
                this.IsEnabled = value;

            }
        }

        //Enables the control for visibility
        public bool Visible
        {
            get
            {
                return _Visible;
            }
            set
            {
                // Unlike Enabled, the flag is stored on the calling thread, and only the
                // Visibility change is marshalled to the dispatcher.
                _Visible = value;
                if (!Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(new Action(() => {
                        // False maps to Collapsed, not Hidden, so the grid gives up its layout
                        // space.
                        this.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                    }));
                    return;
                }

                this.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        #endregion

        #region Observable Members definitions

        /// <summary>
        /// Add and remove forward to the protected _PropertyChanged delegate, which
        /// OnPropertyChanged raises.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { this._PropertyChanged += value; }
            remove { this._PropertyChanged -= value; }
        }

        protected PropertyChangedEventHandler _PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string info)
        {
            if (_PropertyChanged != null)
            {
                _PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        public Table()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Initializes the control
        /// </summary>
        public void Initialize()
        {
            // Definition and Logger must be set before this runs. The column and row building also
            // uses Device, its ControlFactory and Controller.
            if (this.Definition == null)
            {
                Logger.Error("Table:: Initialize : Failed to initialize. Definition is Null", SOLRELIO.Util.LogType.USER);
                return;
            }

            TableLayoutDefinition tableControlDefinition = this.Definition as TableLayoutDefinition;
            if (tableControlDefinition == null)
            {
                Logger.Error(string.Format("Table:: Initialize : Failed to typecast Control definition {0} to Table Layout definition. Table Layout Definition is Null", Definition), SOLRELIO.Util.LogType.USER);
                return;

            }
            // A non-positive definition size keeps the current one: a Width of 0 leaves this.Width
            // unchanged, and Height works the same way.
            this.Width = (tableControlDefinition.Width > 0) ? tableControlDefinition.Width : this.Width;
            this.Height = (tableControlDefinition.Height > 0) ? tableControlDefinition.Height : this.Height;
            SetMargin(tableControlDefinition);
            SetVerticalAlignment(tableControlDefinition.VerticalAlignment);
            SetHorizontalAlignment(tableControlDefinition.HorizontalAlignment);

            // BuildLayout fills Columns and CustomRows here, before ItemsSource is assigned below.
            BuildLayout(tableControlDefinition);

            // Both column resizing and column reordering follow the single CanUserReorderColumns
            // flag.
            this.CanUserResizeColumns = this.CanUserReorderColumns = tableControlDefinition.CanUserReorderColumns;

            // When the body produced no rows, ItemsSource is left as it was.
            if (CustomRows != null && CustomRows.Count > 0)
            {
                this.ItemsSource = CustomRows;
            }

            this.IsEnabled = tableControlDefinition.Enabled;

        }

        /// <summary>
        /// Parses Margin as four comma-separated numbers in the order left, top, right, bottom, so
        /// "5,10,5,0" gives Thickness(5,10,5,0). Empty parts are dropped before counting, and any
        /// missing or unparsable part leaves Margin unchanged, with a debug log entry.
        /// </summary>
        private void SetMargin(SOLRELIO.Common.ControlDefinition ctrlDefinition)
        {
            if (ctrlDefinition == null || string.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                Logger.Debug("Table::SetMargin: Failed to set Margin. No Margin definitions found", SOLRELIO.Util.LogType.USER);
                return;
            }

            double leftMargin = 0;
            double topMargin = 0;
            double rightMargin = 0;
            double bottomMargin = 0;

            string[] arrayOfMargin = ctrlDefinition.Margin.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            // Any entries after the fourth are ignored; "1,2,3" fails here, as does "1,,2,3" once
            // its empty part is removed.
            if (arrayOfMargin.Count() < 4)
            {
                Logger.Debug("Table::SetMargin: Failed to set Margin. Margin definition is invalid", SOLRELIO.Util.LogType.USER);
                return;
            }

            // double.TryParse uses the current culture, so the accepted decimal separator depends
            // on it.
            if (!double.TryParse(arrayOfMargin[0].ToString(), out leftMargin))
            {
                Logger.Debug(string.Format("Table::SetMargin: Failed to set Margin. Left margin data {0} is invalid", arrayOfMargin[0]), SOLRELIO.Util.LogType.USER);
                return;
            }

            if (!double.TryParse(arrayOfMargin[1].ToString(), out topMargin))
            {
                Logger.Debug(string.Format("Table::SetMargin: Failed to set Margin. Top margin data {0} is invalid", arrayOfMargin[1]), SOLRELIO.Util.LogType.USER);
                return;
            }

            if (!double.TryParse(arrayOfMargin[2].ToString(), out rightMargin))
            {
                Logger.Debug(string.Format("Table::SetMargin: Failed to set Margin. Right margin data {0} is invalid", arrayOfMargin[2]), SOLRELIO.Util.LogType.USER);
                return;
            }

            if (!double.TryParse(arrayOfMargin[3].ToString(), out bottomMargin))
            {
                Logger.Debug(string.Format("Table::SetMargin: Failed to set Margin. Bottom margin data {0} is invalid", arrayOfMargin[3]), SOLRELIO.Util.LogType.USER);
                return;
            }

            this.Margin = new Thickness(leftMargin, topMargin, rightMargin, bottomMargin);
        }
        /// <summary>
        /// Matching is case-insensitive through ToLower, so "Left" and "LEFT" both work. Null,
        /// empty or unknown values leave HorizontalAlignment as it was.
        /// </summary>
        private void SetHorizontalAlignment(string hAlignment)
        {
            if (!string.IsNullOrEmpty(hAlignment))
            {
                switch (hAlignment.ToLower())
                {
                    case "left":
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        break;
                    case "right":
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                        break;
                    case "center":
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                        break;
                    case "stretch":
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                        break;
                }
            }
        }
        /// <summary>
        /// Uses the same scheme as SetHorizontalAlignment, with top, bottom, center and stretch.
        /// </summary>
        private void SetVerticalAlignment(string vAlignment)
        {
            if (!string.IsNullOrEmpty(vAlignment))
            {
                switch (vAlignment.ToLower())
                {
                    case "top":
                        VerticalAlignment = System.Windows.VerticalAlignment.Top;
                        break;
                    case "bottom":
                        VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                        break;
                    case "center":
                        VerticalAlignment = System.Windows.VerticalAlignment.Center;
                        break;
                    case "stretch":
                        VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                        break;
                }
            }
        }
        /// <summary>
        /// Processes the header first: each TableColumnDefinition child goes to AddColumn with a
        /// running index that counts only column definitions, so other child types do not shift it.
        /// Then each TableRowDefinition in the body becomes a row through AddRow. A missing header
        /// stops before any row is built, while a missing body leaves the columns already added.
        /// </summary>
        private void BuildLayout(TableLayoutDefinition layout)
        {
            int columnIndex = 0;
            TableHeaderDefinition _TableHeaderDefinition = layout.GetElement("Header") as TableHeaderDefinition;
            if (_TableHeaderDefinition == null)
            {
                Logger.Error(string.Format("Table:: BuildLayout : Failed to typecast Table Header {0} to Table Header definition. Table Header is Null", layout.GetElement("Header")), SOLRELIO.Util.LogType.USER);
                return;
            }
            foreach (SOLRELIO.Configuration.IConfigurationElement _DataGridColumnDefinition in _TableHeaderDefinition.Children)
            {
                // This is a direct cast, so a child that is not a ControlDefinition throws
                // InvalidCastException; the null branch below only handles null children.
                SOLRELIO.Common.ControlDefinition columnDefinition = (SOLRELIO.Common.ControlDefinition)_DataGridColumnDefinition;
                if (columnDefinition == null)
                {
                    Logger.Error(string.Format("Table:: BuildLayout : Failed to get Control definition from table header {0} children. Control Definition is Null", _TableHeaderDefinition.Name), SOLRELIO.Util.LogType.USER);
                }
                else if (columnDefinition is TableColumnDefinition)
                {
                    AddColumn(columnDefinition as TableColumnDefinition, columnIndex);
                    columnIndex++;
                }
            }
            TableBodyDefinition bodyDefinition = layout.GetElement("Body") as TableBodyDefinition;
            if (bodyDefinition == null)
            {
                Logger.Error(string.Format("Table:: BuildLayout : Failed to typecast body {0} to Table Body definition. Table Body is Null", layout.GetElement("Body")), SOLRELIO.Util.LogType.USER);
                return;
            }
            foreach (SOLRELIO.Configuration.IConfigurationElement _DataGridRowDefinition in bodyDefinition.Children)
            {
                SOLRELIO.Common.ControlDefinition rowDefinition = (SOLRELIO.Common.ControlDefinition)_DataGridRowDefinition;
                if (rowDefinition == null)
                {
                    Logger.Error(string.Format("Table:: BuildLayout : Failed to get Control definition from table body {0} children. Control Definition is Null", bodyDefinition.Name), SOLRELIO.Util.LogType.USER);
                }
                else if (rowDefinition is TableRowDefinition)
                {
                    AddRow(rowDefinition as TableRowDefinition);
                }

            }
        }
        /// <summary>
        /// Adds one template column for each ControlDefinition child of the column definition. Each
        /// such column is bound to the same row index columnIndex, and the control created from
        /// that child becomes its header unless NoTitle is set.
        /// </summary>
        private void AddColumn(TableColumnDefinition tableColumnDefinition, int columnIndex)
        {
            foreach (SOLRELIO.Configuration.IConfigurationElement child in tableColumnDefinition.Children)
            {
                SOLRELIO.Common.ControlDefinition childDefinition = (SOLRELIO.Common.ControlDefinition)child;
                if (childDefinition != null)
                {
                    // A fresh template column is made for each child, so two children under one
                    // column definition give two columns that both show [columnIndex].
                    DataGridTemplateColumn dataGridColumn = GetDataGridTemplateColumn(columnIndex);
                    if (dataGridColumn == null)
                    {
                        Logger.Error(string.Format("Table:: AddColumn : Failed to get DataGrid Template column from ColumnIndex {0}. Column Template is Null", columnIndex), SOLRELIO.Util.LogType.USER);
                        return;
                    }
                    // A missing Device, ControlFactory or Controller makes the method return at
                    // the first child, so this definition adds no column.
                    if (this.Device == null || this.Device.ControlFactory == null || Controller == null)
                    {
                        Logger.Error(string.Format("Table:: AddColumn : Failed to Add Column for Column template {0}. Device or Controller is Null", dataGridColumn), SOLRELIO.Util.LogType.USER);
                        return;
                    }
                    SOLRELIO.UI.IControl control = this.Device.ControlFactory.CreateControl(Controller, childDefinition);
                    if (control != null)
                    {
                        if (!tableColumnDefinition.NoTitle)
                        {
                            dataGridColumn.Header = control;
                        }

                        // A "star" width type with a set width makes a proportional column, so
                        // Width 2 takes twice the share of a Width 1 star column. A width of -1
                        // means unset.
                        if (tableColumnDefinition.WidthType == "star" && tableColumnDefinition.Width != -1)
                        {
                            dataGridColumn.Width = new DataGridLength((double)tableColumnDefinition.Width, DataGridLengthUnitType.Star);
                        }
                        else
                        {
                            // In every other case the width is a fixed DataGridLength, and an
                            // unset width (-1) becomes 150.
                            dataGridColumn.Width = (tableColumnDefinition.Width != -1) ? tableColumnDefinition.Width : dataGridColumn.Width = 150;
                        }
                        dataGridColumn.IsReadOnly = true;
                        if (!string.IsNullOrEmpty(tableColumnDefinition.Style))
                        {
                            // Style names a resource key looked up with FindResource, which throws
                            // if the key cannot be found; a resource that is found but is not a
                            // Style gives null.
                            dataGridColumn.CellStyle = FindResource(tableColumnDefinition.Style) as Style;
                        }

                        // A column is added only when the factory returned a header control;
                        // otherwise this child contributes no column.
                        Columns.Add(dataGridColumn);
                    }
                }
            }
        }

        /// <summary>
        /// Flattens every control under every cell definition of the row into one list in document
        /// order, so a row of two cells with one control each gives [e0, e1], shown by the columns
        /// bound to [0] and [1]. Factory results that are null or are not UIElements are skipped,
        /// which moves later elements one position to the left.
        /// </summary>
        private void AddRow(TableRowDefinition dataGridRowDefinition)
        {

            ObservableCollection<UIElement> row = new ObservableCollection<UIElement>();
            foreach (SOLRELIO.Configuration.IConfigurationElement cell in dataGridRowDefinition.Children)
            {
                // This is a direct cast, so a row child that is not a TableColumnDefinition throws
                // InvalidCastException instead of reaching the null branch.
                TableColumnDefinition dataGridCellDefinition = (TableColumnDefinition)cell;
                if (dataGridCellDefinition == null)
                {
                    Logger.Error(string.Format("Table:: AddRow : Failed to get table Column definition from datagrid row definition {0} children. Table Column definition is Null", dataGridRowDefinition.Name), SOLRELIO.Util.LogType.USER);
                    continue;
                }
                foreach (SOLRELIO.Configuration.IConfigurationElement control in dataGridCellDefinition.Children)
                {
                    SOLRELIO.Common.ControlDefinition controlDefinition = (SOLRELIO.Common.ControlDefinition)control;
                    if (controlDefinition == null)
                    {
                        Logger.Error(string.Format("Table:: AddRow : Failed to get Control definition from table column definition {0} children. Control definition is Null", dataGridCellDefinition.Name), SOLRELIO.Util.LogType.USER);
                        continue;
                    }
                    // Unlike AddColumn, this path does not check Device, ControlFactory or
                    // Controller before calling the factory.
                    UIElement element = this.Device.ControlFactory.CreateControl(Controller, controlDefinition) as UIElement;
                    if (element != null)
                    {
                        row.Add(element);

                    }

                }
            }
            // A row with no created elements is not added, so it never appears as an empty grid
            // row.
            if (row != null && row.Count > 0)
            {
                CustomRows.Add(row);
            }
        }

        public void AddControl(SOLRELIO.Common.ControlDefinition controlDefinition)
        {

        }
        public void RemoveControl(string name)
        {

        }



        public void Close()
        {

        }

        /// <summary>
        /// Searches the rows in order for the given element, compared with Equals, and collapses
        /// the first match. The search stops at that first match. The element stays in its row, so
        /// the positions and column bindings of the other elements do not change.
        /// </summary>
        public void RefreshLayout(UIElement uiElement)
        {

            if (CustomRows != null)
            {
                foreach (var customRow in CustomRows)
                {
                    UIElement uiControl = customRow.Where(UI => UI.Equals(uiElement)).FirstOrDefault();
                    if (uiControl != null)
                    {
                        // On the UI thread Visibility is set directly; otherwise it is set
                        // synchronously through Dispatcher.Invoke before the loop ends.
                        if (Dispatcher.CheckAccess())
                        {
                            uiControl.Visibility = Visibility.Collapsed;
                            break;
                        }

                        Dispatcher.Invoke(new Action(() =>
                        {
                            uiControl.Visibility = Visibility.Collapsed;
                        }));
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Builds a read-only template column whose cell is a ContentControl bound one-way to the
        /// indexer path "[columnIndex]" of the row item. For index 2 the path is "[2]", which shows
        /// the third element of that row's collection, centred vertically.
        /// </summary>
        private DataGridTemplateColumn GetDataGridTemplateColumn(int columnIndex)
        {


            DataGridTemplateColumn dataGridColumn = new DataGridTemplateColumn();

            // The brackets make the binding path an indexer into the row collection rather than a
            // property name.
            string dataBinding = "[" + columnIndex + "]";
            Binding _binding = new Binding(dataBinding);
            _binding.Mode = BindingMode.OneWay;

            FrameworkElementFactory listItemFactory = new FrameworkElementFactory(typeof(ContentControl));
            listItemFactory.SetBinding(ContentControl.ContentProperty, _binding);

            listItemFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center);
            listItemFactory.SetValue(Control.VerticalContentAlignmentProperty, System.Windows.VerticalAlignment.Center);
            DataTemplate cellTemplate = new DataTemplate();
            cellTemplate.VisualTree = listItemFactory;
            dataGridColumn.SetValue(DataGridColumn.IsReadOnlyProperty, true);
            dataGridColumn.CellTemplate = cellTemplate;
            return dataGridColumn;
        }

        public void Dispose()
        {
            // Follows the standard dispose pattern: it runs the releasing path and then tells the
            // garbage collector that no finalization is needed.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releasing only drops the Device reference; the created cell controls, columns and
        /// CustomRows are left as they are.
        /// </summary>
        public virtual void Dispose(bool disposable)
        {
            if (disposable)
            {
                if (this.Device != null)
                {
                    this.Device = null;
                }
            }
        }
        /// <summary>
        /// On Local Culture changed event
        /// </summary>
        public void OnCultureChanged(string culture)
        {
        }



        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            //Refreshing font
            this.FontFamily = new FontFamily("Times New Roman");

        }
    }
}
