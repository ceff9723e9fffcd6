/*
 * A binding converter that doubles a boxed double radius into a diameter, so 7.5 becomes 15.0;
 * ConvertBack throws.
 */
using System;
using System.Windows.Data;

namespace SOLRELIO.Controls
{
    public class RadiusToDiameterConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing needs an exact double, so null or a boxed int throws here.
            double radius = (double)value;

            return radius * 2;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
