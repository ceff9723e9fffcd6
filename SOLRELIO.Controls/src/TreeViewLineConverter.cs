using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Converts a tree view item into a flag telling whether it is the last item of its parent.
    /// </summary>
    public class TreeViewLineConverter : IValueConverter
    {
        /// <summary>
        /// This method is a part of IValueConverter interface. Implement this method to convert
        /// object of one type to another.
        /// </summary>
        /// <param name="value">the incoming binding source value</param>
        /// <param name="targetType">the type of the binding target property</param>
        /// <param name="parameter">  a parameter to use in the converter logic</param>
        /// <param name="culture"> the culture to use in the converter logic</param>
        /// <returns>true if the item is the last one of its parent</returns>
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // The cast throws if the binding source is anything other than a TreeViewItem, so the
            // binding must pass the container itself.
            TreeViewItem item = (TreeViewItem)value;

            // Null when the item is not yet hosted by a parent items control, which makes the next
            // statement throw.
            ItemsControl me =
                ItemsControl.ItemsControlFromItemContainer(item);

            // IndexFromContainer returns -1 for an unknown container, so an unrealized item only
            // counts as last when the parent is empty.
            return me.ItemContainerGenerator.
                IndexFromContainer(item) == me.Items.Count - 1;
        }

        /// <summary>
        /// This method is a part of IValueConverter interface
        /// </summary>
        /// <param name="value">the incoming binding source value</param>
        /// <param name="targetType">the type of the binding target property</param>
        /// <param name="parameter">  a parameter to use in the converter logic</param>
        /// <param name="culture"> the culture to use in the converter logic</param>
        /// <returns>always false</returns>
        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Returning false means a two-way binding writes false back; the converter is only
            // meant for one-way use.
            return false;
        }
    }
}
