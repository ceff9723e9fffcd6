/*
 * Shows a numeric reading on a banded gauge drawn by the GuageText element, with a scale range and
 * six colored band boundaries. Initialize reads a GaugeControlDefinition and binds the main data
 * item. It then records the gauge type, draws a "Static" gauge from the definition's fixed limits,
 * applies band colors, and subscribes to six band data items whose values set the band boundaries.
 * For a "Dynamic" gauge the scale comes from the device variable's lower and upper limit items,
 * and each change to those or to a band item redraws it through DrawGaugeControl on the UI thread.
 * Readings arrive through OnDataItemRead and ValueChanged, which parse the device value as a float
 * and push it to GuageText; SetLimits pushes the current reading again after the scale changes.
 */
namespace SOLRELIO.Controls
{
    #region Library imports
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Threading;
    using SOLRELIO.Common;
    using SOLRELIO.Util;
    #endregion

    /// <summary>
    /// This class represents the Gauge controller in PGUI. 
    /// It displays a value with respective to the limits 
    /// in the Gauge control.
    /// This class is a inherited from Datacontrol.
    /// </summary>
    public partial class ColorBandGaugeControl : DataControl
    {
        /// <summary>
        /// Variable Declaration
        /// </summary>
        private float _PreviousLowerLimit;
        /// <summary>
        /// _PreviousLowerLimit and this field hold the scale limits last applied by
        /// DrawDynamicGauge. Both start at 0, and valid dynamic limits need the upper one above the
        /// lower one, so they cannot both be 0. That means the first valid dynamic draw always
        /// passes the change test.
        /// </summary>
        private float _PreviousOldUpperLimit;
        /// <summary>
        /// Band boundaries parsed from the six band data items by the On...DataChanged handlers;
        /// each stays 0 until its item reports a value. DrawDynamicGauge copies _LowSource to
        /// LowOptimalRangeStartValue, _LowFail to LowOptimalRangeEndValue, _LowWarm to
        /// OptimalRangeStartValue, _HighWarm to OptimalRangeEndValue, _HighFail to
        /// HighOptimalRangeStartValue and _HighSource to HighOptimalRangeEndValue.
        /// </summary>
        private double _LowSource;
        private double _LowFail;
        private double _LowWarm;
        private double _HighWarm;
        private double _HighFail;
        private double _HighSource;
        /// <summary>
        /// Band data items resolved by name from the Controller in the Set...Item methods; this
        /// control subscribes to their PropertyChanged and disposes them in Dispose.
        /// </summary>
        private DataItem _LoLimitDataItem;
        private DataItem _LoFailDataItem;
        private DataItem _LoWarmDataItem;
        private DataItem _HiWarmDataItem;
        private DataItem _HiFailDataItem;
        private DataItem _HiLimitDataItem;
        /// <summary>
        /// Copied from the definition in Initialize and used to choose the drawing path; until then
        /// it is empty, so any draw requested earlier does nothing.
        /// </summary>
        private string _GaugeType = string.Empty;
        private string _SubscriptionName = string.Empty;

        /// <summary>
        /// Dependency property for Guage Value
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(ColorBandGaugeControl));

        /// <summary>
        /// Dependency property for Minimum value of Gauge
        /// </summary>
        public static readonly DependencyProperty MinimumValueProperty = DependencyProperty.Register("MinimumValue", typeof(float), typeof(ColorBandGaugeControl), new UIPropertyMetadata());

        /// <summary>
        /// Dependency Property for Maximum Value of Gauge
        /// </summary>
        public static readonly DependencyProperty MaximumValueProperty = DependencyProperty.Register("MaximumValue", typeof(float), typeof(ColorBandGaugeControl), new UIPropertyMetadata());

        /// <summary>
        /// Dependency Property for Minimum limit value of OPtimal Range
        /// </summary>
        public static readonly DependencyProperty OptimalRangeMinValueProperty = DependencyProperty.Register("OptimalRangeMinValue", typeof(float), typeof(ColorBandGaugeControl), new UIPropertyMetadata());

        /// <summary>
        /// Dependency Property for Maximum limit value of Optimal Range
        /// </summary>
        public static readonly DependencyProperty OptimalRangeMaxValueProperty = DependencyProperty.Register("OptimalRangeMaxValue", typeof(float), typeof(ColorBandGaugeControl), new UIPropertyMetadata());

        #region Properties
        /// <summary>
        /// Gets or Sets Lo limit dataitem which contains low limit
        /// </summary>
        public DataItem LoLimitDataItem
        {
            get
            {
                return _LoLimitDataItem;
            }

            protected set
            {
                // Assigning through the property raises PropertyChanged, so bindings on this
                // control, which is its own DataContext, refresh.
                _LoLimitDataItem = value;
                OnPropertyChanged("LoLimitDataItem");
            }
        }

        /// <summary>
        /// Gets or Sets Lo fail dataitem which contains low fail
        /// </summary>
        public DataItem LoFailDataItem
        {
            get
            {
                return _LoFailDataItem;
            }

            protected set
            {
                _LoFailDataItem = value;
                OnPropertyChanged("UpperLimitDataItem");
            }
        }

        /// <summary>
        /// Gets or Sets Lo warm dataitem which contains low warm
        /// </summary>
        public DataItem LoWarmDataItem
        {
            get
            {
                return _LoWarmDataItem;
            }

            protected set
            {
                _LoWarmDataItem = value;
                OnPropertyChanged("LoWarmDataItem");
            }
        }

        /// <summary>
        /// Gets or Sets Hi wwarm dataitem which contains high warm
        /// </summary>
        public DataItem HiWarmDataItem
        {
            get
            {
                return _HiWarmDataItem;
            }

            protected set
            {
                _HiWarmDataItem = value;
                OnPropertyChanged("HiWarmDataItem");
            }
        }

        /// <summary>
        /// Gets or Sets Hi fail dataitem which contains high fail
        /// </summary>
        public DataItem HiFailDataItem
        {
            get
            {
                return _HiFailDataItem;
            }

            protected set
            {
                _HiFailDataItem = value;
                OnPropertyChanged("HiFailDataItem");
            }
        }

        /// <summary>
        /// Gets or Sets Hi limit dataitem which contains high limit
        /// </summary>
        public DataItem HiLimitDataItem
        {
            get
            {
                return _HiLimitDataItem;
            }

            protected set
            {
                _HiLimitDataItem = value;
                OnPropertyChanged("HiLimitDataItem");
            }
        }

        /// <summary>
        /// Gets or Sets the value
        /// </summary>
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Gets or sets the MinimumValue
        /// </summary>
        public float MinimumValue
        {
            // MinimumValue and MaximumValue are float dependency properties defaulting to 0;
            // SetLimits writes them and then copies them into GuageText.
            get { return (float)GetValue(MinimumValueProperty); }
            set { SetValue(MinimumValueProperty, value); }
        }

        /// <summary>
        /// Gets or sets the MaximumValue
        /// </summary>
        public float MaximumValue
        {
            get { return (float)GetValue(MaximumValueProperty); }
            set { SetValue(MaximumValueProperty, value); }
        }

        /// <summary>
        /// Gets or sets OptimalRangeMinValue
        /// </summary>
        public float OptimalRangeMinValue
        {
            get { return (float)GetValue(OptimalRangeMinValueProperty); }
            set { SetValue(OptimalRangeMinValueProperty, value); }
        }

        /// <summary>
        /// Gets or sets OptimalRangeMaxValue
        /// </summary>
        public float OptimalRangeMaxValue
        {
            get { return (float)GetValue(OptimalRangeMaxValueProperty); }
            set { SetValue(OptimalRangeMaxValueProperty, value); }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of Guage class
        /// </summary>
        public ColorBandGaugeControl()
        {
            // InitializeComponent must run first so the GuageText element from the XAML exists
            // before any handler touches it; Loaded then draws the gauge once the control is in
            // the visual tree.
            InitializeComponent();
            this.Loaded += GuageControl_Loaded;
        }
        #endregion
               
        /// <summary>
        /// Handles Guage_Loaded Event and Obtains Variable Definition and Gauge limit based on the Gauge Type
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">RoutedEventArgs e</param>
        private void GuageControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Draws only if Initialize has already set _GaugeType; otherwise DrawGaugeControl logs
            // and draws nothing. Setting DataContext to this lets the XAML bind to the control's
            // own properties.
            DrawGaugeControl();
            this.DataContext = this;
        }

       
        /// <summary>
        /// This event handler is called when data is obtained from server.
        /// </summary>
        protected override void OnDataItemRead()
        {
            // With no item or no device value yet, the read is logged and the display is left as
            // it is.
            if (this.DataItem == null || this.DataItem.DeviceValue == null)
            {
                _Log.Error("Guage:: DataItemHasChanged :DataItem changed event failed. DataItem is Null");
                return;
            }

            // A boxed double NaN is equal to double.NaN through Equals, so an unavailable reading
            // is shown as NaN directly instead of going through the float parse in ValueChanged.
            if (this.DataItem.DeviceValue.Equals(double.NaN))
            {
                this.GuageText.CurrentValue = double.NaN;
                return;
            }

            // Any other value, whatever its type, is handed to ValueChanged, which parses it
            // through its string form.
            this.ValueChanged(this.DataItem.DeviceValue);           
        }

        /// <summary>
        /// Method to Determine Current Value and Format the Value with respect to the Value Type
        /// </summary>
        /// <param name="newValue">Object newValue</param>
        public void ValueChanged(object newValue)
        {          
            // convertedValue stays 0 when newValue is null, so a null reading is displayed as 0. A
            // non-null value that cannot be parsed as a float is logged and ignored, and the
            // previous display is kept.
            float convertedValue = 0.0f;
            if (newValue != null && !float.TryParse(newValue.ToString(), out convertedValue))
            {
                // float.TryParse uses the current culture, so for example "1,5" and "1.5" are read
                // differently depending on the machine's settings.
                _Log.Error(string.Format("Guage::ValueChanged: DataItem changed event failed. Value {0} is not able to convert to float type", newValue));
                return;
            }
            
            // GuageText belongs to the UI thread, so the value is assigned directly when already
            // on it and otherwise through Dispatcher.Invoke.
            if (this.Dispatcher.CheckAccess())
            {               
                    this.GuageText.CurrentValue = convertedValue;                   
                    this.GuageText.UpdateLayout();
            }
            else
            {
                // Invoke blocks until the UI thread has run the delegate, so a caller on a
                // background thread waits here and the value is already applied when execution
                // continues.
                this.Dispatcher.Invoke(
                    () =>
                    {                        
                        this.GuageText.CurrentValue = convertedValue;                        
                        this.GuageText.UpdateLayout();
                    });
            }           
            // After the assignment above CurrentValue normally equals the reading, so the
            // condition is false and CurrentValue is raised by 0.00001. For example, a reading of
            // 25 ends as 25.00001, and a reading of 0 always takes this branch. Only when
            // CurrentValue differs from a nonzero reading is it kept unchanged.
            this.GuageText.CurrentValue = convertedValue != GuageText.CurrentValue && convertedValue != 0.0 ? GuageText.CurrentValue : GuageText.CurrentValue += 0.00001;
            this.GuageText.UpdateLayout();
        }

        /// <summary>
        /// This method intializes the UI for the Guage control.
        /// </summary>
        public override void Initialize()
        {
            // Base initialization runs first; the checks that follow stop with a log entry if the
            // definition is missing or is not a GaugeControlDefinition.
            base.Initialize();
            if (this.Definition == null)
            {
                _Log.Error("Guage::Initialize: Failed to initialize. Definition is Null");
                return;
            }

            GaugeControlDefinition gaugeControlDefinition = this.Definition as GaugeControlDefinition;
            if (gaugeControlDefinition == null)
            {
                _Log.Error("Guage::Initialize: Failed to typecast Control Definition as Gauge Control Definition. Gauge Control Definition is Null");
                return;
            }

            // Order matters here. The main data item and text are set up before the gauge type is
            // read, and a Static gauge is drawn only once _GaugeType is known. Band colors are
            // applied before SetColorsBandVariables ends with SetGuageScale, so the colors are in
            // place when the scale is applied.
            this.GuageText.IsWaitingForCallback = false;
            this.SetDataItem(this.Definition.DataItem);
            this.UpdateText();
            // The type string must be exactly "Static" or "Dynamic" for DrawGaugeControl to draw
            // anything.
            this._GaugeType = ((GaugeControlDefinition)this.Definition).GuageType;
            this.SetMargin(gaugeControlDefinition);
            this.SetHorizontalAlignment(gaugeControlDefinition.HorizontalAlignment);

            // A Dynamic gauge is not drawn here; it is drawn on Loaded and whenever a limit or
            // band item reports a new Value, since its scale depends on live device values.
            if (this._GaugeType == "Static")
            {
                this.DrawGaugeControl();
            }

            this.SetColorsBand(gaugeControlDefinition);
            this.SetColorsBandVariables(gaugeControlDefinition);            
            this.DataContext = this;
        }

        /// <summary>
        /// To Set the Bandwidth Colors for the Gauge 
        /// </summary>
        /// <param name="gaugeControlDefinition">Gauge control definition</param>
        private void SetColorsBand(GaugeControlDefinition gaugeControlDefinition)
        {
            // Each color is set only when its string is non-empty; otherwise the GuageText default
            // stays. Mapping: LoLimitColor to BelowExternalOptimalRangeColor, LoFailColor to
            // LowOptimalRangeColor, LoWarmColor to OptimalExternalRangeColor, HiWarmColor to
            // HighOptimalRangeColor, HiFailColor to AboveExternalOptimalRangeColor, HiLimitColor
            // to HighLimitRangeColor. ColorConverter throws on a string it does not recognize, and
            // nothing here catches it.
            if (gaugeControlDefinition != null && !string.IsNullOrEmpty(gaugeControlDefinition.LoLimitColor))
            {
                this.GuageText.BelowExternalOptimalRangeColor = (Color)ColorConverter.ConvertFromString(gaugeControlDefinition.LoLimitColor);
            }

            if (gaugeControlDefinition != null && !string.IsNullOrEmpty(gaugeControlDefinition.LoFailColor))
            {
                this.GuageText.LowOptimalRangeColor = (Color)ColorConverter.ConvertFromString(gaugeControlDefinition.LoFailColor);
            }

            if (gaugeControlDefinition != null && !string.IsNullOrEmpty(gaugeControlDefinition.LoWarmColor))
            {
                this.GuageText.OptimalExternalRangeColor = (Color)ColorConverter.ConvertFromString(gaugeControlDefinition.LoWarmColor);
            }

            if (gaugeControlDefinition != null && !string.IsNullOrEmpty(gaugeControlDefinition.HiWarmColor))
            {
                this.GuageText.HighOptimalRangeColor = (Color)ColorConverter.ConvertFromString(gaugeControlDefinition.HiWarmColor);
            }

            if (gaugeControlDefinition != null && !string.IsNullOrEmpty(gaugeControlDefinition.HiFailColor))
            {
                this.GuageText.AboveExternalOptimalRangeColor = (Color)ColorConverter.ConvertFromString(gaugeControlDefinition.HiFailColor);
            }

            if (gaugeControlDefinition != null && !string.IsNullOrEmpty(gaugeControlDefinition.HiLimitColor))
            {
                this.GuageText.HighLimitRangeColor = (Color)ColorConverter.ConvertFromString(gaugeControlDefinition.HiLimitColor);
            }
        }
        
        /// <summary>
        /// To Set the Bandwidth value for the Gauge 
        /// </summary>
        /// <param name="gaugeControlDefinition">Gauge Control Defintion</param>
        private void SetColorsBandVariables(GaugeControlDefinition gaugeControlDefinition)
        {
            // Each band source name that is set is resolved to a data item and subscribed, so
            // later Value changes on it feed the matching band field; an empty name leaves that
            // band field at 0.
            if (gaugeControlDefinition != null && !string.IsNullOrEmpty(gaugeControlDefinition.LoLimitSource))
            {            
                this.SetLoLimitItem(gaugeControlDefinition.LoLimitSource);
            }

            if (gaugeControlDefinition != null && !string.IsNullOrEmpty(gaugeControlDefinition.LoFailSource))
            {
                this.SetLoFailItem(gaugeControlDefinition.LoFailSource);
            }

            if (gaugeControlDefinition != null && !string.IsNullOrEmpty(gaugeControlDefinition.LoWarmSource))
            {
                this.SetLoWarmItem(gaugeControlDefinition.LoWarmSource);
            }

            if (gaugeControlDefinition != null && !string.IsNullOrEmpty(gaugeControlDefinition.HiWarmSource))
            {
                this.SetHiWarmItem(gaugeControlDefinition.HiWarmSource);
            }

            if (gaugeControlDefinition != null && !string.IsNullOrEmpty(gaugeControlDefinition.HiFailSource))
            {
                this.SetHiFailItem(gaugeControlDefinition.HiFailSource);
            }

            if (gaugeControlDefinition != null && !string.IsNullOrEmpty(gaugeControlDefinition.HiLimitSource))
            {
                this.SetHiLimitItem(gaugeControlDefinition.HiLimitSource);
            }
            
            // Scaling is enabled and applied once, after all six band items have been set up.
            this.GuageText._CanApplyScale = true;
            this.GuageText.SetGuageScale();
        }

        /// <summary>
        /// SetHiLimitItem
        /// </summary>
        /// <param name="hiLimitName">HiLimitName</param>
        private void SetHiLimitItem(string hiLimitName)
        {
            // The old item is unhooked before it is replaced, so a repeated call does not leave
            // two subscriptions to OnHiLimitDataChanged.
            if (this._HiLimitDataItem != null)
            {
                this._HiLimitDataItem.PropertyChanged -= this.OnHiLimitDataChanged;
            }

            // Without a Controller there is nothing to resolve the name against, so the method
            // returns. The old item stays in the field but is no longer subscribed.
            if (this.Controller == null)
            {
                _Log.Info("ColorBandGaugeControl :: SetHiLimitItem : Controller is Null.");
                return;
            }
           
            // Assigned through the property so PropertyChanged fires. The as cast yields null if
            // the controller returns something other than a DataItem, and then no handler is
            // attached.
            this.HiLimitDataItem = this.Controller.GetOrCreateBindableDataItem(hiLimitName) as DataItem;
            if (this._HiLimitDataItem != null)
            {
                this._HiLimitDataItem.PropertyChanged += this.OnHiLimitDataChanged;
            }
        }

        /// <summary>
        /// SetHiFailItem
        /// </summary>
        /// <param name="hiFailName">HiFailName</param>
        private void SetHiFailItem(string hiFailName)
        {
            // Same flow as SetHiLimitItem: the old item is unhooked, the new one is resolved
            // through the Controller, and OnHiFailDataChanged is attached to it.
            if (this._HiFailDataItem != null)
            {
                this._HiFailDataItem.PropertyChanged -= this.OnHiFailDataChanged;
            }

            if (this.Controller == null)
            {
                _Log.Info("ColorBandGaugeControl :: SetHiFailItem : Controller is Null.");
                return;
            }
             
            this.HiFailDataItem = this.Controller.GetOrCreateBindableDataItem(hiFailName) as DataItem;
            if (this._HiFailDataItem != null)
            {            
                    this._HiFailDataItem.PropertyChanged += this.OnHiFailDataChanged;                
             }
        }

        /// <summary>
        /// SetHiWarmItem
        /// </summary>
        /// <param name="hiWarmName">HiWarmName</param>
        private void SetHiWarmItem(string hiWarmName)
        {
            // Same flow as SetHiLimitItem, attaching OnHiWarmDataChanged so changes update
            // _HighWarm.
            if (this._HiWarmDataItem != null)
            {
                this._HiWarmDataItem.PropertyChanged -= this.OnHiWarmDataChanged;
            }

            if (this.Controller == null)
            {
                _Log.Info("ColorBandGaugeControl :: SetHiWarmItem : Controller is Null.");
                return;
            }
  
            this.HiWarmDataItem = this.Controller.GetOrCreateBindableDataItem(hiWarmName) as DataItem;
            if (this._HiWarmDataItem != null)
            {
               this._HiWarmDataItem.PropertyChanged += this.OnHiWarmDataChanged;
            }
        }

        /// <summary>
        /// SetLoWarmItem
        /// </summary>
        /// <param name="loWarmName">LoWarmName</param>
        private void SetLoWarmItem(string loWarmName)
        {                        
            // Resolves the name through the Controller and attaches OnLoWarmDataChanged so changes
            // update _LowWarm; with no Controller it logs at Info and returns.
            if (this.Controller == null)
            {
                _Log.Info("ColorBandGaugeControl :: SetLoWarmItem : Controller is Null.");
                return;
            }
            
            this.LoWarmDataItem = this.Controller.GetOrCreateBindableDataItem(loWarmName) as DataItem;
            if (this._LoWarmDataItem != null)
            {
                this._LoWarmDataItem.PropertyChanged += this.OnLoWarmDataChanged;
            }
        }
        
        /// <summary>
        /// SetLoFailItem
        /// </summary>
        /// <param name="loFailName">LoFailName</param>
        private void SetLoFailItem(string loFailName)
        {
            // Resolves the name through the Controller and attaches OnLoFailDataChanged so changes
            // update _LowFail; with no Controller it logs at Info and returns.
            if (this.Controller == null)
            {
                _Log.Info("ColorBandGaugeControl :: SetLoFailItem : Controller is Null.");
                return;
            }
            
            this.LoFailDataItem = this.Controller.GetOrCreateBindableDataItem(loFailName) as DataItem;
            if (this._LoFailDataItem != null)
            {
                this._LoFailDataItem.PropertyChanged += this.OnLoFailDataChanged;                
            }
        }

        /// <summary>
        /// SetLoLimitItem
        /// </summary>
        /// <param name="loLimitName">LoLimitName</param>
        private void SetLoLimitItem(string loLimitName)
        {
            // Resolves the name through the Controller and attaches OnLoLimitDataChanged so
            // changes update _LowSource; with no Controller it logs at Info and returns.
            if (this.Controller == null)
            {
                _Log.Info("ColorBandGaugeControl :: SetLoFailItem : Controller is Null.");
                return;
            }
          
            this.LoLimitDataItem = this.Controller.GetOrCreateBindableDataItem(loLimitName) as DataItem;
            if (this._LoLimitDataItem != null)
            {
                this._LoLimitDataItem.PropertyChanged += this.OnLoLimitDataChanged;
            }
        }

        /// <summary>
        /// Check the Gauge Control Type and Draw Control Accordingly
        /// </summary>
        private void DrawGaugeControl()
        {
            // An empty type is logged, and the switch then matches neither case, so nothing is
            // drawn. Any value other than exactly "Static" or "Dynamic" is skipped without a log,
            // since the comparison is case-sensitive.
            if (string.IsNullOrEmpty(this._GaugeType))
            {
                _Log.Info("ColorBandGaugeControl :: DrawGuageControl : Gauge type is empty.");
            }

            switch (this._GaugeType)
            {
                case "Static":
                    this.DrawStaticGauge();
                    break;
                case "Dynamic":
                    this.DrawDynamicGauge();
                    break;
            }
        }

        /// <summary>
        /// Draws the Gauge as Dynamic by calculating the EDD values
        /// </summary>
        private void DrawDynamicGauge()
        {
            // IsFixedLimit is cleared before any check, so the gauge is marked as having live
            // limits even when the method returns early.
            this.GuageText.IsFixedLimit = false;
            if (this.Controller == null || this.Controller.Device == null)
            {
                // this.DataItem is read here and below, so a dynamic draw expects Initialize to
                // have set the main data item.
                _Log.Error($"Guage::SetGuageType : Failed to set the Gauge limit for variable {this.DataItem.Name}. Controller or Device is Null");
                return;
            }

            // The variable definition of the main data item names the items that hold its lower
            // and upper limits; GetItem looks those items up rather than creating them.
            VariableDefinition varDefinition = this.Controller.Device.GetVariableDefinition(this.DataItem.Name);
            if (varDefinition == null)
            {
                _Log.Error($"Guage::SetGuageType : Failed to get variable definition for variable {this.DataItem.Name}. Variable definition is Null");
                return;
            }

            // Get dynamic values
            DataItem lowerLimitDataItem = this.Controller.GetItem(varDefinition.LowerLimit) as DataItem;
            DataItem upperLimitDataItem = this.Controller.GetItem(varDefinition.UpperLimit) as DataItem;

            // If either limit item or either of their values is missing, every exit below returns
            // without changing the gauge.
            if (lowerLimitDataItem != null && upperLimitDataItem != null)
            {
                var lowerLimitObject = lowerLimitDataItem.Value;
                var upperLimitObject = upperLimitDataItem.Value;

                if (lowerLimitObject != null && upperLimitObject != null)
                {
                    // Each limit is parsed as a float for SetLimits and as a double for the range
                    // check. A failure in any parse logs and leaves the gauge unchanged.
                    float upperLimit, lowerLimit = 0.0f;
                    if (!float.TryParse(lowerLimitObject.ToString(), out lowerLimit))
                    {
                        _Log.Error($"Guage::SetGuageType: Failed to set the Gauge limit. Gauge Definition {this.Definition.DataItem} lowerlimit value {lowerLimitObject} is not able to convert to float type");
                        return;
                    }

                    if (!float.TryParse(upperLimitObject.ToString(), out upperLimit))
                    {
                        _Log.Error($"Guage::SetGuageType: Failed to set the Gauge limit. Gauge Definition {this.Definition.DataItem} upperlimit value {upperLimitObject} is not able to convert to float type");
                        return;
                    }

                    double upperLimitValue, lowerLimitValue = 0.0;

                    if (!double.TryParse(lowerLimitObject.ToString(), out lowerLimitValue))
                    {
                        _Log.Error($"Guage::SetGuageType: Failed to set the Gauge limit. Gauge Definition {this.Definition.DataItem} lowerlimit value {lowerLimitObject} is not able to convert to double type");
                        return;
                    }

                    if (!double.TryParse(upperLimitObject.ToString(), out upperLimitValue))
                    {
                        _Log.Error($"Guage::SetGuageType: Failed to set the Gauge limit. Gauge Definition {this.Definition.DataItem} upperlimit value {upperLimitObject} is not able to convert to double type");
                        return;
                    }
                    // A reversed, equal or infinite pair falls back to SetDefaultGaugeRanges; for
                    // example, lower 50 with upper 50, or lower 80 with upper 20.
                    if (lowerLimitValue >= upperLimitValue || double.IsInfinity(lowerLimitValue) || double.IsInfinity(upperLimitValue))
                    {
                        this.SetDefaultGaugeRanges();
                        return;
                    }

                    if (lowerLimitObject != null && upperLimitObject != null)
                    {
                        if (!float.TryParse(lowerLimitObject.ToString(), out lowerLimit))
                        {
                            _Log.Error($"Guage::SetGuageType: Failed to set the Gauge limit. Gauge Definition {this.Definition.DataItem} lowerlimit value {lowerLimit} is not able to convert to float type");
                            return;
                        }

                        if (!float.TryParse(upperLimitObject.ToString(), out upperLimit))
                        {
                            _Log.Error($"Guage::SetGuageType: Failed to set the Gauge limit. Gauge Definition {this.Definition.DataItem} upperlimit value {upperLimit} is not able to convert to float type");
                            return;
                        }

                        // The gauge is rebuilt only when the limits or any band field differ from
                        // what is currently applied. For example, limits 0 and 100 with unchanged
                        // bands redraw once, and later identical notifications are skipped. Band
                        // fields are compared against the live GuageText values, so a band change
                        // made on GuageText elsewhere also triggers a redraw.
                        if (this._PreviousLowerLimit != lowerLimit || this._PreviousOldUpperLimit != upperLimit || this._LowSource != this.GuageText.LowOptimalRangeStartValue || this._LowFail != this.GuageText.LowOptimalRangeEndValue || this._LowWarm != this.GuageText.OptimalRangeStartValue || this._HighWarm != this.GuageText.OptimalRangeEndValue || this._HighFail != this.GuageText.HighOptimalRangeStartValue || this._HighSource != this.GuageText.HighOptimalRangeEndValue)
                        {
                            this._PreviousLowerLimit = lowerLimit;
                            this._PreviousOldUpperLimit = upperLimit;
                            // The band fields are copied in before SetLimits, so the new scale and
                            // band boundaries land together. SetLimits then pushes the current
                            // reading against them.
                            this.GuageText.LowOptimalRangeStartValue = this._LowSource;
                            this.GuageText.LowOptimalRangeEndValue = this._LowFail;
                            this.GuageText.OptimalRangeStartValue = this._LowWarm;
                            this.GuageText.OptimalRangeEndValue = this._HighWarm;
                            this.GuageText.HighOptimalRangeStartValue = this._HighFail;
                            this.GuageText.HighOptimalRangeEndValue = this._HighSource;
                            // The variable's format string controls how GuageText formats its
                            // numbers.
                            this.GuageText.Formatter = varDefinition.FormatString;
                            this.SetLimits(lowerLimit, upperLimit);                                                       
                            GaugeControlDefinition gaugeControlDef = this.Definition as GaugeControlDefinition;
                            if (gaugeControlDef != null)
                            {
                                // Colors are reapplied from the definition and scaling is
                                // re-enabled and applied, as at the end of Initialize.
                                this.SetColorsBand(gaugeControlDef);
                            }        
                            this.GuageText._CanApplyScale = true;
                            this.GuageText.SetGuageScale();
                        }
                    }
                    return;
                }
                return;
            }
            return;            
        }

        /// <summary>
        /// Draws the Gauge Control as Static, by Obtaining the Static Values.
        /// </summary>
        private void DrawStaticGauge()
        {
            // Limits start at 0, so when Definition is null both parses are skipped and
            // SetLimits(0, 0) runs. A non-null Definition that is not a GaugeControlDefinition
            // makes the cast throw InvalidCastException. A limit string that does not parse as a
            // float logs at Debug and returns without touching the scale.
            float upperLimit = 0.0f;
            float lowerLimit = 0.0f;

            if (this.Definition != null && !float.TryParse(((GaugeControlDefinition)this.Definition).LowerLimit, out lowerLimit))
            {
                _Log.Debug($"Guage::SetGuageType: Failed to set Gauge limit. Gauge Definition {this.Definition.DataItem} lowerlimit value is not able to convert to float type");
                return;
            }

            if (this.Definition != null && !float.TryParse(((GaugeControlDefinition)this.Definition).UpperLimit, out upperLimit))
            {
                _Log.Debug($"Guage::SetGuageType: Failed to set Gauge limit. Gauge Definition {this.Definition.DataItem} upperlimit value is not able to convert to float type");
                return;
            }

            // The static path never reads the band fields; only the scale limits and the current
            // reading change.
            this.SetLimits(lowerLimit, upperLimit);
        }

        /// <summary>
        /// Sets defailt value for gauge.
        /// </summary>
        private void SetDefaultGaugeRanges()
        {
            // Fallback scale runs from 0 to 100, with bands 0 to 10, 20 to 40 and 60 to 100,
            // leaving 10 to 20 and 40 to 60 outside any band. MinimumValue, MaximumValue and the
            // stored previous limits are not changed.
            this.GuageText.MinValue = 0.0;
            this.GuageText.MaxValue = 100.0;
            this.GuageText.LowOptimalRangeStartValue = 0.0;
            this.GuageText.LowOptimalRangeEndValue = 10.0;
            this.GuageText.OptimalRangeStartValue = 20.0;
            this.GuageText.OptimalRangeEndValue = 40.0;
            this.GuageText.HighOptimalRangeStartValue = 60.0;
            this.GuageText.HighOptimalRangeEndValue = 100.0;
            this.GuageText._CanApplyScale = true;
            this.GuageText.SetGuageScale();
        }

        /// <summary>
        /// Method to Set Upper and Lower limits of Gauge
        /// </summary>
        /// <param name="lowerLimit">float lowerLimit</param>
        /// <param name="upperLimit">float upperLimit</param>
        public void SetLimits(float lowerLimit, float upperLimit)
        {
            // The dependency properties are written first and GuageText reads them back, so both
            // hold the same float limits. The current device value, if any, is then pushed again
            // so the display is placed against the new scale.
            this.MinimumValue = lowerLimit;
            this.MaximumValue = upperLimit;
            this.GuageText.MinValue = this.MinimumValue;
            this.GuageText.MaxValue = this.MaximumValue;
            if (this.DataItem != null && this.DataItem.DeviceValue != null)
            {
                this.ValueChanged(this.DataItem.DeviceValue);
            }
        }

        #region IDisposable Members
        protected override void Dispose(bool isDisposable)
        {
            // Only on explicit disposal are the Loaded handler and each band item's handler
            // removed, each band item disposed and its field cleared. The fields are cleared
            // directly, not through the properties, so no PropertyChanged is raised. Base disposal
            // runs in both cases and comes last.
            if (isDisposable)
            {
                this.Loaded -= GuageControl_Loaded;
                if (_HiLimitDataItem != null)
                {
                    _HiLimitDataItem.PropertyChanged -= OnHiLimitDataChanged;
                    // The items came from the Controller's GetOrCreateBindableDataItem, and this
                    // control disposes them itself.
                    _HiLimitDataItem.Dispose();
                    _HiLimitDataItem = null;
                }

                if (_HiFailDataItem != null)
                {
                    _HiFailDataItem.PropertyChanged -= OnHiFailDataChanged;
                    _HiFailDataItem.Dispose();
                    _HiFailDataItem = null;
                }

                if (_HiWarmDataItem != null)
                {
                    _HiWarmDataItem.PropertyChanged -= OnHiWarmDataChanged;
                    _HiWarmDataItem.Dispose();
                    _HiWarmDataItem = null;
                }

                if (_LoWarmDataItem != null)
                {
                    _LoWarmDataItem.PropertyChanged -= OnLoWarmDataChanged;
                    _LoWarmDataItem.Dispose();
                    _LoWarmDataItem = null;
                }

                if (_LoFailDataItem != null)
                {
                    _LoFailDataItem.PropertyChanged -= OnLoFailDataChanged;
                    _LoFailDataItem.Dispose();
                    _LoFailDataItem = null;
                }

                if (_LoLimitDataItem != null)
                {
                    _LoLimitDataItem.PropertyChanged -= OnLoLimitDataChanged;
                    _LoLimitDataItem.Dispose();
                    _LoLimitDataItem = null;
                }
            }

            base.Dispose(isDisposable);
        }
        #endregion

        /// <summary>
        /// Method to Obtain high limit value from the associated UI element.
        /// To update the value with respect to the change in high limit element value.
        /// </summary> 
        /// <param name="sender">object sender</param>
        /// <param name="e">PropertyChangedEventArgs e</param>
        private void OnHiLimitDataChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Value changes matter. On the UI thread the value is parsed into _HighSource and
            // the gauge redrawn; a failed parse writes 0, a null value keeps the old field. From
            // another thread the handler queues itself with BeginInvoke, which does not block the
            // notifying thread. For a Static gauge the redraw reapplies only the definition
            // limits, so the stored value is not shown.
            if (e.PropertyName == "Value")
            {
                if (this.Dispatcher.CheckAccess())
                {
                    DataItem changedDataItem = sender as DataItem;
                    if (changedDataItem != null && changedDataItem.Value != null)
                    {
                        double.TryParse(changedDataItem.Value.ToString(), out this._HighSource);
                    }
                    this.DrawGaugeControl();
                }
                else
                {
                    this.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            this.OnHiLimitDataChanged(sender, e);
                        }));
                }
            }         
        }

        /// <summary>
        /// Method to Obtain Hi fail value from the associated UI element.
        /// To update the value with respect to the change in Hi fail element value.
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">PropertyChangedEventArgs e</param>
        private void OnHiFailDataChanged(object sender, PropertyChangedEventArgs e)
        {
            // Same flow as OnHiLimitDataChanged, feeding _HighFail, which DrawDynamicGauge applies
            // as HighOptimalRangeStartValue.
            if (e.PropertyName == "Value")
            {
                if (this.Dispatcher.CheckAccess())
                {
                    DataItem changedDataItem = sender as DataItem;
                    if (changedDataItem != null && changedDataItem.Value != null)
                    {
                        double.TryParse(changedDataItem.Value.ToString(), out this._HighFail);
                    }
                    this.DrawGaugeControl();
                }
                else
                {
                    this.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            this.OnHiFailDataChanged(sender, e);
                        }));
                }
            }
        }

        /// <summary>
        /// Method to Obtain high warm value from the associated UI element.
        /// To update the value with respect to the change in high warm element value.
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">PropertyChangedEventArgs e</param>
        private void OnHiWarmDataChanged(object sender, PropertyChangedEventArgs e)
        {
            // Same flow as OnHiLimitDataChanged, feeding _HighWarm, which DrawDynamicGauge applies
            // as OptimalRangeEndValue.
            if (e.PropertyName == "Value")
            {
                if (this.Dispatcher.CheckAccess())
                {
                    DataItem changedDataItem = sender as DataItem;
                    if (changedDataItem != null && changedDataItem.Value != null)
                    {
                        double.TryParse(changedDataItem.Value.ToString(), out this._HighWarm);
                    }
                    this.DrawGaugeControl();
                }
                else
                {
                    this.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            this.OnHiWarmDataChanged(sender, e);
                        }));
                }
            }
        }
        
        /// <summary>
        /// Method to Obtain Lo warm value from the associated UI element.
        /// To update the value with respect to the change in Lo warm element value.
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">PropertyChangedEventArgs e</param>
        private void OnLoWarmDataChanged(object sender, PropertyChangedEventArgs e)
        {
            // Same flow as OnHiLimitDataChanged, feeding _LowWarm, which DrawDynamicGauge applies
            // as OptimalRangeStartValue.
            if (e.PropertyName == "Value")
            {
                if (this.Dispatcher.CheckAccess())
                {
                    DataItem changedDataItem = sender as DataItem;
                    if (changedDataItem != null && changedDataItem.Value != null)
                    {
                        double.TryParse(changedDataItem.Value.ToString(), out this._LowWarm);
                    }
                    this.DrawGaugeControl();
                }
                else
                {
                    this.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            this.OnLoWarmDataChanged(sender, e);
                        }));
                }
            }
        }

        /// <summary>
        /// Method to Obtain Lo fail value from the associated UI element.
        /// To update the value with respect to the change in Lo fail element value.
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">PropertyChangedEventArgs e</param>
        private void OnLoFailDataChanged(object sender, PropertyChangedEventArgs e)
        {
            // Same flow as OnHiLimitDataChanged, feeding _LowFail, which DrawDynamicGauge applies
            // as LowOptimalRangeEndValue.
            if (e.PropertyName == "Value")
            {
                if (this.Dispatcher.CheckAccess())
                {
                    DataItem changedDataItem = sender as DataItem;
                    if (changedDataItem != null && changedDataItem.Value != null)
                    {
                        double.TryParse(changedDataItem.Value.ToString(), out this._LowFail);
                    }
                    this.DrawGaugeControl();
                }
                else
                {
                    this.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            this.OnLoFailDataChanged(sender, e);
                        }));
                }
            }
        }

        /// <summary>
        /// Method to Obtain the Low Limit Value from the Associsted UI element.
        /// To update the value with respect to the change in Low Limit element value.
        /// </summary> 
        /// <param name="sender">object sender</param>
        /// <param name="e">PropertyChangedEventArgs e</param>
        private void OnLoLimitDataChanged(object sender, PropertyChangedEventArgs e)
        {
            // Same flow as OnHiLimitDataChanged, feeding _LowSource, which DrawDynamicGauge
            // applies as LowOptimalRangeStartValue.
            if (e.PropertyName == "Value")
            {
                if (this.Dispatcher.CheckAccess())
                {
                    DataItem changedDataItem = sender as DataItem;
                    if (changedDataItem != null && changedDataItem.Value != null)
                    {
                        double.TryParse(changedDataItem.Value.ToString(), out this._LowSource);
                    }
                    this.DrawGaugeControl();
                }
                else
                {
                    this.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            this.OnLoLimitDataChanged(sender, e);
                        }));
                }
            }
        }

        /// <summary>
        /// This property changed event handler based on "Value"
        /// for the Gauge Control uses Gauge's Control type as "Dynamic",
        /// calls method to bind Upperlimit and Lowerlimit values.
        /// </summary>
        /// <param name="sender">Sending object</param>
        /// <param name="e">PropertyChangedEventArgs e</param>
        protected override void LowerLimitDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The base handler runs first, on whatever thread raised the event. When that is not
            // the UI thread, this override is queued again with BeginInvoke, and on that second
            // pass the base handler runs again before the redraw.
            if (e.PropertyName == "Value")
            {
                base.LowerLimitDataItemPropertyChanged(sender, e);
                if (this.Dispatcher.CheckAccess())
                {
                    this.DrawGaugeControl();
                }
                else
                {
                    this.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            this.LowerLimitDataItemPropertyChanged(sender, e);
                        }));
                }
            }
        }

        /// <summary>
        /// This property changed event handler based on "Value"
        /// for the Gauge Control uses Gauge's Control type as "Dynamic",
        /// calls method to bind Upperlimit and Lowerlimit values.
        /// </summary>
        /// <param name="sender">Sending object</param>
        /// <param name="e">PropertyChangedEventArgs e</param>
        protected override void UpperLimitDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Mirrors LowerLimitDataItemPropertyChanged for the upper limit item, including the
            // base handler running again on the queued pass.
            if (e.PropertyName == "Value")
            {
                base.UpperLimitDataItemPropertyChanged(sender, e);
                if (this.Dispatcher.CheckAccess())
                {
                    this.DrawGaugeControl();
                }
                else
                {
                    this.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            this.UpperLimitDataItemPropertyChanged(sender, e);
                        }));
                }
            }
        }

        /// <summary>
        /// This property changed event handler when the Data context of the gauge
        /// control is changed it raises the event.
        /// </summary>
        /// <param name="sender">Sending Object</param>
        /// <param name="e">DependencyPropertyChangedEventArgs e</param>
        private void GuageDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a CircularGaugeControl sender whose DataContext is a Guage changes anything:
            // that Guage's DataItem becomes this control's DataItem. Any other sender or context
            // is ignored.
            CircularGaugeControl circularGaugeControl = sender as CircularGaugeControl;
            if (circularGaugeControl != null)
            {
                Guage guageData = circularGaugeControl.DataContext as Guage;
                if (guageData != null)
                {
                    this.DataItem = guageData.DataItem;
                }
            }
        }
    }
}
