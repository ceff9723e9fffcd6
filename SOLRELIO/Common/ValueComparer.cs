using System;
using System.Globalization;
using SOLRELIO.Util;

namespace SOLRELIO.Common
{
    /// <summary>
    /// Compares values the way their data type means them: numbers by value (a float at float
    /// precision, so that a typed "0.1" equals the device's 0.1f), flags as flags, anything else, and
    /// any value that does not convert, by its text.
    /// </summary>
    public class ValueComparer
    {
        private readonly string _DataType;
        private readonly ILogger _Log;

        /// <summary>Creates a comparer for values of the data type a variable definition names.</summary>
        public ValueComparer(string dataType, ILogger log)
        {
            _DataType = dataType;
            _Log = log;
        }

        /// <summary>True when min &lt;= value &lt;= max.</summary>
        public static bool IsValueWithInRange<T>(T value, T min, T max) where T : IComparable<T>
        {
            return value.CompareTo(min) >= 0 && value.CompareTo(max) <= 0;
        }

        /// <summary>Less than, equal to or greater than 0 as the first value is less than, equal to or greater than the second; null comes first.</summary>
        public int Comapre(object first, object second)
        {
            if (first == null || second == null)
                return first == null ? (second == null ? 0 : -1) : 1;
            try
            {
                switch (_DataType)
                {
                    case "Float":
                        return Convert.ToSingle(first, CultureInfo.CurrentCulture).CompareTo(Convert.ToSingle(second, CultureInfo.CurrentCulture));
                    case "Int":
                    case "Unsigned":
                    case "Enum":
                        return Convert.ToDecimal(first, CultureInfo.CurrentCulture).CompareTo(Convert.ToDecimal(second, CultureInfo.CurrentCulture));
                    case "Bool":
                    case "Bit":
                        return Convert.ToBoolean(first, CultureInfo.CurrentCulture).CompareTo(Convert.ToBoolean(second, CultureInfo.CurrentCulture));
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                _Log.Debug(string.Format("ValueComparer::Comapre: {0} and {1} compared as text, not as {2}", first, second, _DataType));
            }
            return string.CompareOrdinal(first.ToString(), second.ToString());
        }
    }
}
