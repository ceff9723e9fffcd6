/*
 * Formats a numeric value for display with a precision taken from dial_tertiary_scale_variable on
 * the device. ReadFormatterValues issues an asynchronous read whose callback maps the parsed value
 * to a composite format string kept in an instance field. InitializeFormatter launches that read
 * and reports initialization immediately. Each Format call launches another read and then uses the
 * field's current contents. The value is parsed as float, rounded to five decimals and passed to
 * string.Format.
 */
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Delegates;
using SOLRELIO.Device;
using SOLRELIO.Formatters;
using SOLRELIO.Util;
using System;
using System.Linq;

namespace DTMWPGBL
{
    public class TertiaryDialScaleDisplayPrecision : FormatterBase
    {
        private string stringFormat = string.Empty;
        /// <summary>
        /// Remains -1 until a read parses; TryParse sets it to 0 when parsing fails.
        /// </summary>
        private int dial_tertiary_scale_variable = -1;

        public TertiaryDialScaleDisplayPrecision(IDeviceBase device, FormatterDefinition definition, ILogger logger) : base(device, definition, logger)
        {

        }

        /// <summary>
        /// Does not wait for the read before raising the event, so an early Format call can find
        /// stringFormat empty and return the value's text unchanged.
        /// </summary>
        public override void InitializeFormatter()
        {
            ReadFormatterValues();
            _IsInitialized = true;
            OnFormatterInitialized();
        }

        private void ReadFormatterValues()
        {
            ItemCollection items = new ItemCollection();
            items.Add(new SOLRELIO.Data.Item("dial_tertiary_scale_variable"));
            

            // If any check in the callback fails, it returns without touching stringFormat, so the
            // last good format stays in effect.
            _Device.ReadAsync(new OperationContext { Priority = SOLRELIO.Core.Priorities.High },
                                             items,
                                             new DeviceReadCallback(readResponse =>
                                             {
                                                 if (readResponse == null || readResponse.ResultCollection == null)
                                                 {
                                                     _Log.Error("InitializeValidator : readResponse or readResponse.ResultCollection is Null.");
                                                     return;
                                                 }
                                                 if (!StatusCode.IsGood(readResponse.Status))
                                                 {
                                                     _Log.Info(string.Format("InitializeValidator : Failed to read , response code is {0}.", readResponse.Status.Code));
                                                     return;
                                                 }
                                                 if (!readResponse.ResultCollection.Contains("dial_tertiary_scale_variable")
                                                      || readResponse.ResultCollection["dial_tertiary_scale_variable"].Value == null)
                                                 {
                                                     _Log.Error("TertiaryDialScaleDisplayPrecision :: Result collection null for dial_tertiary_scale_variable");
                                                     return;
                                                 }
                                                 if (!Int32.TryParse(readResponse.ResultCollection["dial_tertiary_scale_variable"].Value.ToString(), out dial_tertiary_scale_variable))
                                                 {
                                                     _Log.Error("TertiaryDialScaleDisplayPrecision :: Unable to get the value for dial_tertiary_scale_variable");
                                                     return;
                                                 }

                                                 // 2 takes PressureDisplayFormatter's format and 3
                                                 // takes CustomScaleDisplayPrecision's. 244 gives two
                                                 // decimals and anything else gives four, so 7.5
                                                 // shows as 7.50 or 7.5000.
                                                 if (dial_tertiary_scale_variable == 2)
                                                 {
                                                     stringFormat = PressureDisplayFormatter.StringFormat;
                                                     return;
                                                 }
                                                 if (dial_tertiary_scale_variable == 3)
                                                 {
                                                     stringFormat = CustomScaleDisplayPrecision.StringFormat;
                                                     return;
                                                 }
                                                 if (dial_tertiary_scale_variable == 244)
                                                 {
                                                     stringFormat = "{0:0.00}";
                                                     return;
                                                 }
                                                 else
                                                 {
                                                     stringFormat = "{0:0.0000}";
                                                     return;
                                                 }
                                             }));

        }

        /// <summary>
        /// formatString from the caller is overwritten by the stored format and has no effect.
        /// </summary>
        public override string Format(object value, string formatString)
        {
            string formatedValue = string.Empty;

            // Issues a read on every call, while the next line reads stringFormat immediately. A
            // device-side change is seen here only if its callback has already run, otherwise on a
            // later call.
            ReadFormatterValues();
            formatString = stringFormat;

            if (value == null)
            {
                _Log.Error("TertiaryDialScaleDisplayPrecision::Format: Failed to format.value is Null");
                return formatedValue;
            }

            formatedValue = value.ToString();

            // With no stored format yet, the plain text of the value is returned.
            if (String.IsNullOrEmpty(stringFormat))
            {
                _Log.Debug("TertiaryDialScaleDisplayPrecision::Format: Failed to format. FormatString is Empty, Returning a String without Formatting");
                return formatedValue;
            }

            float primary = 0;
            if (!float.TryParse(formatedValue, out primary))
            {
                _Log.Error(string.Format("TertiaryDialScaleDisplayPrecision::Format: Failed to format. Value {0} is not able to convert to float type", formatedValue));
                return formatedValue;
            }

            // A float widened to double carries binary noise, such as 0.1f becoming
            // 0.100000001490116...; rounding to five decimals clears it before the format's own
            // precision applies.
            formatedValue = string.Format(formatString, Math.Round(Convert.ToDouble(primary), 5));

            return formatedValue;
        }
    }
}
