/*
 * Wraps an enumeration data item and keeps its own cache of bindable data items. The device
 * creates these items on demand, and the cache is keyed by name. A lookup returns the cached item
 * when one exists; otherwise it asks the device for a new one and stores it. On explicit disposal
 * the cache is released before the base class cleans up.
 */
using System;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Device;
using SOLRELIO.Localization;
using SOLRELIO.Util;

namespace SOLRELIO.Controls
{
    public class BindablePVDataItem : EnumDataItem
    {

        #region Fields

        private DataItemCollection _BindableItemCollection = null;

        #endregion

        #region Construction

        public BindablePVDataItem(
            VariableDefinition dataItemDefinition,
            IClientDevice device,
            IResourceProvider stringProvider,
            ILogger logger )
            : base( dataItemDefinition, device, stringProvider, logger )
        {
            _BindableItemCollection = new DataItemCollection();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns the cached item for the name, or creates one through the device and caches it,
        /// so each name maps to one item per instance. If Dispose has nulled the cache, it is
        /// rebuilt empty. With no device, null is returned and nothing is cached, so a later call
        /// tries creation again.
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
                    _Log.Error( "BindablePVDataItem :: GetOrCreateBindableDataItem : Device is Null.", LogType.FileOnly );
                    return bindableItem;
                }

                bindableItem = _Device.CreateBindableDataItem( dataItemName ) as DataItem;
                _BindableItemCollection.Add( bindableItem );
            }

            return bindableItem;
        }

        #endregion

        #region Overridden Methods

        /// <summary>
        /// Passes the value straight to the enumeration base class; this class adds no mapping of
        /// its own.
        /// </summary>
        public override void SetValue( object value )
        {
            base.SetValue( value );
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Only explicit disposal releases and clears the cache, and it does so before the base
        /// class disposes its own state.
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
