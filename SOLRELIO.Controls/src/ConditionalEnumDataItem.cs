/*
 * Fills the enumeration's choices from just one group of the enumeration definition. Each group's
 * condition is gathered in child order and checked with the device, and the first group whose
 * condition holds has its items turned into EnumItem entries with localized text and typed values.
 * GetEnumGroup finds a group by its condition name. Unlike the base RefreshEnumItems, this
 * override neither sorts the items nor clears a current selection that is no longer listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using SOLRELIO.Device;
using SOLRELIO.Localization;
using SOLRELIO.Client;
using SOLRELIO.Util;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// ConditionalEnumDataItem An Enum data item which fills its items from the group whose condition is valid.
    /// </summary>
    public class ConditionalEnumDataItem : EnumDataItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConditionalEnumDataItem" /> class.
        /// </summary>
        /// <param name="dataItemDefinition">The data item definition.Definition which describes about data item</param>
        /// <param name="device">The device.</param>
        /// <param name="stringProvider">The string provider used to fetch the label.</param>
        /// <param name="logger">The logger.</param>
        public ConditionalEnumDataItem(VariableDefinition dataItemDefinition, IClientDevice device, IResourceProvider stringProvider, ILogger logger)
            : base(dataItemDefinition, device, stringProvider, logger)
        {
            _Log = logger;
        }
        /// <summary>
        /// Items are appended to the existing Enumeration, and AttachEnumeration clears it before
        /// calling this.
        /// </summary>
        public override void RefreshEnumItems()
        {
            List<string> conditionNameCollection = new List<string>();

            // With no groups there is nothing to choose from, so the enumeration is left
            // unchanged.
            if (_EnumerationDefinition == null || _EnumerationDefinition.Children == null || _EnumerationDefinition.Children.Count <= 0)
            {
                return;
            }
            foreach (IConfigurationElement item in _EnumerationDefinition.Children)
            {
                EnumGroupDefinition Group = (EnumGroupDefinition)item;
                if (Group != null)
                {
                    // Collecting conditions in child order sets their priority: when several
                    // conditions hold, the earliest group wins.
                    conditionNameCollection.Add(Group.Condition);
                }
            }
            if (_Device == null)
            {
                return;
            }
            foreach (string conditionName in conditionNameCollection)
            {
                // Example: with groups for conditions A (not valid) and B (valid), B's items are
                // added and any later groups are never checked.
                bool conditionValid = _Device.IsConditionValid(conditionName);
                if (conditionValid)
                {
                    EnumGroupDefinition groupDef = GetEnumGroup(conditionName);
                    if (groupDef != null)
                    {
                        foreach (IConfigurationElement item in groupDef.Children)
                        {
                            EnumItemDefinition enumItem = (EnumItemDefinition)item;
                            if (enumItem != null)
                            {
                                // An item with an IncludeIf is skipped unless the device's feature
                                // set matches it; items without one are kept.
                                if (!string.IsNullOrEmpty(enumItem.IncludeIf) && !_Device.IsFeatureSetMatch(enumItem.IncludeIf))
                                {
                                    continue;
                                }

                                if (_Definition != null)
                                {
                                    object unitValue = enumItem.Value;
                                    // Converts the configured text to the definition's data type,
                                    // e.g. "3" becomes the int 3 for an "Int" item.
                                    SetUnitValue(_Definition.DataType, enumItem.Value, out unitValue);
                                    string displayText = string.Empty;

                                    // Display text is prefix, delimiter, then label, e.g. resolved
                                    // prefix "Mode", delimiter ": " and label "Auto" give "Mode:
                                    // Auto".
                                    if (!string.IsNullOrEmpty(enumItem.PrefixLabel))
                                    {
                                        displayText += _ResourceProvider.GetString(enumItem.PrefixLabel);
                                        displayText += enumItem.Delimiter;
                                    }
                                    displayText += _ResourceProvider.GetString(enumItem.Label);
                                    EnumItem enumValue = new EnumItem(enumItem.Name, unitValue, displayText, _Log);
                                    enumValue.EnumItemDefinition = enumItem;
                                    AddEnumItem(enumValue);
                                }
                            }
                        }
                        // Ends the search after the first matching group, so one call adds items
                        // from one group at most.
                        break;
                    }
                }
            }
        }

        private EnumGroupDefinition GetEnumGroup(string conditionName)
        {
            if (_EnumerationDefinition == null)
            {
                return null;
            }
            foreach (IConfigurationElement item in _EnumerationDefinition.Children)
            {
                EnumGroupDefinition groupDef = (EnumGroupDefinition)item;
                // string.Equals here is an ordinal, case-sensitive comparison of the condition
                // names.
                if (groupDef != null && groupDef.Condition.Equals(conditionName))
                {
                    return groupDef;
                }
            }
            return null;
        }
    }
}
