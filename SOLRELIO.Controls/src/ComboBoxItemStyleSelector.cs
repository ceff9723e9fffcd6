/*
 * Picks the item-container style for a combo box from the IsHot flag of a shared data item,
 * looking the style up by resource key on the combo each time a container asks.
 */
using System.Windows;
using System.Windows.Controls;

namespace SOLRELIO.Controls
{
    public class ComboBoxItemStyleSelector : StyleSelector
    {
        public Style DefaultStyle { get; set; }
        Style CurrentDeviceItemStyle { get; set; }

        public EnumDataItem DataItem { get; set; }
        public ComboBox Combo { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            // The item argument is never consulted, so every container in the list gets the same
            // style. FindResource throws when the key is not found, and the as-cast yields null
            // when the resource is not a Style.
            if (!DataItem.IsHot)
            {
                DefaultStyle = Combo.FindResource("DefaultItemStyle") as Style;
                return DefaultStyle;
            }
            else
            {
                CurrentDeviceItemStyle = Combo.FindResource("ComboBoxItemStyle") as Style;
                return CurrentDeviceItemStyle;
            }
        }
    }
}
