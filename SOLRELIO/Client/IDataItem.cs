using SOLRELIO.Common;
using SOLRELIO.Data;

namespace SOLRELIO.Client
{
    /// <summary>
    /// A device variable as a screen binds to it: the device value, the value the user entered and
    /// their state. The device creates the class named for the variable (SOLRELIO.Controls data items).
    /// </summary>
    public interface IDataItem
    {
        string Name { get; }
        string Text { get; }
        VariableDefinition Definition { get; }
        object Value { get; }
        object UserValue { get; }
        object OldValue { get; }
        object DeviceValue { get; }
        bool IsHot { get; set; }
        bool IsInvalidData { get; }
        bool IsDeviceItem { get; }
        bool Visible { get; }
        bool Enabled { get; }
        string ValidationError { set; }

        event DataItemEventArgs.DataItemValueChangedEventDelegate UserChangedDataItem;
        event DataItemEventArgs.DataItemValueChangedEventDelegate DeviceValueChanged;

        void SetValue(object value);
        void GetFormatedText();
        void SetFormatedValue(object userValue);
        void SetUserValue(object value);
        void SetDeviceValue(ItemValueResult itemValueResult);
        void UpdateRelatedItem(ItemValueResult valueResult);
        ItemCollection GetRelatedDataItems();
        Item GetItemToRead();
        ItemValue GetWritableValue();
    }
}
