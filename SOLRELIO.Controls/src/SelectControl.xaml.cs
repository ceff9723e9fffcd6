/*
 * Shows an enumeration data item as a WPF combo box, with a label, a status image and three grid
 * layouts. Initialize needs a Definition, DataItem, Device and Controller. It fills the combo with
 * the item's visible entries, installs a style selector, sets the tooltip, width and layout, and
 * subscribes to the item's property changes and to language changes. A user selection flows back
 * into the data item as a user value and sets the item's IsHot flag and IOStatus. Item containers
 * are then recoloured white or yellow against the device value, a controller refresh may be
 * started, and this control's own SelectionChanged event is raised. Data-item changes arriving on
 * other threads are marshalled to the dispatcher, and Dispose detaches the handlers.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using SOLRELIO.Client;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using SOLRELIO.Device;
using SOLRELIO.Localization;
using SOLRELIO.Util;

namespace SOLRELIO.Controls
{
    public partial class SelectControl : DataControl
    {
        /// <summary>
        /// Backing delegate for the SelectionChanged event below, raised at the end of
        /// OnComboSelectionChanged; null while nobody is subscribed.
        /// </summary>
        private SelectionChangedDelegate _SelectionChanged;
        /// <summary>
        /// Declared with new, so it hides the inherited event: code that subscribes through a
        /// DataControl reference reaches the base event, not this one.
        /// </summary>
        public new event SelectionChangedDelegate SelectionChanged
        {
            add
            {
                // The add loop reads a snapshot, builds the combined delegate and swaps it in only
                // if the field still holds that snapshot. If another thread changed the field in
                // between, CompareExchange returns the newer value and the loop retries with it,
                // so no concurrent subscription is lost.
                SelectionChangedDelegate oldHandler, testHandler;
                testHandler = _SelectionChanged;
                do
                {
                    oldHandler = testHandler;
                    SelectionChangedDelegate newHandler = oldHandler + value;
                    testHandler = Interlocked.CompareExchange(ref _SelectionChanged, newHandler, oldHandler);
                }
                while (testHandler != oldHandler);
            }
            remove
            {
                // Mirror of add. Subtracting a handler that is not in the list leaves it
                // unchanged, and removing the last handler stores null.
                SelectionChangedDelegate oldHandler, testHandler;
                testHandler = _SelectionChanged;
                do
                {
                    oldHandler = testHandler;
                    SelectionChangedDelegate newHandler = oldHandler - value;
                    testHandler = Interlocked.CompareExchange(ref _SelectionChanged, newHandler, oldHandler);
                }
                while (testHandler != oldHandler);
            }
        }

        /// <summary>
        /// Returns the combo's current selection, or null when nothing is selected.
        /// </summary>
        public object SelectedItem
        {
            get
            {
                return Combo.SelectedItem as object;
            }
        }

        /// <summary>
        /// Replaced by a new instance on every SetStyleSelector call.
        /// </summary>
        private ComboBoxItemStyleSelector _TempStyleSelector = new ComboBoxItemStyleSelector();
        public SelectControl()
        {
            this.InitializeComponent();
            // Plain is only the starting layout; Initialize may switch it to Wave or Line through
            // SetDefinitionType.
            this.ControlType = ControlStyle.Plain;
        }

        public override void OnCultureChanged(string culture)
        {
            base.OnCultureChanged(culture);
            // Labels are rebuilt after the base class has handled the new culture.
            ApplyLabels();
        }

        /// <summary>
        /// Enabled is backed by the grid around the combo. The setter uses the synchronous
        /// Dispatcher.Invoke off the UI thread, so a background caller blocks until the UI thread
        /// has applied the value.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return ComboGrid.IsEnabled;
            }
            set
            {
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(delegate
                    {
                        ComboGrid.IsEnabled = value;
                    });
                }
                else
                {
                    ComboGrid.IsEnabled = value;
                }
            }
        }

        /// <summary>
        /// A new selector is built on each call rather than updating the old one, so it holds the
        /// current DataItem reference and the ItemContainerStyleSelector property gets a new value.
        /// If DataItem is not an EnumDataItem, the selector's DataItem is null.
        /// </summary>
        protected void SetStyleSelector()
        {
            _TempStyleSelector = new ComboBoxItemStyleSelector();
            _TempStyleSelector.DataItem = DataItem as EnumDataItem;
            _TempStyleSelector.Combo = this.Combo;
            this.Combo.ItemContainerStyleSelector = _TempStyleSelector;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // A rename of the control is copied into its definition so both keep the same name.
            if (e.Property.Name == "Name")
            {
                if (Definition != null)
                    Definition.Name = e.NewValue as string;
            }
            if (e.NewValue != null)
            {
                if (e.Property.Name == "ControlType")
                {
                    // Enum values are compared by their names. Each as-cast leaves Definition null
                    // when the current definition is not of the matching type, for example setting
                    // Wave while Definition is not a WaveSelectDefinition.
                    if (e.NewValue.ToString() == ControlStyle.Plain.ToString())
                    {
                        Definition = Definition as SelectDefinition;
                    }
                    if (e.NewValue.ToString() == ControlStyle.Wave.ToString())
                    {
                        Definition = Definition as WaveSelectDefinition;
                    }
                    if (e.NewValue.ToString() == ControlStyle.Line.ToString())
                    {
                        Definition = Definition as LineSelectDefinition;
                    }
                }
            }
        }

        protected override void ApplyControlState()
        {
            // Maps the current ControlType to one of the three grid layouts. TextUnit and any
            // other value leave the layout as it is.
            switch (ControlType)
            {
                case ControlStyle.Wave:
                    SetWaveStyle();
                    break;
                case ControlStyle.Line:
                    SetLineStyle();
                    break;
                case ControlStyle.Plain:
                    SetPlainStyle();
                    break;
                case ControlStyle.TextUnit:
                default: break;
            }
        }

        /// <summary>
        /// Besides the width, this also collapses the status image. Off the UI thread the method
        /// re-enters itself through the synchronous Dispatcher.Invoke, so the body always runs on
        /// the dispatcher thread; the methods below use the same pattern.
        /// </summary>
        public void SetWidth(int width)
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.Combo.Width = width;
                this.StatusImage.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.Dispatcher.Invoke(delegate
                {
                    SetWidth(width);
                });
            }
        }

        public void StatusIconVisibility(Visibility visibility)
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.StatusImage.Visibility = visibility;
            }
            else
            {
                this.Dispatcher.Invoke(delegate
                {
                    StatusIconVisibility(visibility);
                });
            }
        }

        public void Combotext(string text)
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.Combo.Text = text;
            }
            else
            {
                this.Dispatcher.Invoke(delegate
                {
                    Combotext(text);
                });
            }
        }

        /// <summary>
        /// The argument is written straight to IsReadOnly, so passing true makes the combo text
        /// read-only.
        /// </summary>
        public void SetEditable(bool IsEditable)
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.Combo.IsReadOnly = IsEditable;
            }
            else
            {
                this.Dispatcher.Invoke(delegate
                {
                    SetEditable(IsEditable);
                });
            }
        }

        /// <summary>
        /// Order matters here. Without a Definition the control stays unwired, and without
        /// DataItem, Device, its ControlFactory or Controller, only the enabled state is applied.
        /// The status starts as Pending until a selection or a matching device value moves it on.
        /// The selector is installed before ShowEnumItems sets the items source.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            if (Definition == null)
            {
                _Log.Error(string.Format("SelectControl:: Initialize : Failed to initialize for Definition {0}. Definition is Null", Definition));
                return;
            }
            Enabled = Definition.Enabled;
            Combo.IsEnabled = Definition.Enabled;
            if (DataItem == null || Device == null || Device.ControlFactory == null || Controller == null)
            {
                _Log.Error(string.Format("SelectControl:: Initialize : Failed to initialize for Definition {0}. DataItem or Device or Controller is Null", Definition));
                return;
            }
            if (DataItem != null)
                DataItem.Status = IOStatus.Pending;
            SetStyleSelector();
            ShowEnumItems();
            SetTooltip();
            // From here on, data-item changes reach ProcessPropertyChanged; Dispose removes this
            // subscription.
            this.DataItem.PropertyChanged += DataItemPropertyChanged;
            SetMargin(this.Definition);
            SetDefinitionType();
            // Returning here keeps the subscriptions above but skips the width, the DataContext,
            // tab stop and the language-change hookup.
            if (this.DataItem.Definition == null)
            {
                Logger.Error("SelectControl :: Initialize : DataItem.Definition is Null");
                return;
            }
            // A width of -1 means no explicit width. For example, a definition with Width -1 and a
            // non-empty Unit gets 135, and one without a Unit gets 235.
            if (this.Definition.Width != -1)
            {
                this.Combo.Width = this.Definition.Width;
            }
            else
            {
                this.Combo.Width = !string.IsNullOrEmpty(this.DataItem.Definition.Unit) ? 135 : 235;
            }
            // Bindings in the control's markup then resolve against this control's own properties.
            this.DataContext = this;
            this.Combo.IsTabStop = true;
            // Labels are rebuilt on every language change of the device resource provider; Dispose
            // removes this handler.
            if (Device != null && Device.ResourceProvider != null)
                Device.ResourceProvider.LanguageChanged += new LanguageChangedDelegate(OnLanguageChanged);
        }

        private void OnLanguageChanged(string culture)
        {
            ApplyLabels();
        }

        /// <summary>
        /// Tooltip text is taken from the control definition's Description first, then from the
        /// device variable definition's Description, each localised through the controller's
        /// resource provider. With neither, a collapsed ToolTip is assigned so that no tooltip
        /// appears.
        /// </summary>
        private void SetTooltip()
        {
            if (this.Device == null)
            {
                _Log.Error(string.Format("SelectControl :: SetTooltip : Failed to set tooltip for definition {0}. Device is Null", Definition));
                return;
            }
            SOLRELIO.Common.VariableDefinition variableDefinition = this.Device.GetVariableDefinition(Definition.Name);
            if (!string.IsNullOrEmpty(Definition.Description))
            {
                this.Combo.ToolTip = Controller.ResourceProvider.GetString(Definition.Description);
                return;
            }
            if (variableDefinition != null && !string.IsNullOrEmpty(variableDefinition.Description))
            {
                this.Combo.ToolTip = Controller.ResourceProvider.GetString(variableDefinition.Description);
                return;
            }
            ToolTip temp = new ToolTip();
            temp.Visibility = Visibility.Collapsed;
            this.Combo.ToolTip = temp;
        }

        /// <summary>
        /// Wave and Line are tested before SelectDefinition and the first match wins, so the
        /// specific layout is chosen for a definition that matches more than one test. A definition
        /// matching none leaves ControlType unchanged.
        /// </summary>
        private void SetDefinitionType()
        {
            if (Definition is WaveSelectDefinition)
            {
                ControlType = ControlStyle.Wave;
                return;
            }
            if (Definition is LineSelectDefinition)
            {
                ControlType = ControlStyle.Line;
                return;
            }
            if (Definition is SelectDefinition)
            {
                ControlType = ControlStyle.Plain;
            }
        }

        /// <summary>
        /// Builds the label as an optional localised prefix plus delimiter, followed by the
        /// localised label. For example, PrefixLabel "P" with Delimiter ": " and Label "L" gives
        /// the text for "P", then ": ", then the text for "L", all from the device's resource
        /// provider.
        /// </summary>
        protected override void ApplyLabels()
        {
            if (Definition == null || Device == null || DataItem == null)
            {
                _Log.Error("SelectControl:: ApplyLabels : Failed to apply label. Definition or Device or DataItem is Null");
                return;
            }
            if (this.Device == null)
            {
                _Log.Error(string.Format("SelectControl :: ApplyLabels : Failed to apply label for definition {0}. Device is Null", Definition));
                return;
            }

            string label = string.Empty;
            SOLRELIO.Common.VariableDefinition variableDefinition = this.Device.GetVariableDefinition(Definition.Name);
            if (Definition != null)
            {
                // The control definition's own Label wins; an empty one falls back to the data
                // item definition's Label.
                label = !string.IsNullOrEmpty(Definition.Label) ? Definition.Label : this.DataItem.Definition.Label;
            }
            else if (variableDefinition != null && !string.IsNullOrEmpty(variableDefinition.Label))
            {
                label = variableDefinition.Label;
            }
            string prefix = string.Empty;
            // Without a resource provider no label is set at all, not even the untranslated key.
            if (Device.ResourceProvider == null)
            {
                _Log.Error(string.Format("SelectControl :: ApplyLabels : Failed to apply label for definition {0}. Device ResourceProvider is Null", Definition));
                return;

            }
            if (!string.IsNullOrEmpty(Definition.PrefixLabel))
            {
                prefix += this.Device.ResourceProvider.GetString(Definition.PrefixLabel);
                prefix += Definition.Delimiter;
            }

            prefix += Device.ResourceProvider.GetString(label);
            SetLabelText(prefix);
        }

        public void SetStatusVisibility(Visibility visibility)
        {
            if (this.Dispatcher.CheckAccess())
            {
                StatusImage.Visibility = visibility;
            }
            else
            {
                this.Dispatcher.Invoke(delegate
                {
                    SetStatusVisibility(visibility);
                });
            }
        }

        public override void Close()
        {
            base.Close();
        }

        /// <summary>
        /// Wave layout: the label is 180 wide in row 0 and spans columns 1–2, while the status
        /// image and the combo sit in row 2 in columns 0 and 1.
        /// </summary>
        private void SetWaveStyle()
        {
            Label.Width = 180;
            Label.Margin = new Thickness(4, 0, 0, 0);
            Grid.SetColumn(this.Label, 1);
            Grid.SetRow(this.Label, 0);
            Grid.SetColumnSpan(this.Label, 2);
            if (this.StatusImage.Visibility == Visibility.Visible)
            {
                Grid.SetColumn(this.StatusImage, 0);
                Grid.SetRow(this.StatusImage, 2);
            }
            else
            {
                Grid.SetColumn(this.StatusImage, 0);
                Grid.SetRow(this.StatusImage, 2);
            }
            Grid.SetColumn(this.Combo, 1);
            Grid.SetRow(this.Combo, 2);
        }

        /// <summary>
        /// Line layout: label, status image and combo side by side in row 0, columns 0, 1 and 2.
        /// </summary>
        private void SetLineStyle()
        {
            Grid.SetColumn(this.Label, 0);
            Grid.SetRow(this.Label, 0);
            Grid.SetColumn(this.StatusImage, 1);
            Grid.SetRow(this.StatusImage, 0);
            Grid.SetColumn(this.Combo, 2);
            Grid.SetRow(this.Combo, 0);
        }

        /// <summary>
        /// Plain layout: the label is hidden, the status image takes column 0 with no margin, and
        /// the combo starts at column 1 and spans three columns.
        /// </summary>
        private void SetPlainStyle()
        {
            this.Label.Visibility = Visibility.Collapsed;
            this.StatusImage.Margin = new Thickness(0, 0, 0, 0);
            Grid.SetColumn(this.Combo, 1);
            Grid.SetRow(this.Combo, 0);
            Grid.SetColumn(this.StatusImage, 0);
            Grid.SetRow(this.StatusImage, 0);
            Grid.SetColumnSpan(this.Combo, 3);
            Grid.SetRow(this.Combo, 0);
        }
        /// <summary>
        /// Always goes through the synchronous Dispatcher.Invoke, even on the UI thread. It clears
        /// and rebuilds the item's enumeration, then sets the first entry's value as a manual value
        /// with the flag false, so the enumeration needs at least one entry after the refresh.
        /// </summary>
        public void RefereshEnumItems()
        {
            this.Dispatcher.Invoke(() =>
            {
                var enumItem = this.DataItem as EnumDataItem;
                if (enumItem != null)
                {
                    enumItem.RemoveAllEnumItems();
                    enumItem.RefreshEnumItems();
                    enumItem.SetManualValue(enumItem.Enumeration[0].Value, false);
                }
            });
        }

        /// <summary>
        /// Colours each generated item container: white when the entry matches the device value, or
        /// the user value when no device value exists, and yellow otherwise. Items whose container
        /// has not been generated yet are skipped. With both values null, colours stay unchanged.
        /// Any exception, such as an item that is not an EnumItem in the foreach cast, is logged
        /// and ends the pass.
        /// </summary>
        protected void UpdateComboItems()
        {
            try
            {
                if (Combo != null && Combo.Items != null)
                {
                    foreach (EnumItem item in Combo.Items)
                    {
                        if (item != null)
                        {
                            string content = item.Name;
                            ComboBoxItem comboBoxItem = Combo.ItemContainerGenerator.ContainerFromItem(item) as ComboBoxItem;
                            if (comboBoxItem != null)
                            {
                                if (this.DataItem.DeviceValue != null)
                                {
                                    // Boolean path: used when the data type is "bool" or the
                                    // device value reads true or false. The device value "1" or
                                    // "true" becomes "true" and 1, anything else "false" and 0,
                                    // and an entry matches on either form. For example, device
                                    // value "True" makes entries with value "true" or "1" white
                                    // and "0" yellow.
                                    if (this.DataItem.Definition.DataType.ToLower() == "bool"
                                        || this.DataItem.DeviceValue.ToString().ToLower() == "true"
                                        || this.DataItem.DeviceValue.ToString().ToLower() == "false")
                                    {
                                        string value = "false";
                                        short val = 0;
                                        if (this.DataItem.DeviceValue.ToString().ToLower() == "1" || this.DataItem.DeviceValue.ToString().ToLower() == "true")
                                        {
                                            value = "true";
                                            val = 1;
                                        }
                                        if (item.Value.ToString().ToLower() == value.ToLower() || item.Value.ToString().ToLower() == val.ToString().ToLower())
                                        {
                                            comboBoxItem.Background = new SolidColorBrush(Colors.White);
                                            // A missing Device or variable definition returns from
                                            // the whole method, so the remaining entries keep
                                            // their old colours.
                                            if (Device == null)
                                            {
                                                _Log.Error(string.Format("SelectControl :: UpdateComboItems : Updating combo items failed for definition {0}. Device is Null", Definition));
                                                return;
                                            }
                                            var variableDefinition = this.Device.GetVariableDefinition(DataItem.Name);
                                            if (variableDefinition == null)
                                            {
                                                _Log.Error(string.Format("SelectControl:: UpdateComboItems : Updating combo items failed for definition {0}. Failed to get variable definition for {1}", this.Definition, DataItem.Name));
                                                return;
                                            }
                                            // Only in the boolean path does a matching entry on
                                            // dynamic storage, with a dynamic definition, mark the
                                            // item Synchronized.
                                            if (variableDefinition.StorageType == "Dynamic" && this.Definition.IsDynamic)
                                            {
                                                this.DataItem.Status = IOStatus.Synchronized;
                                            }
                                        }
                                        else
                                        {
                                            comboBoxItem.Background = new SolidColorBrush(Colors.Yellow);
                                        }
                                    }
                                    else if (item.Value.ToString() == this.DataItem.DeviceValue.ToString())
                                    {
                                        comboBoxItem.Background = new SolidColorBrush(Colors.White);
                                    }
                                    else
                                    {
                                        comboBoxItem.Background = new SolidColorBrush(Colors.Yellow);
                                    }
                                }
                                else if (this.DataItem.DeviceValue == null && this.DataItem.UserValue != null)
                                {
                                    if (item.Value.ToString() == this.DataItem.UserValue.ToString())
                                    {
                                        comboBoxItem.Background = new SolidColorBrush(Colors.White);
                                    }
                                    else
                                    {
                                        comboBoxItem.Background = new SolidColorBrush(Colors.Yellow);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _Log.Exception("SelectControl :: UpdateComboItems : Failed to Update ComboBox", e);
            }
        }

        /// <summary>
        /// Used for editable combos when the drop-down opens. IsHot is set when the trimmed typed
        /// text differs from the trimmed device value. For example, device value "5" with typed
        /// text " 5 " stays not hot. The typed text is then stored into the enumeration item, the
        /// list is rebuilt, and the captured text is written back into the combo.
        /// </summary>
        private void UpdateComboItemSource()
        {
            if (this.DataItem == null || this.DataItem.DeviceValue == null)
            {
                _Log.Error("SelectControl:: UpdateComboItemSource : Failed to Update Combo box items.DataItem is Null");
                return;
            }
            string segment = this.Combo.Text;
            if (this.DataItem.DeviceValue.ToString().Trim() == this.Combo.Text.Trim())
                this.DataItem.IsHot = false;
            else
                this.DataItem.IsHot = true;
            this.Combo.ForceCursor = true;
            var enumItem = this.DataItem as EnumDataItem;
            if (enumItem != null)
            {
                enumItem.SetDataItemValue(segment);
                ShowEnumItems();
                Combo.Text = segment;
                Combo.ForceCursor = true;
            }
        }

        /// <summary>
        /// The combo lists the data item's visible enumeration entries.
        /// </summary>
        private void ShowEnumItems()
        {
            // ToList takes a snapshot, so later changes to the enumeration appear only when this
            // runs again, as it does on an "Enumeration" change.
            var enumItem = this.DataItem as EnumDataItem;
            if (enumItem != null && enumItem.Enumeration != null)
                Combo.ItemsSource = enumItem.Enumeration.Where(EI => EI.EnumItemDefinition.Visible).ToList();
        }

        /// <summary>
        /// Setting SelectedItem changes the combo's selection, which WPF reports through
        /// Combo.SelectionChanged, the event OnComboSelectionChanged is detached from in Dispose.
        /// </summary>
        public void SetCurrentEnumItem(EnumItem enumItem)
        {
            if (this.Dispatcher.CheckAccess())
            {
                Combo.SelectedItem = enumItem as object;
            }
            else
            {
                this.Dispatcher.Invoke(delegate
                {
                    SetCurrentEnumItem(enumItem);
                });
            }
        }

        /// <summary>
        /// Removes the language-changed handler, so the resource provider does not keep this
        /// control alive.
        /// </summary>
        protected override void Dispose(bool disposable)
        {
            // Besides the data-item and language handlers, this detaches the three combo handlers
            // before the base class disposes.
            if (disposable)
            {
                if (this.DataItem != null)
                    this.DataItem.PropertyChanged -= DataItemPropertyChanged;
                Combo.DropDownOpened -= OnComboDropDownOpened;
                Combo.DataContextChanged -= OnComboDataContextChanged;
                Combo.SelectionChanged -= OnComboSelectionChanged;
                if (Device != null && Device.ResourceProvider != null)
                    Device.ResourceProvider.LanguageChanged -= new LanguageChangedDelegate(OnLanguageChanged);
            }
            base.Dispose(disposable);
        }

        /// <summary>
        /// The sender must be an EnumDataItem; otherwise the change is logged and ignored. Any
        /// property change first fills an empty selection with the first entry when the definition
        /// is marked default. That clears IsHot, and the new index itself raises a selection
        /// change.
        /// </summary>
        private void ProcessPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DataItem dataItem = sender as DataItem;
            EnumDataItem d = sender as EnumDataItem;
            if (dataItem == null || Definition == null || d == null)
            {
                _Log.Error("SelectControl:: ProcessPropertyChanged : Failed to typecast as sender as dataItem or EnumDataItem. DataItem or EnumDataItem is Null");
                return;
            }

            if (Combo != null)
            {
                if (Combo.SelectedIndex < 0)
                {
                    if (Definition.IsDefault)
                    {
                        Combo.SelectedIndex = 0;
                        dataItem.IsHot = false;
                    }
                }
            }

            switch (e.PropertyName)
            {
                // Enumeration rebuilds the list before both cases reselect the item's current
                // entry under a fresh selector. Any other property name only installs a fresh
                // selector, whose style choice reads DataItem.IsHot.
                case "Enumeration":
                case "Value":
                    if (e.PropertyName == "Enumeration")
                        ShowEnumItems();
                    SetStyleSelector();
                    this.SetCurrentEnumItem(d.CurrentEnumDataValue);
                    break;
                case "Visible":
                    Visible = dataItem.Visible;
                    break;
                case "Enabled":
                    Enabled = dataItem.Enabled;
                    break;
                default:
                    SetStyleSelector();
                    break;
            }
        }

        /// <summary>
        /// Off the UI thread the change is handled through the synchronous Dispatcher.Invoke, so
        /// the thread raising PropertyChanged waits until the combo has been updated.
        /// </summary>
        protected override void DataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.Dispatcher.CheckAccess())
            {
                ProcessPropertyChanged(sender, e);
            }
            else
            {
                this.Dispatcher.Invoke(new PropertyChangedEventHandler(ProcessPropertyChanged), new object[] { sender, e });
            }
        }

        /// <summary>
        /// Reacts to a new combo selection. A null selection, such as after the list is cleared, is
        /// logged and ignored. The picked entry becomes the item's user value, and the status,
        /// container colours, optional refresh and this control's own event follow in that order.
        /// </summary>
        private void OnComboSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            if (comboBox == null || comboBox.SelectedItem == null || this.DataItem == null)
            {
                _Log.Error("SelectControl:: OnComboSelectionChanged : Failed to typecast as sender as ComboBox. ComboBox is Null");
                return;
            }
            var currentItem = ((ComboBox)sender).SelectedItem as EnumItem;
            if (currentItem != null)
            {
                // DataItem must be an EnumDataItem here, because this direct cast throws
                // otherwise. The user value is pushed only when the selection differs from the
                // item's current entry, so reselecting that entry from SetCurrentEnumItem does not
                // write it back.
                EnumItem enumDataItem1 = ((EnumDataItem)this.DataItem).GetCurrentDataItem();
                if (currentItem != null && currentItem != enumDataItem1)
                {
                    this.DataItem.SetUserValue(currentItem);
                }

                if (currentItem != null && this.DataItem.DeviceValue != null)
                {
                    // Choosing the entry that equals the device value clears IsHot. For example,
                    // device value "2" with the entry "2" picked while hot leaves the item not
                    // hot, and so Updated below.
                    if ((this.DataItem.DeviceValue.ToString()).Equals(currentItem.Value.ToString()) && this.DataItem.IsHot)
                    {
                        this.DataItem.IsHot = false;
                    }
                }
            }
            if (Device == null)
            {
                _Log.Error(string.Format("SelectControl :: OnComboSelectionChanged : OnComboSelectionChanged event failed for definition {0}. Device is Null", Definition));
                return;
            }
            var variableDefinition = this.Device.GetVariableDefinition(DataItem.Name);
            if (variableDefinition == null)
            {
                _Log.Error(string.Format("SelectControl:: OnComboSelectionChanged : OnComboSelectionChanged event failed for definition {0}. Failed to get variable definition for {1}", this.Definition, DataItem.Name));
                return;
            }
            // Dynamic storage with a dynamic definition counts as already synchronised. Otherwise
            // the status is Dirty while the selection differs from the device and Updated once it
            // matches.
            if (variableDefinition.StorageType == "Dynamic" && this.Definition.IsDynamic)
            {
                this.DataItem.Status = IOStatus.Synchronized;
                this.DataItem.IsDynamicData = true;
            }
            else
            {
                if (this.DataItem.IsHot)
                {
                    this.DataItem.Status = IOStatus.Dirty;
                }
                else
                {
                    this.DataItem.Status = IOStatus.Updated;
                }
            }
            UpdateComboItems();
            // With AutoWrite the controller refresh is started and not awaited, so the selection
            // event below is raised without waiting for it.
            if (Controller != null && Definition != null && Definition.AutoWrite && this.DataItem != null)
            {
                Controller.RefreshAsync();
            }
            if (_SelectionChanged != null)
            { _SelectionChanged(sender, e); }
        }

        /// <summary>
        /// Recolours the containers whenever the combo's data context changes.
        /// </summary>
        private void OnComboDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateComboItems();
        }

        /// <summary>
        /// When the item is neither hot nor device-backed, its current Value is copied into
        /// DeviceValue, so the colouring treats it as the device state. A fresh selector is
        /// installed in that case. Editable definitions then commit the typed text through
        /// UpdateComboItemSource.
        /// </summary>
        private void OnComboDropDownOpened(object sender, EventArgs e)
        {
            if (DataItem != null)
            {
                if (!DataItem.IsHot && !DataItem.IsDeviceItem)
                {
                    this.DataItem.DeviceValue = DataItem.Value;
                    SetStyleSelector();
                }
                UpdateComboItems();
                if (this.DataItem.Definition.IsEditable)
                {
                    UpdateComboItemSource();
                }
            }
        }
    }
}
