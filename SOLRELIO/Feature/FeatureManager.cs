using System;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Configuration;
using SOLRELIO.Delegates;
using SOLRELIO.Device;
using SOLRELIO.Util;

namespace SOLRELIO.Feature
{
    /// <summary>
    /// A condition of the device (power mode, scale shown…) that screens include or enable parts by.
    /// It reads its state from the device and raises OnFeatureRead once it has.
    /// </summary>
    public interface IFeature
    {
        string Name { get; }
        bool IsInitialized { get; }
        event FeatureReadDelegate OnFeatureRead;
        void Read();
        bool IsFeatureEnabled(string name);

        /// <summary>Marks the state as stale, so that it is read again.</summary>
        void Expire();
    }

    /// <summary>The feature that has read its state.</summary>
    public class FeatureChangedEventArgs : EventArgs
    {
        public FeatureChangedEventArgs(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>A feature of the UI configuration: its name, class and a value handed to its constructor.</summary>
    [Serializable]
    public class FeatureDefinition : ConfigurationElement
    {
        [ConfigXMLField("value")] public string Value { get; set; }
    }

    /// <summary>
    /// The features of a device, created by type name with the constructor
    /// (string name, string value, IDeviceBase device, ILogger logger). A feature expression is one or
    /// more alternatives joined by "||", each one or more feature names joined by "&amp;&amp;", a
    /// name may be negated by "!"; an empty expression always matches.
    /// </summary>
    public class FeatureManager
    {
        private readonly Dictionary<string, IFeature> _Features = new Dictionary<string, IFeature>();
        private readonly ILogger _Log;
        private readonly object _Lock = new object();
        private bool _ReadAllPending;

        public FeatureManager(IDeviceBase device, IEnumerable<FeatureDefinition> definitions, ITypeLoader typeLoader, ILogger log)
        {
            _Log = log;
            foreach (FeatureDefinition definition in definitions)
            {
                Type type = typeLoader.LoadType(definition.Type);
                IFeature feature = type == null ? null : Activator.CreateInstance(type, definition.Name, definition.Value, device, log) as IFeature;
                if (feature == null)
                {
                    _Log.Error(string.Format("FeatureManager: feature {0} of type {1} could not be created", definition.Name, definition.Type));
                    continue;
                }
                feature.OnFeatureRead += Feature_OnFeatureRead;
                _Features[definition.Name] = feature;
            }
        }

        /// <summary>Raised once after ReadAll, when every feature has read its state.</summary>
        public event AllFeaturesReadCompleteDelegate AllFeaturesReadComplete;

        /// <summary>The feature of that name, or null.</summary>
        public IFeature GetFeature(string name)
        {
            IFeature feature;
            return name != null && _Features.TryGetValue(name, out feature) ? feature : null;
        }

        public void ReadFeature(string name)
        {
            IFeature feature = GetFeature(name);
            if (feature != null)
                feature.Read();
        }

        /// <summary>Reads every feature; AllFeaturesReadComplete follows when all have read.</summary>
        public void ReadAll()
        {
            lock (_Lock)
                _ReadAllPending = true;
            foreach (IFeature feature in _Features.Values.ToList())
                feature.Read();
            Feature_OnFeatureRead(this, null);
        }

        /// <summary>Marks every feature stale, so that the next read asks the device again.</summary>
        public void Expire()
        {
            foreach (IFeature feature in _Features.Values)
                feature.Expire();
        }

        /// <summary>Reads the features named in the expressions that have not read their state yet.</summary>
        public void Refresh(IEnumerable<string> expressions)
        {
            foreach (string name in expressions.SelectMany(GetFeatureNames).Distinct())
            {
                IFeature feature = GetFeature(name);
                if (feature != null && !feature.IsInitialized)
                    feature.Read();
            }
        }

        /// <summary>Whether the expression holds for the current states; an unknown feature is not enabled.</summary>
        public bool IsFeatureSetMatch(string expression)
        {
            if (string.IsNullOrWhiteSpace(expression))
                return true;
            return Split(expression, "||").Any(alternative => Split(alternative, "&&").All(IsTermTrue));
        }

        private bool IsTermTrue(string term)
        {
            bool negated = term.StartsWith("!", StringComparison.Ordinal);
            string name = negated ? term.Substring(1).Trim() : term;
            IFeature feature = GetFeature(name);
            return (feature != null && feature.IsFeatureEnabled(name)) != negated;
        }

        private static IEnumerable<string> GetFeatureNames(string expression)
        {
            return string.IsNullOrWhiteSpace(expression) ? Enumerable.Empty<string>()
                : Split(expression, "||").SelectMany(alternative => Split(alternative, "&&")).Select(term => term.TrimStart('!').Trim());
        }

        private static IEnumerable<string> Split(string text, string separator)
        {
            return text.Split(new[] { separator }, StringSplitOptions.None).Select(part => part.Trim());
        }

        private void Feature_OnFeatureRead(object sender, FeatureChangedEventArgs args)
        {
            lock (_Lock)
            {
                if (!_ReadAllPending || _Features.Values.Any(feature => !feature.IsInitialized))
                    return;
                _ReadAllPending = false;
            }
            AllFeaturesReadCompleteDelegate handler = AllFeaturesReadComplete;
            if (handler != null)
                handler();
        }
    }
}
