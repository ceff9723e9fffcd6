using System;
using System.Collections.ObjectModel;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Util;

namespace SOLRELIO.Client
{
    /// <summary>
    /// An entry of an enumeration data item: its name, the value the device holds for it and the
    /// text shown for it. The text is the name unless one is given.
    /// </summary>
    public class EnumItem : SOLRELIOBase
    {
        private bool _Visible = true;

        public EnumItem(string name, object value, ILogger logger)
            : this(name, value, name, logger)
        {
        }

        public EnumItem(string name, object value, string text, ILogger logger)
            : base(logger)
        {
            Name = name;
            Value = value;
            Text = text;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }

        public string Text { get; private set; }

        /// <summary>The definition the entry was made from, when it comes from the device configuration.</summary>
        public EnumItemDefinition EnumItemDefinition { get; set; }

        /// <summary>Whether the entry is offered; a change is announced as "Visible".</summary>
        public bool Visible
        {
            get { return _Visible; }
            set
            {
                if (_Visible == value)
                    return;
                _Visible = value;
                OnPropertyChanged("Visible");
            }
        }

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>The entries of an enumeration data item, in the order shown; lists bind to it.</summary>
    public class Enumeration : ObservableCollection<EnumItem>, IDisposable
    {
        /// <summary>The entry of that name, or null.</summary>
        public EnumItem GetEnumItem(string name)
        {
            return this.FirstOrDefault(item => item != null && item.Name == name);
        }

        /// <summary>Empties the enumeration; the entries are disposed by their data item.</summary>
        public void Dispose()
        {
            Clear();
        }
    }
}
