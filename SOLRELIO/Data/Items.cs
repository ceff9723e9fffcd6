using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using SOLRELIO.Common;

namespace SOLRELIO.Data
{
    /// <summary>Anything in an item collection that is looked up by its item name.</summary>
    public interface INamedItem
    {
        string Name { get; }
    }

    [Serializable]
    public class ItemIdentifier
    {
        public ItemIdentifier() { }
        public ItemIdentifier(string name) { Name = name; }
        public string Name { get; set; }
    }

    /// <summary>An item of a device, named for a read.</summary>
    [Serializable]
    public class Item : INamedItem
    {
        public Item() { }
        public Item(string name) { Name = name; }
        public Item(ItemIdentifier identifier) { Name = identifier.Name; }
        public string Name { get; set; }
        [XmlIgnore]
        public ItemIdentifier ItemIdentification { get { return new ItemIdentifier(Name); } }
    }

    /// <summary>An item with the value to write, or the value read.</summary>
    [Serializable]
    public class ItemValue : Item
    {
        public ItemValue() { }
        public ItemValue(string name) : base(name) { }
        public ItemValue(ItemIdentifier identifier) : base(identifier) { }
        public ItemValue(string name, object value) : base(name) { Value = value; }
        public object Value { get; set; }
    }

    /// <summary>An item's value with the status of its read.</summary>
    [Serializable]
    public class ItemValueResult : ItemValue
    {
        public ItemValueResult() { StatusCode = StatusCode.Good; }
        public ItemValueResult(string name) : base(name) { StatusCode = StatusCode.Good; }
        public ItemValueResult(string name, object value, StatusCode status) : base(name, value) { StatusCode = status; }
        public StatusCode StatusCode { get; set; }
    }

    /// <summary>The status of an item's write.</summary>
    [Serializable]
    public class ItemResult : Item
    {
        public ItemResult() { StatusCode = StatusCode.Good; }
        public ItemResult(ItemIdentifier identifier) : base(identifier) { StatusCode = StatusCode.Good; }
        public StatusCode StatusCode { get; set; }
    }

    /// <summary>A list of items that is also looked up by item name.</summary>
    [Serializable]
    public class NamedItemCollection<T> : List<T> where T : INamedItem
    {
        public bool Contains(string name)
        {
            return this.Any(item => item != null && item.Name == name);
        }

        /// <summary>The first item of that name, or null.</summary>
        public T this[string name]
        {
            get { return this.FirstOrDefault(item => item != null && item.Name == name); }
        }
    }

    [Serializable]
    public class ItemCollection : NamedItemCollection<Item>
    {
        /// <summary>Adds an item of that name.</summary>
        public void AddItems(string name)
        {
            Add(new Item(name));
        }
    }

    [Serializable]
    public class ItemValueCollection : NamedItemCollection<ItemValue> { }

    [Serializable]
    public class ItemValueResultCollection : NamedItemCollection<ItemValueResult> { }

    [Serializable]
    public class ItemResultCollection : NamedItemCollection<ItemResult> { }
}
