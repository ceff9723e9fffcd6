/*
 * Defines the configuration elements for variables, enumerations, validators, formatters,
 * subscriptions, device states and the device registry, each a ConfigurationElement whose settings
 * are properties tagged with ConfigXMLField. Most types hold data only. EnumerationDefinition
 * gathers its items from its Children, both direct items and those one level down inside
 * EnumGroupDefinition children, and finds one by name or value. DeviceDefinition finds its first
 * ClientDeviceDefinition child. Only a few defaults are set: enum items start visible and
 * subscriptions start at "Normal" priority.
 */
using System;
using System.Linq;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
    /// <summary>A device variable of the device configuration.</summary>
    [Serializable]
    public class VariableDefinition : ConfigurationElement
    {
        /// <summary>
        /// Every setting of a variable is text or a flag. Limits, default value and data type stay
        /// strings, and nothing here converts them.
        /// </summary>
        [ConfigXMLField("dataType")] public string DataType { get; set; }
        [ConfigXMLField("storageType")] public string StorageType { get; set; }
        [ConfigXMLField("defaultValue")] public string DefaultValue { get; set; }
        [ConfigXMLField("description")] public string Description { get; set; }
        [ConfigXMLField("enum")] public string Enum { get; set; }
        [ConfigXMLField("unit")] public string Unit { get; set; }
        [ConfigXMLField("specialUnit")] public string SpecialUnit { get; set; }
        [ConfigXMLField("formatter")] public string Formatter { get; set; }
        [ConfigXMLField("formatString")] public string FormatString { get; set; }
        [ConfigXMLField("dynamicPrecision")] public string DynamicPrecision { get; set; }
        [ConfigXMLField("lowerLimit")] public string LowerLimit { get; set; }
        [ConfigXMLField("upperLimit")] public string UpperLimit { get; set; }
        [ConfigXMLField("source")] public string Source { get; set; }
        [ConfigXMLField("value")] public string Value { get; set; }
        [ConfigXMLField("isEditable")] public bool IsEditable { get; set; }
        [ConfigXMLField("isSort")] public bool IsSort { get; set; }
        [ConfigXMLField("status")] public string Status { get; set; }
    }

    /// <summary>A variable whose unit is fixed rather than read from a unit variable.</summary>
    [Serializable]
    public class FixedUnitVariableDefinition : VariableDefinition
    {
    }

    /// <summary>An enumeration of the device configuration; its children are items or groups of items.</summary>
    [Serializable]
    public class EnumerationDefinition : ConfigurationElement, IDisposable
    {
        [ConfigXMLField("rememberableItem")] public string RememberableItem { get; set; }

        /// <summary>The items of the enumeration, those inside groups included.</summary>
        public System.Collections.Generic.IEnumerable<EnumItemDefinition> Items
        {
            get
            {
                // Each get builds a new deferred query over Children. Direct items come first in
                // child order, then the items of each group in group order. Items nested deeper
                // than one group level are not included, and a group's Condition is not checked,
                // so its items are returned whatever it says.
                return Children.OfType<EnumItemDefinition>()
                    .Concat(Children.OfType<EnumGroupDefinition>().SelectMany(group => group.Children.OfType<EnumItemDefinition>()));
            }
        }

        public EnumItemDefinition GetItemMatchingName(string name)
        {
            // Returns the first item whose Name equals name, or null when none does; any later
            // item with the same name is never returned.
            return Items.FirstOrDefault(item => item.Name == name);
        }

        public EnumItemDefinition GetItemMatchingValue(string value)
        {
            // String equality is ordinal and case-sensitive, so "01" does not match an item whose
            // Value is "1". Returns null when nothing matches.
            return Items.FirstOrDefault(item => item.Value == value);
        }

        /// <summary>The value of the item of that name, or -1.</summary>
        public int GetItemValue(string name)
        {
            EnumItemDefinition item = GetItemMatchingName(name);
            int value;
            // An item with Value "3" gives 3. A missing name or a Value such as "abc" gives -1,
            // which cannot be told apart from an item whose Value really is "-1".
            return item != null && int.TryParse(item.Value, out value) ? value : -1;
        }

        /// <summary>
        /// Holds no resources, so disposing changes nothing and the enumeration stays usable.
        /// </summary>
        public void Dispose()
        {
        }
    }

    [Serializable]
    public class EnumItemDefinition : ConfigurationElement
    {
        public EnumItemDefinition()
        {
            // Items count as visible until a setting clears Visible. Note that the lookups above
            // return hidden items too.
            Visible = true;
        }

        [ConfigXMLField("visible")] public bool Visible { get; set; }
        [ConfigXMLField("value")] public string Value { get; set; }
        [ConfigXMLField("delimiter")] public string Delimiter { get; set; }
        [ConfigXMLField("prefixLabel")] public string PrefixLabel { get; set; }
        [ConfigXMLField("imgSource")] public string ImageSource { get; set; }
        [ConfigXMLField("includeIf")] public string IncludeIf { get; set; }
        [ConfigXMLField("navigationWidget")] public string NavigationWidget { get; set; }
        [ConfigXMLField("specialEnumName")] public string SpecialEnumName { get; set; }
    }

    /// <summary>Enumeration items offered only while a condition holds.</summary>
    [Serializable]
    public class EnumGroupDefinition : ConfigurationElement
    {
        /// <summary>
        /// Kept as text; this class never evaluates it.
        /// </summary>
        [ConfigXMLField("condition")] public string Condition { get; set; }
    }

    [Serializable]
    public class GroupDefinition : ConfigurationElement
    {
    }

    [Serializable]
    public class GroupItemDefinition : ConfigurationElement
    {
    }

    [Serializable]
    public class MenuGroupDefinition : ConfigurationElement
    {
    }

    [Serializable]
    public class ValidatorDefinition : ConfigurationElement
    {
        [ConfigXMLField("errorDescription")] public string ErrorDescription { get; set; }
    }

    [Serializable]
    public class FormatValidatorDefinition : ValidatorDefinition
    {
        /// <summary>
        /// These validator settings use lower-case property names, and both lengths default to 0
        /// when not set.
        /// </summary>
        [ConfigXMLField("format")] public string format { get; set; }
    }

    [Serializable]
    public class LengthValidatorDefinition : ValidatorDefinition
    {
        [ConfigXMLField("minLength")] public int minLength { get; set; }
        [ConfigXMLField("maxLength")] public int maxLength { get; set; }
    }

    [Serializable]
    public class FormatterDefinition : ConfigurationElement
    {
        [ConfigXMLField("format")] public string Format { get; set; }
    }

    [Serializable]
    public class SubscriptionDefinition : ConfigurationElement
    {
        public SubscriptionDefinition()
        {
            // Priority is text defaulting to "Normal"; PublishingInterval defaults to 0 and
            // UpdateOnce to false.
            Priority = "Normal";
        }

        [ConfigXMLField("publishingInterval")] public int PublishingInterval { get; set; }
        [ConfigXMLField("updateOnce")] public bool UpdateOnce { get; set; }
        [ConfigXMLField("priority")] public string Priority { get; set; }
    }

    [Serializable]
    public class OperationDefinition : ConfigurationElement
    {
        [ConfigXMLField("includeIf")] public string IncludeIf { get; set; }
    }

    /// <summary>A device state (alarm) shown as an image: its value and priority.</summary>
    [Serializable]
    public class DeviceStateDefinition : ConfigurationElement
    {
        /// <summary>
        /// Priority is a number while the state's Value stays text.
        /// </summary>
        [ConfigXMLField("priority")] public int Priority { get; set; }
        [ConfigXMLField("value")] public string Value { get; set; }
    }

    /// <summary>A device of the registry: identity, supported revisions, its files and client device.</summary>
    [Serializable]
    public class DeviceDefinition : ConfigurationElement
    {
        /// <summary>
        /// Vendor and device type codes are strings here, although DeviceIdentity holds them as
        /// integers, so a comparison between the two needs a conversion.
        /// </summary>
        [ConfigXMLField("vendorCode")] public string VendorCode { get; set; }
        [ConfigXMLField("deviceTypeCode")] public string DeviceTypeCode { get; set; }
        /// <summary>
        /// Revision bounds are integers that default to 0 when not set.
        /// </summary>
        [ConfigXMLField("minVersion")] public int MinVersion { get; set; }
        [ConfigXMLField("maxVersion")] public int MaxVersion { get; set; }
        [ConfigXMLField("deviceConfiguration")] public string DeviceConfiguration { get; set; }
        [ConfigXMLField("uiConfiguration")] public string UIConfiguration { get; set; }
        [ConfigXMLField("languageFolder")] public string LanguageFolder { get; set; }

        public ClientDeviceDefinition ClientDeviceDefinition
        {
            // Only the first ClientDeviceDefinition child counts; the result is null when there is
            // none.
            get { return Children.OfType<ClientDeviceDefinition>().FirstOrDefault(); }
        }
    }

    /// <summary>
    /// The client (UI) device class of a device definition, by type name, and the control factory
    /// class and control dictionary file its screens are built with.
    /// </summary>
    [Serializable]
    public class ClientDeviceDefinition : ConfigurationElement
    {
        [ConfigXMLField("theme")] public string Theme { get; set; }
        [ConfigXMLField("controlFactory")] public string ControlFactory { get; set; }
        /// <summary>
        /// The factory and dictionary are named as text; nothing here loads them.
        /// </summary>
        [ConfigXMLField("controlDictionary")] public string ControlDictionary { get; set; }
    }
}
