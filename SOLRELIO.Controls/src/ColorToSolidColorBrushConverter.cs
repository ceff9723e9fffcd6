/*
 * A WPF binding converter that wraps a bound Color in a new SolidColorBrush and uses black when
 * the bound value is null; converting back throws.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace SOLRELIO.Controls
{
    public class ColorToSolidColorBrushConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Color color = Colors.Black;
            if (value != null)
            {
                // A non-null value that is not a boxed Color makes this unboxing cast throw
                // InvalidCastException.
                color = (Color)value;
            }

            return new SolidColorBrush(color);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
