/*
 * Displays the value of a process variable picked by an enumerated data item, formatted for
 * display, together with its unit text and a description tooltip. Each time OnDataItemRead runs,
 * it resolves the selected variable's definition into dataItemDef and refreshes the tooltip. When
 * the selection has changed since the last call, it binds the label item and its unit and reads
 * both from the device asynchronously. The read callback formats the value through the device
 * formatter and derives the unit text from a string, a custom-scale string or a per-code lookup.
 * unitData_DeviceValueChanged repeats the unit lookup when the unit item changes, and TextChanged
 * sets the item's status from dataItemDef.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Device;
using SOLRELIO.Util;
using SOLRELIO.Delegates;
using SOLRELIO.Configuration;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// PVText class.
    /// </summary>
    public partial class PVText : DataControl
    {
        /// <summary>
        /// Holds the enum value handled on the previous call; comparing against it keeps the label
        /// binding, unit subscription and device read from being redone while the selection stays
        /// the same.
        /// </summary>
        private EnumItem _OldPV;

        /// <summary>
        /// Unit DataItem.
        /// </summary>
        private DataItem _UnitData;

        /// <summary>
        /// Variable definition of the current process variable.
        /// </summary>
        private VariableDefinition dataItemDef;

        /// <summary>
        /// Initializes a new instance of the <see cref="PVText"/> class.
        /// </summary>
        public PVText()
        {
            InitializeComponent();

            base.Text = string.Empty;
        }

        /// <summary>
        ///Called when the culture has changed.
        /// </summary>
        /// <param name="culture">string.The updated culture.</param>
        public override void OnCultureChanged(string culture)
        {
            base.OnCultureChanged(culture);

            // Labels are reapplied after the base class has handled the new culture.
            ApplyLabels();
        }

        /// <summary>
        /// Called when any property change event raised by data item.
        /// </summary>
        protected override void OnDataItemRead()
        {
            // Update Label.
            EnumDataItem enumDataItem = this.DataItem as EnumDataItem;
            // The control's item must be an EnumDataItem with a current value, and that value's
            // Name is the name of the process variable to show.
            if (enumDataItem == null || enumDataItem.CurrentEnumDataValue == null)
            {
                _Log.Error(string.Format("PVText :: DataItemHasChanged : Failed to typecast dataItem {0} as EnumDataItem. Enum DataItem is Null", this.DataItem.Name), LogType.FileOnly);
                return;
            }

            if (this.Device == null)
            {
            _Log.Error(string.Format("PVText :: DataItemHasChanged : DataItem changed failed for {0}. Device is Null", enumDataItem.Name), LogType.FileOnly);
            return;
            }

            // The definition is kept in a field because the read callback and OnTextChanged use it
            // later. A failed lookup leaves the field null, which OnTextChanged treats as the Good
            // case.
            dataItemDef = this.Device.GetVariableDefinition(enumDataItem.CurrentEnumDataValue.Name);
            if (dataItemDef == null)
            {
                _Log.Error(string.Format("PVText :: DataItemHasChanged : Failed to get varaible definition for dataItem {0}. DataItem Definition is Null", enumDataItem.Name), LogType.FileOnly);
                return;
            }

            PVWaveTextDefinition definition = Definition as PVWaveTextDefinition;
            if (definition == null)
            {
                _Log.Error(string.Format("PVText :: DataItemHasChanged : Failed to typecast Control definition {0} as PVWaveText Definition. PVWaveText Definition is Null", Definition), LogType.FileOnly);
                return;
            }

            if (Controller == null || Controller.ResourceProvider == null)
            {
                _Log.Error(string.Format("PVText :: DataItemHasChanged : Failed to get string for DataItem {0}. Controller is Null", dataItemDef.Name), LogType.FileOnly);
                return;
            }

            // The tooltip is refreshed on every call, even when the selection has not changed;
            // with no description, a collapsed ToolTip is set so nothing pops up.
            if (!string.IsNullOrEmpty(dataItemDef.Description))
            {
                Text.ToolTip = Controller.ResourceProvider.GetString(dataItemDef.Description);
            }
            else
            {
                Text.ToolTip = new ToolTip() { Visibility = Visibility.Collapsed };
            }

            // _OldPV is updated before any of the checks below, so if one of them fails, the same
            // selection is not retried on later calls; it is only handled again once the value
            // changes.
            if (enumDataItem.CurrentEnumDataValue != _OldPV)
            {
                _OldPV = enumDataItem.CurrentEnumDataValue;
                // Set label name as Primary/Secondary variable because these variables should be same for the entire widget.
                SetLabelDataItem(enumDataItem.CurrentEnumDataValue.Name);
                if (_LabelDataItem == null || _LabelDataItem.Definition == null)
                {
                    _Log.Error(string.Format("PVText :: DataItemHasChanged : DataItem changed failed for {0}. Label DataItem is Null", enumDataItem.Name), LogType.FileOnly);
                    return;
                }

                // The read batch starts with the label item, and the unit item is added only when
                // the unit is not a FixedUnitVariable with a Label.
                SOLRELIO.Data.ItemCollection itemCollection = new SOLRELIO.Data.ItemCollection();
                itemCollection.Add(new Item(_LabelDataItem.Name));

                // Register Unit.
                if (!string.IsNullOrEmpty(_LabelDataItem.Definition.Unit))
                {
                    // The unit item comes from the controller, and its DeviceValueChanged feeds
                    // unitData_DeviceValueChanged, which keeps UnitText current after this first
                    // read.
                    _UnitData = Controller.GetOrCreateBindableDataItem(_LabelDataItem.Definition.Unit) as DataItem;
                    _UnitData.DeviceValueChanged += new SOLRELIO.Client.DataItemEventArgs.DataItemValueChangedEventDelegate(this.unitData_DeviceValueChanged);
                    if (this.Device != null && this.Device.ResourceProvider != null)
                    {
                    VariableDefinition unitVariableDef = Device.GetVariableDefinition(_LabelDataItem.Definition.Unit);
                    // A FixedUnitVariable with a Label gets its unit text straight from resources
                    // and is not read from the device; any other unit variable is read so the
                    // callback can resolve its text.
                    if (unitVariableDef != null && unitVariableDef.TypeOf == "FixedUnitVariable" && !string.IsNullOrEmpty(unitVariableDef.Label))
                    {
                        this.UnitText = this.Device.ResourceProvider.GetString(unitVariableDef.Label);
                    }
                    else
                    {
                        itemCollection.Add(new Item(_LabelDataItem.Definition.Unit));
                    }
                }
                }
                if (this.Device == null)
                {
                    return;
                }
                // The callback reads _LabelDataItem from the field when it runs rather than from a
                // copy taken here, so it checks the label item again before using it.
                this.Device.ReadAsync(new OperationContext() { OperationMode = Device.OperationMode, Priority = Priorities.Normal }, itemCollection, new DeviceReadCallback(readResponse =>
                {
                    if (_LabelDataItem == null || _LabelDataItem.Name == null)
                    {
                        _Log.Error("PVText :: ReadAsync : _LabelDataItem Name is Null.", LogType.FileOnly);
                        return;
                    }
                    if (readResponse != null && readResponse.ResultCollection != null && readResponse.ResultCollection.Contains(_LabelDataItem.Name))
                    {
                        if (_LabelDataItem == null || readResponse.ResultCollection[_LabelDataItem.Name].Value == null)
                        {
                            _Log.Error("PVText :: ReadAsync : readResponse.ResultCollection is Null.", LogType.FileOnly);
                            return;
                        }

                        string precision = string.Empty;
                        // The formatter and precision both come from dataItemDef. FormatString
                        // takes precedence over DynamicPrecision, and otherwise precision stays
                        // empty; for example, an empty FormatString and a DynamicPrecision of "2"
                        // give a precision of "2".
                        string formatterType = GetFormatterType(dataItemDef);
                        if (!string.IsNullOrEmpty(dataItemDef.FormatString))
                        {
                            precision = dataItemDef.FormatString.ToString();
                        }
                        else if (!string.IsNullOrEmpty(dataItemDef.DynamicPrecision))
                        {
                            precision = dataItemDef.DynamicPrecision.ToString();
                        }

                        if (!string.IsNullOrEmpty(formatterType))
                        {
                            // The formatted string is stored on the label item and shown in the
                            // text box. The box is updated through the Dispatcher, so the change
                            // happens on the UI thread whichever thread runs this callback.
                            string formattedValue = this.Device.GetFormattedText(formatterType, readResponse.ResultCollection[_LabelDataItem.Name].Value, precision);
                            _LabelDataItem.Value = formattedValue;
                            Dispatcher.BeginInvoke(new Action(() => { Text.Text = formattedValue; }));
                        }
                    }
                    // Update Unit.
                    if (!string.IsNullOrEmpty(_LabelDataItem.Definition.Unit) && readResponse != null && readResponse.ResultCollection != null && readResponse.ResultCollection.Contains(_LabelDataItem.Definition.Unit))
                    {
                        // Unit handling does not depend on the value branch above, so it still
                        // runs when the label item was absent from the result.
                        var unit = readResponse.ResultCollection[_LabelDataItem.Definition.Unit].Value;

                        if (unit != null)
                        {
                            // A string unit is shown as it is and ends the callback. Any other
                            // value must parse as an int unit code (a boxed 12 gives code 12), and
                            // a value that does not parse is logged and ignored.
                            if (unit is string)
                            {
                                UnitText = unit.ToString();
                                return;
                            }

                            int selectedCodeValue = -1;
                            bool result = int.TryParse(unit.ToString(), out selectedCodeValue);
                            if (!result)
                            {
                                _Log.Error(string.Format("PVText :: DataItemHasChanged : Failed to get Unit text from FDADeviceConfiguration. Unit value {0} is not able to convert to integer type", unit), LogType.FileOnly);
                                return;
                            }

                            // Code 240 takes its text from the bindable item
                            // custom_scale_unit_string_with_star. Every other code looks up a
                            // unit-text key for the label item in the device configuration, then
                            // resolves that key through the resource provider.
                            if (selectedCodeValue == 240)
                            {
                                if (Controller.BindableItemCollection["custom_scale_unit_string_with_star"].Value == null)
                                {
                                    _Log.Error("UnitDataItemPropertyChanged : custom_scale_unit_string_with_star value is Null.", LogType.FileOnly);
                                    return;
                                }
                                UnitText = Controller.BindableItemCollection["custom_scale_unit_string_with_star"].Value.ToString();
                            }
                            else
                            {
                                // If part of this lookup is missing or gives no key, UnitText
                                // keeps its previous value.
                                if (this.Device != null && this.Device.ResourceProvider != null && this.Device.FDADeviceConfiguration != null && !string.IsNullOrEmpty(_LabelDataItem.Name))
                                {
                                    string unitTextKey = this.Device.FDADeviceConfiguration.GetUnitText(_LabelDataItem.Name, selectedCodeValue);
                                    if (!string.IsNullOrEmpty(unitTextKey))
                                    {
                                        UnitText = this.Device.ResourceProvider.GetString(unitTextKey);
                                    }
                                }
                            }
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Event handler from data item
        /// It is used to update the unit text
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void unitData_DeviceValueChanged(object sender, DataItemEventArgs eventArgs)
        {
            // Update Label.
            EnumDataItem dataItem = sender as EnumDataItem;
            // Only an EnumDataItem sender is handled. It is read again from the device, without
            // the Normal priority that the first read sets.
            if (dataItem != null)
            {
                SOLRELIO.Data.ItemCollection itemCollection = new SOLRELIO.Data.ItemCollection();
                itemCollection.Add(new Item(dataItem.Name));
                this.Device.ReadAsync(new OperationContext() { OperationMode = Device.OperationMode }, itemCollection, new DeviceReadCallback(readResponse =>
                {
                    if (readResponse != null && readResponse.ResultCollection != null && readResponse.ResultCollection.Contains(dataItem.Name))
                    {
                        if (dataItem == null || readResponse.ResultCollection[dataItem.Name].Value == null)
                        {
                            _Log.Error("PVText :: ReadAsync : readResponse.ResultCollection is Null.", LogType.FileOnly);
                            return;
                        }
                        // The fresh value is copied back onto the unit item before its text is
                        // worked out.
                        dataItem.Value = readResponse.ResultCollection[dataItem.Name].Value;
                    }
                    // Update Unit.
                    if (!string.IsNullOrEmpty(dataItem.Definition.Name) && readResponse != null && readResponse.ResultCollection != null && readResponse.ResultCollection.Contains(dataItem.Definition.Name))
                    {
                        // The result is found under the unit item's definition name. There is no
                        // string shortcut here, so a text value that does not parse as an int is
                        // logged and dropped.
                        object unit = readResponse.ResultCollection[dataItem.Definition.Name].Value;
                        if (unit != null)
                        {
                            int selectedCodeValue = -1;
                            bool result = int.TryParse(unit.ToString(), out selectedCodeValue);
                            if (!result)
                            {
                                _Log.Error(string.Format("PVText :: DataItemHasChanged : Failed to get Unit text from FDADeviceConfiguration. Unit value {0} is not able to convert to integer type", unit), LogType.FileOnly);
                                return;
                            }

                            // This mirrors the first read: 240 uses the custom-scale string, and
                            // other codes use the unit-text key of the current label item, so the
                            // text follows whichever variable is selected now.
                            if (selectedCodeValue == 240)
                            {
                                if (Controller.BindableItemCollection["custom_scale_unit_string_with_star"].Value == null)
                                {
                                    _Log.Error("UnitDataItemPropertyChanged : custom_scale_unit_string_with_star value is Null.", LogType.FileOnly);
                                    return;
                                }
                                UnitText = Controller.BindableItemCollection["custom_scale_unit_string_with_star"].Value.ToString();
                            }
                            else
                            {
                                if (this.Device != null && this.Device.ResourceProvider != null && this.Device.FDADeviceConfiguration != null && !string.IsNullOrEmpty(_LabelDataItem.Name))
                                {
                                    string unitTextKey = this.Device.FDADeviceConfiguration.GetUnitText(_LabelDataItem.Name, selectedCodeValue);
                                    if (!string.IsNullOrEmpty(unitTextKey))
                                    {
                                        UnitText = this.Device.ResourceProvider.GetString(unitTextKey);
                                    }
                                }
                            }
                        }
                    }
                }));
            }

        }


        /// <summary>
        /// Handles text changed event.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Any text change sets the item status: Overridden only when the variable's storage
            // type is "Dynamic" and the control definition is dynamic, and Good otherwise,
            // including when dataItemDef is still null.
            if (dataItemDef != null && dataItemDef.StorageType == "Dynamic" && Definition.IsDynamic)
            {
                this.DataItem.Status = IOStatus.Overridden;
            }
            else
            {
                this.DataItem.Status = IOStatus.Good;
            }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            LabelText = string.Empty;

            DataContext = this;

            PVWaveTextDefinition pvWaveTextDefinition = Definition as PVWaveTextDefinition;
            if (pvWaveTextDefinition == null)
            {
                _Log.Error(string.Format("PVText :: Initialize : Failed to typecast Control definition {0} as PVWaveText Definition. PVWaveText Definition is Null", Definition), LogType.FileOnly);
                return;
            }

            this.DataItem.Status = IOStatus.NotAccessed;
            // The status starts as NotAccessed until the first text change replaces it. A
            // definition width of -1 keeps the text box's current width.
            Text.Width = pvWaveTextDefinition.Width != -1 ? pvWaveTextDefinition.Width : Text.Width;

            // The handler is attached only after the definition check, so without a
            // PVWaveTextDefinition, text changes never update the status.
            Text.TextChanged += new TextChangedEventHandler(OnTextChanged);
        }

        /// <summary>
        /// Disposes the components.
        /// </summary>
        /// <param name="disposable">if set to <c>true</c> [disposing].</param>
        protected override void Dispose(bool disposable)
        {
            if (disposable)
            {
                // Removing a newly built delegate for the same method and instance detaches the
                // handler that was added earlier.
                if (_UnitData != null)
                {
                    _UnitData.DeviceValueChanged -= new SOLRELIO.Client.DataItemEventArgs.DataItemValueChangedEventDelegate(this.unitData_DeviceValueChanged);
                    Text.TextChanged -= new TextChangedEventHandler(OnTextChanged);
                }
                if (_OldPV != null)
                {
                    // Clearing _OldPV drops the reference to the last enum value handled.
                    _OldPV = null;
                }
            }
            base.Dispose(disposable);
        }

        /// <summary>
        /// Picks the formatter name by precedence: the definition's Formatter, else its DataType,
        /// else "Generic", which is also the result for a null definition. For example, an empty
        /// Formatter with DataType "Float" returns "Float".
        /// </summary>
        private string GetFormatterType(VariableDefinition variableDefinition)
        {
            var formatterType = string.Empty;

            if (variableDefinition != null && !string.IsNullOrEmpty(variableDefinition.Formatter))
            {
            formatterType = variableDefinition.Formatter;
            }
            else if (variableDefinition != null && !string.IsNullOrEmpty(variableDefinition.DataType))
            {
                formatterType = variableDefinition.DataType;
            }
            else
            {
                formatterType = "Generic";
            }

            return formatterType;
        }
    }
}
