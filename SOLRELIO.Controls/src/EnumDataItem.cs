using System;
using SOLRELIO.Common;
using SOLRELIO.Core;
using System.Collections.Generic;
using System.ComponentModel;
using SOLRELIO.Client;
using SOLRELIO.Device;
using SOLRELIO.Localization;
using SOLRELIO.Util;
using System.Linq;
using SOLRELIO.Configuration;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Represent enum data item which contains enum items.
    /// Provides methods to refresh enum values based on condition.
    /// </summary>
    public class EnumDataItem : DataItem
    {
        /// <summary>
        /// Holds the definition the items were built from, so a culture change can rebuild the same
        /// list with new labels.
        /// </summary>
        protected EnumerationDefinition _EnumerationDefinition;
        /// <summary>
        /// Gets or sets the current enum data value.
        /// </summary>
        /// <value>
        /// The current enum data value.
        /// </value>
        public SOLRELIO.Client.EnumItem _CurrentEnumDataValue = null;
        /// <summary>
        /// Setting this raises no change notification; callers that change it follow with
        /// OnPropertyChanged("Value") or "Text" themselves.
        /// </summary>
        public SOLRELIO.Client.EnumItem CurrentEnumDataValue
        {
            get { return _CurrentEnumDataValue; }
            set { _CurrentEnumDataValue = value; }
        }

        /// <summary>
        /// Gets or sets the enumeration.
        /// </summary>
        /// <value>
        /// The enumeration.
        /// </value>
        public Enumeration Enumeration { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EnumDataItem" /> class.
        /// </summary>
        /// <param name="dataItemDefinition">The data item definition.</param>
        /// <param name="device">The device.</param>
        /// <param name="stringProvider">The string provider.</param>
        /// <param name="logger">The logger.</param>
        public EnumDataItem(VariableDefinition dataItemDefinition, IClientDevice device, IResourceProvider stringProvider, ILogger logger)
            : base(dataItemDefinition, device, stringProvider, logger)
        {
            _Log = logger;
            Enumeration = new Client.Enumeration();
            // With no definition, device or device configuration, the item is left with an empty
            // enumeration and no items are ever attached.
            if (_Definition == null || _Device == null || _Device.FDADeviceConfiguration == null)
            {
                _Log.Debug("EnumDataItem :: Device Defination is Null",LogType.FileOnly);
                return;
            }
            // An empty Enum name means no enumeration is attached here; a subclass or caller must
            // call AttachEnumeration later.
            if (!string.IsNullOrEmpty(_Definition.Enum))
            {
                AttachEnumeration(_Device.FDADeviceConfiguration.GetEnumeration(_Definition.Enum));
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Enumeration != null)
                {
                    // Handlers are detached before each item is disposed, so a late "Visible"
                    // change cannot reach this disposed item.
                    foreach (EnumItem item in Enumeration)
                    {
                        if (item != null)
                        {
                            item.PropertyChanged -= new PropertyChangedEventHandler(dataValue_PropertyChanged);
                            item.Dispose();
                        }
                    }
                    Enumeration.Dispose();
                    Enumeration = null;
                }
                if (CurrentEnumDataValue != null)
                {
                    CurrentEnumDataValue.Dispose();
                    CurrentEnumDataValue = null;
                }
                _EnumerationDefinition = null;
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Attaches the enumeration.
        /// </summary>
        /// <param name="enumerationDefinition">The enumeration definition.</param>
        public virtual void AttachEnumeration(EnumerationDefinition enumerationDefinition)
        {
            // Clearing first keeps a second attach or a culture change from duplicating every
            // item.
            RemoveAllEnumItems(); 
            _EnumerationDefinition = enumerationDefinition;
            RefreshEnumItems();
            OnPropertyChanged("Enumeration");
        }

        public override void OnCultureChanged(string culture)
        {
            // Rebuilds the list from the same definition so labels come from the resource provider
            // in the new culture; the current selection is cleared by the rebuild.
            AttachEnumeration(_EnumerationDefinition);
        }
        /// <summary>
        /// Gets the formated text.
        /// </summary>
        public override void GetFormatedText()
        {
            if (Enumeration == null || Value == null)
            {
                return;
            }
            // Matches by value equality, so a Value of equal content in another box still finds
            // its item.
            EnumItem dataValue = Enumeration.Where(E => object.Equals(E.Value, Value)).FirstOrDefault();
            _Text = dataValue == null ? Value.ToString() : dataValue.Text;
        }
        /// <summary>
        /// Method to set actual device value for the data item
        /// </summary>
        /// <param name="value">Actual value read from the device or to be written to the device</param>
        public override void SetValue(object value)
        {
            if (value == null || _Definition == null)
            {
                return;
            }
            // An EnumItem passed in is not stored here; the existing CurrentEnumDataValue is used
            // instead.
            if (!(value is EnumItem))
            {
                //for bool data, conver 1 or 0 to true or false
                if (_Definition.DataType == "Bool")
                {
                    // Device data for Bool items may come as "1" or "0"; these map to true and
                    // false so the lookup below matches items whose values were parsed as bool.
                    if (value.ToString() == "1" || value.ToString() == "0")
                    {
                        value = (value.ToString() == "1");
                    }
                    else
                    {
                        // A text that is neither 1, 0 nor a bool literal is logged and treated as
                        // false.
                        bool Result = false;
                        if (!bool.TryParse(value.ToString(), out Result))
                        {
                            _Log.Error(string.Format("BindableEnumDataItem:: SetValue :Failed to get converted value. Value {0} is not able to convert to bool type", value), LogType.FileOnly);
                        }
                        value = Result;
                    }
                }

                // Matching is by string form, so the boxed int 3 matches an item whose value is
                // the string "3".
                CurrentEnumDataValue = Enumeration.Where(E => E.Value.ToString().Equals(value.ToString())).FirstOrDefault();
            }
            // When no item matches, the previous selection and value stay as they were.
            if (CurrentEnumDataValue == null)
            {
                return;
            }
            // Sets the backing field directly, so the value is not marked as changed by the user.
            _UserValue = CurrentEnumDataValue.Value;
            OnPropertyChanged("Value");
            OnPropertyChanged("Text");
        }
        /// <summary>
        /// Sets the manual value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="setHot">if set to <c>true</c> [set hot].</param>
        public void SetManualValue(object value, bool setHot)
        {
            if (value == null)
            {
                _Log.Info("EnumDataItem :: SetManualValue : value is Null.", LogType.FileOnly);
                return;
            }
            // As in SetValue, an EnumItem argument is ignored and the current selection is used.
            if (!(value is EnumItem))
            {
                CurrentEnumDataValue = Enumeration.Where(E => E.Value.ToString().Equals(value.ToString())).FirstOrDefault();
            }
            if (CurrentEnumDataValue == null)
            {
                _Log.Error("EnumDataItem :: SetManualValue : CurrentEnumDataValue is NUll.", LogType.FileOnly);
                return;
            }
            // Keeps the value before the change so it can be compared with the new one or
            // restored.
            OldValue = _UserValue;
            Value = CurrentEnumDataValue.Value;

            // A hot item is skipped by SetDeviceValue, so the manual value is not overwritten by
            // the next device read.
            IsHot = setHot;
        }
        /// <summary>
        /// Method to set new value user wants to write to the device
        /// </summary>
        /// <param name="value">Value data item needs to have on the device</param>
        public override void SetUserValue(object value)
        {
            if (value == null || Enumeration == null)
            {
                return;
            }
            CurrentEnumDataValue = value as EnumItem;
            if (!(value is EnumItem))
            {
                // User input is matched by display text or name, not by value, unlike the device
                // paths above.
                CurrentEnumDataValue = Enumeration.Where(E => E.Text.Equals(value.ToString()) || E.Name.Equals(value.ToString())).FirstOrDefault();
            }
            if (CurrentEnumDataValue == null)
            {
                _Log.Error("EnumDataItem :: SetUserValue : CurrentEnumDataValue is Null.", LogType.FileOnly);
                return;
            }
            OldValue = _UserValue;
            base.SetUserValue(CurrentEnumDataValue.Value);
            OnPropertyChanged("Value");
            OnPropertyChanged("Text");
        }
        /// <summary>
        ///  SetDataItemValue sets data value and update the enum item selection if matches 
        /// </summary>
        /// <param name="value">data value received from the device</param>
        public void SetDataItemValue(object value)
        {
            if (value == null)
            {
                return;
            }
            _UserValue = value;
            // Builds a stand-alone item that is not in Enumeration, so a list bound to the
            // enumeration shows no matching selection.
            CurrentEnumDataValue = new EnumItem(value.ToString(), value, _Log);
            OnPropertyChanged("Value");
        }

        /// <summary>
        /// Method to set the value coming from device
        /// </summary>
        /// <param name="itemValueResult">Value read from the device</param>
        public override void SetDeviceValue(SOLRELIO.Data.ItemValueResult itemValueResult)
        {
            // While the item is hot a pending user value is kept instead of being replaced by the
            // device value.
            if (itemValueResult == null || IsHot)
            {
                return;
            }
            ForceSetDeviceValue(itemValueResult);
        }
        /// <summary>
        /// Sets the current enum item.
        /// </summary>
        public void SetCurrentEnumItem()
        {
            if (Value == null || Enumeration == null)
            {
                return;
            }
            // Compares by string form so an int read from the device matches an item whose value
            // came from configuration.
            EnumItem selectedDataValue = Enumeration.Where(E => E.Value.ToString().Equals(Value.ToString())).FirstOrDefault();
            if (selectedDataValue != null)
            {
                SetCurrentDataItem(selectedDataValue);
            }
        }
        /// <summary>
        /// Forces the set device value.
        /// </summary>
        /// <param name="itemValueResult">The item value result.</param>
        public override void ForceSetDeviceValue(SOLRELIO.Data.ItemValueResult itemValueResult)
        {
            if ((itemValueResult == null) || (itemValueResult.Value == null))
            {
                return;
            }
            // SetValue picks the matching item and sets the backing value; SetCurrentEnumItem
            // afterwards syncs the selection with Value once the base class has stored the device
            // value.
            SetValue(itemValueResult.Value);
            SetDeviceValueInternal(itemValueResult.Value);
            SetCurrentEnumItem();
            OnPropertyChanged("Value");
        }
        /// <summary>
        /// Gets the writable value.
        /// </summary>
        /// <returns></returns>
        public override SOLRELIO.Data.ItemValue GetWritableValue()
        {
            SOLRELIO.Data.ItemValue itemValue =
            new SOLRELIO.Data.ItemValue(new SOLRELIO.Data.ItemIdentifier(Name)) { Value = this.Value };
            return itemValue;
        }
        /// <summary>
        /// Gets the item to read.
        /// </summary>
        /// <returns></returns>
        public override SOLRELIO.Data.Item GetItemToRead()
        {
            SOLRELIO.Data.Item item = null;
            item = new SOLRELIO.Data.Item(new SOLRELIO.Data.ItemIdentifier(Name));
            return item;
        }

        protected void SetUnitValue(string dataType, string elementValue, out object unitValue)
        {
            // Unparsable numbers give 0 and unparsable bools give false, since TryParse results
            // are used whatever they return; an empty text stays the original string.
            unitValue = elementValue;
            switch (dataType)
            {
                case "Bool":
                    if (!string.IsNullOrEmpty(elementValue))
                    {
                        bool boolResult = false;
                        bool.TryParse(elementValue, out boolResult);
                        unitValue = boolResult;
                    }
                    break;
                // Byte, UInt16 and UInt32 are all stored as int; a UInt32 text above 2147483647
                // fails to parse and gives 0.
                case "Int":
                case "Int32":
                case "Byte":
                case "UInt16":
                case "UInt32":
                    if (!string.IsNullOrEmpty(elementValue))
                    {
                        int intResult = 0;
                        int.TryParse(elementValue, out intResult);
                        unitValue = intResult;
                    }
                    break;
                case "String":
                    unitValue = elementValue;
                    break;
                case "Float":
                    if (!string.IsNullOrEmpty(elementValue))
                    {
                        float floatResult = 0.0f;
                        float.TryParse(elementValue, out floatResult);
                        unitValue = floatResult;
                    }
                    break;
                // Unknown data types are parsed as int, for example "7" gives 7.
                default:
                    if (!string.IsNullOrEmpty(elementValue))
                    {
                        Int32 intResult = 0;
                        int.TryParse(elementValue, out intResult);
                        unitValue = intResult;
                    }
                    break;
            }
        }
        /// <summary>
        /// Refreshes the enum items.
        /// </summary>
        public virtual void RefreshEnumItems()
        {
            if (_EnumerationDefinition == null)
            {
                _Log.Debug("EnumDataItem :: RefreshEnumItems : EnumerationDefination is Null.",LogType.FileOnly);
                return;
            }
            // Children are cast directly, so a child that is not an EnumItemDefinition throws
            // here.
            foreach (SOLRELIO.Configuration.IConfigurationElement item in _EnumerationDefinition.Children)
            {
                EnumItemDefinition enumItem = (EnumItemDefinition)item;
                if (_Device == null)
                {
                    _Log.Debug("EnumDataItem :: RefreshEnumItems : Device is Null",LogType.FileOnly);
                    return;
                }
                if (enumItem == null)
                {
                    continue;
                }
                // Items whose IncludeIf feature set does not match the device are left out of the
                // list.
                if (!string.IsNullOrEmpty(enumItem.IncludeIf) && !_Device.IsFeatureSetMatch(enumItem.IncludeIf))
                {
                    continue;
                }
                if (_Definition == null)
                {
                    return;
                }
                object unitValue = enumItem.Value;
                SetUnitValue(_Definition.DataType, enumItem.Value, out unitValue);
                string displayText = string.Empty;
                // Display text is the localized prefix, the delimiter and the localized label, for
                // example "Mode" + ": " + "Auto".
                if (!string.IsNullOrEmpty(enumItem.PrefixLabel))
                {
                    displayText += _ResourceProvider.GetString(enumItem.PrefixLabel);
                    displayText += enumItem.Delimiter;
                }
                displayText += _ResourceProvider.GetString(enumItem.Label);
                EnumItem enumValue = new EnumItem(enumItem.Name, unitValue, displayText, _Log);
                enumValue.EnumItemDefinition = enumItem;
                AddEnumItem(enumValue);
            }
            if (Enumeration == null)
            {
                return;
            }
            // A selection built from an earlier list would point at an item no longer shown, so it
            // is dropped.
            if (CurrentEnumDataValue != null && !Enumeration.Contains(CurrentEnumDataValue))
            {
                CurrentEnumDataValue = null;
            }
            if (_Definition == null)
            {
                return;
            }
            if (_Definition.IsSort)
            {
                // The query is read lazily while items are moved; removing each one and adding it
                // at the end leaves the list in text order.
                IEnumerable<EnumItem> query = from variable in Enumeration orderby variable.Text select variable;
                foreach (var variable in query)
                {
                    Enumeration.Remove(variable);
                    Enumeration.Add(variable);
                }
            }
        }
        /// <summary>
        /// Adds the enum item.
        /// </summary>
        /// <param name="Item">The item.</param>
        public void AddEnumItem(string Item)
        {
            EnumItem enumItem = GetEnumItem(Item);
            if (enumItem != null || Enumeration == null)
            {
                return;
            }
            enumItem = new EnumItem(Item, Item, _Log);
            Enumeration.Add(enumItem);
            enumItem.PropertyChanged += new PropertyChangedEventHandler(dataValue_PropertyChanged);
        }
        /// <summary>
        /// Adds the enum item.
        /// </summary>
        /// <param name="dataValue">The data value.</param>
        public void AddEnumItem(EnumItem dataValue)
        {
            if (dataValue == null || Enumeration == null)
            {
                return;
            }
            Enumeration.Add(dataValue);
            dataValue.PropertyChanged += new PropertyChangedEventHandler(dataValue_PropertyChanged);
        }

        /// <summary>
        /// Only visibility changes are passed on, so views rebuild the filtered list when an item
        /// is shown or hidden.
        /// </summary>
        private void dataValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Visible")
            {
                OnPropertyChanged("Enumeration");
            }
        }
        /// <summary>
        /// Gets the current data item.
        /// </summary>
        /// <returns></returns>
        public EnumItem GetCurrentDataItem()
        {
            return CurrentEnumDataValue;
        }
        /// <summary>
        /// Sets the current data item.
        /// </summary>
        /// <param name="selectedDataItem">The selected data item.</param>
        public void SetCurrentDataItem(EnumItem selectedDataItem)
        {
            if (selectedDataItem == null)
            {
                return;
            }
            CurrentEnumDataValue = selectedDataItem;
            Value = selectedDataItem.Value;
            OnPropertyChanged("Value");
        }
        /// <summary>
        /// Sets the current data item.
        /// </summary>
        /// <param name="index">The index.</param>
        public void SetCurrentDataItem(int index)
        {
            EnumItem enumItem = GetEnumItem(index);
            SetCurrentDataItem(enumItem);
        }
        /// <summary>
        /// Sets the current data item.
        /// </summary>
        /// <param name="name">The name.</param>
        public void SetCurrentDataItem(string name)
        {
            EnumItem enumItem = GetEnumItem(name);
            SetCurrentDataItem(enumItem);
        }

        public void SetEnumCurrentDataItem(string value)
        {
            if (_EnumerationDefinition == null)
            {
                return;
            }

            EnumItemDefinition itemDef = _EnumerationDefinition.GetItemMatchingValue(value);
            if (itemDef == null)
            {
                return;
            }
            SetCurrentDataItem(itemDef.Name);
        }
        /// <summary>
        /// Gets the enum item.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public EnumItem GetEnumItem(int index)
        {
            if (Enumeration == null)
            {
                return null;
            }
            // No range check; an index outside the list throws.
            return (EnumItem)Enumeration[index];
        }
        /// <summary>
        /// Removes the enum item.
        /// </summary>
        /// <param name="index">The index.</param>
        public void RemoveEnumItem(int index)
        {
            if (Enumeration == null)
            {
                return;
            }
            EnumItem enumItem = (EnumItem)Enumeration[index];
            RemoveEnumItem(enumItem);
        }
        /// <summary>
        /// Removes all enum items.
        /// </summary>
        public void RemoveAllEnumItems()
        {
            if (Enumeration != null)
            {
                Enumeration.Clear();
                // The backing field is cleared directly, so no change notification is raised.
                _CurrentEnumDataValue = null;
            }
        }
        /// <summary>
        /// Removes the enum item.
        /// </summary>
        /// <param name="enumItem">The enum item.</param>
        public void RemoveEnumItem(EnumItem enumItem)
        {
            if (enumItem == null || Enumeration == null)
            {
                return;
            }
            Enumeration.Remove(enumItem);
            OnPropertyChanged("Enumeration");
        }
        /// <summary>
        /// Removes the enum item.
        /// </summary>
        /// <param name="name">The name.</param>
        public void RemoveEnumItem(string name)
        {
            EnumItem enumItem = GetEnumItem(name);
            if (enumItem != null)
            {
                RemoveEnumItem(enumItem);
            }
        }
        /// <summary>
        /// Shows the item.
        /// </summary>
        /// <param name="index">The index.</param>
        public void ShowItem(int index)
        {
            EnumItem enumItem = GetEnumItem(index);
            ShowItem(enumItem);
        }
        /// <summary>
        /// Shows the item.
        /// </summary>
        /// <param name="name">The name.</param>
        public void ShowItem(string name)
        {
            EnumItem enumItem = GetEnumItem(name);
            ShowItem(enumItem);
        }
        /// <summary>
        /// Shows the item.
        /// </summary>
        /// <param name="enumItem">The enum item.</param>
        public void ShowItem(EnumItem enumItem)
        {
            if (enumItem == null)
            {
                return;
            }
            enumItem.Visible = true;
        }
        /// <summary>
        /// Hides the item.
        /// </summary>
        /// <param name="index">The index.</param>
        public void HideItem(int index)
        {
            EnumItem enumItem = GetEnumItem(index);
            HideItem(enumItem);
        }
        /// <summary>
        /// Hides the item.
        /// </summary>
        /// <param name="name">The name.</param>
        public void HideItem(string name)
        {
            EnumItem enumItem = GetEnumItem(name);
            HideItem(enumItem);
        }
        /// <summary>
        /// Hides the item.
        /// </summary>
        /// <param name="enumItem">The enum item.</param>
        public void HideItem(EnumItem enumItem)
        {
            if (enumItem == null)
            {
                return;
            }
            enumItem.Visible = false;
        }
        /// <summary>
        /// Gets the enum item.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public EnumItem GetEnumItem(string name)
        {
            if (Enumeration == null)
            {
                return null;
            }
            return Enumeration.GetEnumItem(name);
        }
        /// <summary>
        /// Refreshes the Enumeration.
        /// </summary>
        public void Refresh()
        {
            OnPropertyChanged("Enumeration");
        }
    }
}
