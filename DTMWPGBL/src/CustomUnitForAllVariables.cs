/*
 * Sets the device's custom scale unit text, prefixed with "*", as the unit label of the
 * custom_scale_value text control each time a subscription event arrives. The text comes straight
 * from the subscription event's result collection, and the handler acts only when the event status
 * is good. Any missing item, null value, or missing or non-text control is logged and ends the
 * call.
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
    internal class CustomUnitForAllVariables : WidgetMediatorBase
    {
        public CustomUnitForAllVariables(string name, IWidgetController dataConfiguration, ILogger logger)
            : base(name, dataConfiguration, logger) { }

        #region Members
        /// <summary>
        /// Holds the last label built; it is overwritten on every good event and read nowhere else
        /// in this class.
        /// </summary>
        private string customScaleUnitString = string.Empty;
        #endregion

        public override void AfterSubscribe(object sender, SOLRELIO.Client.SubscriptionEvent eventArgs)
        {
            if (_WidgetController == null)
            {
                _Log.Error("CustomUnitForAllVariables :: AfterSubscribe : _WidgetController is null", LogType.Normal);
                return;
            }

            // The cast assumes the event is a ResultValueItemsEventArgs; any other event type
            // throws InvalidCastException here.
            if (((SOLRELIO.Client.ResultValueItemsEventArgs)eventArgs).Response == null ||
                ((SOLRELIO.Client.ResultValueItemsEventArgs)eventArgs).Response.ResultCollection == null)
            {
                _Log.Error("CustomUnitForAllVariables :: AfterSubscribe : ResultCollection is null.", LogType.Normal);
                return;
            }
            
            // A non-good status is ignored silently: nothing is logged and the label keeps its
            // previous text.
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

                customScaleUnitString = ((SOLRELIO.Client.ResultValueItemsEventArgs)eventArgs).Response.ResultCollection["custom_scale_unit_string"].Value.ToString();

                // Example: an item value of "mm" gives the label "*mm"; an empty string gives just
                // "*".
                customScaleUnitString = "*" + customScaleUnitString;

                SOLRELIO.UI.IControl controlUNITS = _WidgetController.GetControl("custom_scale_value");
                if (controlUNITS == null)
                {
                    _Log.Error("CustomUnitForAllVariables :: AfterSubscribe : customScaleUnitStringControl value is Null.", LogType.Normal);
                    return;
                }

                TextControl textControlUnits = controlUNITS as TextControl;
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
