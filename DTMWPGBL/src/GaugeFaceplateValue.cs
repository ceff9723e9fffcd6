/*
 * Decides which of the three dial scale gauge layouts and the Pressure control are shown on a
 * faceplate, using the values in a subscription response. AfterSubscribe is the entry point: it
 * parses the primary scale variable, then the secondary, tertiary and pressure unit codes, then
 * the secondary and tertiary scale variables, and finally applies the results. Parsed codes go
 * into shared short fields and each decision step writes a shared bool flag, so every later step
 * depends on fields set by earlier ones in the same call. DisplayPrimaryPurposeVariables turns the
 * flags into control visibility and shifts the primary layout's margin.
 */
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.DeviceUI.Mediators;
using SOLRELIO.UI;
using SOLRELIO.Util;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DTMWPGBL
{
    /// <summary>
    /// Fields persist between subscription updates, so a step that returns early leaves the
    /// previous update's value in place for every later step and for the next update.
    /// </summary>
    class GaugeFaceplateValue : WidgetMediatorBase, IWidgetMediator
    {
        #region Private Variables
        /// <summary>
        /// Scale variable codes parsed from the response; the visibility rules compare them with
        /// each other and with the values 250 and 2. They stay 0 until a parse succeeds.
        /// </summary>
        short _DialPrimaryVariableValue;
        short _DialSecondaryVariableValue;
        short _DialTertiaryVariableValue;
        /// <summary>
        /// Unit codes start at -1 before the first parse; a failed short.TryParse sets the field to
        /// 0, which stays until the next successful update.
        /// </summary>
        short _DialSecodaryScaleUnit = -1;
        short _DialTertiaryScaleUnit = -1;
        short _PressureUnit = -1;
        /// <summary>
        /// True when neither the secondary nor the tertiary gauge is shown; it makes
        /// DisplayPrimaryPurposeVariables give the primary layout a left margin of 248.
        /// </summary>
        bool _isPresent;
        bool _isPrimaryGauge;
        bool _isSecendaryGauge;
        bool _isTeritaryGauge;
        bool _isPressureVariable;
        /// <summary>
        /// Kept apart from the base class's controller; AfterSubscribe and
        /// DisplayPrimaryPurposeVariables test this field for null before use.
        /// </summary>
        public IWidgetController _Controller;
        #endregion

        #region Constructor
        public GaugeFaceplateValue(string name, IWidgetController Controller, ILogger logger)
            : base(name, Controller, logger)
        {
            this._Controller = Controller;
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Runs for each subscription update; nothing happens unless the response status is good.
        /// The unit codes must be parsed before SecondaryScaleGuage and TertiaryScaleGuage, whose
        /// hide rules compare them, and every value must be set before DisplayPressureVariable and
        /// the final display step.
        /// </summary>
        public override void AfterSubscribe(object sender, SubscriptionEvent eventArgs)
        {
            if (_Controller == null || _Controller.Device == null)
            {
                _Log.Error("GaugeFaceplateValue :: AfterSubscribe : _Controller is null", LogType.Error);
                return;
            }
            if (eventArgs == null)
            {
                _Log.Error("GaugeFaceplateValue :: AfterSubscribe : eventArgs is null", LogType.Error);
                return;
            }
            if (eventArgs.Response == null || eventArgs.Response.ResultCollection == null)
            {
                _Log.Error("GaugeFaceplateValue :: AfterSubscribe : eventArgs.Response is null", LogType.Error);
                return;
            }
            if (StatusCode.IsGood(eventArgs.Response.Status))
            {
                #region Primary Scale Gauge Status Layout
                // Primary goes first because its rule needs no unit. A failure inside it only
                // logs, and this call carries on with the last parsed primary value.
                PrimaryScaleGuage(eventArgs);
                #endregion

                #region Secondary Scale Gauge Status Layout
                // A missing or null unit ends the whole update: no control is touched, though
                // _isPrimaryGauge may already have been recomputed above.
                if (!eventArgs.Response.ResultCollection.Contains("dial_secondary_scale_units") || eventArgs.Response.ResultCollection["dial_secondary_scale_units"].Value == null)
                {
                    _Log.Error("AfterSubscribe : AfterSubscribe : eventArgs.Response is null.", LogType.Error);
                    return;
                }
                // On a failed parse the field is left at 0 and the update stops before any display
                // step.
                if (!short.TryParse(eventArgs.Response.ResultCollection["dial_secondary_scale_units"].Value.ToString(), out _DialSecodaryScaleUnit))
                {
                    _Log.Error("AfterSubscribe : TryParse _DialSecodaryScaleUnit is Null.", LogType.Error);
                    return;
                }
                #endregion

                #region Tertiary Scale Gauge Status Layout
                // Get Tertiary Variable Unit              
                if (!eventArgs.Response.ResultCollection.Contains("dial_tertiary_scale_units") || eventArgs.Response.ResultCollection["dial_tertiary_scale_units"].Value == null)
                {
                    _Log.Error("AfterSubscribe : AfterSubscribe : eventArgs.Response is null.", LogType.Error);
                    return;
                }
                if (!short.TryParse(eventArgs.Response.ResultCollection["dial_tertiary_scale_units"].Value.ToString(), out _DialTertiaryScaleUnit))
                {
                    _Log.Error("AfterSubscribe : TryParse _DialSecodaryScaleUnit is Null.", LogType.Error);
                    return;
                }
                #endregion

                #region Pressure Status Layout

                if (!eventArgs.Response.ResultCollection.Contains("pressure_units") || eventArgs.Response.ResultCollection["pressure_units"].Value == null)
                {
                    _Log.Error("AfterSubscribe : AfterSubscribe : eventArgs.Response is null.", LogType.Error);
                    return;
                }
                if (!short.TryParse(eventArgs.Response.ResultCollection["pressure_units"].Value.ToString(), out _PressureUnit))
                {
                    _Log.Error("AfterSubscribe : TryParse _PressureUnit is Null.", LogType.Error);
                    return;
                }
                // Secondary must come before tertiary, because TertiaryScaleGuage compares against
                // the secondary value and reads _isSecendaryGauge.
                SecondaryScaleGuage(eventArgs);
                TertiaryScaleGuage(eventArgs);
                // Computed before the display step so _isPressureVariable reflects this update
                // rather than the previous one.
                DisplayPressureVariable();
                #endregion
                DisplayPrimaryPurposeVariables();
            }
        }

        /// <summary>
        /// Disables the Pressure static text, If Primary and/or Secondary and/or Tertiary Variables Unit are  Pressure units.
        /// </summary>
        public void DisplayPressureVariable()
        {
            // The whole condition is true exactly when the primary value is not 2 and either
            // neither the secondary nor the tertiary value is 2, or one of them is 2 with a scale
            // unit that differs from _PressureUnit. Example: primary 1, secondary 2 with unit 3,
            // tertiary 5, pressure unit 3 gives false and hides the Pressure control; with
            // secondary unit 4 it gives true. A primary value of 2 always gives false.
            if ((_DialPrimaryVariableValue != 2 &&
                _DialSecondaryVariableValue != 2 &&
                _DialTertiaryVariableValue != 2) ||
                (_DialPrimaryVariableValue != 2 &&
                _DialSecondaryVariableValue == 2 &&
                _DialTertiaryVariableValue != 2 && _DialSecodaryScaleUnit != _PressureUnit) ||
                (_DialPrimaryVariableValue != 2 &&
                _DialSecondaryVariableValue != 2 && _DialTertiaryVariableValue == 2 &&
                _DialTertiaryScaleUnit != _PressureUnit) ||
                (_DialPrimaryVariableValue != 2 &&
                    ((_DialSecondaryVariableValue == 2 && _DialSecodaryScaleUnit != _PressureUnit) ||
                    (_DialTertiaryVariableValue == 2 && _DialTertiaryScaleUnit != _PressureUnit))))
                _isPressureVariable = true;
            else
                _isPressureVariable = false;
        }

        /// <summary>
        /// Get Primary Variable Value 
        /// </summary>
        /// <param name="eventArgs"></param>
        public void PrimaryScaleGuage(SubscriptionEvent eventArgs)
        {
            // Any of the three failures below returns without changing _isPrimaryGauge, so the
            // gauge keeps its previous visibility.
            if (!eventArgs.Response.ResultCollection.Contains("dial_primary_scale_variable"))
            {
                _Log.Error("GaugeFaceplateValue :: PrimaryScaleGuage : eventArgs.Response.ResultCollection is null.", LogType.Error);
                return;
            }
            if (eventArgs.Response.ResultCollection["dial_primary_scale_variable"].Value == null)
            {
                _Log.Error("GaugeFaceplateValue :: PrimaryScaleGuage : ResultCollection is Null for primary scale variable.", LogType.Error);
                return;
            }

            if (!short.TryParse(eventArgs.Response.ResultCollection["dial_primary_scale_variable"].Value.ToString(), out _DialPrimaryVariableValue))
            {
                _Log.Error("GaugeFaceplateValue :: PrimaryScaleGuage : Failed to convert dial_primary_scale_variable value", LogType.Error);
                return;
            }
            // Only the value 250 hides the primary gauge; every other parsed value shows it.
            _isPrimaryGauge = _DialPrimaryVariableValue == 250 ? false : true;
        }

        /// <summary>
        /// Get Secondary Variable Value 
        /// </summary>
        /// <param name="eventArgs"></param>
        public void SecondaryScaleGuage(SubscriptionEvent eventArgs)
        {
            // Get Secondary Variable Value
            if (!eventArgs.Response.ResultCollection.Contains("dial_secondary_scale_variable"))
            {
                _Log.Error("GaugeFaceplateValue :: SecondaryScaleGuage : eventArgs.Response.ResultCollection is null.", LogType.Error);
                return;
            }
            if (eventArgs.Response.ResultCollection["dial_secondary_scale_variable"].Value == null)
            {
                _Log.Error("GaugeFaceplateValue :: SecondaryScaleGuage : ResultCollection is Null for secondary scale variable.", LogType.Error);
                return;
            }

            if (!short.TryParse(eventArgs.Response.ResultCollection["dial_secondary_scale_variable"].Value.ToString(), out _DialSecondaryVariableValue))
            {
                _Log.Error("GaugeFaceplateValue :: SecondaryScaleGuage : Failed to convert dial_secondary_scale_variable value", LogType.Error);
                return;
            }
            // Hidden when the value is 250, repeats the primary value, or is 2 with a scale unit
            // that differs from the pressure unit. Example: primary 3, secondary 3 hides it.
            // Hiding leaves _isPresent unchanged; TertiaryScaleGuage settles it afterwards.
            if (_DialSecondaryVariableValue == 250 || _DialSecondaryVariableValue == _DialPrimaryVariableValue || (_DialSecondaryVariableValue == 2 && _DialSecodaryScaleUnit != _PressureUnit))
            {
                _isSecendaryGauge = false;
            }
            else
            {
                // A shown secondary gauge means the primary layout is not shifted.
                _isPresent = false;
                _isSecendaryGauge = true;
            }
        }

        /// <summary>
        /// Get Tertiary Variable Value
        /// </summary>
        /// <param name="eventArgs"></param>
        public void TertiaryScaleGuage(SubscriptionEvent eventArgs)
        {
            if (!eventArgs.Response.ResultCollection.Contains("dial_tertiary_scale_variable"))
            {
                _Log.Error("GaugeFaceplateValue :: TertiaryScaleGuage : eventArgs.Response.ResultCollection is null.", LogType.Error);
                return;
            }
            if (eventArgs.Response.ResultCollection["dial_tertiary_scale_variable"].Value == null)
            {
                _Log.Error("GaugeFaceplateValue :: TertiaryScaleGuage : ResultCollection is Null for tertiary scale variable.", LogType.Error);
                return;
            }

            if (!short.TryParse(eventArgs.Response.ResultCollection["dial_tertiary_scale_variable"].Value.ToString(), out _DialTertiaryVariableValue))
            {
                _Log.Error("GaugeFaceplateValue :: TertiaryScaleGuage : Failed to convert dial_tertiary_scale_variable value", LogType.Error);
                return;
            }

            // Same hide rules as the secondary, plus repeating the secondary value. Example:
            // primary 1, secondary 4, tertiary 4 hides the tertiary gauge.
            if (_DialTertiaryVariableValue == 250 || _DialTertiaryVariableValue == _DialPrimaryVariableValue || _DialTertiaryVariableValue == _DialSecondaryVariableValue || (_DialTertiaryVariableValue == 2 && _DialTertiaryScaleUnit != _PressureUnit))
            {
                _isTeritaryGauge = false;
                // _isPresent ends true only when both secondary and tertiary gauges are hidden; if
                // the secondary was shown, SecondaryScaleGuage has already cleared it.
                if (!_isSecendaryGauge)
                    _isPresent = true;
            }
            else
            {
                _isPresent = false;
                _isTeritaryGauge = true;
            }
        }

        /// <summary>
        /// Disables the Gauge
        /// </summary>
        public void DisplayPrimaryPurposeVariables()
        {
            #region Primary Scale Gauge Status Layout
            // Every control lookup must succeed and the primary control must be a StackLayout;
            // otherwise the method returns before any visibility or margin changes.
            if (_Controller == null)
            {
                _Log.Error("DisplayPrimaryPurposeVariables :: AfterSubscribe : _Controller is null", LogType.Error);
                return;
            }
            IControl p_ScaleVariable = _Controller.GetControl("primary_scale_gauge_StatusLayout");
            if (p_ScaleVariable == null)
            {
                _Log.Error("GaugeFaceplateValue :: PrimaryScaleGuage : primary scale control value is null", LogType.Error);
                return;
            }

            IControl s_ScaleVariable = _Controller.GetControl("secondary_scale_gauge_StatusLayout");
            if (s_ScaleVariable == null)
            {
                _Log.Error("GaugeFaceplateValue :: SecondaryScaleGuage : secondary scale control value is null", LogType.Error);
                return;
            }

            IControl t_ScaleVariable = _Controller.GetControl("tertiary_scale_gauge_StatusLayout");
            if (t_ScaleVariable == null)
            {
                _Log.Error("GaugeFaceplateValue :: TertiaryScaleGuage : tertiary scale control value is null", LogType.Error);
                return;
            }

            IControl pressurCtrl = _Controller.GetControl("Pressure");
            if (pressurCtrl == null)
            {
                _Log.Error("GaugeFaceplateValue :: AfterSubscribe : Pressure control value is null", LogType.Error);
                return;
            }

            var layout = p_ScaleVariable as SOLRELIO.Controls.StackLayout;
            if (layout == null)
            {
                _Log.Error("GaugeFaceplateValue :: AfterSubscribe : layout value is null", LogType.Error);
                return;
            }
            // The margin is set through the layout's Dispatcher: directly when already on its
            // thread, otherwise queued with BeginInvoke to run later on that thread.
            if (_isPresent)
            {
                if (layout.Dispatcher.CheckAccess())
                    layout.Margin = new System.Windows.Thickness(248, 0, 0, 0);
                else
                    layout.Dispatcher.BeginInvoke(new Action(() => { layout.Margin = new System.Windows.Thickness(248, 0, 0, 0); }));
            }
            else
            {
                if (layout.Dispatcher.CheckAccess())
                    layout.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                else
                    layout.Dispatcher.BeginInvoke(new Action(() => { layout.Margin = new System.Windows.Thickness(0, 0, 0, 0); }));
            }
            #endregion

            // Visibility comes straight from the flags computed earlier in the same AfterSubscribe
            // call.
            p_ScaleVariable.Visible = _isPrimaryGauge;
            s_ScaleVariable.Visible = _isSecendaryGauge;
            t_ScaleVariable.Visible = _isTeritaryGauge;
            pressurCtrl.Visible = _isPressureVariable;
        }
        #endregion
    }
}
