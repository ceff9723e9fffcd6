/*
 * Builds the links of one alert from the AlertLinkDefinition children of its definition, keyed by
 * each link's Name. Children of any other type, and null children, are skipped. Alert creates this
 * collection only when its definition has children. Dispose drops the definition and clears the
 * links.
 */
namespace SOLRELIO.Controls
{
    using System;
    using System.Collections.ObjectModel;

    using SOLRELIO.Configuration;
    using SOLRELIO.Device;
    using SOLRELIO.Util;

    /// <summary>
    /// AlertLinkCollection
    /// </summary>
    public class AlertLinkCollection : KeyedCollection<string, AlertLink>, IDisposable
    {
        // Fields ///////////////////////////////////////////////////////
        private AlertDefinition _AlertDefinition;
        /// <summary>
        /// The logger is passed on to every AlertLink this collection creates.
        /// </summary>
        protected ILogger _Log;

        // Constructors /////////////////////////////////////////////////
        /// <summary>
        /// Initializes a New Instance of the AlertLinkCollection based on the alertDefinition
        /// </summary>
        /// <param name="alertDefinition">Definition of an Alert</param>
        public AlertLinkCollection(AlertDefinition alertDefinition, IClientDevice device, ILogger logger)
        {
            this._Log = logger;
            // A null definition leaves the collection empty.
            if (alertDefinition != null)
            {
                this._AlertDefinition = alertDefinition;
            }

            if (this._AlertDefinition != null)
            {
                // load children
                foreach (IConfigurationElement child in this._AlertDefinition.Children)
                {
                    if (child != null)
                    {
                        // The cast yields null for children of other types, and those children are
                        // ignored.
                        AlertLinkDefinition alertLinkDefinition = child as AlertLinkDefinition;

                        if (alertLinkDefinition != null)
                        {
                            // Each link shares the device passed in, which it uses for resource
                            // lookups.
                            AlertLink alertLink = new AlertLink(alertLinkDefinition, device, this._Log);
                            // Adding a second child with an existing Name throws
                            // ArgumentException, because the collection is keyed by Name.
                            this.Add(alertLink);
                        }
                    }
                }
            }
        }

        // Methods //////////////////////////////////////////////////////
        /// <summary>
        /// Gets the Key for AlertLink
        /// </summary>
        /// <param name="item">AlertLink</param>
        /// <returns>Name</returns>
        protected override string GetKeyForItem(AlertLink item)
        {
            // The link's Name is the lookup key. Duplicate names are not allowed.
            return item.Name;
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // There is no finalizer path, so suppressing finalization only marks the object as
            // cleaned up.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposable">is Disposable</param>
        private void Dispose(bool disposable)
        {
            if (disposable)
            {
                // Alert Definition
                if (this._AlertDefinition != null)
                {
                    this._AlertDefinition = null;
                }

                // AlertLinks
                if (this.Items != null)
                {
                    // Removes the links from the collection. The AlertLink objects themselves are
                    // not disposed here.
                    this.Items.Clear();
                }
            }
        }
    }
}
