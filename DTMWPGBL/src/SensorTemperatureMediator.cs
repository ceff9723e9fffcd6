/*
 * Shows or hides the SimulateTemperature control from the software_options_enum_02 flag each time
 * a subscription update arrives, after the base mediator has handled that update. Missing event
 * data, a missing item or value, an unparseable value or a missing control each stop it with a log
 * entry and leave the control's visibility unchanged. A null ResultCollection stops it without any
 * log entry.
 */
using System;
using SOLRELIO.Client;
using SOLRELIO.DeviceUI.Mediators;
using SOLRELIO.UI;
using SOLRELIO.Util;

namespace DTMWPGBL
{
    class SensorTemperatureMediator : WidgetMediatorBase, IWidgetMediator, IDisposable
    {
        #region Constructor
        public SensorTemperatureMediator(string name, IWidgetController dataConfiguration, ILogger logger)
            : base(name, dataConfiguration, logger)
        {
        }
        #endregion

        #region Override Methods

        public override void AfterSubscribe(object sender, SubscriptionEvent eventArgs)
        {
            // The base handler runs first and receives eventArgs before any of the null checks
            // below.
            base.AfterSubscribe(sender, eventArgs);
            if (eventArgs == null)
            {
                this._Log.Error("SensorTemperatureMediator :: AfterSubscribe : eventArgs is Null.",LogType.FileOnly);
                return;
            }
            if (eventArgs.Response == null)
            {
                _Log.Error("SensorTemperatureMediator :: AfterSubscribe : eventArgs.Response is Null.", LogType.FileOnly);
                return;
            }
            if (eventArgs.Response.ResultCollection != null)
            {
                // The item must be in the collection before the indexer is used; its absence is
                // logged and ends the update.
                if (!eventArgs.Response.ResultCollection.Contains("software_options_enum_02"))
                {
                    _Log.Error("SensorTemperatureMediator :: AfterSubscribe : Item doesn't contain in ResultCollection.", LogType.FileOnly);
                    return;
                }

                if (eventArgs.Response.ResultCollection["software_options_enum_02"].Value == null)
                {
                    _Log.Error("SensorTemperatureMediator :: AfterSubscribe : software_options_enum_02 Item ResultCollection collection value is Null.", LogType.FileOnly);
                    return;
                }
                bool parsedValue = false;
                string str = eventArgs.Response.ResultCollection["software_options_enum_02"].Value.ToString();
                // Parsing only checks that the text is a valid bool; the visibility below is taken
                // from the string itself, not from parsedValue.
                if (!Boolean.TryParse(str, out parsedValue))
                {
                    _Log.Error(string.Format("SensorTemperatureMediator :: Failed to convert software_options_enum_02 value", str), LogType.FileOnly);
                    return;
                }
                if (_WidgetController == null)
                {
                    _Log.Error("SensorTemperatureMediator :: _WidgetController is null", LogType.FileOnly);
                    return;
                }

                // The control is looked up on every update rather than kept, so a missing control
                // only skips that update.
                IControl temperatureToggleButton = _WidgetController.GetControl("SimulateTemperature");
                if (temperatureToggleButton == null)
                {
                    _Log.Error("SensorTemperatureMediator : secondary scale control value is null", LogType.FileOnly);
                    return;
                }
                // Visibility comes from a case-insensitive comparison with "true", so "True" shows
                // the control and "False" hides it.
                temperatureToggleButton.Visible = str.ToLower() == "true";
            }
        }
        #endregion
    }
}
