/*
 * Chooses a display precision from two device variables and applies it when formatting a value.
 * ReadFormatterValues requests both variables at low priority. Its callback stores the chosen
 * format in stringFormat, which starts empty. Format restarts that read on every call, ignores the
 * caller's formatString, and formats with whatever stringFormat holds at that moment. Some
 * branches copy the shared StringFormat of PressureDisplayFormatter or
 * CustomScaleDisplayPrecision, so the result depends on those having been set first.
 */
using System;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Device;
using SOLRELIO.Formatters;
using SOLRELIO.Util;
using SOLRELIO.Validators;

namespace DTMWPGBL
{
    /// <summary>
    /// Code to display or Edit the Burst Trigger Level Variable with
    /// Differernt Precison values
    /// </summary>
    public class BurstTriggerLevelTwoPrecision : FormatterBase
    {
        /// <summary>
        /// Will hold the String format
        /// </summary>
        private string stringFormat = string.Empty;
        /// <summary>
        /// Last parsed command value, which selects the format branch; it is -1 until a read
        /// parses, and int.TryParse leaves it 0 when parsing fails.
        /// </summary>
        private int compat_burst_cmd_1 = -1;
        /// <summary>
        /// Parsed only when the command value is 9 or 33.
        /// </summary>
        private int compat_burst_vars_0_1 = -1;

        /// <summary>
        /// Custom Formatter Constructor
        /// </summary>
        /// <param name="device">DPI device reference</param>
        /// <param name="definition">Custom Formatter definition</param>
        /// <param name="logger">DPI log reference</param> 
        public BurstTriggerLevelTwoPrecision(IDeviceBase device, FormatterDefinition definition, ILogger logger)
            : base(device, definition, logger)
        {
           
        }

        /// <summary>
        /// Process the Custom Formatter
        /// </summary>
        public override void InitializeFormatter()
        {
            // If the callback runs later than this call, OnFormatterInitialized fires while
            // stringFormat may still be empty.
            ReadFormatterValues();
           
            _IsInitialized = true;
            OnFormatterInitialized();
        }

        /// <summary>
        /// Every failure path in the callback returns early and leaves stringFormat as it was, so a
        /// bad read keeps the previous format rather than clearing it.
        /// </summary>
        private void ReadFormatterValues()
        {

            ItemCollection readCollection = new ItemCollection();
            readCollection.Add(new Item("compat_burst_cmd_1"));
            readCollection.Add(new Item("compat_burst_vars_0_1"));
            
            _Device.ReadAsync(
                new OperationContext() 
                { Priority = Priorities.Low },
                readCollection,
                (SOLRELIO.Client.ReadResponse readResponse) =>
                {
                    if (readResponse == null || readResponse.ResultCollection == null)
                    {
                        _Log.Error("InitializeValidator : readResponse or readResponse.ResultCollection is Null.");
                        return;
                    }

                   
                    // A non-good status is logged only at Info level, yet it also leaves the
                    // format unchanged.
                    if (!StatusCode.IsGood(readResponse.Status))
                    {
                        _Log.Info(string.Format("InitializeValidator : Failed to read , response code is {0}.", readResponse.Status.Code));
                        return;
                    }
                   

                    if (!readResponse.ResultCollection.Contains("compat_burst_cmd_1") || readResponse.ResultCollection["compat_burst_cmd_1"].Value == null)
                    {
                        _Log.Error("Result collection null for compat_burst_cmd_1");
                        return;
                    }

                    // The value is parsed from its text, so text such as "2.0" fails and stops the
                    // update.
                    if (!int.TryParse(readResponse.ResultCollection["compat_burst_cmd_1"].Value.ToString(), out compat_burst_cmd_1))
                    {
                        _Log.Error("BurstTriggerLevelTwoPrecision :: Unable to get the value for compat_burst_cmd_1");
                        return;
                    }

                    // Commands 1, 3 and 178 copy the pressure formatter's shared format as it is
                    // now; a later change to it is seen only after the next read.
                    if (compat_burst_cmd_1 == 1 || compat_burst_cmd_1 == 3 || compat_burst_cmd_1 == 178)
                    {
                        stringFormat = PressureDisplayFormatter.StringFormat;
                    }

                    else if (compat_burst_cmd_1 == 2)
                    {
                        stringFormat = "{0:0.00}";
                    }
                    else if (compat_burst_cmd_1 == 9 || compat_burst_cmd_1 == 33)
                    {
                        // This is the only branch that reads the second variable; if it is missing
                        // or unparseable, stringFormat keeps its earlier value even though the
                        // command changed.
                        if (!readResponse.ResultCollection.Contains("compat_burst_vars_0_1") || readResponse.ResultCollection["compat_burst_vars_0_1"].Value == null)
                        {
                            _Log.Error("Result collection null for compat_burst_vars_0_1");
                            return;
                        }
                        if (!int.TryParse(readResponse.ResultCollection["compat_burst_vars_0_1"].Value.ToString(), out compat_burst_vars_0_1))
                        {
                            _Log.Error("BurstTriggerLevelTwoPrecision :: Unable to get the value for compat_burst_vars_0_1");
                            return;
                        }

                        // Example: 0, 1, 4, 244 and 245 give two decimals, so 12.3456 shows as
                        // 12.35; 2 and 3 borrow shared formats; 243 uses "{0:0.}"; any other
                        // value, such as 7, shows 12.3456.
                        switch (compat_burst_vars_0_1)
                        {
                            case 0:
                                stringFormat = "{0:0.00}";
                                break;
                            case 1:
                                stringFormat = "{0:0.00}";
                                break;
                            case 2:
                                stringFormat = PressureDisplayFormatter.StringFormat;
                                break;
                            case 3:
                                // This static value stays empty until a
                                // CustomScaleDisplayPrecision callback succeeds, and an empty copy
                                // makes Format return plain text.
                                stringFormat = CustomScaleDisplayPrecision.StringFormat;
                                break;
                           case 4:
                                stringFormat = "{0:0.00}";
                                break;
                            case 243:
                                stringFormat = "{0:0.}";
                                break;
                            case 244:
                                stringFormat = "{0:0.00}";
                                break;
                            case 245:
                                stringFormat = "{0:0.00}";
                                break;
                            default:
                                stringFormat = "{0:0.0000}";
                                break;
                        }
                    }
                    else
                    {
                        // Any other command value, such as 0 or 5, falls back to two decimals.
                        stringFormat = "{0:0.00}";
                    }
                });
            }

        /// <summary>
        /// Format the string representation of value argument according to FormatString
        /// </summary>
        /// <param name="value">value to format (string)</param>
        /// <param name="formatString">The format string provided by DD</param>
        /// <returns>Formatted string</returns>
        public override string Format(object value, string formatString)
        {
            /// Placeholder for string titled value
            string valueToFormat = string.Empty;

            ///To Read the values of custom formatter required
            ReadFormatterValues();

            /// Overriding argument’s value  parameter with custom formatter
            formatString = stringFormat;

            /// To ensure that the argument's value  parameter with value is not null
            if (value == null)
            {
                // A null value returns an empty string, but the read above has already been
                // started.
                _Log.Error("BurstTriggerLevelTwoPrecision::Format: Failed to format.value is Null");
                return valueToFormat;
            }

            /// Conversion of object to string
            valueToFormat = value.ToString();

            /// To determine whether FormatString is empty 
            if (string.IsNullOrEmpty(stringFormat))
            {
                // Reached before any callback has stored a format, or after an empty shared format
                // was copied; the value's own text is returned.
                _Log.Debug("BurstTriggerLevelTwoPrecision::Format: Failed to format. FormatString is Empty, Returning a String without Formatting");
                return valueToFormat;
            }

            ///To ensure the float conversion is successful
            float convertedFloatValue = 0f;
            // Parsing uses the current culture, and non-numeric text is returned as is. On
            // success, the value is widened to double and rounded to five places first: 0.1f
            // widens to 0.100000001490116 and rounds back to 0.1.
            if (!float.TryParse(valueToFormat, out convertedFloatValue))
            {
                _Log.Error(string.Format("BurstTriggerLevelTwoPrecision::Format: Failed to format. Value {0} is not able to convert to float type", valueToFormat));
                return valueToFormat;
            }

            ///Rounding the value to five decimals
            valueToFormat = string.Format(formatString, Math.Round(Convert.ToDouble(convertedFloatValue), 5));

            /// Returns a formatted string
            return valueToFormat;
        }
    }
}
