/*
 * Shows one process variable on a circular gauge, together with its label, formatted value and
 * unit. The variable is picked at run time from the current entry of an enumeration data item.
 * When that item is read, DataItemPropertyChanged looks up the selected variable's definition and
 * passes its limit names on. It then reads the variable asynchronously to set the pointer and
 * value text, and a second read sets the unit text. Limit item changes are moved to the UI thread
 * and flow through SetGaugeLimit into UpdateScalePrecision and SetLimits, which rescale the gauge
 * and replay the last value through ValueChanged. Initialize applies the margin, the colours and a
 * default 0 to 100 scale, then binds the control to itself; Loaded and Unloaded share a flag so a
 * reloaded control reapplies its colours.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Device;
using SOLRELIO.Util;
using SOLRELIO.UI;
using SOLRELIO.Delegates;
using SOLRELIO.Core;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Interaction logic for PVGuage.xaml
    /// </summary>
    public partial class PVGuageControl : DataControl
    {
        /// <summary>
        /// Depenbdancy property for setting value of Guage
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
          DependencyProperty.Register("Value", typeof(double), typeof(PVGuageControl));

        /// <summary>
        /// Depenbdancy property for setting MinimunValue of Guage
        /// </summary>
        public static readonly DependencyProperty MinimumValueProperty =
          DependencyProperty.Register("MinimumValue", typeof(float), typeof(PVGuageControl),
          new UIPropertyMetadata());

        /// <summary>
        /// Depenbdancy property for setting MaximumValue of Guage
        /// </summary>
        public static readonly DependencyProperty MaximumValueProperty =
          DependencyProperty.Register("MaximumValue", typeof(float), typeof(PVGuageControl),
          new UIPropertyMetadata());

        /// <summary>
        /// Depenbdancy property for setting OptimalRangeMinValue of Guage
        /// </summary>
        public static readonly DependencyProperty OptimalRangeMinValueProperty =
          DependencyProperty.Register("OptimalRangeMinValue", typeof(float), typeof(PVGuageControl),
          new UIPropertyMetadata());

        /// <summary>
        /// Depenbdancy property for setting OptimalRangeMaxValue of Guage
        /// </summary>
        public static readonly DependencyProperty OptimalRangeMaxValueProperty =
          DependencyProperty.Register("OptimalRangeMaxValue", typeof(float), typeof(PVGuageControl),
          new UIPropertyMetadata());

        #region Member Variables

        private string _PVLabelText = String.Empty;
        private bool _EnableStatus;
        private string _PVGaugeValue;
        private string _PVUnitText;
        private string _SubscriptionName = String.Empty;
        private string _LowerLimitItemName = String.Empty;
        private string _UpperLimitItemName = String.Empty;
        private object _UnitDataItemValue;
        private string _UnitVariable = String.Empty;
        /// <summary>
        /// Name of the enumeration entry whose variable is currently shown; DataItemPropertyChanged
        /// compares against it to skip repeated notifications, and the Unloaded handler clears it.
        /// </summary>
        private string _CurrentPvEnumName = string.Empty;
        private string _CurrentUnit = String.Empty;
        /// <summary>
        /// Last limit pair that SetGaugeLimit recorded when either bound differed from the previous
        /// pair.
        /// </summary>
        private float _OldLowerLimit;
        private float _OldUpperLimit;
        /// <summary>
        /// Set by the Unloaded handler only when Controller and its Device exist; the Loaded
        /// handler acts only while it is true and then clears it.
        /// </summary>
        private bool _isControlUnloaded;
        /// <summary>
        /// Last value read for the selected variable, parsed as double; SetLimits passes it back to
        /// ValueChanged so the pointer is redrawn against a new scale.
        /// </summary>
        private double _CurrenValue;
        /// <summary>
        /// Set to true when an entry starts loading, and set back to false only in the unit read
        /// callback; with the name check it keeps the same entry from being processed again
        /// meanwhile.
        /// </summary>
        private bool _CurrentPvEnum;
        private bool _IsActive;

        private DataItem _DataItemVariable;

        /// <summary>
        /// Holds the selected variable's definition (dataItemDef), which UpdateScalePrecision uses
        /// to format limit values the same way as the gauge value.
        /// </summary>
        private VariableDefinition _UnitVariableDefinition;
        #endregion

        #region Properites

        
        /// <summary>
        /// The notifying properties here reach the markup because Initialize and the Loaded handler
        /// set DataContext to this control.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return _IsActive;
            }
            set
            {
                _IsActive = value;
                OnPropertyChanged("IsActive");
            }
        }
        /// <summary>
        /// Enable status for process vlriable
        /// </summary>
        public bool EnableStatus
        {
            get
            {
                return _EnableStatus;
            }

            set
            {
                _EnableStatus = value;
                OnPropertyChanged("EnableStatus");
            }
        }

        /// <summary>
        /// Lable Text for pvValue
        /// </summary>
        public string PVLabelText
        {
            get
            {
                return _PVLabelText;
            }

            set
            {
                _PVLabelText = value;
                OnPropertyChanged("PVLabelText");
            }
        }

        /// <summary>
        /// PV Gauge Value
        /// </summary>
        public string PVGaugeValue
        {
            get
            {
                return _PVGaugeValue;
            }

            set
            {
                _PVGaugeValue = value;
                OnPropertyChanged("PVGaugeValue");
            }
        }

        /// <summary>
        /// PV Unit Text
        /// </summary>
        public string PVUnitText
        {
            get
            {
                return _PVUnitText;
            }

            set
            {
                _PVUnitText = value;
                OnPropertyChanged("PVUnitText");
            }
        }

        /// <summary>
        /// DataItem Value for Unit Variable
        /// </summary>
        public object UnitDataItemValue
        {
            get
            {
                return _UnitDataItemValue;
            }

            // Unlike the text properties, this setter raises no change notification, so bindings
            // to it do not refresh.
            protected set
            {
                _UnitDataItemValue = value;
            }
        }

        #region Gauge properties

        /// <summary>
        /// Sets and retrieves the Value for Guage
        /// </summary>
        public double Value
        {
            get { return ((double)GetValue(ValueProperty)); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Sets and retrieves the Value for MinimumValue
        /// </summary>
        public float MinimumValue
        {
            get { return ((float)GetValue(MinimumValueProperty)); }
            set { SetValue(MinimumValueProperty, value); }
        }

        /// <summary>
        /// Sets and retrieves the Value for MaximumValue
        /// </summary>
        public float MaximumValue
        {
            get { return ((float)GetValue(MaximumValueProperty)); }
            set { SetValue(MaximumValueProperty, value); }
        }

        /// <summary>
        /// Sets and retrieves the Value for OptimalRangeMinValue
        /// </summary>
        public float OptimalRangeMinValue
        {
            get { return ((float)GetValue(OptimalRangeMinValueProperty)); }
            set { SetValue(OptimalRangeMinValueProperty, value); }
        }

        /// <summary>
        /// Sets and retrieves the Value for OptimalRangeMaxValue
        /// </summary>
        public float OptimalRangeMaxValue
        {
            get { return ((float)GetValue(OptimalRangeMaxValueProperty)); }
            set { SetValue(OptimalRangeMaxValueProperty, value); }
        }
        #endregion
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes PVGuageControl
        /// </summary>
        public PVGuageControl()
        {

            InitializeComponent();

            // Both handlers are detached again in Dispose(true).
            this.Unloaded += new RoutedEventHandler(GuageControl_Unloaded);
            this.Loaded += new RoutedEventHandler(GuageControl_Loaded);
        } 

        #endregion

        #region Override Methods

        /// <summary>
        /// Called when data items are read.
        /// </summary>
        protected override void OnDataItemRead()
        {
            // DataItem comes from the base class; when it is not an EnumDataItem the cast yields
            // null and DataItemPropertyChanged ignores it.
            if (this.DataItem == null)
            {
                return;
            }

            DataItemPropertyChanged(DataItem as EnumDataItem);
        }

        /// <summary>
        /// Event thats fired when the value of the guage changes
        /// </summary>
        /// <param name="newValue">latest value</param>
        public void ValueChanged(object newValue)
        {
            // Stays 0 when newValue is null or its text does not parse as a float, so "abc" moves
            // the pointer to 0.
            float resultValue = 0;

            try
            {
                if (newValue != null)
                {
                    float.TryParse(newValue.ToString(), out resultValue);
                }

                // Guage is a UI element, so the assignment must run on its dispatcher thread;
                // Invoke blocks the caller until it completes.
                if (this.Dispatcher.CheckAccess())
                {
                    this.Guage.CurrentValue = resultValue;
                    this.Guage.UpdateLayout();
                }
                else
                {
                    this.Dispatcher.Invoke(delegate()
                    {
                        this.Guage.CurrentValue = resultValue;
                        this.Guage.UpdateLayout();
                    });
                }
            }
            catch(Exception exe)
            {
                // Only the parse and the first assignment are covered; the dispatcher call below
                // lies outside the try, so its exceptions reach the caller.
                _Log.Exception("Exception Captured on ValueChanged",exe);
            }

            //If current value updated in guage and it is
            //the same as tbe old value then need to increment
            //the guage value in guagecontrol to 
            //enable the pointer redraw from GuageValueChanged event
            // This code also runs through the dispatcher, as above.
            this.Dispatcher.Invoke(delegate()
            {
                // The block above normally leaves CurrentValue equal to resultValue, so the nudge
                // usually applies: a value of 42 ends at 42.00001, and 0 ends at 0.00001.
                if (resultValue == this.Guage.CurrentValue || resultValue == 0)
                {
                    this.Guage.CurrentValue = this.Guage.CurrentValue + .00001;
                }

                this.Guage.UpdateLayout();
            });
        }

        /// <summary>
        /// Initializes Control
        /// </summary>
        public override void Initialize() 
        {
            // Definition must already be set and is read as GaugeControlDefinition for the margin
            // and the optimal range text.
            GaugeControlDefinition guageControlDefinition = Definition as GaugeControlDefinition;
            this.Guage.IsWaitingForCallback = false;
            base.Initialize();
            UpdateText();

            if (!String.IsNullOrEmpty(guageControlDefinition.Margin))
            {
                string[] marginValues = this.Definition.Margin.Split(',');
                this.Margin = new Thickness(Convert.ToDouble(marginValues[0]), Convert.ToDouble(marginValues[1]), Convert.ToDouble(marginValues[2]), Convert.ToDouble(marginValues[3]));
            }
            
            // Colours and optimal bounds are set first; the scale is then reset to 0 to 100 until
            // limit items supply real bounds through SetGaugeLimit.
            SetOptimalRanges();

            SetMinimumGaugeRange();

            // Binding to itself lets the markup show PVLabelText, PVGaugeValue, PVUnitText and the
            // other properties.
            this.DataContext = this;
        }
       
        /// <summary>
        /// Sets Minimum Range for Gauge
        /// </summary>
        private void SetMinimumGaugeRange()
        {
            // Fallback scale, used at initialization and when SetGaugeLimit sees a lower limit
            // that is not below the upper limit.
            this.MinimumValue = 0;
            this.MaximumValue = 100f;

            this.Guage.MinValue = this.MinimumValue;
            this.Guage.MaxValue = this.MaximumValue;

            this.Guage._CanApplyScale = true;
            this.Guage.SetGuageScale();
        }

        /// <summary>
        /// to set the limits forthe guage control
        /// </summary>
        /// <param name="lowerLimit">low value of the limit</param>
        /// <param name="upperLimit">up value of the limit</param>
        public void SetLimits(float lowerLimit, float upperLimit)
        {
            // Updates both the dependency properties and the inner gauge, so bindings and drawing
            // agree on the range.
            this.MinimumValue = lowerLimit;
            this.MaximumValue = upperLimit;

            this.Guage.MinValue = this.MinimumValue;
            this.Guage.MaxValue = this.MaximumValue;

            if (this.DataItem != null)
            {
                // Replays the last read value so the pointer is placed on the new scale; skipped
                // while no data item is attached.
                ValueChanged(_CurrenValue);
            }

            this.Guage.SetGuageScale();
        }

        /// <summary>
        /// Sets Optimal Ranges
        /// </summary>
        private void SetOptimalRanges()
        {

            // With a low bound, the band inside the range is green and below it red; with no low
            // bound, every band and the dial text are black.
            if (!String.IsNullOrEmpty((Definition as GaugeControlDefinition).OptimalRangeLow))
            {
                this.Guage.OptimalRangeColor = System.Windows.Media.Colors.Green;
                this.Guage.BelowOptimalRangeColor = System.Windows.Media.Colors.Red;
                this.Guage.DialTextColor = System.Windows.Media.Colors.White;
                float resultValue;
                // An unparsable bound leaves resultValue at 0, so "x" becomes an optimal minimum
                // of 0.
                float.TryParse((Definition as GaugeControlDefinition).OptimalRangeLow ,out resultValue);                
                this.OptimalRangeMinValue = resultValue;

                if (!String.IsNullOrEmpty((Definition as GaugeControlDefinition).OptimalRangeHigh))
                {
                    this.Guage.AboveOptimalRangeColor = System.Windows.Media.Colors.Yellow;
                    float.TryParse((Definition as GaugeControlDefinition).OptimalRangeHigh, out resultValue);                    
                    this.OptimalRangeMaxValue = resultValue;
                }
                else
                {
                    // Without a high bound the above-range band is black, and OptimalRangeMaxValue
                    // keeps whatever it held before.
                    this.Guage.AboveOptimalRangeColor = System.Windows.Media.Colors.Black;
                }
            }
            else
            {
                this.Guage.OptimalRangeColor = System.Windows.Media.Colors.Black;
                this.Guage.BelowOptimalRangeColor = System.Windows.Media.Colors.Black;
                this.Guage.AboveOptimalRangeColor = System.Windows.Media.Colors.Black;
                this.Guage.DialTextColor = System.Windows.Media.Colors.Black;
            }
        }

        /// <summary>
        /// Dispose Control Resources
        /// </summary>
        /// <param name="disposable">True if call via Dispose</param>
        protected override void Dispose(bool disposable)
        {            
            // Handlers are removed only for an explicit Dispose, before the base class releases
            // its own resources.
            if (disposable)
            {
                this.Unloaded -= new System.Windows.RoutedEventHandler(GuageControl_Unloaded);
                this.Loaded -= new System.Windows.RoutedEventHandler(GuageControl_Loaded);
                this.DataContextChanged -= Guage_DataContextChanged;
            }
            base.Dispose(disposable);
        }

        /// <summary>
        /// Upper limit datatime changed
        /// </summary>
        /// <param name="sender">propertychanged sender</param>
        /// <param name="e">propertychanged agrs</param>
        protected override void UpperLimitDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes of the limit item's Value matter; other property names are ignored.
            if (e.PropertyName == "Value")
            {
                if (this.Dispatcher.CheckAccess())
                {
                    DataItem dataItem = sender as DataItem;
                    if (dataItem != null)
                    {
                        this.UpperLimitDataItemValue = dataItem.Value;
                        SetGaugeLimit(this.LowerLimitDataItemValue, this.UpperLimitDataItemValue);
                    }
                }
                else
                {
                    // Posts the same call to the UI thread without waiting, so the limit is
                    // applied there asynchronously in the order posted.
                    this.Dispatcher.BeginInvoke(new Action(delegate()
                    {
                        this.UpperLimitDataItemPropertyChanged(sender, e);
                    }));
                }
            }
        }

        /// <summary>
        /// Lower limit datatime changed
        /// </summary>
        /// <param name="sender">propertychanged sender</param>
        /// <param name="e">propertychanged agrs</param>
        protected override void LowerLimitDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (this.Dispatcher.CheckAccess())
                {
                    DataItem dataItem = sender as DataItem;
                    if (dataItem != null)
                    {
                        // Each handler stores its own bound and then passes both stored bounds on;
                        // SetGaugeLimit does nothing until neither is null.
                        this.LowerLimitDataItemValue = dataItem.Value;
                        SetGaugeLimit(this.LowerLimitDataItemValue, this.UpperLimitDataItemValue);
                    }
                }
                else
                {
                    this.Dispatcher.BeginInvoke(new Action(delegate()
                      {
                          this.LowerLimitDataItemPropertyChanged(sender, e);
                      }));
                }
            }
        }

        #endregion

        #region Internal Private Helper Methods

        /// <summary>
        /// Event that is fired when the dataitem is changed.
        /// gets called when dataitem is read or property changed
        /// </summary>
        /// <param name="dataItem">DataItem value</param>
        private void DataItemPropertyChanged(EnumDataItem dataItem)
        {
            // When called off the UI thread, the method re-enters itself on PVGrid's dispatcher at
            // the bottom of this method.
            if (this.PVGrid.Dispatcher.CheckAccess())
            {
                // Proceeds only for a usable entry with text, whose value is not 250 and whose
                // name is not "notUsed". The entry must also differ from the last one shown, or no
                // entry may be loading.
                if (dataItem != null && dataItem.CurrentEnumDataValue != null
                    && dataItem.CurrentEnumDataValue.Text != null
                    && dataItem.CurrentEnumDataValue.Value.ToString() != "250" &&
                    (this._CurrentPvEnumName != dataItem.CurrentEnumDataValue.Name  
                            || !this._CurrentPvEnum )
                    && dataItem.CurrentEnumDataValue.Name != "notUsed")
                {
                    this._CurrentPvEnum = true;
                    if (Controller == null || this.Device == null)
                    {
                        _Log.Error("PVGaugeControl :: DataItemPropertyChanged : Controller or Device is Null");
                        return;
                    }
                    this._CurrentPvEnumName = dataItem.CurrentEnumDataValue.Name;
                    // The entry's Text is a resource key, translated through the device's resource
                    // provider to produce the label.
                    this.PVLabelText = this.Device.ResourceProvider.GetString(dataItem.CurrentEnumDataValue.Text);
                    // Ensures a bindable item exists for the selected variable, so the controller
                    // tracks it.
                    this._DataItemVariable = Controller.GetOrCreateBindableDataItem(dataItem.CurrentEnumDataValue.Name) as DataItem;
                    VariableDefinition dataItemDef = this.Device.GetVariableDefinition(dataItem.CurrentEnumDataValue.Name);

                    if (dataItemDef == null)
                    {
                        _Log.Error("PVGaugeControl :: DataItemPropertyChanged : dataItemDef is Null");
                        return;
                    }
                    // The definition names the items that carry the limits; their later Value
                    // changes arrive in the limit handlers above.
                    SetUpperLimitItem(dataItemDef.UpperLimit);
                    SetLowerLimitItem(dataItemDef.LowerLimit);

                    _UnitVariableDefinition = dataItemDef;
                    // A one-item read of the selected variable, at high priority, in the device's
                    // current operation mode.
                    SOLRELIO.Data.ItemCollection itemsToRead = new SOLRELIO.Data.ItemCollection();
                    itemsToRead.Add(new Item(dataItem.CurrentEnumDataValue.Name));

                    //Reads DataItem Value and sets the Value for Guage
                    Controller.ReadAsync(new OperationContext() { Priority = Priorities.HighPriority, OperationMode = this.Device.OperationMode }, itemsToRead, delegate(ReadResponse readResponse)
                    {
                        if (readResponse != null && readResponse.ResultCollection != null && readResponse.ResultCollection.Count > 0
                               && dataItem != null && dataItem.CurrentEnumDataValue != null && readResponse.ResultCollection.Contains(dataItem.CurrentEnumDataValue.Name)
                                && readResponse.ResultCollection[dataItem.CurrentEnumDataValue.Name].Value != null)
                        {
                            // A value that does not parse as double stops the update; TryParse
                            // then leaves _CurrenValue at 0.
                            if (!double.TryParse(readResponse.ResultCollection[dataItem.CurrentEnumDataValue.Name].Value.ToString(), out _CurrenValue))
                            {
                                return;
                            }

                            if (Controller == null || this.Device == null)
                            {
                                _Log.Error("PVGaugeControl :: DataItemPropertyChanged : Controller or Device is Null");
                                return;
                            }

                            if (dataItemDef != null)
                            {
                                _UnitVariableDefinition = dataItemDef;
                                string formatterName = String.Empty;
                                // FormatString takes precedence over DynamicPrecision;
                                // GetFormatterType never returns empty, so only Device decides
                                // below.
                                string formatterType = GetFormatterType(dataItemDef);

                                if (!String.IsNullOrEmpty(dataItemDef.FormatString))
                                {
                                    formatterName = dataItemDef.FormatString.ToString();
                                }
                                else if(!String.IsNullOrEmpty(dataItemDef.DynamicPrecision))
                                {
                                    formatterName = dataItemDef.DynamicPrecision.ToString();                                     
                                }

                                if (this.Device != null && !String.IsNullOrEmpty(formatterType))
                                {
                                    // NaN and infinity bypass the formatter and show their plain
                                    // double text, such as "NaN".
                                    this.PVGaugeValue = (double.IsNaN(_CurrenValue) || double.IsInfinity(_CurrenValue)) ? _CurrenValue.ToString() : this.Device.GetFormattedText(formatterType, _CurrenValue, formatterName);
                                    
                                    this.Guage.CurrentValue = _CurrenValue;
                                }
                                if (dataItemDef.Unit != null)
                                {                                   
                                    // Unit names another variable; when it has no definition, the
                                    // unit text is cleared and the callback ends there.
                                    VariableDefinition unitVariableDefinition = this.Device.GetVariableDefinition(dataItemDef.Unit);
                                    if (unitVariableDefinition == null)
                                    {
                                        PVUnitText = string.Empty;
                                        return;
                                    }
                                    Controller.GetOrCreateBindableDataItem(dataItemDef.Unit);
                                    
                                    // A FixedUnitVariable has a constant unit shown from its label
                                    // resource; any other unit type needs its current value read.
                                    switch (unitVariableDefinition.TypeOf)
                                    {
                                        case "FixedUnitVariable":
                                            PVUnitText = Controller.ResourceProvider.GetString(unitVariableDefinition.Label);
                                            break;

                                        default:

                                            // Builds an EnumLabel definition for the unit variable
                                            // so the control factory can create a control whose
                                            // controller formats the unit value.
                                            LabelDefinition unitDefinition = new LabelDefinition();
                                            unitDefinition.Name = unitVariableDefinition.Name;
                                            unitDefinition.Label = dataItem.CurrentEnumDataValue.Text + " " + Controller.ResourceProvider.GetString("Unit");

                                            //From Configuration section
                                            unitDefinition.TypeOf = "EnumLabel";
                                            unitDefinition.Description = Controller.ResourceProvider.GetString(unitVariableDefinition.Description);
                                            
                                            IControl  uiElement = this.Device.ControlFactory.CreateControl(Controller, unitDefinition);

                                            // Reuses the outer read's collection, now holding only
                                            // the unit variable.
                                            itemsToRead.Clear();
                                            itemsToRead.Add(new Item(dataItemDef.Unit));
                                           
                                            //Reads unit DataItem Value and sets the unit text
                                            Controller.ReadAsync(new OperationContext() { Priority = Priorities.HighPriority, OperationMode = this.Device.OperationMode }, itemsToRead, delegate(ReadResponse readUnitResp)
                                            {
                                                if (readUnitResp != null && readUnitResp.ResultCollection != null
                                                    && readUnitResp.ResultCollection.Contains(unitVariableDefinition.Name))
                                                {

                                                    // The unit value is pushed into the created
                                                    // control's controller, and the text that controller
                                                    // produces becomes PVUnitText.
                                                    object valueResult = readUnitResp.ResultCollection[unitVariableDefinition.Name].Value;

                                                    if (valueResult != null)
                                                    {
                                                        if (Controller != null)
                                                        {
                                                            _UnitVariable = unitVariableDefinition.Name;
                                                            IDataItem unitDataItem = Controller.BindableItemCollection[unitVariableDefinition.Name];

                                                            unitDataItem.GetFormatedText();

                                                            (uiElement as DataControl).Controller.SetValue(unitVariableDefinition.Name, valueResult);

                                                            PVUnitText = (uiElement as DataControl).Controller.BindableItemCollection[unitVariableDefinition.Name].Text;
                                                        }                                                        
                                                    }
                                                }
                                                // Runs whether or not the unit read succeeded, so
                                                // the next notification for the same entry is
                                                // processed again.
                                                this._CurrentPvEnum = false;
                                            });

                                            break;
                                    }
                                }
                                else
                                {
                                    // Reached only when Unit is null, so the unit text is always
                                    // cleared here.
                                    if (string.IsNullOrEmpty(dataItemDef.Unit))
                                        PVUnitText = string.Empty;
                                }
                            }
                        }
                    });
                }
            }
            else
            {
                // Invoke waits for the UI thread to finish processing, so the caller returns only
                // afterwards.
                this.PVGrid.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
        { this.DataItemPropertyChanged(dataItem); }));
            }
        }
        /// <summary>
        /// Gets the formatter type of a variable definition
        /// </summary>
        /// <param name="variableDefinition">variable definition</param>
        /// <returns>formatter type</returns>
        private string GetFormatterType(VariableDefinition variableDefinition)
        {
            // Chooses Formatter first, then DataType, else "Generic"; a null definition also
            // yields "Generic".
            string type = string.Empty;
            if (variableDefinition != null && !string.IsNullOrEmpty(variableDefinition.Formatter))
            {
                type = variableDefinition.Formatter;
            }
            else if (variableDefinition != null && !string.IsNullOrEmpty(variableDefinition.DataType))
            {
                type = variableDefinition.DataType;
            }
            else
            {
                type = "Generic";
            }
            return type;
        }

        /// <summary>
        /// to set the gauge value
        /// </summary>
        /// <param name="lowLimit">low value of the limit</param>
        /// <param name="upLimit">up value of the limit</param>
        private void SetGaugeLimit(object lowLimit, object upLimit)
        {
            // Both bounds must be present; one null bound leaves the scale unchanged until the
            // other handler supplies it.
            if (lowLimit != null && upLimit != null)
            {
                float resultMinValueForLimit;
                float resultMaxValueForLimit;

                // A bound whose text does not parse leaves its float at 0.
                float.TryParse(lowLimit.ToString(), out resultMinValueForLimit);
                float.TryParse(upLimit.ToString(), out resultMaxValueForLimit);
               
                // When low is not below high, for example 50 and 10, the gauge is first reset by
                // SetMinimumGaugeRange before the steps below run.
                if (Convert.ToDouble(lowLimit) >= Convert.ToDouble(upLimit))
                {
                    SetMinimumGaugeRange();
                }
                else if (lowLimit != null && upLimit != null)
                {
                    // Records the pair only when either bound changed, for example from 0 and 100
                    // to 10 and 50.
                    if (this._OldLowerLimit != resultMinValueForLimit || this._OldUpperLimit != resultMaxValueForLimit)
                    {
                        this._OldLowerLimit = resultMinValueForLimit;
                        this._OldUpperLimit = resultMaxValueForLimit;
                    }
                }               

                // Precision comes from the upper bound's formatted text, so a maximum shown as
                // "150.25" gives scale labels with two decimals.
                UpdateScalePrecision(resultMaxValueForLimit);

                // SetLimits also replays the current value; the scale is then rebuilt once more
                // with _CanApplyScale set.
                SetLimits(resultMinValueForLimit, resultMaxValueForLimit);

                this.Guage._CanApplyScale = true;
                this.Guage.SetGuageScale();
            }
        }

        /// <summary>
        /// Formats the given value like the selected variable and sets the gauge's scale precision
        /// to the number of characters after the first '.', marking precision as dynamic.
        /// </summary>
        private void UpdateScalePrecision(float value)
        {
            if (_UnitVariableDefinition != null)
            {
                string formatterName = String.Empty;
                string formatterType = GetFormatterType(_UnitVariableDefinition);
                string textValue = string.Empty; ;

                if (!String.IsNullOrEmpty(_UnitVariableDefinition.FormatString))
                {
                    formatterName = _UnitVariableDefinition.FormatString.ToString();
                }
                else if (!String.IsNullOrEmpty(_UnitVariableDefinition.DynamicPrecision))
                {
                    formatterName = _UnitVariableDefinition.DynamicPrecision.ToString();
                }

                if (this.Device != null )
                {
                    // Without a Device, or with both formatter strings empty, textValue stays
                    // empty, which leads to a precision of 0 below.
                    if (!String.IsNullOrEmpty(formatterType) || !string.IsNullOrEmpty(formatterName))                   
                        textValue = (double.IsNaN(value) || double.IsInfinity(value)) ? value.ToString() : this.Device.GetFormattedText(formatterType, value, formatterName);
					
                }

                // For "150.25" the split gives "150" and "25", so the precision is 2; "150" gives
                // a single token.
                string[] splitTokens = textValue.ToString().Split('.');

                if (splitTokens.Length > 1)
                {
                    // Counts every character after the first '.', digits or not, so "1.5 bar"
                    // would give 5.
                    int precisionValue = int.Parse(splitTokens[1].Count<char>().ToString());
                    this.Guage._ScalePrecision = precisionValue;
                    this.Guage._IsDynamicPrecision = true;
                }
                else if (!textValue.Contains('.'))
                {
                    this.Guage._ScalePrecision = 0;
                    this.Guage._IsDynamicPrecision = true;
                }
            }
        }

        /// <summary>
        /// PVGuage Datacontext Change
        /// </summary>
        /// <param name="sender">PVGuageControl's Guage</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        private void Guage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Copies DataItem from the PVGuageControl that the sender gauge has as its
            // DataContext; other senders or contexts are ignored.
            CircularGaugeControl pVGuage = sender as CircularGaugeControl;
            if (pVGuage != null)
            {
                PVGuageControl pvGaugeControl = pVGuage.DataContext as PVGuageControl;
                if (pvGaugeControl != null)
                {
                    this.DataItem = pvGaugeControl.DataItem;
                }
            }
        }

        /// <summary>
        /// Guage loaded
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void GuageControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs only after an Unloaded that set the flag, reapplying the colours and the self
            // binding; the first Loaded does nothing because Initialize has already done this.
            if (this._isControlUnloaded)
            {
                SetOptimalRanges();
                this.DataContext = this;
                this._isControlUnloaded = false;
            }
        }

        /// <summary>
        /// Control Unloaded
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void GuageControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Always cleared, so after a reload the next enumeration value counts as new, even
            // when it names the same entry.
            this._CurrentPvEnumName = string.Empty;
            if (Controller== null || Controller.Device == null)

            {
                return;
            }
            // Not set when Controller or its Device is missing, so the next Loaded then skips its
            // reapply step.
            this._isControlUnloaded = true;
        } 
        #endregion
    }
}
