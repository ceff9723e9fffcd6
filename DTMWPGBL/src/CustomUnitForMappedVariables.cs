/*
 * Labels each mapped secondary, tertiary and quaternary variable display with the custom scale
 * unit text, prefixed with "*", when that variable's code is "3". It runs after a subscription
 * event and requires a good status and a non-null custom_scale_unit_string in the event's results.
 * The text itself is taken from the controller's bindable item collection, not from the event. The
 * three variables are then checked in fixed order, each by the text of its bound code value; a
 * missing or non-PVText control logs an error and ends the call, skipping the variables after it.
 */
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.Data;
using SOLRELIO.DeviceUI.Mediators;
using SOLRELIO.UI;
using SOLRELIO.Util;
namespace DTMWPGBL
{
    internal class CustomUnitForMappedVariables : WidgetMediatorBase
    {
        public CustomUnitForMappedVariables(string name, IWidgetController dataConfiguration, ILogger logger)
            : base(name, dataConfiguration, logger) { }

        #region Members
        /// <summary>
        /// Rebuilt from the bound value on every good event and used only within that single call.
        /// </summary>
        private string customScaleUnitString = string.Empty;
        #endregion

        public override void AfterSubscribe(object sender, SOLRELIO.Client.SubscriptionEvent eventArgs)
        {
            // The cast throws InvalidCastException for any event type other than
            // ResultValueItemsEventArgs. No controller null check runs before this point.
            if (((SOLRELIO.Client.ResultValueItemsEventArgs)eventArgs).Response == null ||
                ((SOLRELIO.Client.ResultValueItemsEventArgs)eventArgs).Response.ResultCollection == null)
            {
                _Log.Error("CustomUnitForMappedVariables :: AfterSubscribe : ResultCollection is null.", LogType.Normal);
                return;
            }
            
            // A non-good status does nothing and logs nothing, so the labels stay as they were.
            if (StatusCode.IsGood(((SOLRELIO.Client.ResultValueItemsEventArgs)eventArgs).Response.Status))
            {
                if (!((SOLRELIO.Client.ResultValueItemsEventArgs)eventArgs).Response.ResultCollection.Contains("custom_scale_unit_string"))
                {
                    _Log.Error("CustomUnitForMappedVariables :: AfterSubscribe : ResultCollection doesn't contain custom_scale_unit_string", LogType.Normal);
                    return;
                }

                if (((SOLRELIO.Client.ResultValueItemsEventArgs)eventArgs).Response.ResultCollection["custom_scale_unit_string"].Value == null)
                {
                    _Log.Error("CustomUnitForMappedVariables :: AfterSubscribe : customScaleUnitStringControl value is Null.", LogType.Normal);
                    return;
                }

                // The event result only decides whether this step runs. The text comes from
                // BindableItemCollection, so the label shows whatever that collection holds at
                // this moment.
                customScaleUnitString = _WidgetController.BindableItemCollection["custom_scale_unit_string"].Value.ToString();

                customScaleUnitString = "*" + customScaleUnitString;

                if (_WidgetController == null)
                {
                    _Log.Error("CustomUnitForMappedVariables :: AfterSubscribe : Controller or Controller.Device is null", LogType.Normal);
                    return;
                }

                // The code is compared as text: a bound value whose ToString() is "3" selects this
                // variable. For codes "3", "1", "3", the secondary and quaternary displays get the
                // label and the tertiary keeps its own.
                if (_WidgetController.BindableItemCollection["secondary_variable_code"].Value.ToString() == "3")
                {
                    // The control is looked up under the same name as the code item, and it must
                    // be a PVText, not a TextControl as in the other mediators.
                    SOLRELIO.UI.IControl controlUNITS = _WidgetController.GetControl("secondary_variable_code");
                    if (controlUNITS == null)
                    {
                        _Log.Error("CustomUnitForAllVariables :: AfterSubscribe : customScaleUnitStringControl value is Null.", LogType.Normal);
                        return;
                    }

                    PVText textControlUnits = controlUNITS as PVText;
                    if (textControlUnits == null)
                    {
                        _Log.Error("CustomUnitForAllVariables :: AfterSubscribe : textControl value is Null.", LogType.Normal);
                        return;
                    }

                    textControlUnits.SetUnitLabel(customScaleUnitString);
                }

                if (_WidgetController.BindableItemCollection["tertiary_variable_code"].Value.ToString() == "3")
                {
                    SOLRELIO.UI.IControl controlUNITS = _WidgetController.GetControl("tertiary_variable_code");
                    if (controlUNITS == null)
                    {
                        _Log.Error("CustomUnitForAllVariables :: AfterSubscribe : customScaleUnitStringControl value is Null.", LogType.Normal);
                        return;
                    }

                    PVText textControlUnits = controlUNITS as PVText;
                    if (textControlUnits == null)
                    {
                        _Log.Error("CustomUnitForAllVariables :: AfterSubscribe : textControl value is Null.", LogType.Normal);
                        return;
                    }

                    textControlUnits.SetUnitLabel(customScaleUnitString);
                }

                if (_WidgetController.BindableItemCollection["quaternary_variable_code"].Value.ToString() == "3")
                {
                    SOLRELIO.UI.IControl controlUNITS = _WidgetController.GetControl("quaternary_variable_code");
                    if (controlUNITS == null)
                    {
                        _Log.Error("CustomUnitForAllVariables :: AfterSubscribe : customScaleUnitStringControl value is Null.", LogType.Normal);
                        return;
                    }

                    PVText textControlUnits = controlUNITS as PVText;
                    if (textControlUnits == null)
                    {
                        _Log.Error("CustomUnitForAllVariables :: AfterSubscribe : textControl value is Null.", LogType.Normal);
                        return;
                    }

                    textControlUnits.SetUnitLabel(customScaleUnitString);
                }
            }
        }
    }
}
