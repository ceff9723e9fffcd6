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
    /// Code to display or Edit the Custom Scale Variable with
    /// Differernt Precison values
    /// </summary>
    public class CustomScaleDisplayPrecision : FormatterBase
    {
        /// <summary>
        /// Will hold the String format
        /// </summary>
        public static string StringFormat
        {
            // The format is static, so every instance shares it and the burst and dial formatters
            // read whatever the latest instance computed.
            get { return stringFormat; }
            set { stringFormat = value; }
        }
        /// <summary>
        /// Empty until a successful read, and readers treat empty as "do not format".
        /// </summary>
        private static string stringFormat = string.Empty;
        private static readonly object formatLock = new object();
        private string deviceFormat = string.Empty;

        private float custom_point_1_y= -1;
        private float custom_point_0_y = -1;
       

        /// <summary>
        /// Custom Formatter Constructor
        /// </summary>
        /// <param name="device">DPI device reference</param>
        /// <param name="definition">Custom Formatter definition</param>
        /// <param name="logger">DPI log reference</param> 
        public CustomScaleDisplayPrecision(IDeviceBase device, FormatterDefinition definition, ILogger logger)
            : base(device, definition, logger)
        {
           
        }

        /// <summary>
        /// Process the Custom Formatter
        /// </summary>
        public override void InitializeFormatter()
        {
            ReadFormatterValues();
           
            _IsInitialized = true;
            OnFormatterInitialized();
        }

        /// <summary>
        /// Both custom scale points must read and parse as numbers, or the shared format is left
        /// as it was.
        /// </summary>
        private void ReadFormatterValues()
        {

            ItemCollection readCollection = new ItemCollection();
            readCollection.Add(new Item("custom_point_1_y"));
            readCollection.Add(new Item("custom_point_0_y"));
           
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

                   
                    if (!StatusCode.IsGood(readResponse.Status))
                    {
                        _Log.Info(string.Format("InitializeValidator : Failed to read , response code is {0}.", readResponse.Status.Code));
                        return;
                    }

                   
                    // One condition covers both points, so one missing point stops the whole
                    // update.
                    if (!readResponse.ResultCollection.Contains("custom_point_1_y") || readResponse.ResultCollection["custom_point_1_y"].Value == null || !readResponse.ResultCollection.Contains("custom_point_0_y") || readResponse.ResultCollection["custom_point_0_y"].Value == null)
                    {
                        _Log.Error("Result collection null for custom_point_1_y or custom_point_0_y");
                        return;
                    }

                    if (!float.TryParse(readResponse.ResultCollection["custom_point_1_y"].Value.ToString(), out custom_point_1_y))
                    {
                        _Log.Error("CustomScaleDisplayPrecision :: Unable to get the value for custom_point_1_y");
                        return;
                    }
                    if (!float.TryParse(readResponse.ResultCollection["custom_point_0_y"].Value.ToString(), out custom_point_0_y))
                    {
                        _Log.Error("CustomScaleDisplayPrecision :: Unable to get the value for custom_point_0_y");
                        return;
                    }
                   
                    
                    // The larger magnitude of the two points sets the decimals: within ±1 five,
                    // ±10 four, ±100 three, ±1000 two, ±10000 one, beyond that none. For example,
                    // points -50 and 200 give "{0:0.00}".
                    lock (formatLock)
                    {
                    if (custom_point_1_y > 1 || custom_point_0_y > 1 || custom_point_0_y < -1 || custom_point_1_y < -1 ) 
                    {
                        if (custom_point_1_y > 10 || custom_point_0_y > 10 || custom_point_0_y < -10 || custom_point_1_y < -10 ) 
                        {
                            if (custom_point_1_y > 100 || custom_point_0_y > 100 || custom_point_0_y < -100 || custom_point_1_y < -100 ) 
                            {
                                if (custom_point_1_y > 1000 || custom_point_0_y > 1000 || custom_point_0_y < -1000 || custom_point_1_y < -1000 ) 
                                {
                                    if (custom_point_1_y > 10000 || custom_point_0_y > 10000 || custom_point_0_y < -10000 || custom_point_1_y < -10000 ) 
                                    {
                                        // Past ±10000 no decimals are shown, so 12345.6 shows as
                                        // 12346.
                                        stringFormat = "{0:0}";
                                    }
                                    else
                                    {
                                        stringFormat = "{0:0.0}";
                                    }
                                }
                                else
                                {
                                    stringFormat = "{0:0.00}";
                                }
                            }
                            else
                            {
                                stringFormat = "{0:0.000}";
                            }
                        }
                        else
                        {
                            stringFormat = "{0:0.0000}";
                        }
                    }
                    else
                    {
                        stringFormat = "{0:0.00000}";
                    }
                    deviceFormat = stringFormat;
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
            formatString = deviceFormat;

            /// To ensure that the argument's value  parameter with value is not null
            if (value == null)
            {
                _Log.Error("CustomScaleDisplayPrecision::Format: Failed to format.value is Null");
                return valueToFormat;
            }

            /// Conversion of object to string
            valueToFormat = value.ToString();

            /// To determine whether FormatString is empty 
            if (string.IsNullOrEmpty(formatString))
            {
                _Log.Debug("CustomScaleDisplayPrecision::Format: Failed to format. FormatString is Empty, Returning a String without Formatting");
                return valueToFormat;
            }

            ///To ensure the float conversion is successful
            float convertedFloatValue = 0f;
            if (!float.TryParse(valueToFormat, out convertedFloatValue))
            {
                _Log.Error(string.Format("CustomScaleDisplayPrecision::Format: Failed to format. Value {0} is not able to convert to float type", valueToFormat));
                return valueToFormat;
            }

            ///Rounding the value to five decimals
            valueToFormat = string.Format(formatString, Math.Round(Convert.ToDouble(convertedFloatValue), 5));

            /// Returns a formatted string
            return valueToFormat;
        }
    }
}
