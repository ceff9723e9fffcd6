/*
 * Formats a numeric value for display with a precision chosen from a device value.
 * ReadFormatterValues starts an asynchronous read of dial_secondary_scale_variable, and its
 * callback stores a composite format string in an instance field. InitializeFormatter starts that
 * read and reports initialization at once. Format starts another read on every call, then applies
 * whatever format the field holds at that moment. Values are parsed as float, rounded to five
 * decimals and passed to string.Format.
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
    public class SecondaryDialScaleDisplayPrecision : FormatterBase
    {
        private string stringFormat = string.Empty;
        /// <summary>
        /// Stays -1 until a read parses; a failed TryParse writes 0 into it.
        /// </summary>
        private int dial_secondary_scale_variable = -1;
        public SecondaryDialScaleDisplayPrecision(IDeviceBase device, FormatterDefinition definition, ILogger logger) : base(device, definition, logger)
        {

        }

        /// <summary>
        /// Marks the formatter initialized and raises the event without waiting for the read.
        /// stringFormat may therefore still be empty when the first Format call arrives, and that
        /// call returns the value's plain text.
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
            items.Add(new SOLRELIO.Data.Item("dial_secondary_scale_variable"));

            // Every early return in the callback leaves stringFormat unchanged, so a failed read
            // keeps the previous format.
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
                                                 if (!readResponse.ResultCollection.Contains("dial_secondary_scale_variable")
                                                      || readResponse.ResultCollection["dial_secondary_scale_variable"].Value == null)
                                                 {
                                                     _Log.Error("SecondaryDialScaleDisplayPrecision :: Result collection null for dial_secondary_scale_variable");
                                                     return;
                                                 }
                                                 if (!Int32.TryParse(readResponse.ResultCollection["dial_secondary_scale_variable"].Value.ToString(), out dial_secondary_scale_variable))
                                                 {
                                                     _Log.Error("SecondaryDialScaleDisplayPrecision :: Unable to get the value for dial_secondary_scale_variable");
                                                     return;
                                                 }

                                                 // 2 and 3 borrow the formats published by
                                                 // PressureDisplayFormatter and
                                                 // CustomScaleDisplayPrecision, 244 shows two
                                                 // decimals, and any other value shows four. For
                                                 // example, 3.14159 becomes 3.14 under {0:0.00} and
                                                 // 3.1416 under {0:0.0000}.
                                                 if(dial_secondary_scale_variable == 2)
                                                 {
                                                     stringFormat = PressureDisplayFormatter.StringFormat;
                                                     return;
                                                 }
                                                 if (dial_secondary_scale_variable == 3)
                                                 {
                                                     stringFormat = CustomScaleDisplayPrecision.StringFormat;
                                                     return;
                                                 }
                                                 if (dial_secondary_scale_variable == 244)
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
        /// The caller's formatString is ignored and replaced by the stored format.
        /// </summary>
        public override string Format(object value, string formatString)
        {
            string formatedValue = string.Empty;

            // Starts a fresh read on each call. The next line takes stringFormat as it stands, and
            // whether this read has finished by then depends on when the device invokes the
            // callback. A change on the device may therefore show only on a later call.
            ReadFormatterValues();
            formatString = stringFormat;

            if (value == null)
            {
                _Log.Error("SecondaryDialScaleDisplayPrecision::Format: Failed to format.value is Null");
                return formatedValue;
            }

            formatedValue = value.ToString();

            // Returns the raw text when no read has stored a format yet.
            if (String.IsNullOrEmpty(stringFormat))
            {
                _Log.Debug("SecondaryDialScaleDisplayPrecision::Format: Failed to format. FormatString is Empty, Returning a String without Formatting");
                return formatedValue;
            }

            float primary = 0;
            if (!float.TryParse(formatedValue, out primary))
            {
                _Log.Error(string.Format("SecondaryDialScaleDisplayPrecision::Format: Failed to format. Value {0} is not able to convert to float type", formatedValue));
                return formatedValue;
            }

            // Converting the float to double exposes binary noise, so 0.1f becomes
            // 0.100000001490116...; rounding to five decimals removes it before the format applies
            // its own precision.
            formatedValue = string.Format(formatString, Math.Round(Convert.ToDouble(primary), 5));

            return formatedValue;
        }
    }
}
