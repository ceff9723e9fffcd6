/*
 * Guage is a DataControl that shows a device reading on an inner dial, GuageText, and sets that
 * dial's range and optimal-range colours from a GaugeControlDefinition. Initialize checks the
 * definition, binds the data item and records the gauge type. The Loaded handler then applies the
 * limits for that type and sets the colours. A "Static" gauge takes fixed limits from the
 * definition. A "Dynamic" gauge reads its limits from two other data items named by the device's
 * variable definition, and reads them again whenever either item raises a "Value" change. Each
 * reading goes through OnDataItemRead into ValueChanged, which parses it to float and writes it to
 * the dial on the UI thread, while _OldLowerLimit and _OldUpperLimit let repeated limit
 * notifications skip rescaling.
 */
using System;
using System.Windows;
using SOLRELIO.Common;
using System.Windows.Media;
using System.Windows.Threading;

namespace SOLRELIO.Controls
{
    public partial class Guage : DataControl
    {
        #region Properties

        /// <summary>
        /// Registered without metadata, so for double its default is 0.0.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(Guage));
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Bounds of the dial. SetLimits and SetMinimumGaugeRange write them and then copy them to
        /// GuageText.MinValue and GuageText.MaxValue.
        /// </summary>
        public static readonly DependencyProperty MinimumValueProperty = DependencyProperty.Register("MinimumValue", typeof(float), typeof(Guage), new UIPropertyMetadata());
        public float MinimumValue
        {
            get { return (float)GetValue(MinimumValueProperty); }
            set { SetValue(MinimumValueProperty, value); }
        }

        public static readonly DependencyProperty MaximumValueProperty = DependencyProperty.Register("MaximumValue", typeof(float), typeof(Guage), new UIPropertyMetadata());
        public float MaximumValue
        {
            get { return (float)GetValue(MaximumValueProperty); }
            set { SetValue(MaximumValueProperty, value); }
        }

        /// <summary>
        /// SetOptimalRanges fills this from the definition's OptimalRangeLow and fills
        /// OptimalRangeMaxValue from OptimalRangeHigh, the latter only when that string is
        /// non-empty.
        /// </summary>
        public static readonly DependencyProperty OptimalRangeMinValueProperty = DependencyProperty.Register("OptimalRangeMinValue", typeof(float), typeof(Guage), new UIPropertyMetadata());
        public float OptimalRangeMinValue
        {
            get { return (float)GetValue(OptimalRangeMinValueProperty); }
            set { SetValue(OptimalRangeMinValueProperty, value); }
        }

        public static readonly DependencyProperty OptimalRangeMaxValueProperty = DependencyProperty.Register("OptimalRangeMaxValue", typeof(float), typeof(Guage), new UIPropertyMetadata());
        public float OptimalRangeMaxValue
        {
            get { return (float)GetValue(OptimalRangeMaxValueProperty); }
            set { SetValue(OptimalRangeMaxValueProperty, value); }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Copied from the definition's GuageType in Initialize. While it is still empty,
        /// SetGuageType does nothing, and the limit-change handlers act only when it equals
        /// "Dynamic".
        /// </summary>
        private string _GaugeType = string.Empty;
        /// <summary>
        /// The last limits applied on the dynamic path. Both start at 0, and a new pair is applied
        /// only when it differs from these, so a repeated notification with the same limits does
        /// not rescale the dial.
        /// </summary>
        private float _OldLowerLimit;
        private float _OldUpperLimit;

        private string _SubscriptionName = string.Empty;
        /// <summary>
        /// Names of the data items that supply dynamic limits, refreshed from the variable
        /// definition on every dynamic SetGuageType call.
        /// </summary>
        private string _LowerLimitItemName = string.Empty;
        private string _UpperLimitItemName = string.Empty;

        #endregion

        /// <summary>
        /// Initializes a new instance of the GuageControl class.
        /// </summary>
        public Guage()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(GuageControl_Loaded);
        }

        private void GuageControl_Loaded(object sender, RoutedEventArgs e)
        {
            // SetGuageType with the stored type, then SetOptimalRanges. Initialize calls
            // SetGuageType only for Static gauges, so for a Dynamic gauge this handler and the
            // limit-change handlers are the only places its limits are first read.
            SetGuageType(_GaugeType);
            SetOptimalRanges();
            this.DataContext = this;
        }

        protected override void OnDataItemRead()
        {
            // A missing item or value is logged and ignored, and the dial keeps its previous
            // reading.
            if (DataItem == null || DataItem.DeviceValue == null)
            {
                this._Log.Error("Guage:: DataItemHasChanged :DataItem changed event failed. DataItem is Null", SOLRELIO.Util.LogType._FILE_ONLY);
                return;
            }
            // Equals is used because NaN == NaN is false, while a boxed double NaN compares equal
            // to Double.NaN through Equals. NaN goes straight to the dial and skips the float
            // parse and the nudge in ValueChanged.
            if(DataItem.DeviceValue.Equals(Double.NaN))
            {
                this.GuageText.CurrentValue=Double.NaN;
                return;
            }
            ValueChanged(DataItem.DeviceValue);
        }

        public void ValueChanged(object newValue)
        {
            // A null newValue skips the parse and leaves 0, so null is shown as 0. A string that
            // does not parse, for example "abc", is logged and the dial is left unchanged. "12.5"
            // becomes 12.5f.
            float newFloatValue = 0;
            if (newValue != null && !float.TryParse(newValue.ToString(), out newFloatValue))
            {
                this._Log.Error(string.Format("Guage::ValueChanged: DataItem changed event failed. Value {0} is not able to convert to float type", newValue), SOLRELIO.Util.LogType._FILE_ONLY);
                return;
            }
            
            // GuageText is a UI element. Off the UI thread the write is marshalled with
            // Dispatcher.Invoke, which blocks the caller until the dispatcher has run it.
            if (this.Dispatcher.CheckAccess())
            {
                GuageText.CurrentValue = newFloatValue;
                GuageText.UpdateLayout();
            }
            else
            {
                this.Dispatcher.Invoke((Action)(() =>                
                {
                    GuageText.CurrentValue = newFloatValue;
                    GuageText.UpdateLayout();
                }));
            }

            // CurrentValue was just set to newFloatValue, so the comparison is normally equal and
            // the value is nudged by 0.00001, for example 50 becomes 50.00001. A value of 0 is
            // nudged the same way, to 0.00001. This line runs on the caller's thread, not inside
            // the dispatcher branch.
            GuageText.CurrentValue = (newFloatValue != GuageText.CurrentValue&&newFloatValue!=0) ? GuageText.CurrentValue : (GuageText.CurrentValue += 0.00001);
            GuageText.UpdateLayout();
        }

        public override void Initialize()
        {
            // Order matters here. The base class runs first, and Definition must be a
            // GaugeControlDefinition before anything is bound; if it is null or of another type,
            // the method logs and leaves the control unbound.
            base.Initialize();
            if (Definition == null)
            {
                this._Log.Error("Guage::Initialize: Failed to initialize. Definition is Null", SOLRELIO.Util.LogType._FILE_ONLY);
                return;
            }
            var guageDefinition = Definition as GaugeControlDefinition;
            if (guageDefinition == null)
            {
                this._Log.Error("Guage::Initialize: Failed to typecast Control Definition as Gauge Control Definition. Gauge Control Definition is Null", SOLRELIO.Util.LogType._FILE_ONLY);
                return;
            }

            this.GuageText.IsWaitingForCallback = false;
            SetDataItem(Definition.DataItem);
            UpdateText();
            _GaugeType = (Definition as GaugeControlDefinition).GuageType;
            SetMargin(guageDefinition);
            SetHorizontalAlignment(guageDefinition.HorizontalAlignment);

            // Only Static limits are applied here, because they need nothing but the definition.
            // SetMinimumGaugeRange then resets every gauge to 0–100, so a Static gauge shows its
            // definition limits again only when the Loaded handler calls SetGuageType.
            if (_GaugeType == "Static")
                SetGuageType(_GaugeType);
            SetMinimumGaugeRange();

            SetOptimalRanges();
            this.DataContext = this;
        }

        /// <summary>
        /// Method to set the type of the guage, static or dynamic.
        /// </summary>
        /// <param name="guageType">Variable that will hold the values for the guage.</param>
        private void SetGuageType(string guageType)
        {
            // An empty type, or any value other than "Static" or "Dynamic", leaves the dial's
            // limits as they are.
            if (!string.IsNullOrEmpty(guageType))
            {
                switch (guageType)
                {
                    case "Static":
                        // Static limits are the definition's LowerLimit and UpperLimit strings,
                        // for example "10" and "90" give a 10–90 dial. If either fails to parse,
                        // the case logs at Debug level and returns without calling SetLimits. If
                        // Definition is null, both parses are skipped and SetLimits receives 0 and
                        // 0.
                        float upperLimit = 0, lowerLimit = 0;
                        if (Definition != null && !float.TryParse((Definition as GaugeControlDefinition).LowerLimit, out lowerLimit))
                        {
                            this._Log.Debug(string.Format("Guage::SetGuageType: Failed to set Gauge limit. Gauge Definition {0} lowerlimit value is not able to convert to float type", 
                                Definition.DataItem), SOLRELIO.Util.LogType._FILE_ONLY);
                            return; 
                        }
                        if (Definition != null && !float.TryParse((Definition as GaugeControlDefinition).UpperLimit, out upperLimit))
                        {
                            this._Log.Debug(string.Format("Guage::SetGuageType: Failed to set Gauge limit. Gauge Definition {0} upperlimit value is not able to convert to float type", 
                                Definition.DataItem), SOLRELIO.Util.LogType._FILE_ONLY);
                            return;
                        }
                        this.SetLimits(lowerLimit, upperLimit);
                        break;
                    case "Dynamic":
                        // IsFixedLimit is cleared before any lookup, so the dial is left non-fixed
                        // even when a later check fails and returns.
                        GuageText.IsFixedLimit = false;
                        if (Controller == null || Controller.Device == null)
                        {
                            this._Log.Error(string.Format("Guage::SetGuageType : Failed to set the Gauge limit for variable {0}. Controller or Device is Null", DataItem.Name), SOLRELIO.Util.LogType._FILE_ONLY);
                            return;
                        }
                        // The variable definition gives the names of the lower-limit and
                        // upper-limit data items. Their current values are then fetched through
                        // Controller.GetItem.
                        var variableDef = ((SOLRELIO.Device.IDeviceBase)Controller.Device).GetVariableDefinition(DataItem.Name);
                        if (variableDef == null)
                        {
                            this._Log.Error(string.Format("Guage::SetGuageType : Failed to get variable definition for variable {0}. Variable definition is Null", DataItem.Name), SOLRELIO.Util.LogType._FILE_ONLY);
                            return;
                        }
                        _LowerLimitItemName = variableDef.LowerLimit;
                        _UpperLimitItemName = variableDef.UpperLimit;
                        DataItem lowerLimitItem = Controller.GetItem(_LowerLimitItemName) as DataItem;
                        DataItem upperLimitItem = Controller.GetItem(_UpperLimitItemName) as DataItem;

                        // If either item or either value is missing, nothing is changed and
                        // nothing is logged.
                        if (lowerLimitItem != null && upperLimitItem != null)
                        {
                            var lowerLimitValue = lowerLimitItem.Value;
                            var upperLimitValue = upperLimitItem.Value;
                            if (lowerLimitValue != null && upperLimitValue != null)
                            {
                                float lLimit = 0;
                                if (!float.TryParse(lowerLimitValue.ToString(), out lLimit))
                                {
                                    this._Log.Error(string.Format(
                                        "Guage::SetGuageType: Failed to set the Gauge limit. Gauge Definition {0} lowerlimit value {1} is not able to convert to float type",
                                        Definition.DataItem,lowerLimitValue.ToString()), SOLRELIO.Util.LogType._FILE_ONLY);
                                    return;
                                }
                                if (!float.TryParse(upperLimitValue.ToString(), out upperLimit))
                                {
                                    this._Log.Error(string.Format(
                                        "Guage::SetGuageType: Failed to set the Gauge limit. Gauge Definition {0} upperlimit value {1} is not able to convert to float type",
                                        Definition.DataItem,upperLimitValue.ToString()), SOLRELIO.Util.LogType._FILE_ONLY);
                                    return;
                                }
                                // The limits are parsed again as doubles so the range can be
                                // checked for order and for infinity before it is applied.
                                double lowerLimitValueD = 0;
                                double upperlimitValueD=0;
                                if (!double.TryParse(lowerLimitValue.ToString(), out lowerLimitValueD))
                                {
                                    this._Log.Error(string.Format(
                                        "Guage::SetGuageType: Failed to set the Gauge limit. Gauge Definition {0} lowerlimit value {1} is not able to convert to double type",
                                        Definition.DataItem, lowerLimitValue.ToString()), SOLRELIO.Util.LogType._FILE_ONLY);
                                    return;
                                }
                                if (!double.TryParse(upperLimitValue.ToString(), out upperlimitValueD))
                                {
                                    this._Log.Error(string.Format(
                                        "Guage::SetGuageType: Failed to set the Gauge limit. Gauge Definition {0} upperlimit value {1} is not able to convert to double type",
                                        Definition.DataItem, upperLimitValue.ToString()), SOLRELIO.Util.LogType._FILE_ONLY);
                                    return;
                                }
                                // An unusable range falls back to the fixed 0–100 scale, for
                                // example a lower limit of 50 and an upper limit of 20. The
                                // fallback does not touch _OldLowerLimit or _OldUpperLimit, so the
                                // next valid pair that differs from the stored one is applied and
                                // rescaled.
                                if (lowerLimitValueD >= upperlimitValueD || Double.IsInfinity(lowerLimitValueD) || Double.IsInfinity(upperlimitValueD))
                                { 
                                    this.SetMinimumGaugeRange();
                                }
                                else if (lowerLimitValue != null && upperLimitValue != null)
                                {
                                    if (!float.TryParse(lowerLimitValue.ToString(), out lLimit))
                                    {
                                        this._Log.Error(string.Format(
                                            "Guage::SetGuageType: Failed to set the Gauge limit. Gauge Definition {0} lowerlimit value {1} is not able to convert to float type",
                                            Definition.DataItem,lLimit), SOLRELIO.Util.LogType._FILE_ONLY);
                                        return;
                                    }
                                    if (!float.TryParse(upperLimitValue.ToString(), out upperLimit))
                                    {
                                        this._Log.Error(string.Format(
                                            "Guage::SetGuageType: Failed to set the Gauge limit. Gauge Definition {0} upperlimit value {1} is not able to convert to float type",
                                            Definition.DataItem,upperLimit), SOLRELIO.Util.LogType._FILE_ONLY);
                                        return;
                                    }
                                    //Using old values here so that gauge scales are not reset if the limits have not changed.
                                    if (_OldLowerLimit != lLimit || _OldUpperLimit != upperLimit)
                                    {
                                        // SetLimits pushes the new bounds to the dial and re-sends
                                        // the current reading. _CanApplyScale is set before
                                        // SetGuageScale redraws the scale. For example, a change
                                        // from 0/100 to 0/200 rescales the dial, while a second
                                        // notification still carrying 0/200 is skipped.
                                        this._OldLowerLimit = lLimit;
                                        this._OldUpperLimit = upperLimit;
                                        this.SetLimits(lLimit, upperLimit);
                                        GuageText._CanApplyScale = true;
                                        GuageText.SetGuageScale();
                                    }
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the minimum and maximum gauge range
        /// </summary>
        private void SetMinimumGaugeRange()
        {
            // The default range used by Initialize and by the dynamic fallback. Unlike SetLimits,
            // it redraws the scale itself and does not re-send the current reading.
            MinimumValue = 0;
            MaximumValue = 100;
            GuageText.MinValue = MinimumValue;
            GuageText.MaxValue = MaximumValue;
            GuageText._CanApplyScale = true;
            GuageText.SetGuageScale();
        }

        /// <summary>
        /// Centralized method for setting the limits
        /// </summary>
        /// <param name="lowerLimit">lowerLimit</param>
        /// <param name="upperLimit">upperLimit</param>
        public void SetLimits(float lowerLimit, float upperLimit)
        {
            // Sets bounds only and does not call SetGuageScale; the dynamic path calls
            // SetGuageScale itself after this. The current reading is sent again so the dial
            // places it against the new bounds.
            MinimumValue = lowerLimit;
            MaximumValue = upperLimit;
            GuageText.MinValue = MinimumValue;
            GuageText.MaxValue = MaximumValue;
            if (DataItem != null && DataItem.DeviceValue != null)
                ValueChanged(DataItem.DeviceValue);
        }

        /// <summary>
        /// Method to set the optimal ranges for the guage.
        /// </summary>
        private void SetOptimalRanges()
        {
            // With OptimalRangeLow set, the in-range colour is green and the below-range colour
            // red. Above-range is yellow when OptimalRangeHigh is also set, and black otherwise.
            // Without OptimalRangeLow, every colour is black. A parse failure returns after the
            // colours were assigned, leaving the matching optimal value unchanged.
            if (Definition != null && !string.IsNullOrEmpty((Definition as GaugeControlDefinition).OptimalRangeLow))
            {
                GuageText.OptimalRangeColor = System.Windows.Media.Colors.Green;
                GuageText.BelowOptimalRangeColor = System.Windows.Media.Colors.Red;
                GuageText.DialTextColor = Colors.White;
                float optimalRangeValues = 0;
                if (!float.TryParse((Definition as GaugeControlDefinition).OptimalRangeLow, out optimalRangeValues))
                {
                    this._Log.Error(string.Format("Guage::SetOptimalRanges: Failed to set Optimal Range. Gauge Definition {0} lower optimal range value is not able to convert to float type", Definition.DataItem), SOLRELIO.Util.LogType._FILE_ONLY);
                    return;
                }
                OptimalRangeMinValue = optimalRangeValues;
                if (!string.IsNullOrEmpty((Definition as GaugeControlDefinition).OptimalRangeHigh))
                {
                    GuageText.AboveOptimalRangeColor = System.Windows.Media.Colors.Yellow;
                    if (!float.TryParse((Definition as GaugeControlDefinition).OptimalRangeHigh, out optimalRangeValues))
                    {
                        this._Log.Error(string.Format("Guage::SetOptimalRanges: Failed to set Optimal Range. Gauge Definition {0} higher optimal range value is not able to convert to float type", Definition.DataItem), SOLRELIO.Util.LogType._FILE_ONLY);
                        return;
                    }
                    OptimalRangeMaxValue = optimalRangeValues;
                }
                else
                {
                    GuageText.AboveOptimalRangeColor = System.Windows.Media.Colors.Black;
                }
            }
            else
            {
                GuageText.OptimalRangeColor = GuageText.BelowOptimalRangeColor = GuageText.AboveOptimalRangeColor = GuageText.DialTextColor = Colors.Black;
            }
        }

        protected override void Dispose(bool isDisposable)
        {
            // Removes the Loaded handler; a new delegate for the same instance method on the same
            // target removes the one added in the constructor.
            if (isDisposable)
                this.Loaded -= new RoutedEventHandler(GuageControl_Loaded);
            base.Dispose(isDisposable);
        }

        protected override void LowerLimitDataItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only "Value" changes are handled, and the base handler runs first. Non-Dynamic
            // gauges ignore the change. SetGuageType writes to GuageText, so it is marshalled to
            // the UI thread when the event comes from another thread.
            if (e.PropertyName == "Value")
            {
                base.LowerLimitDataItemPropertyChanged(sender, e);
                if (_GaugeType == "Dynamic")
                {
                    if (this.Dispatcher.CheckAccess())
                    {
                        SetGuageType(_GaugeType);
                    }
                    else
                    {
                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            SetGuageType(_GaugeType);

                        }));
                    }
                }
            }
        }

        protected override void UpperLimitDataItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Same handling as the lower-limit handler: a change to either limit re-reads both
            // limits through SetGuageType.
            if (e.PropertyName == "Value")
            {
                base.UpperLimitDataItemPropertyChanged(sender, e);
                if (_GaugeType == "Dynamic")
                {
                    if (this.Dispatcher.CheckAccess())
                    {
                        SetGuageType(_GaugeType);
                    }
                    else
                    {
                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            SetGuageType(_GaugeType);

                        }));
                    }
                }
            }
        }
        /// <summary>
        /// Handler for the Data Context changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GuageDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When the sender is a CircularGaugeControl whose DataContext is a Guage, this control
            // takes that Guage's DataItem; any other sender or DataContext leaves DataItem
            // unchanged.
            CircularGaugeControl ctrl = sender as CircularGaugeControl;
            if (ctrl != null)
            {
                Guage gauge = ctrl.DataContext as Guage;
                if (gauge != null)
                {
                    DataItem = gauge.DataItem;
                }
            }
        }
    }
}
