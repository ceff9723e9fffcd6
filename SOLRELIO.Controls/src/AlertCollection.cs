/*
 * Holds the alerts of one group, keyed by each alert's Name so they can be looked up by name.
 * Dispose disposes every alert it holds and then empties the collection.
 */
namespace SOLRELIO.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    /// <summary>
    /// AlertCollection
    /// </summary>
    public class AlertCollection : KeyedCollection<string, Alert>, IDisposable
    {
        protected override string GetKeyForItem(Alert item)
        {
            // The key is the alert's Name, so two alerts with the same Name can't coexist and Add
            // throws for the second one.
            return item.Name;
        }
        
        public List<Alert> Alerts
        {
            get
            {
                // Returns a new List snapshot on every read. Changing that list does not change
                // the collection.
                return this.ToList();
            }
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
                if (this.Items != null)
                {
                    IEnumerator<Alert> iter = this.GetEnumerator();
                    while (iter.MoveNext())
                    {
                        Alert alert = iter.Current;
                        if (alert != null)
                        {
                            // Each alert is disposed before the backing list is cleared, so
                            // nothing is left referencing disposed alerts.
                            alert.Dispose();
                            alert = null;
                        }
                    }

                    // The inner Items list is cleared directly after the alerts are disposed.
                    this.Items.Clear();
                }
            }
        }
    }
}
