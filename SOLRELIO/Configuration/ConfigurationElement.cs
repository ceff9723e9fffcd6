using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SOLRELIO.Configuration
{
    /// <summary>
    /// Marks a definition property that is read from the XML attribute of this name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class ConfigXMLFieldAttribute : Attribute
    {
        public ConfigXMLFieldAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>An element of a package configuration: a named node with attributes and children.</summary>
    public interface IConfigurationElement
    {
        string Name { get; set; }
        string Label { get; set; }
        string Type { get; set; }
        string TypeOf { get; set; }
        ConfigurationElementCollection Children { get; }
        IConfigurationElement GetElement(string name);
        bool ContainsElement(string name);
    }

    /// <summary>The child elements of a configuration element, in document order.</summary>
    [Serializable]
    public class ConfigurationElementCollection : List<IConfigurationElement>
    {
        /// <summary>The collection as the read-only, observable view that menus bind to.</summary>
        public static implicit operator ReadOnlyObservableConfigurationElementCollection(ConfigurationElementCollection elements)
        {
            return elements == null ? null : new ReadOnlyObservableConfigurationElementCollection(elements);
        }
    }

    /// <summary>A read-only, observable view of configuration elements (menus bind to it).</summary>
    public class ReadOnlyObservableConfigurationElementCollection : ReadOnlyObservableCollection<IConfigurationElement>
    {
        public ReadOnlyObservableConfigurationElementCollection(IEnumerable<IConfigurationElement> elements)
            : base(new ObservableCollection<IConfigurationElement>(elements))
        {
        }
    }

    /// <summary>
    /// Base of every definition. The reader sets the properties marked [ConfigXMLField] from the
    /// element's attributes and adds the child elements to Children.
    /// </summary>
    [Serializable]
    public class ConfigurationElement : IConfigurationElement
    {
        private readonly ConfigurationElementCollection _Children = new ConfigurationElementCollection();

        [ConfigXMLField("name")]
        public string Name { get; set; }

        [ConfigXMLField("label")]
        public string Label { get; set; }

        [ConfigXMLField("type")]
        public string Type { get; set; }

        [ConfigXMLField("typeOf")]
        public string TypeOf { get; set; }

        public ConfigurationElementCollection Children
        {
            get { return _Children; }
        }

        /// <summary>The first child of that name, or null.</summary>
        public IConfigurationElement GetElement(string name)
        {
            return _Children.FirstOrDefault(child => child != null && child.Name == name);
        }

        public bool ContainsElement(string name)
        {
            return GetElement(name) != null;
        }

        public IEnumerable<IConfigurationElement> GetChildren()
        {
            return _Children;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>A named top-level group of elements of a configuration.</summary>
    [Serializable]
    public class Section : ConfigurationElement
    {
    }
}
