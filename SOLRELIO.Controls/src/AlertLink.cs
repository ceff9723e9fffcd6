/*
 * Holds one link shown with an alert, copied from an AlertLinkDefinition. Name and WidgetLink
 * return the stored strings. Label and Description are resolved through the device resource
 * provider on each read. Dispose drops the device reference.
 */
namespace SOLRELIO.Controls
{
    using SOLRELIO.Device;
    using SOLRELIO.Core;
    using SOLRELIO.Util;
    
    /// <summary>
    /// AlertLink
    /// </summary>
    public class AlertLink : SOLRELIOBase
    {
        // Fields ///////////////////////////////////////////////////////
        private IClientDevice       _Device;
       
       
        /// <summary>
        /// With a null definition, all four strings stay empty.
        /// </summary>
        private string              _Name               = string.Empty;
        private string              _WidgetLink         = string.Empty;

        /// <summary>
        /// Stores the resource key, not the display text. The Label property resolves it on each
        /// read.
        /// </summary>
        private string              _Label              = string.Empty;
        /// <summary>
        /// Stores the resource key that the Description property resolves on each read.
        /// </summary>
        private string              _Description        = string.Empty;
       
        // Constructors /////////////////////////////////////////////////
        public AlertLink(AlertLinkDefinition alertLinkDefinition, IClientDevice device, ILogger log) : base(log)
        {
            // The device is kept for resolving Label and Description later.
            this._Device = device;
            if (alertLinkDefinition != null)
            {
                this._Name                = alertLinkDefinition.Name;
                // Stored as given. The name of the widget this link targets is not resolved or
                // checked here.
                this._WidgetLink          = alertLinkDefinition.WidgetLink;
                this._Label               = alertLinkDefinition.Label;
                this._Description         = alertLinkDefinition.Description;
            }
        }

        // Properties ///////////////////////////////////////////////////

        // --Name
        public string Name                                              { get { return this._Name; }        }

        // --Label
        public string Label                                             { get { return this._Device.ResourceProvider.GetString(this._Label); }        }

        // --Widget
        public string WidgetLink                                        { get { return this._WidgetLink; }   }

        // --Description
        public string Description                                       { get { return this._Device.ResourceProvider.GetString(this._Description); } }

        // Methods //////////////////////////////////////////////////////

        /// <summary>
        /// Disposes
        /// </summary>
        /// <param name="disposable">is Disposable</param>
        protected override void Dispose(bool disposable)
        {
            if (disposable)
            {
                // Device
                if (this._Device != null)
                {
                    // Label and Description use the device, so they must not be read after
                    // disposal.
                    this._Device = null;
                }
            }
            // The base class cleanup runs after the device reference is dropped.
            base.Dispose(disposable);
        }
    }

}
