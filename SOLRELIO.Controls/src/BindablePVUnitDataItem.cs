/*
 * Represents an enumerated unit selector whose displayed value is resolved from the device.
 * SetValue maps an incoming raw value or enumeration item onto the matching entry, with a
 * True/False fallback for boolean definitions, and then announces changes to Value and Text.
 * UpdateRelatedItem reacts to a related variable's result: it finds the matching enumeration entry
 * and follows that entry's variable to a unit variable. It then either shows a fixed unit's
 * localized text directly or reads the unit variable from the device and feeds the result back
 * through SetValue. The bindable items used for these lookups are cached per name and disposed
 * with this item.
 */
using System;
using System.Linq;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Device;
using SOLRELIO.Localization;
using SOLRELIO.Util;
using SOLRELIO.Delegates;

namespace SOLRELIO.Controls
{
    public class BindablePVUnitDataItem : EnumDataItem
    {
        #region Fields
        /// <summary>
        /// Cache of bindable items keyed by variable name. GetOrCreateBindableDataItem fills it and
        /// Dispose releases it.
        /// </summary>
        private DataItemCollection _BindableItemCollection = null;
        #endregion

        #region Construction
        public BindablePVUnitDataItem( VariableDefinition dataItemDefinition,
                                                 IClientDevice device,
                                                 IResourceProvider stringProvider,
                                                 ILogger logger )
            : base( dataItemDefinition, device, stringProvider, logger )
        {
            _Log = logger;
            _BindableItemCollection = new DataItemCollection();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns the cached item for the name, or creates and caches it through the device. The
        /// cache is rebuilt if Dispose has nulled it. With no device, null is returned silently and
        /// nothing is cached.
        /// </summary>
        private DataItem GetOrCreateBindableDataItem( string dataItemName )
        {
            DataItem bindableItem = null;

            if ( _BindableItemCollection == null )
            {
                _BindableItemCollection = new DataItemCollection();
            }

            if ( _BindableItemCollection.Contains( dataItemName ) == true )
            {
                bindableItem = _BindableItemCollection[dataItemName] as DataItem;
            }
            else
            {
                if ( _Device == null )
                {
                    return bindableItem;
                }

                bindableItem = _Device.CreateBindableDataItem( dataItemName ) as DataItem;
                _BindableItemCollection.Add( bindableItem );
            }

            return bindableItem;
        }
        #endregion

        #region Overridden Methods
        public override void SetValue( object value )
        {
            // Base handling runs first; the code below then picks the matching enumeration entry
            // and sets _UserValue and CurrentEnumDataValue from it.
            base.SetValue( value );

            bool valueFound = false;

            try
            {
                // An EnumItem passed in is taken as it is, and its Value becomes the user value.
                if ( value is EnumItem )
                {
                    CurrentEnumDataValue = value as EnumItem;
                    _UserValue = CurrentEnumDataValue.Value;
                }
                else if ( Enumeration == null )
                {
                    // Without an enumeration there is nothing to match against, so the method
                    // returns before the Value and Text notifications are raised.
                    return;
                }
                else
                {
                    // Entries are matched by string form, so an int 2 matches an entry whose Value
                    // is the string "2".
                    foreach ( EnumItem item in Enumeration )
                    {
                        if ( item.Value.ToString() == value.ToString()  )
                        {
                            CurrentEnumDataValue = item;
                            _UserValue = CurrentEnumDataValue.Value;
                            valueFound = true;
                            break;
                        }
                    }

                    // Boolean definitions get a second pass: "1" maps to an entry whose value
                    // prints as "True", and any other input maps to "False". Example: input 1
                    // against entries True/False fails the first loop, then matches True here.
                    if ( ( valueFound == false ) && ( Definition != null ) && (Definition.DataType == "Bool"))
                    {
                        try
                        {
                            string expectedValue = "False";
                            if ( value.ToString() == "1" )
                            {
                               expectedValue = "True";
                            }

                            foreach ( EnumItem item in Enumeration )
                            {
                                if ( item != null && item.Value != null && item.Value.ToString() == expectedValue.ToString() )
                                {
                                    CurrentEnumDataValue = item;
                                    _UserValue = CurrentEnumDataValue.Value;
                                    valueFound = true;
                                    break;
                                }
                            }
                        }
                        catch ( Exception ex )
                        {
                            _Log.Exception( "SetValue Exception occured", ex, LogType.FileOnly );
                        }
                    }

                    // With no match, the raw value is kept as the user value and the enum
                    // selection is cleared, so no earlier entry stays selected.
                    if ( valueFound == false )
                    {
                        // Default to the value given
                        _UserValue = value;
                        CurrentEnumDataValue = null;
                    }
                }
            }
            catch ( Exception ex )
            {
                // Exceptions raised above are logged and not rethrown, so the notifications below
                // still fire.
                _Log.Exception( "Error in SetValue ", ex, LogType.FileOnly );
            }

            // Both properties are announced because the shown text depends on the selected entry.
            this.OnPropertyChanged( "Value" );
            this.OnPropertyChanged( "Text" );
        }

        /// <summary>
        /// Guard rejects a null result. Only the first enumeration entry whose value matches the
        /// result is followed. A null value on the result, or on any entry checked before the
        /// match, stops the search and logs an error.
        /// </summary>
        public override void UpdateRelatedItem( ItemValueResult itemValueResult )
        {
            Guard.ArgumentNotNull( itemValueResult, "itemValueResult" );

            if ( this.Enumeration == null )
            {
                return;
            }

            foreach ( EnumItem item in this.Enumeration )
            {
                if ( item.Value == null || itemValueResult.Value == null )
                {
                    _Log.Error( "Enumeration item value missing", LogType.FileOnly );
                    return;
                }

                if ( item.Value.ToString() == itemValueResult.Value.ToString() )
                {
                    // The matching entry's Name is used as a variable name on the device, and that
                    // variable's Unit names the unit variable to show.
                    VariableDefinition unitVariable = _Device.GetVariableDefinition( item.Name );
                    if ( unitVariable == null )
                    {
                        _Log.Error( "Not able to find the unit tag", LogType.FileOnly );
                        return;
                    }

                    if ( string.IsNullOrEmpty( unitVariable.Unit ) == false )
                    {
                        VariableDefinition fixedUnitVariable = _Device.GetVariableDefinition( unitVariable.Unit );
                        if ( fixedUnitVariable != null )
                        {
                            // Fixed units are resolved without a device read. The bindable item's
                            // text is localized through the resource provider, or the unit
                            // variable's name is shown when the item is missing or its text is
                            // null or empty.
                            if ( fixedUnitVariable.TypeOf == "FixedUnitVariable" )
                            {
                                DataItem valueVariable = GetOrCreateBindableDataItem( fixedUnitVariable.Name );
                                if ( ( valueVariable == null ) || ( valueVariable.Text == null ) ||( valueVariable.Text.Length == 0 ) )
                                {
                                    Value = fixedUnitVariable.Name;
                                }
                                else
                                {
                                    Value = _ResourceProvider.GetString( valueVariable.Text );
                                }
                                // Ends the enumeration loop once a fixed unit has been applied.
                                break;
                            }
                            else
                            {
                                // For any other unit type, the current value is fetched with a
                                // device read of the cached bindable item.
                                DataItem unitVariableDataItem = GetOrCreateBindableDataItem( fixedUnitVariable.Name );

                                if ( unitVariableDataItem != null )
                                {
                                    ItemCollection unitVariableCollection = new ItemCollection();
                                    unitVariableCollection.Add( new Item( unitVariableDataItem.Name ) );

                                    // The read is asynchronous, and the loop breaks right after
                                    // issuing it. The callback later copies the returned value
                                    // into the cached item and passes that item's Text to
                                    // SetValue. Nothing is applied if the device reference is gone
                                    // by then, or if the response lacks the item or its value.
                                    _Device.ReadAsync(
                                      new OperationContext
                                      {
                                          OperationMode = _Device.OperationMode,
                                      },
                                      unitVariableCollection,
                                      ( (responseResponse) =>
                                          {
                                              if ( _Device != null )
                                              {
                                                  if ( responseResponse != null )
                                                  {
                                                      var qualifiedValues = responseResponse.ResultCollection;

                                                      if ( unitVariableDataItem != null && qualifiedValues != null && qualifiedValues.Contains( unitVariableDataItem.Name ) == true && qualifiedValues[unitVariableDataItem.Name].Value != null )
                                                      {
                                                          unitVariableDataItem.Value = qualifiedValues[unitVariableDataItem.Name].Value;
                                                          this.SetValue( unitVariableDataItem.Text );
                                                      }
                                                  }
                                              }
                                          }

                                          ) );
                                    break;
                                }
                                else
	                            {
                                    // With no bindable item, the value is cleared to an empty
                                    // string and the search goes on with later entries.
                                    SetValue( "" );
	                            }

                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// Releases the bindable cache on explicit disposal. If GetOrCreateBindableDataItem is
        /// called afterwards, it starts a new, empty cache.
        /// </summary>
        protected override void Dispose( bool disposing )
        {

            if ( disposing == true )
            {
                if ( _BindableItemCollection != null )
                {
                    _BindableItemCollection.Dispose();
                    _BindableItemCollection = null;
                }
            }

            base.Dispose( disposing );
        }
        #endregion
    }
}
