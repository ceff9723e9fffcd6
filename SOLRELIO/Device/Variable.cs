using System;
using SOLRELIO.Common;
using SOLRELIO.Data;

namespace SOLRELIO.Device
{
    /// <summary>The last known value of a device variable, shared by everything on the UI that follows it.</summary>
    public interface IVariable
    {
        string Name { get; }
        object Value { get; }
        event EventHandler<ValueChangedEventArgs> ValueChanged;

        /// <summary>Stores a value without telling the listeners.</summary>
        void UpdateValue(object value);

        /// <summary>Stores a good read result and tells the listeners when the value changed.</summary>
        void UpdateValue(ItemValueResult result);

        /// <summary>Tells the listeners the current value.</summary>
        void FireValueChanged();
    }

    /// <summary>The new value of a variable.</summary>
    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }

    public class Variable : IVariable
    {
        public Variable(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }

        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        public void UpdateValue(object value)
        {
            Value = value;
        }

        public void UpdateValue(ItemValueResult result)
        {
            if (result == null || !StatusCode.IsGood(result.StatusCode) || Equals(result.Value, Value))
                return;
            Value = result.Value;
            FireValueChanged();
        }

        public void FireValueChanged()
        {
            EventHandler<ValueChangedEventArgs> handler = ValueChanged;
            if (handler != null)
                handler(this, new ValueChangedEventArgs(Value));
        }
    }
}
