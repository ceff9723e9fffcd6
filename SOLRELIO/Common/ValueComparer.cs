using System;
using System.Globalization;
using SOLRELIO.Util;

namespace SOLRELIO.Common
{
    /// <summary>
    /// Compares two values of a variable by its data type: numbers as numbers (so "5.0" equals
    /// 5), Bool as truth values, anything else (and values that do not parse) as text. Null
    /// equals only null.
    /// </summary>
    public class ValueComparer
    {
        private readonly string _DataType;
        private readonly ILogger _Log;

        public ValueComparer(string dataType, ILogger log)
        {
            _DataType = dataType;
            _Log = log;
        }

        /// <summary>0 when equal, else below or above 0 as the first value is smaller or greater.</summary>
        public int Comapre(object first, object second)
        {
            if (first == null || second == null)
                return first == null ? (second == null ? 0 : -1) : 1;

            switch (_DataType)
            {
                case "Float":
                case "Double":
                case "Unsigned":
                case "Int":
                case "Integer":
                case "Enum":
                case "Bit":
                    double firstNumber, secondNumber;
                    if (TryGetNumber(first, out firstNumber) && TryGetNumber(second, out secondNumber))
                        return firstNumber.CompareTo(secondNumber);
                    _Log.Debug(string.Format("ValueComparer::Comapre: {0} or {1} is no {2} number, compared as text", first, second, _DataType));
                    break;
                case "Bool":
                    bool firstFlag, secondFlag;
                    if (bool.TryParse(first.ToString(), out firstFlag) && bool.TryParse(second.ToString(), out secondFlag))
                        return firstFlag.CompareTo(secondFlag);
                    break;
            }
            return string.CompareOrdinal(Convert.ToString(first, CultureInfo.InvariantCulture), Convert.ToString(second, CultureInfo.InvariantCulture));
        }

        /// <summary>True when the value lies between the bounds, both included.</summary>
        public static bool IsValueWithInRange<T>(T value, T minimum, T maximum) where T : IComparable<T>
        {
            return value.CompareTo(minimum) >= 0 && value.CompareTo(maximum) <= 0;
        }

        private static bool TryGetNumber(object value, out double number)
        {
            if (value is IConvertible && !(value is string) && !(value is bool))
            {
                number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                return true;
            }
            return double.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.CurrentCulture, out number)
                || double.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        }
    }
}
