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
    /// Code to display or Edit the Primary Dial Scale Variable with
    /// Differernt Precison values
    /// </summary>
    public class PrimaryDialScaleDisplayPrecision : FormatterBase
    {
        /// <summary>
        /// Will hold the String format
        /// </summary>
        private string stringFormat = string.Empty;
        /// <summary>
        /// The dial scale variable code picks the precision; -1 means no value has been parsed yet.
        /// </summary>
        private int dial_primary_scale_variable = -1;

        /// <summary>
        /// Custom Formatter Constructor
        /// </summary>
        /// <param name="device">DPI device reference</param>
        /// <param name="definition">Custom Formatter definition</param>
        /// <param name="logger">DPI log reference</param> 
        public PrimaryDialScaleDisplayPrecision(IDeviceBase device, FormatterDefinition definition, ILogger logger)
            : base(device, definition, logger)
        {
           
        }

        /// <summary>
        /// Process the Custom Formatter
        /// </summary>
        public override void InitializeFormatter()
        {
            // The read is asynchronous, so stringFormat stays empty until the callback runs and
            // Format returns values unformatted until then.
            ReadFormatterValues();
           
            _IsInitialized = true;
            OnFormatterInitialized();
        }

        /// <summary>
        /// Reads the dial scale variable and sets stringFormat in the callback; every failure path
        /// returns early and keeps the previous format.
        /// </summary>
        private void ReadFormatterValues()
        {

            ItemCollection readCollection = new ItemCollection();
            readCollection.Add(new Item("dial_primary_scale_variable"));
            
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
                   

                    if (!readResponse.ResultCollection.Contains("dial_primary_scale_variable") || readResponse.ResultCollection["dial_primary_scale_variable"].Value == null)
                    {
                        _Log.Error("Result collection null for dial_primary_scale_variable");
                        return;
                    }

                    // TryParse writes zero to the field when it fails, so a failed parse still
                    // changes the field before the early return.
                    if (!int.TryParse(readResponse.ResultCollection["dial_primary_scale_variable"].Value.ToString(), out dial_primary_scale_variable))
                    {
                        _Log.Error("PrimaryDialScaleDisplayPrecision :: Unable to get the value for dial_primary_scale_variable");
                        return;
                    }

                   
                    // Codes 2 and 3 borrow the shared pressure and custom scale precisions, which
                    // are empty until those formatters have read the device.
                    if (dial_primary_scale_variable == 2)
                    {
                        stringFormat = PressureDisplayFormatter.StringFormat;
                    }
                    else if (dial_primary_scale_variable == 3)
                    {
                        stringFormat = CustomScaleDisplayPrecision.StringFormat;
                    }
                    else if (dial_primary_scale_variable == 244)
                    {
                        stringFormat = "{0:0.00}";
                    }
                    else
                    {
                        // Any unlisted code shows four decimals, so 1.23456 shows as 1.2346.
                        stringFormat = "{0:0.0000}";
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
                _Log.Error("PrimaryDialScaleDisplayPrecision::Format: Failed to format.value is Null");
                return valueToFormat;
            }

            /// Conversion of object to string
            valueToFormat = value.ToString();

            /// To determine whether FormatString is empty 
            if (string.IsNullOrEmpty(stringFormat))
            {
                _Log.Debug("PrimaryDialScaleDisplayPrecision::Format: Failed to format. FormatString is Empty, Returning a String without Formatting");
                return valueToFormat;
            }

            ///To ensure the float conversion is successful
            float convertedFloatValue = 0f;
            if (!float.TryParse(valueToFormat, out convertedFloatValue))
            {
                _Log.Error(string.Format("PrimaryDialScaleDisplayPrecision::Format: Failed to format. Value {0} is not able to convert to float type", valueToFormat));
                return valueToFormat;
            }

            ///Rounding the value to five decimals
            valueToFormat = string.Format(formatString, Math.Round(Convert.ToDouble(convertedFloatValue), 5));

            /// Returns a formatted string
            return valueToFormat;
        }
    }
}
