/*
 * Ties a group of radio-button controls to one enumerated device variable named by
 * Definition.Name. Initialize reads that variable once and, in the read callback, marks as default
 * the RadioButtonDefinition whose enum value equals the value read. Value changes on DataItem and
 * image clicks rerun UpdateBackGroudandStatusonValueChanged, which finds each enum item's control
 * through the Controller, rewires its handlers and marks the data item Good when the device value
 * matches a checked button. Checking a button either writes its enum value to the device or holds
 * it as a hot user value. Dispose unhooks these handlers.
 */
#region Using Directives

using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Delegates;
using SOLRELIO.Device;
using SOLRELIO.UI;

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#endregion Using Directives

namespace SOLRELIO.Controls
{
    /// <summary>
    /// WaveRadiobutton option set.
    /// </summary>
    [System.CLSCompliant(false)]
    public partial class WaveRadioButtonOptionSet : DataControl
    {
        #region Member Variable

        /// <summary>
        /// Enumeration for the variable, as last fetched by GetEnumDataItem. Several handlers
        /// replace it on each call, and Dispose uses the last one to unhook handlers before
        /// disposing it.
        /// </summary>
        EnumerationDefinition EnumdataItem;

        #endregion Member Variable

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public WaveRadioButtonOptionSet()
        {
            InitializeComponent();
        }

        #endregion Constructor

        #region IControl Implementation

        /// <summary>
        /// Control Initialization.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            if (DataItem == null || Definition == null || Device == null)
            {
                Logger.Error("WaveRadioButtonOptionSet:: Initialize : Failed to initialize. DataItem or Definition or Device is Null", SOLRELIO.Util.LogType.System);
                return;
            }

            // The handler is attached before the remaining checks, so value-change handling stays
            // active even when Initialize returns early below.
            DataItem.PropertyChanged += DataItemPropertyChanged;

            if (Definition == null || this.DataItem.Definition == null || this.DataItem.Value == null)
            {
                _Log.Error("WaveRadioButtonOptionSet:: Initialize : Definition is null", SOLRELIO.Util.LogType.System);
                return;
            }

            // With an empty variable name nothing is read, so no radio button is marked as
            // default.
            if (!string.IsNullOrEmpty(Definition.Name))
            {
                SOLRELIO.Data.ItemCollection itemCollection = new SOLRELIO.Data.ItemCollection();
                itemCollection.Add(new Item(Definition.Name));

                if (Definition == null)
                {
                    _Log.Error("WaveRadioButtonOptionSet:: Initialize : Failed to initialize. DataItem or Definition or Device is Null", SOLRELIO.Util.LogType.System);
                    return;
                }

                // The read completes asynchronously at high priority. The IsDefault flags are set
                // in the callback, after Initialize has returned, and only when the response
                // carries a result collection.
                Device.ReadAsync(
                    new OperationContext { Priority = Priorities.High, OperationMode = Device.OperationMode },
                    itemCollection,
                    new DeviceReadCallback(readResponse =>
                    {
                        if (readResponse != null && readResponse.ResultCollection != null)
                        {
                            short value = -1;

                            if (Definition == null || Definition.Name == null || this.DataItem.Value == null || this.DataItem.Definition.Value == null)
                            {
                                _Log.Error("WaveRadioButtonOptionSet:: Initialize : Definition or Name or Value is null", SOLRELIO.Util.LogType.System);
                                return;
                            }

                            if (readResponse.ResultCollection[Definition.Name].Value == null)
                            {
                                Logger.Error("WaveRadioButtonOptionSet:: Initialize :Data Item value is Null", SOLRELIO.Util.LogType.System);
                                return;
                            }

                            // The raw value is parsed as text into a short; for example "2" gives
                            // 2, while "2.5" or a number beyond the short range fails and leaves
                            // every IsDefault flag as it was.
                            if (!short.TryParse(readResponse.ResultCollection[Definition.Name].Value.ToString(), out value))
                            {
                                _Log.Error(String.Format("WaveRadioButtonOptionSet :: Initialize : Failed to initialize. Value {0} is not able to convert to integer type", readResponse.ResultCollection[Definition.Name].Value), SOLRELIO.Util.LogType.System);
                                return;
                            }

                            EnumdataItem = GetEnumDataItem();

                            if (EnumdataItem != null)
                            {
                                foreach (IConfigurationElement EnumItem in EnumdataItem.Children)
                                {
                                    EnumItemDefinition enumItemDefinition = (EnumItemDefinition)EnumItem;
                                    if (enumItemDefinition == null)
                                    {
                                        _Log.Error(String.Format("WaveRadioButtonOptionSet :: Initialize : Failed to get element from EnumDataItem {0} Childrens. EnumItem Definition is Null", EnumdataItem.Name), SOLRELIO.Util.LogType.System);
                                        continue;
                                    }
                                    // Only enum items that have a RadioButtonDefinition of the
                                    // same name under Definition are updated; other items are
                                    // skipped.
                                    RadioButtonDefinition buttonpValue = Definition.GetElement(enumItemDefinition.Name) as RadioButtonDefinition;
                                    if (buttonpValue != null)
                                    {
                                        // Example: if the read gave 2 and this button's enum value
                                        // is 2, the button becomes the default; buttons with any
                                        // other value get IsDefault set to false.
                                        int DropdownItemvalue = EnumdataItem.GetItemValue(buttonpValue.Name);
                                        if (value == DropdownItemvalue)
                                        {
                                            buttonpValue.IsDefault = true;
                                        }
                                        else
                                        {
                                            buttonpValue.IsDefault = false;
                                        }
                                    }
                                }
                            }
                        }

                    }));
            }
        }

        /// <summary>
        /// Get Enum DataItem.
        /// </summary>
        /// <returns> EnumarationDefinition.</returns>
        private EnumerationDefinition GetEnumDataItem()
        {
            // Each link in the chain must be present. A missing controller, device, configuration
            // or definition, an unknown variable or an unknown enumeration all yield null.
            if (Controller != null && Controller.Device != null && Controller.Device.FDADeviceConfiguration != null && Definition != null)
            {
                VariableDefinition variableDefinition = Controller.Device.GetVariableDefinition(Definition.Name);
                if (variableDefinition != null)
                {
                    // The variable definition's Enum field names the enumeration to fetch from the
                    // device configuration.
                    EnumerationDefinition enumDataItem = Controller.Device.FDADeviceConfiguration.GetEnumeration(variableDefinition.Enum);
                    if (enumDataItem != null)
                    {
                        return enumDataItem;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Close control.
        /// </summary>
        public override void Close()
        {
            base.Close();
        }

        /// <summary>
        /// Dispose control
        /// </summary>
        /// <param name="disposable">true/false</param>
        protected override void Dispose(bool disposable)
        {
            if (disposable)
            {
                if (DataItem != null)
                {
                    DataItem.PropertyChanged -= DataItemPropertyChanged;
                }

                // Unhooks the handlers that UpdateBackGroudandStatusonValueChanged attached to
                // each enum item's control, so those controls stop calling back into this disposed
                // set.
                if (EnumdataItem != null && Controller != null)
                {
                    foreach (IConfigurationElement EnumItem in EnumdataItem.Children)
                    {
                        EnumItemDefinition enumItemDefinition = (EnumItemDefinition)EnumItem;
                        IControl control = Controller.GetControl(enumItemDefinition.Name);
                        if (control != null)
                        {
                            RadioButton radiobuttoncnrlvalue = control as RadioButton;
                            if (radiobuttoncnrlvalue != null)
                            {
                                radiobuttoncnrlvalue.radiobutton.Checked -= RadioButtonChecked;
                                radiobuttoncnrlvalue.radiobutton.Unchecked -= RadioButtonUnchecked;
                                radiobuttoncnrlvalue.image.MouseUp -= ImageMouseUp;
                            }

                            radiobuttoncnrlvalue = null;
                        }

                        control = null;
                    }
                }

                if (EnumdataItem != null)
                {
                    EnumdataItem.Dispose();
                    EnumdataItem = null;
                }
            }
            // Base disposal runs last, after this class has released its own subscriptions and
            // enumeration.
            base.Dispose(disposable);
        }

        /// <summary>
        /// WaveRadioButtonOptionSet DataItem property changed event.
        /// </summary>
        /// <param name="sender">Sender Object.</param>
        /// <param name="e">Propertychanged event args.</param>
        protected override void DataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Value changes trigger the refresh; other property notifications from the data
            // item are ignored.
            if (e.PropertyName == "Value")
            {
                UpdateBackGroudandStatusonValueChanged();
            }
        }

        /// <summary>
        /// RadioButtonControl Click Event.
        /// </summary>
        /// <param name="sender">sender Object.</param>
        /// <param name="e">Mouse event args.</param>
        private void ImageMouseUp(object sender, MouseButtonEventArgs e)
        {
            UpdateBackGroudandStatusonValueChanged();
        }

        /// <summary>
        /// Update RadiobuttonControl Backgroudn and status. 
        /// </summary>
        private void UpdateBackGroudandStatusonValueChanged()
        {
            // The enumeration is fetched again on each call, so the cached field follows the
            // current device configuration.
            EnumdataItem = GetEnumDataItem();
            if (EnumdataItem != null && Controller != null)
            {
                foreach (IConfigurationElement enumItem in EnumdataItem.Children)
                {
                    EnumItemDefinition enumItemDefinition = (EnumItemDefinition)enumItem;
                    IControl control = Controller.GetControl(enumItemDefinition.Name);
                    if (control != null)
                    {
                        RadioButton radioButton = control as RadioButton;
                        if (radioButton != null)
                        {
                            // Each handler is removed before it is added, which keeps exactly one
                            // subscription per control. This method runs on every value change and
                            // click, and removing a handler that is not attached does nothing.
                            radioButton.radiobutton.Checked -= RadioButtonChecked;
                            radioButton.radiobutton.Unchecked -= RadioButtonUnchecked;
                            radioButton.image.MouseUp -= ImageMouseUp;
                            radioButton.radiobutton.Checked += RadioButtonChecked;
                            radioButton.radiobutton.Unchecked += RadioButtonUnchecked;
                            radioButton.image.MouseUp += ImageMouseUp;
                            // The button's enum value is compared with the current device value;
                            // for example device value 3 and a checked button with value 3 clear
                            // its background and set the status to Good.
                            int dropdownbuttonvalue = EnumdataItem.GetItemValue(radioButton.Definition.Name);
                            int value = -1;

                            if (DataItem.DeviceValue != null)
                            {
                                // A non-integer device value returns from the whole method, so the
                                // remaining buttons are neither rewired nor updated.
                                if (!int.TryParse(DataItem.DeviceValue.ToString(), out value))
                                {
                                    _Log.Error(String.Format("WaveRadioButtonOptionSet :: UpdateBackGroudandStatusonValueChanged : Failed to update background status. Value {0} is not able to convert to integer type", DataItem.DeviceValue), SOLRELIO.Util.LogType.System);
                                    return;
                                }
                                if (value == dropdownbuttonvalue && radioButton.IsChecked())
                                {
                                    radioButton.SetBackgroundempty();
                                    this.DataItem.Status = IOStatus.Good;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// RadioButton UnChecked Event.
        /// </summary>
        /// <param name="sender">Sender Object.</param>
        /// <param name="e">Routed event args.</param>
        private void RadioButtonUnchecked(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.RadioButton nameofButton = sender as System.Windows.Controls.RadioButton;
            if (nameofButton != null)
            {
                // The sender is the inner WPF radio button, and its Name is used as the control
                // key, so it must match the name under which the Controller holds the wrapper.
                IControl control = Controller.GetControl(nameofButton.Name);
                if (control != null)
                {
                    RadioButton waveRadioButton = control as RadioButton;
                    if (waveRadioButton != null)
                    {
                        // Unchecking marks the wrapper as unchecked and resets the status to Good,
                        // whatever the device value is.
                        waveRadioButton.RadioButtonChecked(false);
                        this.DataItem.Status = IOStatus.Good;
                    }
                }
            }
        }

        /// <summary>
        /// Radiobutton Checked event.
        /// </summary>
        /// <param name="sender">Object sender.</param>  
        /// <param name="e">Routed event args.</param>
        private void RadioButtonChecked(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.RadioButton nameofButton = sender as System.Windows.Controls.RadioButton;
            if (nameofButton == null || Definition == null)
            {
                Logger.Error("WaveRadioButtonOptionSet :: RadioButtonChecked: Radiobutton_Checked event failed. RadioButton or Defintiion is Null", SOLRELIO.Util.LogType.System);
                return;
            }
            IControl control = Controller.GetControl(nameofButton.Name);
            if (control != null)
            {
                RadioButton waveRadioButton = control as RadioButton;
                EnumdataItem = GetEnumDataItem();

                if (EnumdataItem == null || waveRadioButton == null)
                {
                    Logger.Error("WaveRadioButtonOptionSet :: RadioButtonChecked: Failed to get EnumDataItem. EnumDataItem or RadioButton is Null", SOLRELIO.Util.LogType.System);
                    return;
                }

                int enumvalue = -1;
                enumvalue = EnumdataItem.GetItemValue(waveRadioButton.Definition.Name);
                int SelectedIndex = -1;

                // If the device has no value yet, SelectedIndex stays -1, so any button whose enum
                // value is not -1 counts as a change.
                if (DataItem.DeviceValue != null && !int.TryParse(DataItem.DeviceValue.ToString(), out SelectedIndex))
                {
                    _Log.Error(String.Format("WaveRadioButtonOptionSet :: RadioButtonChecked : Radiobutton_Checked event failed. Value {0} is not able to convert to integer type", DataItem.DeviceValue), SOLRELIO.Util.LogType.System);
                    return;
                }

                // Example: device value 1 and a checked button with enum value 3 differ, so the
                // new value is written or held; if both are 3, the else branch only confirms the
                // current state.
                if ((SelectedIndex != enumvalue) && Controller != null)
                {
                    // AutoWrite on either the button or the whole set sends the enum value
                    // straight to the device. Otherwise the value is stored as a hot user value,
                    // and the button is marked as checked.
                    if (waveRadioButton.Definition.AutoWrite || Definition.AutoWrite)
                    {
                        ItemValueCollection Items = new ItemValueCollection();
                        Items.Add(new ItemValue(Definition.Name, enumvalue));
                        Controller.WriteAsync(new OperationContext(), Items, delegate(WriteResponse writeResponse)
                        {
                            if (writeResponse != null)
                            {
                                bool isGood = StatusCode.IsGood(writeResponse.Status);
                            }
                        });
                    }
                    else
                    {
                        DataItem.SetUserValue(enumvalue);
                        DataItem.IsHot = true;
                        waveRadioButton.SetDataItemChecked(true);
                    }
                    // Status stays Uncertain in both paths until a later Value change reruns the
                    // refresh and finds a matching checked button.
                    this.DataItem.Status = IOStatus.Uncertain;
                }
                else
                {
                    // When the checked value already equals the device value, both this data item
                    // and the button's data item lose their hot flag, and the status returns to
                    // Good.
                    DataItem.SetUserValue(enumvalue);
                    waveRadioButton.SetBackgroundempty();
                    waveRadioButton.DataItem.IsHot = false;
                    DataItem.IsHot = false;
                    this.DataItem.Status = IOStatus.Good;
                }
            }
        }
        #endregion IControl Implementation

    }
}
