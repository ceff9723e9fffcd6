/*
 * A binding converter that turns a bound double into a TranslateTransform that shifts the target
 * vertically by that amount, so 12.5 moves it 12.5 units down; converting back throws.
 */
namespace SOLRELIO.Controls
{
    public class ImageOffsetConverter : System.Windows.Data.IValueConverter
    {

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // The value must be a boxed double: null or a boxed int makes this unboxing throw.
            double offsetValue = (double)value;
            var transformGroup = new System.Windows.Media.TranslateTransform();
            transformGroup.Y = offsetValue;

            return transformGroup;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }

    }
}
