using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SOLRELIO.Configuration
{
    /// <summary>
    /// A configuration file of the package, read into definitions; its sections are found by name.
    /// </summary>
    public class Configuration
    {
        public IConfigurationElement Root { get; private set; }

        public virtual bool Load(Stream stream)
        {
            if (stream == null)
                return false;
            using (stream)
                Root = ConfigurationReader.Read(stream);
            return true;
        }

        /// <summary>The section of that name among the root's children, or null.</summary>
        public Section GetSection(string name)
        {
            return Root == null ? null : Root.Children.OfType<Section>().FirstOrDefault(section => section.Name == name);
        }

        /// <summary>Every element of type T in the configuration, depth first.</summary>
        public IEnumerable<T> FindAll<T>() where T : class, IConfigurationElement
        {
            if (Root == null)
                yield break;
            Stack<IConfigurationElement> pending = new Stack<IConfigurationElement>();
            pending.Push(Root);
            while (pending.Count > 0)
            {
                IConfigurationElement element = pending.Pop();
                T match = element as T;
                if (match != null)
                    yield return match;
                for (int i = element.Children.Count - 1; i >= 0; i--)
                    pending.Push(element.Children[i]);
            }
        }
    }
}
