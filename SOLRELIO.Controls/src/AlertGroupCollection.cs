/*
 * Holds alert groups keyed by group name and creates them on demand. AddAlertToGroup puts an alert
 * into the named group when its CanInclude is true and takes it out otherwise. So calling it again
 * after Initialize has recomputed CanInclude keeps group membership current. Dispose disposes
 * every group and empties the collection.
 */
namespace SOLRELIO.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    using SOLRELIO.Util;

    /// <summary>
    /// AlertGroupCollection
    /// </summary>
    public class AlertGroupCollection : KeyedCollection<string, AlertGroup>, IDisposable
    {
        // Fields ///////////////////////////////////////////////////////
        protected ILogger _Log;

        // Constructors /////////////////////////////////////////////////
        public AlertGroupCollection(ILogger logger)
        {
            // The logger is handed to each AlertGroup that AddAlertToGroup creates.
            this._Log = logger;
        }

        // Methods //////////////////////////////////////////////////////
        protected override string GetKeyForItem(AlertGroup item)
        {
            // The key is GroupName, matching the name AddAlertToGroup looks groups up by.
            return item.GroupName;
        }

        /// <summary>
        /// AddAlertToGroup
        /// </summary>
        /// <param name="groupName">Group Name</param>
        /// <param name="alert">Alert</param>
        public void AddAlertToGroup(string groupName, Alert alert)
        {
            // A null or empty group name does nothing: no group is created and the alert is
            // neither added nor removed.
            if (!string.IsNullOrEmpty(groupName))
            {
                if (!this.Contains(groupName))
                {
                    // The group is created the first time its name is seen, even if the alert ends
                    // up not being included.
                    AlertGroup alertGroup = new AlertGroup(groupName, this._Log);

                    // Add Alert Group to Group For Easy Lookup
                    this.Add(alertGroup);
                }

                // if the definition/alert is include add it to the group
                if (alert.CanInclude)
                {
                    // Contains with an Alert compares items, not names. An alert is only treated
                    // as present when this collection's item equality matches it.
                    if (this[groupName].Alerts.Contains(alert))
                    {
                        int alertIndex = this[groupName].Alerts.IndexOf(alert);
                        // Writes the alert back at its current index, so it keeps its position in
                        // the group.
                        this[groupName].Alerts[alertIndex] = alert;
                    }
                    else
                    {
                        // New alerts are appended, so the group keeps the order in which alerts
                        // were first included.
                        this[groupName].Alerts.Add(alert);
                    }
                }
                // remove if it exists
                else 
                {
                    // Alerts whose CanInclude is false are removed if present. An alert that is
                    // absent is left absent.
                    if (this[groupName].Alerts.Contains(alert))
                    {
                        int alertIndex = this[groupName].Alerts.IndexOf(alert);
                        this[groupName].Alerts.RemoveAt(alertIndex);
                    }
                }
            }
        }
        
        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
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
                    IEnumerator<AlertGroup> iter = this.GetEnumerator();
                    while (iter.MoveNext())
                    {
                        AlertGroup alertGroup = iter.Current;
                        if (alertGroup != null)
                        {
                            // Each group disposes its own alert collection, and through it every
                            // alert.
                            alertGroup.Dispose();
                            alertGroup = null;
                        }
                    }

                    // The inner Items list is cleared directly after the groups are disposed.
                    this.Items.Clear();
                }
            }
        }
    }
}
