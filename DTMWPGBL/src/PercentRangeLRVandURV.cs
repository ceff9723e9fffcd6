/*
 * Reacts to each subscription update by enabling or disabling groups of widget controls from two
 * lock flags in the response. dial_locks_enum_40 governs the upper and lower range value controls,
 * and dial_locks_enum_80 governs the six custom scale controls. A true flag disables its group and
 * false enables it. The handler acts only on a good status with both flags present and parseable.
 * Otherwise it leaves every control as it was, logging in every case except a status that is not
 * good.
 */
using System;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.DeviceUI.Mediators;
using SOLRELIO.UI;
using SOLRELIO.Util;

namespace DTMWPGBL
{
    /// <summary>
    /// Overrides only AfterSubscribe; the constructor passes name, controller and logger to
    /// WidgetMediatorBase unchanged.
    /// </summary>
    class PercentRangeLRVandURV : WidgetMediatorBase, IWidgetMediator, IDisposable
    {
        #region Constructor
        public PercentRangeLRVandURV(string name, IWidgetController dataConfiguration, ILogger logger)
            : base(name, dataConfiguration, logger)
        { 
        
        }
        #endregion

        #region Override Methods

        /// <summary>
        /// On sucess of subscrption.
        /// </summary> 
        /// <param name="sender">DTM Device</param>
        /// <param name="eventArgs">Response</param>
        public override void AfterSubscribe(object sender, SubscriptionEvent eventArgs)
        {
            // The controller's Device must be present as well as the controller itself, or the
            // update is dropped before the event is examined.
            if (_WidgetController == null || _WidgetController.Device == null)
            {
                _Log.Error("GaugeFaceplateValue :: AfterSubscribe : _Controller is null",LogType.FileOnly);
                return;
            }
            if (eventArgs == null)
            {
                this._Log.Error("GaugeFaceplateValue :: AfterSubscribe : eventArgs is null",LogType.FileOnly);
                return;
            }
            if (eventArgs.Response == null || eventArgs.Response.ResultCollection == null)
            {
                this._Log.Error("GaugeFaceplateValue :: AfterSubscribe : eventArgs.Response is null",LogType.FileOnly);
                return;
            }
            // A status that is not good is ignored without logging, so the controls keep whatever
            // state the last good update gave them.
            if (StatusCode.IsGood(eventArgs.Response.Status))
            {
                // The || short-circuits, so the indexer is reached only after Contains has
                // confirmed the key. Both flags are validated before any control changes, so a bad
                // second flag never leaves only one group updated.
                if (!eventArgs.Response.ResultCollection.Contains("dial_locks_enum_80") || eventArgs.Response.ResultCollection["dial_locks_enum_80"].Value == null)
                {
                    _Log.Error("PercentRangeLRVandURV : ReadAsync or eventArgs.Response.ResultCollection is Null.", LogType.FileOnly);
                    return;
                }
                // The true start value does not survive, because bool.TryParse sets the out value
                // to false on failure and that case returns anyway.
                bool customScaleLocked = true;
                // bool.TryParse accepts "True" or "false" in any letter case with surrounding
                // whitespace; a value such as "1" fails and stops the update.
                if (!bool.TryParse((eventArgs.Response.ResultCollection["dial_locks_enum_80"].Value).ToString(), out customScaleLocked))
                {
                    _Log.Error("PercentRangeLRVandURV : Try parse failed for dial_locks_enum_80.", LogType.FileOnly);
                    return;
                }

                if (!eventArgs.Response.ResultCollection.Contains("dial_locks_enum_40") || eventArgs.Response.ResultCollection["dial_locks_enum_40"].Value == null)
                {
                    _Log.Error("PercentRangeLRVandURV : ReadAsync or eventArgs.Response.ResultCollection is Null.", LogType.FileOnly);
                    return;
                }
                bool rangeLocked = true;
                if (!bool.TryParse((eventArgs.Response.ResultCollection["dial_locks_enum_40"].Value).ToString(), out rangeLocked))
                {
                    _Log.Error("PercentRangeLRVandURV : Try parse failed for dial_locks_enum_40.", LogType.FileOnly);
                    return;
                }

                if (_WidgetController == null)
                {
                    _Log.Error("PercentRangeLRVandURV : _WidgetController is Null.", LogType.FileOnly);
                    return;
                }
                
                // The two groups are decided independently. For example, dial_locks_enum_40 "True"
                // with dial_locks_enum_80 "False" disables both range value controls and enables
                // all six custom scale controls.
                if (rangeLocked)
                {
                    this._WidgetController.DisableControl("PrimaryVariableUpperRangeValue");
                    this._WidgetController.DisableControl("PrimaryVariableLowerRangeValue");
                }
                else
                {
                    this._WidgetController.EnableControl("PrimaryVariableUpperRangeValue");
                    this._WidgetController.EnableControl("PrimaryVariableLowerRangeValue");
                }
                if (customScaleLocked)
                {

                    this._WidgetController.DisableControl("custom_point_1_y");
                    this._WidgetController.DisableControl("custom_point_1_x");
                    this._WidgetController.DisableControl("custom_point_0_y");
                    this._WidgetController.DisableControl("custom_point_0_x");
                    this._WidgetController.DisableControl("custom_scale_unit_string");
                    this._WidgetController.DisableControl("custom_scale_offset");
                }
                else
                {
                    this._WidgetController.EnableControl("custom_point_1_y");
                    this._WidgetController.EnableControl("custom_point_1_x");
                    this._WidgetController.EnableControl("custom_point_0_y");
                    this._WidgetController.EnableControl("custom_point_0_x");
                    this._WidgetController.EnableControl("custom_scale_unit_string");
                    this._WidgetController.EnableControl("custom_scale_offset");
                }
            }
        }
        #endregion
    }
}
