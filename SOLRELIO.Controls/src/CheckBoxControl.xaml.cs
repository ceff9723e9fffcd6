/*
 * Shows a WPF check box with a text label for one device data item, keeps the box in step with the
 * item's value, and turns user toggles into device writes or pending-change marks. Initialize must
 * run once Device, Controller and Definition are set. It fetches the data item, fills in the
 * label, tooltip, size and visibility, then subscribes to item and language changes. A click on
 * the box or its label raises Checked or Unchecked, which leads into OnDataChanged. Changes to the
 * item arrive through PropertyChanged and are queued to the UI thread for ProcessPropertyChanged.
 * The public setters marshal to the UI thread through the Dispatcher, and Dispose removes every
 * handler that the constructor and Initialize attached.
 */
namespace SOLRELIO.Controls
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    using SOLRELIO.Client;
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;
    using SOLRELIO.Core;
    using SOLRELIO.Data;
    using SOLRELIO.Delegates;
    using SOLRELIO.Device;
    using SOLRELIO.Localization;

    using ToolTip = System.Windows.Controls.ToolTip;
    using UserControl = System.Windows.Controls.UserControl;

    /// <summary>
    /// Class CheckBox
    /// </summary>
    public partial class CheckBox : DataControl
    {
        #region Private Fields

        /// <summary>
        /// Gets or sets the Source
        /// </summary>
        /// <value>The source.</value>
        private System.Windows.Media.ImageSource _Source;
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether if the control is enabled
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise <c>false</c> .</value>
        public override bool Enabled
        {
            get
            {
                // Reads the enabled state from the grid that wraps the box and label, not from the
                // box alone, so a box disabled on its own still reports the grid's state.
                return this.CheckBoxGrid.IsEnabled;
            }

            set
            {
                // Writes to a WPF element must happen on its dispatcher thread; a caller on
                // another thread goes through a synchronous Invoke, and the setter returns only
                // after the grid has been updated.
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(
                        new Action(
                            () =>
                            {
                                this.CheckBoxGrid.IsEnabled = value;
                            }));
                }
                else
                {
                    this.CheckBoxGrid.IsEnabled = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Source
        /// </summary>
        /// <value>The source.</value>
        public System.Windows.Media.ImageSource Source
        {
            get
            {
                return this._Source;
            }

            set
            {
                this._Source = value;
                // Raises the change notification by name so bindings to the status image source
                // refresh; the field alone would not tell the view.
                this.OnPropertyChanged("Source");
            }
        }

        #endregion

        #region Public Methods
        
        /// <summary>
        /// Initializes a new instance of the <see cref="CheckBox"/> class
        /// </summary>
        public CheckBox()
        {
            // InitializeComponent must run first, because it creates CheckBoxText and txtblock,
            // which the following subscriptions need.
            this.InitializeComponent();
            // Both events lead to OnDataChanged, so any change to IsChecked, whether from the user
            // or from code such as CheckBoxChecked or ProcessPropertyChanged, goes down the write
            // or pending-change path.
            CheckBoxText.Checked += this.OnChecked;
            CheckBoxText.Unchecked += this.OnUnChecked;
            // Lets a click on the label toggle the box too, using the preview event so the toggle
            // happens before the text block handles the click itself.
            txtblock.PreviewMouseLeftButtonDown += this.TextblockPreviewMouseLeftButtonDown;
        }

        /// <summary>
        /// preview mouse left button down for text block
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">arguments</param>
        private void TextblockPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks on a disabled box are ignored; otherwise the label would still change the
            // value.
            if (CheckBoxText.IsEnabled)
            {
                if (CheckBoxText.IsChecked == true)
                {
                    CheckBoxText.IsChecked = false;
                }
                else
                {
                    // Both false and the indeterminate null state become true, so for example a
                    // label click on a null box checks it.
                    CheckBoxText.IsChecked = true;
                }
            }
        }
        
        /// <summary>
        /// Sets the checkbox check status
        /// </summary>
        /// <param name="value">Indicate whether checkbox must be checked or not</param>
        public void CheckBoxChecked(bool value)
        {
            // Both Definition and DataItem are written below, so the call does nothing but log
            // unless Initialize has already supplied both.
            if (this.Definition == null || this.DataItem == null)
            {
                _Log.Error("CheckBox:: CheckBoxChecked : Check Box Checked event failed. Definition or DataItem is Null");
                return;
            }

            // Off the UI thread, the else branch invokes this same method on the dispatcher, where
            // CheckAccess is true and this branch runs.
            if (this.Dispatcher.CheckAccess())
            {
                if (value)
                {
                    // IsDefault is set before IsChecked on purpose: changing IsChecked raises
                    // Checked or Unchecked and runs OnDataChanged at once, and with IsDefault true
                    // that handler takes the immediate device-write branch instead of only marking
                    // a pending change.
                    this.Definition.IsDefault = true;
                    CheckBoxText.IsChecked = true;
                }
                else
                {
                    this.Definition.IsDefault = false;
                    CheckBoxText.IsChecked = false;
                }

                // The item is updated only after the box, so during the OnDataChanged run
                // triggered above, DataItem.Value still holds its earlier value unless
                // SetUserValue has changed it.
                this.DataItem.Checked = value;
                this.DataItem.Value = value;
            }
            else
            {
                // Invoke blocks the calling thread until the UI thread has run the call, so the
                // item and box are updated by the time this returns.
                this.Dispatcher.Invoke(
                    new Action(
                        () =>
                            {
                                this.CheckBoxChecked(value);
                            }));
            }
        }

        /// <summary>
        /// To check checkbox status
        /// </summary>
        /// <returns>returns checkbox check status</returns>
        public bool IsChecked()
        {
            // Returns the box state, reading it on the UI thread and marshalling there when
            // needed.
            if (this.Dispatcher.CheckAccess())
            {
                // Assumes the box is never indeterminate: Value on a null bool? throws
                // InvalidOperationException.
                return CheckBoxText.IsChecked.Value;
            }
            else
            {
                // Invoke returns the delegate result as object, so it is unboxed to bool; the
                // nested call runs on the UI thread and takes the branch above.
                return (bool)this.Dispatcher.Invoke(
                                    new Func<bool>(
                                        () =>
                                        {
                                           return this.IsChecked();
                                        }));
            }
        }

        /// <summary>
        /// To set data item checkbox status
        /// </summary>
        /// <param name="value">value of DataItem</param>
        public void SetDataItemChecked(bool value)
        {
            // Value and DeviceValue must already be non-null; an item not yet read from the device
            // is left untouched and only logged.
            if (this.DataItem == null || this.DataItem.Value == null || this.DataItem.DeviceValue == null)
            {
                _Log.Error("CheckBox:: SetDataItemChecked : Failed to set DataItem checked. DataItem is Null");
                return;
            }
            
            if (this.Dispatcher.CheckAccess())
            {
                // Setting IsChecked first runs OnDataChanged if the state changes, and it compares
                // Value with DeviceValue while they still hold their earlier values; the lines
                // after then make box, Checked, Value and DeviceValue all agree.
                CheckBoxText.IsChecked = value;
                this.DataItem.Checked = value;
                this.DataItem.Value = value;
                // Writing the same value to DeviceValue makes the item look as if the device
                // already holds it, so a later comparison of Value against DeviceValue finds no
                // pending change.
                this.DataItem.DeviceValue = value;
            }
            else
            {
                this.Dispatcher.Invoke(
                    new Action(
                        () =>
                            {
                                this.SetDataItemChecked(value);
                            }));
            }
        }

        /// <summary>
        /// To set data item Enabled status
        /// </summary>
        /// <param name="value">value of DataItem</param>
        public void SetDataItemEnabled(bool value)
        {
            // The error text names SetDataItemChecked although this is SetDataItemEnabled; the
            // check guards the write to DataItem.Enabled below.
            if (this.DataItem == null)
            {
                _Log.Error("CheckBox:: SetDataItemChecked : Failed to set DataItem. DataItem is Null");
                return;
            }
            
            if (this.Dispatcher.CheckAccess())
            {
                // Only the inner box is enabled or disabled; the grid that Enabled reads, and the
                // label, are left as they are.
                CheckBoxText.IsEnabled = value;
                this.DataItem.Enabled = value;
            }
            else
            {
                this.Dispatcher.Invoke(
                    new Action(
                        () =>
                            {
                                this.SetDataItemEnabled(value);
                            }));
            }
        }

        /// <summary>
        /// To set back ground as empty for data item status
        /// </summary>
        public void SetBackgroundempty()
        {
            // Clears the yellow pending-change highlight and marks the item as good with no data,
            // marshalling to the UI thread when needed.
            if (this.Dispatcher.CheckAccess())
            {
                txtblock.Background = null;
                // DataItem is not null-checked here, so callers must run this only after
                // Initialize has set it.
                this.DataItem.Status = IOStatus.Good_NoData;
            }
            else
            {
                this.Dispatcher.Invoke(
                    new Action(
                        () =>
                        {
                            this.SetBackgroundempty();
                        }));
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Event raised when a checkbox been unchecked
        /// </summary>
        /// <param name="sender">The source object of the event</param>
        /// <param name="e">Details of the event</param>
        private void OnUnChecked(object sender, RoutedEventArgs e)
        {
            // Unchecking and checking share one handler; OnDataChanged reads the new state from
            // CheckBoxText.IsChecked, not from the event arguments.
            this.OnDataChanged();
        }

        /// <summary>
        /// Event raised when a checkbox been checked
        /// </summary>
        /// <param name="sender">The source object of the event</param>
        /// <param name="e">Details of the event</param>
        private void OnChecked(object sender, RoutedEventArgs e)
        {
            this.OnDataChanged();
        }

        /// <summary>
        /// Event raised when a culture changed
        /// </summary>
        /// <param name="culture">CultureInfo name</param>
        public override void OnCultureChanged(string culture)
        {
            // The base class handles its own culture work first; this override then refreshes only
            // the label text.
            base.OnCultureChanged(culture);
            if (this.Device == null || this.Device.ResourceProvider == null || this.Definition == null)
            {
                _Log.Error(string.Format("CheckBox:: OnCultureChanged : Failed to get string {0} from resource provider. Device or Definition is Null", culture));
                return;
            }

            // Uses only Definition.Label, with no fallback to the device variable label that
            // Initialize and ResourceProviderLanguageChanged apply.
            this.txtblock.Text = this.Device.ResourceProvider.GetString(Definition.Label);
        }

        /// <summary>
        /// Initialize the CheckBox
        /// </summary>
        public override void Initialize()
        {
            // Device, its Package and its ResourceProvider are all required; any missing one
            // leaves the control uninitialized and unsubscribed, with only a log entry.
            if (this.Device == null || this.Device.Package == null || this.Device.ResourceProvider == null)
            {
                _Log.Error("CheckBox:: Initialize : Failed to intialize. Device is Null");
                return;
            }

            // Definition is needed for nearly every step below, and Controller supplies both the
            // data item and the description strings.
            if (this.Controller == null || this.Controller.ResourceProvider == null || this.Definition == null)
            {
                _Log.Error("CheckBox:: Initialize : Failed to intialize. Controller or Definition is Null");
                return;
            }

            // Asks the controller for the item named by the definition, creating it if needed, so
            // controls naming the same item can share one instance.
            this.DataItem = this.Controller.GetOrCreateBindableDataItem(this.Definition.DataItem) as DataItem;
            // Starts the item as out of service with no data until a value or a user change sets a
            // status.
            this.DataItem.Status = IOStatus.Bad_OutOfService_NoData;
            // The status image binds to Source, so copying the item's source here, through the
            // notifying property, shows its status image.
            Source = DataItem.Source;
            StatusImage.ToolTip = DataItem.StatusToolTip;

            // Looks up the device's own variable with the definition's name, for a label and
            // description fallback when the definition has none; it may be null.
            SOLRELIO.Common.VariableDefinition devicevariable = this.Device.GetVariableDefinition(Definition.Name);

            // The definition label takes precedence over the device variable label; with neither,
            // the text block keeps its XAML text.
            if (!string.IsNullOrEmpty(Definition.Label))
            {
                txtblock.Text = this.Device.ResourceProvider.GetString(Definition.Label);
            }
            else if (devicevariable != null)
            {
                txtblock.Text = this.Device.ResourceProvider.GetString(devicevariable.Label);
            }

            CheckBoxText.IsEnabled = Definition.Enabled;
            // Only the definition's IsDefault can force the box checked; otherwise the box keeps
            // its current state, since a false IsDefault never unchecks it.
            CheckBoxText.IsChecked = Definition.IsDefault ? true : (bool?)CheckBoxText.IsChecked;

            // A width of -1 means no fixed width, so the control and label keep their layout size;
            // any other value fixes both to that width.
            if (Definition.Width != -1)
            {
                this.Width = Convert.ToDouble(Definition.Width);
                this.txtblock.Width = Convert.ToDouble(Definition.Width);
            }
            CheckBoxDefinition checkBoxDefinition = Definition as CheckBoxDefinition;

            // Tooltip source order: definition description, then device variable description,
            // resolved through the controller's provider; with neither, a collapsed tooltip is set
            // on the whole control so no empty tip appears.
            if (!string.IsNullOrEmpty(Definition.Description))
            {
                CheckBoxText.ToolTip = Controller.ResourceProvider.GetString(Definition.Description);
            }
            else if (devicevariable != null && !string.IsNullOrEmpty(devicevariable.Description))
            {
                CheckBoxText.ToolTip = Controller.ResourceProvider.GetString(devicevariable.Description);
            }
            else
            {
               var checkbox1 = new ToolTip() { Visibility = System.Windows.Visibility.Collapsed };
               this.ToolTip = checkbox1;
            }

            // Margins come only from the CheckBoxDefinition subtype; a plain definition keeps the
            // XAML margins.
            if (checkBoxDefinition != null)
            {
                this.SetMargin(checkBoxDefinition);
            }

            // Subscribed only now, once DataItem is set; Dispose removes this handler.
            this.DataItem.PropertyChanged += new PropertyChangedEventHandler(this.DataItemPropertyChanged);
            // Visible applies together to box, label and status image, so a hidden definition
            // leaves no stray part on screen.
            CheckBoxText.Visibility = Definition.Visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            this.txtblock.Visibility = Definition.Visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            this.StatusImage.Visibility = Definition.Visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            // An empty EnableIf means always enabled; otherwise the control is disabled when the
            // device's feature set does not match the expression.
            if (!string.IsNullOrEmpty(Definition.EnableIf) && !this.Device.IsFeatureSetMatch(Definition.EnableIf))
            {
                this.IsEnabled = false;
                CheckBoxText.IsEnabled = false;
                txtblock.IsEnabled = false;
            }

            // Keeps the label in step with language switches; Dispose removes this handler again.
            this.Device.ResourceProvider.LanguageChanged += this.ResourceProviderLanguageChanged;
            // Set last: OnDataChanged and OnUserValueChanged read the item from DataContext, so a
            // Checked event raised by the IsDefault step above finds a DataItem there only if an
            // inherited DataContext already holds one.
            this.DataContext = this.DataItem;
        }

        /// <summary>
        /// When resource provider language changes
        /// </summary>
        /// <param name="culture">Indicates culture</param>
        private void ResourceProviderLanguageChanged(string culture)
        {
            // Handles language changes raised by the device's resource provider; without Device,
            // its provider or Definition, the label is left as it is.
            if (this.Device == null || this.Device.ResourceProvider == null || this.Definition == null)
            {
                _Log.Error(string.Format("CheckBox:: ResourceProviderLanguageChanged : Failed to get string {0} from resource provider. Device or Definition is Null", culture));
                return;
            }

            // Re-reads the label from the same source Initialize used: Definition.Label, or the
            // device variable's label when the definition has none.
            if (!string.IsNullOrEmpty(Definition.Label))
            {
                this.txtblock.Text = this.Device.ResourceProvider.GetString(Definition.Label);
            }
            else
            {
                SOLRELIO.Common.VariableDefinition devicevariable = this.Device.GetVariableDefinition(Definition.Name);
                if (devicevariable != null)
                {
                    this.txtblock.Text = this.Device.ResourceProvider.GetString(devicevariable.Label);
                }
            }
        }

        /// <summary>
        /// When ever Data Item boject changes
        /// </summary>
        /// <param name="sender">Object of datagrid item</param>
        /// <param name="e">PropertyChangedEventArgs</param>
        protected override void DataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // PropertyChanged can arrive on any thread, so the handling is queued to the
            // dispatcher with BeginInvoke; the raising thread does not wait, and
            // ProcessPropertyChanged runs later on the UI thread.
            this.Dispatcher.BeginInvoke(new PropertyChangedEventHandler(this.ProcessPropertyChanged), new object[] { sender, e });
        }

        /// <summary>
        /// Property Changed event for checkbox
        /// </summary>
        /// <param name="sender">Object of datagrid item</param>
        /// <param name="e">PropertyChangedEventArgs</param>
        private void ProcessPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender must be a DataItem; other senders are logged and ignored.
            DataItem bindableDataItem = sender as DataItem;
            if (bindableDataItem == null)
            {
                _Log.Error("CheckBox:: ProcessPropertyChanged : Failed to typecast sender as DataItem. DataItem is Null");
                return;
            }

            // Turns the item value into a box state: numeric 1 and 0 map to True and False, and
            // any other text goes to bool.TryParse as it is.
            if (e.PropertyName == "Value")
            {
                bool valueChecked = true;
                string value = string.Empty;
                if (this.DataItem.Value == null)
                {
                    _Log.Error("CheckBox:: ProcessPropertyChanged : Process Property changed failed. DataItem value is Null");
                    return;
                }

                // Example: a Value of 1 becomes "True" and parses to true; a Value of "false"
                // parses to false in any letter case.
                if (this.DataItem.Value.ToString() == "1" || this.DataItem.Value.ToString() == "0")
                {
                    value = this.DataItem.Value.ToString() == "1" ? "True" : "False";
                }
                else
                {
                    value = this.DataItem.Value.ToString();
                }

                // When parsing fails, TryParse sets valueChecked to false, so an unparsable value
                // such as "2" unchecks the box; the failure is logged only at debug level.
                if (!bool.TryParse(value, out valueChecked))
                {
                    _Log.Debug(string.Format("CheckBox:: ProcessPropertyChanged :Failed to get converted value. Value {0} is not able to convert to bool type", this.DataItem.Value));
                }

                // Checked is updated before the box, so the OnDataChanged triggered by the next
                // line already sees the item's new Checked state.
                this.DataItem.Checked = valueChecked;
                // Changing IsChecked here raises Checked or Unchecked when the state differs, so a
                // value pushed from the item also goes through OnDataChanged.
                CheckBoxText.IsChecked = DataItem.Checked;
                // Only a false result runs the extra pending-change and write logic of
                // OnUserValueChanged; a true result relies on the Checked event alone.
                if (!valueChecked)
                {
                    this.OnUserValueChanged();
                }
            }

            // IsHot marks an item whose user value differs from the device; it drives the label
            // highlight and also refreshes visibility.
            if (e.PropertyName == "IsHot")
            {
                // Copies the item's Visible flag onto the control whenever IsHot changes.
                this.Visible = bindableDataItem.Visible;
                // A cold item clears the highlight and resets the status to good with no data; a
                // hot one paints the label yellow.
                if (!this.DataItem.IsHot)
                {
                    this.SetBackgroundempty();
                }
                else
                {
                    txtblock.Background = new SolidColorBrush(System.Windows.Media.Colors.Yellow);
                }


            }
        }

        /// <summary>
        /// OnDataChanged method calls the device write request
        /// </summary>
        private void OnDataChanged()
        {
            // The item is taken from DataContext, which Initialize sets, so a toggle before
            // Initialize finishes is only logged.
            DataItem bindableDataItem = this.DataContext as DataItem;

            if (bindableDataItem == null)
            {
                _Log.Error("CheckBox:: OnDataChanged : Failed to typecast DataContext as DataItem. DataItem is Null");
                return;
            }

            // Records the box state as the user's value before any comparison, so the Value read
            // below already holds the new state.
            bindableDataItem.SetUserValue(CheckBoxText.IsChecked.Value);
            // Assumes the box is not indeterminate, as IsChecked.Value throws on null.
            bindableDataItem.Checked = CheckBoxText.IsChecked.Value;
            CheckBoxDefinition checkBoxDefinition = this.Definition as CheckBoxDefinition;

            if (checkBoxDefinition == null)
            {
                _Log.Error(string.Format("CheckBox:: OnDataChanged : Failed to typecast Control definition {0} to CheckBox Definition. CheckBox Definition is Null", this.Definition));
                return;
            }

            // Without AutoWrite and without IsDefault, a toggle is only compared with the device
            // and marked as pending; in every other case it is written to the device at once.
            if (!checkBoxDefinition.AutoWrite && !this.Definition.IsDefault)
            {
                bool valueChecked = true;
                bool deviceValueChecked = true;
                string value = string.Empty;
                string deviceValue = string.Empty;

                // When DeviceValue is null, deviceValue stays empty, TryParse fails, and the
                // device state counts as false.
                if (this.DataItem.DeviceValue != null)
                {
                    if (this.DataItem == null || this.DataItem.DeviceValue == null)
                    {
                        _Log.Error(string.Format("CheckBox:: OnDataChanged : Data Changed event failed for Definition {0}. DataItem is Null", this.Definition));
                        return;
                    }

                    // Same 1 and 0 mapping as ProcessPropertyChanged, applied to the last value
                    // read from the device.
                    if (this.DataItem.DeviceValue.ToString() == "1" || this.DataItem.DeviceValue.ToString() == "0")
                    {
                        deviceValue = this.DataItem.DeviceValue.ToString() == "1" ? "True" : "False";
                    }
                    else
                    {
                        deviceValue = this.DataItem.DeviceValue.ToString();
                    }
                }

                // Example of the comparison: a user Value of true with a DeviceValue of 0 gives
                // true against false, so the item is marked hot below.
                if (this.DataItem.Value.ToString() == "1" || this.DataItem.Value.ToString() == "0")
                {
                    value = this.DataItem.Value.ToString() == "1" ? "True" : "False";
                }
                else
                {
                    value = this.DataItem.Value.ToString();
                }

                
                // A failed parse leaves the out value false, not the initial true, so any
                // unreadable value compares as unchecked.
                if (!bool.TryParse(deviceValue, out deviceValueChecked))
                {
                    _Log.Debug(string.Format("CheckBox:: OnDataChanged :Failed to get converted value. Value {0} is not able to convert to bool type", this.DataItem.DeviceValue));
                }

                if (!bool.TryParse(value, out valueChecked))
                {
                    _Log.Debug(string.Format("CheckBox:: OnDataChanged :Failed to get converted value. Value {0} is not able to convert to bool type", this.DataItem.Value));
                }

                if (this.Device == null)
                {
                    _Log.Error(string.Format("CheckBox:: OnDataChanged : Data Changed event failed for Definition {0}. Device is Null", this.Definition));
                    return;
                }

                // The variable definition is needed only to see whether the device stores the
                // value as Dynamic.
                SOLRELIO.Common.VariableDefinition devicevariable = this.Device.GetVariableDefinition(this.DataItem.Name);

                if (devicevariable == null)
                {
                    _Log.Error(string.Format("CheckBox:: OnDataChanged : Data Changed event failed for Definition {0}. Failed to get variable definition for {1}", this.Definition, this.DataItem.Name));
                    return;
                }
                // Values differ: the item is flagged hot, the label turns yellow and the status
                // becomes pending changes until a write or a matching value clears it.
                if (deviceValueChecked != valueChecked)
                {
                    bindableDataItem.IsHot = true;
                    this.DataItem.IsHot = true;
                    txtblock.Background = new SolidColorBrush(System.Windows.Media.Colors.Yellow);
                    this.DataItem.Status = IOStatus.Bad_OutOfService_HasPendingChanges;
                    this.StatusImage.ToolTip = System.Windows.Visibility.Visible;
                    StatusImage.ToolTip = "Value Changed";
                }
                else if (devicevariable.StorageType == "Dynamic" && Definition.IsDynamic)
                {
                    // Values match but the variable is dynamic on both device and definition: no
                    // highlight, with a dynamic status in place of good.
                    bindableDataItem.IsHot = false;
                    this.DataItem.IsHot = false;
                    txtblock.Background = null;
                    this.DataItem.Status = IOStatus.Bad_OutOfService_Dynamic;
                    this.StatusImage.ToolTip = System.Windows.Visibility.Visible;
                    StatusImage.ToolTip = "Dynamic Value";
                }
                else
                {
                    // Values match on a non-dynamic variable: the highlight clears and the status
                    // returns to good with no data.
                    bindableDataItem.IsHot = false;
                    this.DataItem.IsHot = false;
                    txtblock.Background = null;
                    if (devicevariable.StorageType == "Dynamic" && Definition.IsDynamic)
                    {
                        this.DataItem.Status = IOStatus.Bad_OutOfService_Dynamic;
                    }
                    else
                    {
                        this.DataItem.Status = IOStatus.Good_NoData;
                    }
                }
            }
            else
            {
                // The write path needs Device for WriteAsync and DataItem for the name and value
                // to send.
                if (this.Device == null || this.DataItem == null)
                {
                    _Log.Error("CheckBox:: OnDataChanged : Process Property changed failed. Device or DataItem is Null");
                    return;
                }

                // Writes with the device's current operation mode at normal priority;
                // OnUserValueChanged forces Immediate mode instead.
                OperationContext operationContext = new OperationContext
                {
                    OperationMode = this.Device.OperationMode,
                    Priority = Priorities.Normal
                };

                // One item is sent, keyed by the data item definition name, with the Value that
                // SetUserValue updated above.
                ItemValueCollection itemValues = new ItemValueCollection();
                itemValues.Add(new ItemValue(this.DataItem.Definition.Name, this.DataItem.Value));

                // The callback may run off the UI thread, so txtblock and the status image are set
                // through the dispatcher; a null response leaves the item marked as pending.
                this.Device.WriteAsync(
                    operationContext,
                    itemValues,
                    new DeviceWriteCallback(
                        (WriteResponse writeResponse) =>
                        {
                            // A null response is ignored, so IsHot and the status keep whatever
                            // they were before the write.
                            if (writeResponse == null)
                            {
                                return;
                            }

                            // On success the hot flag, highlight and pending status clear; on
                            // failure they are left as they were and the error is only logged.
                            if (StatusCode.IsGood(writeResponse.Status))
                            {
                                bindableDataItem.IsHot = false;
                                this.DataItem.IsHot = false;
                                // Only the label change goes through the dispatcher; the item
                                // properties are set directly on the callback thread.
                                this.Dispatcher.Invoke(() => txtblock.Background = null);
                                this.DataItem.Status = IOStatus.Good_NoData;
                                this.Dispatcher.Invoke(() => this.StatusImage.ToolTip = System.Windows.Visibility.Visible);
                            }
                            else
                            {
                                // A failed write changes no state, so the control keeps showing
                                // the earlier status.
                                _Log.Error(string.Format("CheckBox:: OnDataChanged : DataItem {0} not able to write. Status Code is Bad", this.DataItem.Name));
                            }
                        }));
            }
        }

        /// <summary>
        /// Runs the same compare-or-write logic as OnDataChanged, but without calling SetUserValue
        /// first, so it works on whatever Value the item already holds; ProcessPropertyChanged
        /// calls it when a value turns false.
        /// </summary>
        private void OnUserValueChanged()
        {
            DataItem bindableDataItem = this.DataContext as DataItem;

            if (bindableDataItem == null || this.Definition == null)
            {
                _Log.Error("DownloadCheckBox:: OnDataChanged : Failed to typecast DataContext as DataItem. DataItem Or Definition Null");
                return;
            }

            // Only Checked is updated from the box; Value comes from the item as it stands.
            bindableDataItem.Checked = CheckBoxText.IsChecked.Value;
            CheckBoxDefinition checkBoxDefinition = this.Definition as CheckBoxDefinition;

            if (checkBoxDefinition == null)
            {
                _Log.Error(string.Format("DownloadCheckBox:: OnDataChanged : Failed to typecast Control definition {0} to CheckBox Definition. CheckBox Definition is Null", this.Definition));
                return;
            }

            // Same branch rule as OnDataChanged: no AutoWrite and no IsDefault means compare and
            // mark only, anything else writes at once.
            if (!checkBoxDefinition.AutoWrite && !this.Definition.IsDefault)
            {
                bool valueChecked = true;
                bool deviceValueChecked = true;
                string value = string.Empty;
                string deviceValue = string.Empty;

                // Unlike OnDataChanged, a missing DeviceValue stops the comparison here instead of
                // counting as false.
                if (this.DataItem == null || this.DataItem.DeviceValue == null)
                {
                    _Log.Error(string.Format("DownloadCheckBox:: OnDataChanged : Data Changed event failed for Definition {0}. DataItem is Null", this.Definition));
                    return;
                }

                if (this.DataItem.DeviceValue.ToString() == "1" || this.DataItem.DeviceValue.ToString() == "0")
                {
                    deviceValue = this.DataItem.DeviceValue.ToString() == "1" ? "True" : "False";
                }
                else
                {
                    deviceValue = this.DataItem.DeviceValue.ToString();
                }

                if (this.DataItem.Value.ToString() == "1" || this.DataItem.Value.ToString() == "0")
                {
                    value = this.DataItem.Value.ToString() == "1" ? "True" : "False";
                }
                else
                {
                    value = this.DataItem.Value.ToString();
                }

                // Device is used here without its own null check, so this path relies on
                // Initialize having found a device.
                SOLRELIO.Common.VariableDefinition devicevariable = this.Device.GetVariableDefinition(this.DataItem.Name);

                if (devicevariable == null)
                {
                    _Log.Error(string.Format("CheckBox:: OnDataChanged : Data Changed event failed for Definition {0}. Failed to get variable definition for {1}", this.Definition, this.DataItem.Name));
                    return;
                }

                // Both parses fall back to false on failure, e.g. a Value of "abc" against a
                // DeviceValue of 1 counts as false against true and marks the item hot.
                if (!bool.TryParse(deviceValue, out deviceValueChecked))
                {
                    _Log.Debug(string.Format("CheckBox:: OnDataChanged :Failed to get converted value. Value {0} is not able to convert to bool type", this.DataItem.DeviceValue));
                }

                if (!bool.TryParse(value, out valueChecked))
                {
                    _Log.Debug(string.Format("CheckBox:: OnDataChanged :Failed to get converted value. Value {0} is not able to convert to bool type", this.DataItem.Value));
                }

                // The three outcomes match OnDataChanged: differing values go hot and pending,
                // dynamic storage gives a dynamic status, and otherwise the status is good.
                if (deviceValueChecked != valueChecked)
                {
                    bindableDataItem.IsHot = true;
                    this.DataItem.IsHot = true;
                    txtblock.Background = new SolidColorBrush(System.Windows.Media.Colors.Yellow);
                    this.DataItem.Status = IOStatus.Bad_OutOfService_HasPendingChanges;
                    this.StatusImage.ToolTip = System.Windows.Visibility.Visible;
                    StatusImage.ToolTip = "Value Changed";
                }
                else if (devicevariable.StorageType == "Dynamic" && Definition.IsDynamic)
                {
                    bindableDataItem.IsHot = false;
                    this.DataItem.IsHot = false;
                    txtblock.Background = null;
                    this.DataItem.Status = IOStatus.Bad_OutOfService_Dynamic;
                    this.StatusImage.ToolTip = System.Windows.Visibility.Visible;
                   StatusImage.ToolTip = "Dynamic Value";
                }
                else
                {
                    bindableDataItem.IsHot = false;
                    this.DataItem.IsHot = false;
                    txtblock.Background = null;
                    if (devicevariable.StorageType == "Dynamic" && Definition.IsDynamic)
                    {
                        this.DataItem.Status = IOStatus.Bad_OutOfService_Dynamic;
                    }
                    else
                    {
                        this.DataItem.Status = IOStatus.Good_NoData;
                    }
                }
            }
            else
            {
                // The write needs the item's Definition for its name, so all three are checked
                // before building the request.
                if (this.Device == null || this.DataItem == null || this.DataItem.Definition == null)
                {
                    _Log.Error("CheckBox:: OnDataChanged : Process Property changed failed. Device or DataItem or DataItem.Definition is Null");
                    return;
                }

                // Immediate mode is forced here and Priority is left unset, unlike OnDataChanged,
                // which copies the device mode at normal priority.
                OperationContext operationContext = new OperationContext
                {
                    OperationMode = OperationMode.Immediate
                };

                ItemValueCollection itemValues = new ItemValueCollection();
                itemValues.Add(new ItemValue(this.DataItem.Definition.Name, this.DataItem.Value));

                // The result arrives through the callback; this method returns before the write
                // completes.
                this.Device.WriteAsync(
                    operationContext,
                    itemValues,
                    new DeviceWriteCallback(
                        (WriteResponse writeResponse) =>
                        {
                            if (writeResponse == null)
                            {
                                return;
                            }

                            // Success clears the hot state and sets good with no data; unlike
                            // OnDataChanged, the status image tooltip is not touched.
                            if (StatusCode.IsGood(writeResponse.Status))
                            {
                                bindableDataItem.IsHot = false;
                                this.DataItem.IsHot = false;
                                this.Dispatcher.Invoke(() => txtblock.Background = null);
                                this.DataItem.Status = IOStatus.Good_NoData;
                            }
                            else
                            {
                                _Log.Error(string.Format("CheckBox:: OnDataChanged : DataItem {0} not able to write. Status Code is Bad", this.DataItem.Name));
                            }
                        }));
            }
        }

        #endregion

        #region Disposable

        /// <summary>
        /// Dispose method for the CheckBox
        /// </summary>
        /// <param name="disposable">Indicates where to dispose or finalize object</param>
        protected override void Dispose(bool disposable)
        {
            // Only explicit disposal detaches handlers; the finalizer path skips straight to the
            // base class.
            if (disposable)
            {
                // Removes the three handlers attached in the constructor so the child elements no
                // longer call back into this control.
                CheckBoxText.Checked -= this.OnChecked;
                CheckBoxText.Unchecked -= this.OnUnChecked;
                txtblock.PreviewMouseLeftButtonDown -= this.TextblockPreviewMouseLeftButtonDown;

                // The language handler was attached in Initialize only when Device and its
                // ResourceProvider existed, so both are checked before removing it.
                if (this.Device != null && this.Device.ResourceProvider != null)
                {
                    this.Device.ResourceProvider.LanguageChanged -= this.ResourceProviderLanguageChanged;
                }

                // Detaching the item's PropertyChanged stops queued updates for an item that the
                // controller may still hold and share.
                if (this.DataItem != null)
                {
                    this.DataItem.PropertyChanged -= this.DataItemPropertyChanged;
                }

                // Dropping Definition and Controller releases their references; the methods above
                // log and return when Definition is null.
                this.Definition = null;
                this.Controller = null;
            }

            // The base class disposes last, after this control's own handlers have been removed.
            base.Dispose(disposable);
        }
        #endregion
    }
}
