using System;
using SOLRELIO.Common;
using SOLRELIO.Device;
using SOLRELIO.Formatters;
using SOLRELIO.Util;

namespace DTMWPGBL
{
    /// <summary>
    /// Code to display or Edit the Date and Time
    /// Variables as they are stored as 24 bits
    /// With Different locales User readable Date
    /// is formatted according to system localse
    /// </summary>
    public class DateFormatter : FormatterBase
    {
        /// <summary>
        /// Custom Formatter Constructor
        /// </summary>
        /// <param name="device">DPI device reference</param>
        /// <param name="definition">Custom Formatter definition</param>
        /// <param name="logger">DPI log reference</param>
        public DateFormatter(IDeviceBase device, FormatterDefinition definition, ILogger logger)
            : base(device, definition, logger)
        {
        }

        /// <summary>
        /// Process the Custom Formatter
        /// </summary>
        public override void InitializeFormatter()
        {
            /// To assert that the formatter has been successfully processed
            _IsInitialized = true;

            /// To notify the subscribers , after after formatter has been processed
            OnFormatterInitialized();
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

            /// To ensure that the argument's value  parameter with value is not null
            if (value == null)
            {
                _Log.Error("DateFormatter::Format: Failed to format.value is Null");
                return valueToFormat;
            }

            /// Conversion of object to string
            valueToFormat = value.ToString();

            /// To determine whether FormatString is empty 
            if (string.IsNullOrEmpty(formatString))
            {
                _Log.Debug("DateFormatter::Format: Failed to format. FormatString is Empty, Returning a String without Formatting");
                return valueToFormat;
            }

            /// Reference variable to hold the current datetime
            DateTime dateTimeValue;

            /// To attempt to convert the string to Date and Time format 
            bool isNumeric = DateTime.TryParse(valueToFormat, out dateTimeValue);

            // Text that does not parse as a date is logged and returned unchanged.
            if (isNumeric)
            {
                /// Retrieval of date format according to system locale
                string shortDatePattern = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;

                /// Updation of valueToFormat with the formatted date
                valueToFormat = dateTimeValue.ToString(shortDatePattern);
            }

            else
            {
                _Log.Error(string.Format("DateFormatter::Format: Failed to format. Value {0} is not able to convert to DateTime type", valueToFormat));
                return valueToFormat;
            }
           
            /// Returns a formatted string
            return valueToFormat;
        }
    }
}
