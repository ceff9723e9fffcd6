using System;
using System.ComponentModel;

namespace SOLRELIO.Util
{
    public static class EnumUtility
    {
        /// <summary>Returns the [Description] of an enum value, or its name when it has none.</summary>
        public static string GetEnumDescription(Enum value)
        {
            DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString())
                .GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Length > 0 ? attributes[0].Description : value.ToString();
        }
    }

    /// <summary>
    /// Communication protocols; the description is the protocol identifier the frame uses.
    /// </summary>
    public enum Protocols
    {
        [Description("{036D1498-387B-11D4-86E1-00E0987270B9}")]
        HART,
        [Description("DORTEVIK")]
        DORTEVIK
    }
}
