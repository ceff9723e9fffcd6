using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace SOLRELIO.Configuration
{
    /// <summary>
    /// Builds definition objects from configuration XML.
    /// The rule: an element named <c>X</c> becomes the configuration element class named
    /// <c>XDefinition</c>, else the one named <c>X</c>, else a plain ConfigurationElement; classes are
    /// looked up by simple name among the ConfigurationElement types of the loaded assemblies and
    /// the project assemblies they reference.
    /// Each attribute sets the properties (inherited ones included) whose [ConfigXMLField] name
    /// matches, converted to the property's type; a property whose attribute is absent keeps the
    /// value its constructor gave it. Child elements become Children, in order.
    /// </summary>
    public static class ConfigurationReader
    {
        private static readonly object _Lock = new object();
        private static readonly Dictionary<string, Type> _ElementTypes = new Dictionary<string, Type>();
        private static readonly HashSet<Assembly> _Scanned = new HashSet<Assembly>();

        public static IConfigurationElement Read(Stream stream)
        {
            XmlDocument document = new XmlDocument();
            document.Load(stream);
            return Read(document.DocumentElement);
        }

        public static IConfigurationElement Read(XmlElement element)
        {
            ConfigurationElement definition = (ConfigurationElement)Activator.CreateInstance(GetElementType(element.LocalName));
            foreach (XmlAttribute attribute in element.Attributes)
                SetField(definition, attribute.LocalName, attribute.Value);
            foreach (XmlNode child in element.ChildNodes)
            {
                XmlElement childElement = child as XmlElement;
                if (childElement != null)
                    definition.Children.Add(Read(childElement));
            }
            return definition;
        }

        /// <summary>Sets every property of the element that carries this XML name.</summary>
        public static void SetField(object definition, string xmlName, string text)
        {
            foreach (PropertyInfo property in definition.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                ConfigXMLFieldAttribute field = (ConfigXMLFieldAttribute)Attribute.GetCustomAttribute(property, typeof(ConfigXMLFieldAttribute), true);
                if (field == null || field.Name != xmlName || !property.CanWrite)
                    continue;
                property.SetValue(definition, Convert(text, property.PropertyType), null);
            }
        }

        private static object Convert(string text, Type type)
        {
            if (type == typeof(string))
                return text;
            if (type == typeof(bool))
                return bool.Parse(text.Trim());
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text.Trim());
        }

        private static Type GetElementType(string elementName)
        {
            lock (_Lock)
            {
                Stack<Assembly> pending = new Stack<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
                while (pending.Count > 0)
                {
                    Assembly assembly = pending.Pop();
                    if (assembly.IsDynamic || !_Scanned.Add(assembly))
                        continue;
                    Scan(assembly);
                    foreach (AssemblyName reference in assembly.GetReferencedAssemblies().Where(IsProjectAssembly))
                    {
                        try
                        {
                            pending.Push(Assembly.Load(reference));
                        }
                        catch (IOException)
                        {
                        }
                    }
                }
                Type type;
                if (_ElementTypes.TryGetValue(elementName + "Definition", out type) || _ElementTypes.TryGetValue(elementName, out type))
                    return type;
                return typeof(ConfigurationElement);
            }
        }

        /// <summary>The assemblies that may hold definitions: all but the framework's and the runtime's.</summary>
        private static bool IsProjectAssembly(AssemblyName name)
        {
            return !new[] { "mscorlib", "System", "Microsoft.", "Presentation", "WindowsBase", "WindowsFormsIntegration", "Mono.", "netstandard", "xunit" }
                .Any(prefix => name.Name.StartsWith(prefix, StringComparison.Ordinal));
        }

        private static void Scan(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(t => t != null).ToArray();
            }
            foreach (Type type in types)
            {
                try
                {
                    if (typeof(ConfigurationElement).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null
                        && !_ElementTypes.ContainsKey(type.Name))
                        _ElementTypes.Add(type.Name, type);
                }
                catch (TypeLoadException)
                {
                    // a type whose fields need an assembly this runtime lacks (WPF under Mono) is no definition
                }
            }
        }
    }
}
