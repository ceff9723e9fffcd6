/*
 * An enumeration data item whose formatted text, when the current value prints as "240", comes
 * from a device variable named by the definition's SpecialUnit. Every other value uses the base
 * formatting. A value the variable already holds is used at once; otherwise a high-priority
 * asynchronous read fills in the text when the device answers.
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
    internal class BindableSpecialUnitDataItem : EnumDataItem
    {
        #region Construction
        public BindableSpecialUnitDataItem( VariableDefinition dataItemDefinition,
                                                 IClientDevice device,
                                                 IResourceProvider stringProvider,
                                                 ILogger logger )
            : base ( dataItemDefinition, device, stringProvider, logger )
        {
            _Log = logger;
        }
        #endregion

        #region Overridden Methods
        /// <summary>
        /// Writes _Text rather than returning it. With no value or no device, only an error is
        /// logged and the text is left unchanged.
        /// </summary>
        public override void GetFormatedText()
        {
            if ( this.Value == null || _Device == null)
            {
                _Log.Error( "BindableSpecialUnitDataItem :: GetFormatedText : Value is Null. ", LogType.FileOnly );
                return;
            }

            if ( this.Value.ToString() == "240" )
            {
                // The special-unit variable name comes from this item's own variable definition. A
                // missing definition or variable leaves the text untouched.
                VariableDefinition controlVariables = this._Device.GetVariableDefinition( this.Name );
                if ( controlVariables == null )
                {
                    return;
                }

                IVariable specialUnitItem = _Device.GetOrCreateVariable( controlVariables.SpecialUnit );
                if ( specialUnitItem == null )
                {
                    return;
                }

                if ( specialUnitItem.Value != null )
                {
                    _Text = specialUnitItem.Value.ToString();
                }
                else
                {
                    ItemCollection itemCollection = new ItemCollection();
                    itemCollection.Add( new Item( controlVariables.SpecialUnit ) );

                    // GetFormatedText returns before this read completes. _Text changes only
                    // inside the callback, and only when the response carries a non-null value for
                    // the special-unit name.
                    _Device.ReadAsync(
                        new OperationContext
                        {
                            Priority = Priorities.High,
                            OperationMode = _Device.OperationMode,
                        },
                        itemCollection,
                        ( ( response ) =>
                        {
                            if ( response != null && response.ResultCollection != null && response.ResultCollection.Contains( controlVariables.SpecialUnit ) == true && response.ResultCollection[controlVariables.SpecialUnit].Value != null )
                            {
                                _Text = response.ResultCollection[controlVariables.SpecialUnit].Value.ToString();
                                _Log.Debug( String.Format( "Read Special unit from device. Special Unit for {0} is : {1}", controlVariables.SpecialUnit, _Text ), LogType.FileOnly );
                            }
                        })
                        );                    
                }
            }
            else
            {
                // Every value other than "240" is formatted by the enumeration base class.
                base.GetFormatedText();
            }
        }
        #endregion
    }
}
