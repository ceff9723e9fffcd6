/*
 * Builds an enumeration whose item labels come either from the resource provider or, for items
 * with a special name, from values read from the device. RefreshEnumItems first reads the
 * rememberable item when the definition names one, or otherwise runs the same build callback at
 * once with no response. That callback walks the definition's children. Plain items are added
 * directly with localized labels, while each special item starts a device read whose callback adds
 * the item once its value arrives. All items go through the base class's AddEnumItem, so they
 * share its Enumeration list and visibility notifications.
 */
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Delegates;
using SOLRELIO.Device;
using SOLRELIO.Localization;
using System;
using System.Linq;
using SOLRELIO.Util;
namespace SOLRELIO.Controls
{
    /// <summary>
    /// An enumeration whose item labels can be read from the device instead of the resource file.
    /// </summary>
    public class BindableSpecialEnumVariable : EnumDataItem
    {
        /// <summary>
        /// The base constructor attaches the enumeration named by the definition, which calls this
        /// override of RefreshEnumItems before this constructor body runs.
        /// </summary>
        public BindableSpecialEnumVariable(VariableDefinition dataItemDefinition,
            IClientDevice device, IResourceProvider stringProvider, ILogger logger)
            : base(dataItemDefinition, device, stringProvider, logger)
        {
            _Log = logger;
        }
        /// <summary>
        /// Refreshes the Enumeration items
        /// </summary>
        /// <remarks>
        /// Reads all the special enums.
        /// </remarks>
        public override void RefreshEnumItems()
        {
            // Assigned inside the read callback, so it is still null if the write below runs
            // before the read completes.
            object rememberableItemValue=null;
            ItemCollection specialNames = new ItemCollection();

            // With no definition or device nothing is built, so the list stays as the caller left
            // it, empty after AttachEnumeration cleared it.
            if (_EnumerationDefinition == null || _Device == null)
            {
                return;
            }
            // Items are built whether or not a rememberable item is defined; when one is, its
            // value is read first.
            ItemCollection itemsToRead = new ItemCollection();
            if (!string.IsNullOrEmpty(_EnumerationDefinition.RememberableItem))
            {
                itemsToRead.Add(new Item(_EnumerationDefinition.RememberableItem));
            }

            // This callback runs either when the rememberable read completes or at once with a
            // null response, so the list may be filled after RefreshEnumItems returns.
            DeviceReadCallback buildItems = (ReadResponse readResponse) =>
                {
                    if (readResponse != null && readResponse.ResultCollection != null)
                    {
                        // Only the first result is used; when this read was issued, the collection
                        // held just the rememberable item.
                        ItemValueResult itemValueResult = readResponse.ResultCollection.FirstOrDefault();
                        if (itemValueResult != null)
                        {
                            rememberableItemValue = itemValueResult.Value;
                        }
                    }

                    if (_EnumerationDefinition != null)
                    {
                        foreach (IConfigurationElement item in _EnumerationDefinition.Children)
                        {
                            // Children are cast directly, so a child of another configuration type
                            // throws here.
                            EnumItemDefinition enumItem = (EnumItemDefinition)item;

                            DeviceReadCallback enumItemCallBack = null;
                            if (enumItem != null)
                            {
                                // As in the base class, items whose IncludeIf feature set does not
                                // match the device are skipped.
                                if (!string.IsNullOrEmpty(enumItem.IncludeIf) && !_Device.IsFeatureSetMatch(enumItem.IncludeIf))
                                {
                                    continue;
                                }
                                if (_Definition != null)
                                {
                                    object unitValue = enumItem.Value;
                                    // The text value is converted by data type, so with "Int" the
                                    // text "3" gives the int 3, and text that fails to parse gives
                                    // 0.
                                    SetUnitValue(_Definition.DataType, enumItem.Value, out unitValue);

                                    string displayText = string.Empty;

                                    if (!string.IsNullOrEmpty(enumItem.SpecialEnumName))
                                    {
                                        // The same collection is reused and grows with each
                                        // special item, so each later read asks for every item
                                        // added so far.
                                        itemsToRead.Add(new Item(enumItem.SpecialEnumName));
                                        specialNames.Add(new Item(enumItem.SpecialEnumName));

                                        // Display text comes from the values read for the special
                                        // names; each read adds the item it was made for.
                                        _Device.ReadAsync(new Common.OperationContext(), itemsToRead, enumItemCallBack = (ReadResponse readCompleted) =>
                                        {
                                            if (_Device != null && readCompleted != null && readCompleted.ResultCollection != null)
                                            {
                                                // Only the entry equal to this item's special name
                                                // is handled; the others are skipped.
                                                foreach (Item specialName in specialNames)
                                                {
                                                    if (specialName.Name != enumItem.SpecialEnumName)
                                                    {
                                                        continue;
                                                    }
                                                    if (_EnumerationDefinition == null)
                                                    {
                                                        _Log.Error("BindableSpecialEnumVariable :: ReadAsync : EnumerationDefinition is Null",LogType.FileOnly);
                                                        return;
                                                    }
                                                    // The definition is looked up again by name to get
                                                    // its special name and prefix; if none matches, the
                                                    // item is not added.
                                                    EnumItemDefinition itemDef = _EnumerationDefinition.GetItemMatchingName(enumItem.Name);
                                                    if (itemDef == null)
                                                    {
                                                        return;
                                                    }
                                                    // When the response has no result under the special
                                                    // name, the item is left out of the list.
                                                    if (readCompleted.ResultCollection.Contains(itemDef.SpecialEnumName))
                                                    {
                                                        var value = readCompleted.ResultCollection[itemDef.SpecialEnumName].Value;
                                                        if (readCompleted.ResultCollection[itemDef.SpecialEnumName].Value == null)
                                                        {
                                                            _Log.Error("BindableSpecialEnumVariable :: ReadAsync : Read Response Resultcollection value is Null",LogType.FileOnly);
                                                            return;
                                                        }
                                                        if (value != null)
                                                        {
                                                            displayText = value.ToString();
                                                            if (itemDef != null && !string.IsNullOrEmpty(itemDef.PrefixLabel))
                                                            {
                                                                // The prefix is used as it stands, not looked up in
                                                                // the resource provider, unlike the base class.
                                                                displayText = string.Format("{0} {1}", itemDef.PrefixLabel, displayText);
                                                            }
                                                            // Unlike items built by the base class, this item
                                                            // gets no EnumItemDefinition.
                                                            EnumItem enumValue = new EnumItem(itemDef.Name, unitValue, displayText, _Log);
                                                            AddEnumItem(enumValue);
                                                        }
                                                    }
                                                }
                                            }
                                        });
                                    }
                                    else
                                    {
                                        // A missing resource provider ends the whole build
                                        // callback, so later children are not added either.
                                        if (_ResourceProvider == null)
                                        {
                                            _Log.Error("BindableSpecialEnumVariable :: Resource Provider is Null",LogType.FileOnly);
                                            return;
                                        }
                                        // Only the label is localized; the prefix below is joined
                                        // as it stands with a space, not with the item's Delimiter
                                        // as in the base class.
                                        displayText = _ResourceProvider.GetString(enumItem.Label);

                                        if (!string.IsNullOrEmpty(enumItem.PrefixLabel))
                                        {
                                            displayText = string.Format("{0} {1}", enumItem.PrefixLabel, displayText);
                                        }
                                        EnumItem enumValue = new EnumItem(enumItem.Name, unitValue, displayText, _Log);
                                        AddEnumItem(enumValue);
                                    }
                                }
                            }
                        }
                    }
                };
            // The rememberable item is read first, and its completion triggers the build callback.
            if (!string.IsNullOrEmpty(_EnumerationDefinition.RememberableItem))
            {
                _Device.ReadAsync(new OperationContext { Priority = Core.Priorities.Normal, OperationMode = _Device.OperationMode }, itemsToRead, buildItems);
            }
            else
            {
                // A null response skips the rememberable-value step and builds the items
                // synchronously.
                buildItems(null);
            }
            // Runs before the asynchronous reads complete, so it checks the list as it was before
            // this refresh.
            if (CurrentEnumDataValue != null && !Enumeration.Contains(CurrentEnumDataValue))
            {
                // A selection that is not in the list is dropped without raising a change
                // notification.
                CurrentEnumDataValue = null;
            }
            // Writes back the value read from the rememberable item after the items are requested.
            if (!string.IsNullOrEmpty(_EnumerationDefinition.RememberableItem))
            {
                // Only the rememberable item is written, holding whatever was captured in
                // rememberableItemValue when this line runs.
                ItemValueCollection itemValues = new ItemValueCollection();
                itemValues.Add(new ItemValue(_EnumerationDefinition.RememberableItem, rememberableItemValue));
                // The write response is ignored; a failed write is neither logged nor retried.
                _Device.WriteAsync(new OperationContext { OperationMode = _Device.OperationMode }, itemValues, (WriteResponse writeResponse) =>
                {
                    return;
                });
            }
        }
    }
}
