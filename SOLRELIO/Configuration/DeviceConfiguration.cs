using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SOLRELIO.Common;

namespace SOLRELIO.Configuration
{
    /// <summary>The device configuration of a package: variables, enumerations, commands and sections.</summary>
    public class DeviceConfiguration : Configuration
    {
        private readonly Dictionary<string, VariableDefinition> _Variables = new Dictionary<string, VariableDefinition>();
        private readonly Dictionary<string, EnumerationDefinition> _Enumerations = new Dictionary<string, EnumerationDefinition>();

        public override bool Load(Stream stream)
        {
            if (!base.Load(stream))
                return false;
            foreach (VariableDefinition variable in FindAll<VariableDefinition>())
                _Variables[variable.Name] = variable;
            foreach (EnumerationDefinition enumeration in FindAll<EnumerationDefinition>())
                _Enumerations[enumeration.Name] = enumeration;
            return true;
        }

        public IEnumerable<VariableDefinition> Variables
        {
            get { return _Variables.Values; }
        }

        public VariableDefinition GetVariableDefinition(string name)
        {
            VariableDefinition variable;
            return name != null && _Variables.TryGetValue(name, out variable) ? variable : null;
        }

        public EnumerationDefinition GetEnumeration(string name)
        {
            EnumerationDefinition enumeration;
            return name != null && _Enumerations.TryGetValue(name, out enumeration) ? enumeration : null;
        }

        /// <summary>The label (resource key) of the item of a variable's enumeration that has this value, or null.</summary>
        public string GetEnumLabel(string variableName, string value)
        {
            VariableDefinition variable = GetVariableDefinition(variableName);
            EnumerationDefinition enumeration = variable == null ? null : GetEnumeration(variable.Enum);
            EnumItemDefinition item = enumeration == null ? null : enumeration.GetItemMatchingValue(value);
            return item == null ? null : item.Label;
        }

        /// <summary>
        /// The label of the unit of this code, from the enumeration of the variable that the named
        /// variable's unit names; null for a variable without a unit.
        /// </summary>
        public string GetUnitText(string variableName, int code)
        {
            VariableDefinition variable = GetVariableDefinition(variableName);
            return variable == null ? null : GetEnumLabel(variable.Unit, code.ToString(CultureInfo.InvariantCulture));
        }
    }

    /// <summary>The UI configuration of a package: menus and the widgets of its widget section.</summary>
    public class UIConfiguration : Configuration
    {
        public const string WidgetSection = "widgetSection";

        public IConfigurationElement GetWidgetDefinition(string name)
        {
            Section widgets = GetSection(WidgetSection);
            return widgets == null ? null : widgets.GetElement(name);
        }

        public MenuGroupDefinition GetMenuGroupDefinition(string name)
        {
            return FindAll<MenuGroupDefinition>().FirstOrDefault(menu => menu.Name == name);
        }
    }
}
