#region Using Directives

using System;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Device;
using SOLRELIO.Client;
using SOLRELIO.Localization;
using SOLRELIO.Util;

#endregion

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Data item of a control.
    /// </summary>
    public class DataItem :DataItemBase, IDataItem, IDisposable
    {
        #region Private and Protected Fields
        protected string _Text = string.Empty;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor for creating Data Item using Device and Definition
        /// </summary>
        /// <param name="dataItemDefinition">Definition of the Data Item</param>
        /// <param name="device">Device object</param>
        /// <param name="stringProvider">Object to get resource strings</param>
        public DataItem(VariableDefinition dataItemDefinition, IClientDevice device, IResourceProvider stringProvider, ILogger logger)
            : base(dataItemDefinition, device, stringProvider, logger)
        {
            _Log = logger; 
        }
        #endregion

        #region Events
        /// <summary>
        /// Event to notify that the data item is hidden.
        /// </summary>
        private DataItemEventArgs.DataItemHiddenEventDelegate _DataItemHidden;
        public event DataItemEventArgs.DataItemHiddenEventDelegate DataItemHidden
        {
            add { _DataItemHidden += value; }
            remove { _DataItemHidden -= value; }
        }

        /// <summary>
        /// Event to notify that the data item is visible.
        /// </summary>
        private DataItemEventArgs.DataItemVisibleEventDelegate _DataItemVisible;
        public event DataItemEventArgs.DataItemVisibleEventDelegate DataItemVisible
        {
            add { _DataItemVisible += value; }
            remove { _DataItemVisible -= value; }
        }

        /// <summary>
        /// Event to notify that the data item is enabled.
        /// </summary>
        private DataItemEventArgs.DataItemEnabledEventDelegate _DataItemEnabled;
        public event DataItemEventArgs.DataItemEnabledEventDelegate DataItemEnabled
        {
            add { _DataItemEnabled += value; }
            remove { _DataItemEnabled -= value; }
        }

        /// <summary>
        /// Event to notify that the data item is disabled.
        /// </summary>
        private DataItemEventArgs.DataItemDisabledEventDelegate _DataItemDisabled;
        public event DataItemEventArgs.DataItemDisabledEventDelegate DataItemDisabled
        {
            add { _DataItemDisabled += value; }
            remove { _DataItemDisabled -= value; }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Set or Get the Text.
        /// </summary>
        public virtual string Text
        {
            get {
                // Each read re-formats from Value; when Value is null the previous text is
                // returned unchanged.
                GetFormatedText();
                return _Text; 
            }
            set
            {
                // Only user edits go through: SetValue turns the flag off while it raises Text
                // notifications, so a binding refresh does not echo the value back into
                // SetUserValue. The flag is false until the first non-null SetValue.
                if (_TextChangeNotify)
                    SetUserValue(value);
            }
        }

        /// <summary>
        /// Set or Get the user value of the control(including UI element's DataItemOject Implementations)
        /// </summary>
        public object UserValue
        {
            get { return Value; }
            set
            {
                SetUserValue(value);
            }
        }

        public object OldValue
        {
            get; set;
        }

        /// <summary>
        /// Validation error to be shown to the user
        /// </summary>
        public string ValidationError
        {
            get;
            set;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets the formated text of the data item.
        /// </summary>
        public virtual void GetFormatedText()
        {
            if (Value == null)
                return;

            _Text = Value.ToString();
        }

        /// <summary>
        /// Sets the user value of the control(including UI element's DataItemOject Implementations)
        /// </summary>
        /// <param name="value">value of the control</param>
        public virtual void SetUserValue(object value)
        {   
            if (_Definition == null)
            {
                _Log.Error("DataItem :: SetUserValue : Definition is Null.", LogType.FILE);
                return;
            }
            // Null or empty input is ignored for every data type except "String", where it is
            // accepted so a text can be cleared.
            if (value == null || string.IsNullOrEmpty(value.ToString()))
            {
                if (_Definition.DataType != "String")
                {
                    _Log.Error("DataItem :: SetUserValue : UserValue is Null", LogType.FILE);
                    return;
                }
            }
            //Setting DeviceValue as OldValue.
            OldValue = _DeviceValue;
            SetFormatedValue(value);
            ValueComparer vc = new ValueComparer(_Definition.DataType, _Log);
            // The item is hot when the formatted user value differs from the device value under
            // the comparer for the definition's data type; an entry equal to the device value
            // clears the hot state.
            IsHot = (vc.Comapre(_DeviceValue, Value) == 0) ? false : true;
            OnUserValueChanged(this, new DataItemEventArgs(this));

            
        }

        /// <summary>
        /// Stores the typed value as the user value and raises the user value changed event. No
        /// Text notification is raised, so a box being typed in is not re-formatted.
        /// </summary>
        /// <param name="value">Changed value</param>
        public virtual void SetUserChangedValue(object value)
        {
            _UserValue = value;
            OnUserValueChanged(this, new DataItemEventArgs(this));
        }

        /// <summary>
        /// Sets the user value for a control.
        /// </summary>
        /// <param name="userValue">User value for a control.</param>
        public void SetFormatedValue(object userValue)
        {
            if (_Definition == null || _Device == null)
                return;

            if (!string.IsNullOrEmpty(_Definition.FormatString))
            {
                // FormatString takes precedence over DynamicPrecision; only when neither is set is
                // the value stored unformatted. Nothing is stored when definition or device is
                // null.
                Value = _Device.GetFormattedText(_Definition.Formatter, userValue, _Definition.FormatString);
            }
            else
            {
                if (!string.IsNullOrEmpty(_Definition.DynamicPrecision))
                {
                    Value = _Device.GetFormattedText(_Definition.Formatter, userValue, _Definition.DynamicPrecision);
                }
                else
                {
                    Value = userValue;
                }
            }
        }

        protected void OnDataItemHidden()
        {
            if (_DataItemHidden != null)
                _DataItemHidden(this, new DataItemEventArgs(this));
        }

        protected void OnDataItemVisible()
        {
            if (_DataItemVisible != null)
                _DataItemVisible(this, new DataItemEventArgs(this));
        }

        protected void OnDataItemEnabled()
        {
            if (_DataItemEnabled != null)
                _DataItemEnabled(this, new DataItemEventArgs(this));
        }

        protected void OnDataItemDisabled()
        {
            if (_DataItemDisabled != null)
                _DataItemDisabled(this, new DataItemEventArgs(this));
        }

        /// <summary>
        /// Sets the value for the DataItem
        /// </summary>
        /// <param name="value">value to be Set</param>
        public override void SetValue(object value)
        {
            // Null is ignored, so Value cannot be cleared through this setter; an empty string for
            // a String item still passes.
            if (value != null)
            {
                _TextChangeNotify = false;
                _UserValue = value;
                OnPropertyChanged("Value");
                OnPropertyChanged("Text");
                OnPropertyChanged("UserValue");
                _TextChangeNotify = true;
            }
        }

        /// <summary>
        /// String represenatation of Data Item
        /// </summary>
        /// <returns>Data Item in string format</returns>
        public override string ToString()
        {
            return string.Format("{0} = {1}", Name, Text);
        }

        /// <summary>
        /// Sets the device value as per the DataItem and updated the UI Values only if the device value is not hot
        /// </summary>
        /// <param name="itemValueResult">ItemValue Object providing the value from Device</param>
        public virtual void SetDeviceValue(ItemValueResult itemValueResult)
        {
            if (itemValueResult == null)
            {
                _Log.Error("DataItem :: SetDeviceValue : ItemValueResult is Null.", LogType.FILE);
                return;
            }
            SetDeviceValueInternal(itemValueResult.Value);
            // While the user has an unsaved edit, only the device value is updated and the entry
            // on screen is kept.
            if (IsHot == false)
            {
                Value = itemValueResult.Value;
                SetFormatedValue(Value);
            }
        }

        protected void SetDeviceValueInternal(object value)
        {
            if (_Definition == null)
            {
                _Log.Debug("DataItem :: SetDeviceValueInternal : Defination is Null.", LogType.FILE);
                return;
            }
            ValueComparer vc = new ValueComparer(_Definition.DataType, _Log);
            // DeviceValueChanged is raised before DeviceValue is assigned, so its handlers still
            // read the previous device value. ReadCompleted is raised on every read, changed or
            // not.
            if (vc.Comapre(_DeviceValue, value) != 0)
            {
                OnDeviceValueChanged(this, new DataItemEventArgs(this));
                DeviceValue = value;
            }
            OnReadCompleted(this, new DataItemEventArgs(this));
        }

        /// <summary>
        /// Sets the device value as per the DataItem , Updates the UI Values and
        /// at last Raising appropriate device value & readcompleted events if required
        /// </summary>
        /// <param name="itemValueResult">ItemValue Object providing the value from Device</param>
        public virtual void ForceSetDeviceValue(ItemValueResult itemValueResult)
        {
            if (itemValueResult == null)
            {
                _Log.Error("DataItem :: ForceSetDeviceValue : ItemValueResult is Null.", LogType.FILE);
                return;
            }
            // Unlike SetDeviceValue, this overwrites the user value even when the item is hot, and
            // the value is stored without formatting.
            Value = itemValueResult.Value;
            SetDeviceValueInternal(Value);
        }

        /// <summary>
        /// Sets the device value as per the DataItem , Updates the UI Values and
        /// at last Raising appropriate device value & readcompleted events if required
        /// </summary>
        /// <param name="itemValueResult">itemValueResult value from Device</param>
        public virtual void ForceSetDeviceValue(object itemValueResult)
        {
            if (itemValueResult == null)
            {
                _Log.Debug("DataItem :: ForceSetDeviceValue : Error to load itemValue Result.", LogType.FILE);
                return;
            }
            Value = itemValueResult;
            SetDeviceValueInternal(Value);
        }
        
        /// <summary>
        /// Gets the Value, and sets to a writable object which needs to be written externally
        /// </summary>
        /// <returns>ItemValue to be written</returns>
        public virtual ItemValue GetWritableValue()
        {
            if (_Definition == null)
            {
                _Log.Info("DataItem :: GetWritableValue : Defination is Null.", LogType.FILE);
                return null;
            }
            return new ItemValue(new ItemIdentifier(_Definition.Name))
            {
                Value = Value
            };
        }

        /// <summary>
        /// Gets the item to be read for this DataItem
        /// </summary>
        /// <returns>Item to be read</returns>
        public virtual Item GetItemToRead()
        {
            if (_Definition == null)
            {
                _Log.Info("DataItem :: GetWritableValue : Defination is Null.", LogType.FILE);
                return null;
            }
            Item writableItem = new Item(new ItemIdentifier(_Definition.Name));
            return writableItem;
        }
        #endregion
    }
}
