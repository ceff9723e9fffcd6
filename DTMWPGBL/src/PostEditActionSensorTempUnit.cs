/*
 * Keeps the electronics temperature unit equal to the sensor temperature unit. When a write batch
 * contains sensor_temperature_units, BeforeWriteItems reads electronics_temperature_units at low
 * priority and, if the two differ as strings, writes the sensor value into the electronics unit,
 * also at low priority. Both steps run in callbacks, and a failed write is only logged.
 */
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Delegates;
using SOLRELIO.Device;
using SOLRELIO.DeviceUI.Mediators;
using SOLRELIO.UI;
using SOLRELIO.Util;
using System;
using System.Linq;

namespace DTMWPGBL
{
    class PostEditActionSensorTempUnit : WidgetMediatorBase, IWidgetMediator
    {
        IWidgetController Controller;

        public PostEditActionSensorTempUnit(string name, IWidgetController dataConfiguration, ILogger logger)
            : base(name, dataConfiguration, logger)
        {
            this.Controller = dataConfiguration;
        }

        /// <summary>
        /// Does nothing when the batch lacks sensor_temperature_units; a null or empty value for it
        /// stops here with a log entry. The read and write go through the base class's
        /// _WidgetController, not the Controller field.
        /// </summary>
        public virtual void BeforeWriteItems(object source, WriteItemsEventArgs eventArgs)
        {
            if (eventArgs.ItemValueCollection.Contains("sensor_temperature_units"))
            {
                if (eventArgs.ItemValueCollection["sensor_temperature_units"].Value == null)
                {
                    _Log.Error("PostEditActionSensorTempUnit : ReadAsync or  ReadAsync.ResultCollection Electronics Temperature Units value is Null.", SOLRELIO.Util.LogType.Error);
                    return;
                }
                // Captured by the read callback, so the value compared and written is the one from
                // this write batch.
                var SensorValue = eventArgs.ItemValueCollection["sensor_temperature_units"].Value.ToString();
                if (string.IsNullOrEmpty(SensorValue))
                {
                    _Log.Error("PostEditActionSensorTempUnit : ReadAsync or  ReadAsync.ResultCollection Sensor Temperature Units value is Null.", SOLRELIO.Util.LogType.Error);
                    return;
                }

                SOLRELIO.Data.ItemCollection itemCollection = new SOLRELIO.Data.ItemCollection();
                itemCollection.Add(new SOLRELIO.Data.Item("electronics_temperature_units"));
                // Only the electronics unit is read; the sensor unit is taken from the batch being
                // written, not from the device.
                _WidgetController.ReadAsync(new OperationContext() { Priority = Priorities.Low }, itemCollection, (readResponse) =>
                {
                    if (readResponse == null || readResponse.ResultCollection == null)
                    {
                        _Log.Error("PostEditActionSensorTempUnit :: ReadAndWriteOpaertion : ReadAsync, writeCallback Or writeCallback.ResultCollection is Null.", SOLRELIO.Util.LogType.Error);
                        return;
                    }

                    if (!readResponse.ResultCollection.Contains("electronics_temperature_units") || readResponse.ResultCollection["electronics_temperature_units"].Value == null)
                    {
                        _Log.Error("PostEditActionSensorTempUnit : ReadAsync or  ReadAsync.ResultCollection Electronics Temperature Units value is Null.", SOLRELIO.Util.LogType.Error);
                        return;
                    }
                    var TempValue = readResponse.ResultCollection["electronics_temperature_units"].Value.ToString();
                    if (string.IsNullOrEmpty(TempValue))
                    {
                        _Log.Error("PostEditActionSensorTempUnit : ReadAsync or  ReadAsync.ResultCollection Electronics Temperature Units value is Null.", SOLRELIO.Util.LogType.Error);
                        return;
                    }
                    // The comparison is on string form, so values that differ only in formatting
                    // count as different and cause a write. Example: electronics 1 and sensor 2
                    // writes 2; both 2 writes nothing.
                    if (TempValue != SensorValue)
                    {
                        var itemValueCollection = new SOLRELIO.Data.ItemValueCollection();
                        itemValueCollection.Add(new SOLRELIO.Data.ItemValue("electronics_temperature_units", SensorValue));
                        _WidgetController.WriteAsync(new OperationContext() { Priority = Priorities.Low }, itemValueCollection, (writeResponse) =>
                        {
                            if ((writeResponse == null) || (writeResponse.ResultCollection == null))
                            {
                                _Log.Error("PostEditActionSensorTempUnit :: ReadAndWriteOpaertion : ReadAsync, writeCallback Or writeCallback.ResultCollection is Null.", SOLRELIO.Util.LogType.Error);
                                return;
                            }

                            // A bad write status is logged but not retried or reported to the
                            // user.
                            if (!StatusCode.IsGood(writeResponse.Status))
                            {
                                _Log.Error("PostEditActionSensorTempUnit :: ReadAndWriteOpaertion : ReadAsync, writeCallback Or writeCallback.ResultCollection is Null.", SOLRELIO.Util.LogType.Error);
                            }
                        });
                    }
                });
            }
        }
    }
}
