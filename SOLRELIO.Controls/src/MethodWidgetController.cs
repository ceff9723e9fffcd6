using SOLRELIO.Core;
using SOLRELIO.Device;
using SOLRELIO.Util;
using System.Linq;
using SOLRELIO.UI;
using SOLRELIO.Common;
using SOLRELIO.Data;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Widget controller whose controls are looked up by name and whose requests are cancelled when
    /// its container's visibility changes.
    /// </summary>
    public class MethodWidgetController:WidgetController
    {
        public MethodWidgetController( IClientDevice device, ILogger logger ):base( device, logger)
        {
        }

        #region IWidgetController Methods
        /// <summary>
        /// Gets a control which was requested in the constructor.
        /// </summary>
        /// <remarks>
        /// This method is called from the DORTEVIK controls during construction in order to get
        /// access to child controls.
        /// </remarks>
        /// <param name="name">The name of the requested control.</param>
        /// <returns>The requested control, if found, otherwise null.</returns>
        public override IControl GetControl( string name )
        {
            // Several controls can be registered under one name; the most recently added one is
            // returned.
            if ( _ControlDictionary != null && _ControlDictionary.ContainsKey( name ) == true && _ControlDictionary[name].Count > 0 )
            {
                return _ControlDictionary[name].Last();
            }

            return null;
        }

        /// <summary>
        /// Allows the container to cancel any outstanding device requests on visibility changed.
        /// </summary>
        public override void CancelRequests()
        {
            // Unsubscribes before cancelling, so a response that arrives late does not update
            // controls.
            this.UnSubscribe();

            if ( _Device != null )
            {
                _Device.CancelRequests( _SessionID, false );
            }
        }
        #endregion
    }
}
