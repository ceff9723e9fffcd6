/*
 * Groups alerts under one name and works out which of them to show from a collection of item value
 * results. UpdateAlerts sets each alert's Visible using its IncludeIf expression, or else the
 * boolean value of the result named after the alert. It activates or deactivates an alert's
 * content widget only when the alert changes between shown and hidden. The group itself is shown
 * when at least one alert is visible.
 */
namespace SOLRELIO.Controls
{
    using System.Linq;
    using System.Windows;

    using SOLRELIO.Core;
    using SOLRELIO.Data;
    using SOLRELIO.Util;

    /// <summary>
    /// AlertGroup
    /// </summary>
    public class AlertGroup : SOLRELIOBase
    {
        // Fields ///////////////////////////////////////////////////////
        private string          _GroupName          = string.Empty;
        private string          _DisplayText        = string.Empty;
        private string          _ImageSource        = string.Empty;

        private bool            _AcknowledgedAll;
        private Visibility      _Visible            = Visibility.Collapsed;
        private bool            _EnableAcknowledgedAll;
        /// <summary>
        /// Created empty in the constructor and filled by AlertGroupCollection.AddAlertToGroup.
        /// </summary>
        private AlertCollection _Alerts;

        // Constructors /////////////////////////////////////////////////
        public AlertGroup(string groupName, ILogger logger) : base(logger)
        {
            this._Alerts                = new AlertCollection();
            this._GroupName             = groupName;
        }  

        // Properties ///////////////////////////////////////////////////

        // --GroupName
        public string GroupName                                     { get { return this._GroupName; }                           set { this._GroupName = value;          this.OnPropertyChanged("GroupName");            } }

        // --DisplayText
        public string DisplayText                                   { get { return this._DisplayText; }                         set { this._DisplayText = value;        this.OnPropertyChanged("DisplayText");          } }

        // --Image
        public string ImageSource                                   { get { return this._ImageSource; }                         set { this._ImageSource = value;        this.OnPropertyChanged("ImageSource");          } }

        // --Alerts 
        public AlertCollection Alerts                               { get { return this._Alerts; }                              set { this._Alerts = value;             this.OnPropertyChanged("Alerts");               } }

        // --AcknowledgedAll 
        public bool AcknowledgedAll                                 { get { return this._AcknowledgedAll; }                     set { this._AcknowledgedAll = value;    this.OnPropertyChanged("AcknowledgedAll");      } }

        // --Visible
        public Visibility Visible                                   { get { return this._Visible; }                             set { this._Visible = value;            this.OnPropertyChanged("Visible");              } }

        public bool EnableAcknowledgedAll                           { get { return this._EnableAcknowledgedAll; }               set { this._EnableAcknowledgedAll = value;    this.OnPropertyChanged("EnableAcknowledgedAll");      } }

        // Methods //////////////////////////////////////////////////////
        /// <summary>
        /// Updates Alert
        /// </summary>
        /// <param name="resultCollection"></param>
        public void UpdateAlerts(ItemValueResultCollection resultCollection)
        {
            // Records whether the alert was visible before this update, so widgets are only
            // switched when that changes.
            bool preIncludedState;

            // Only the alerts' Visible values change inside the loop, so enumerating the
            // collection here is not disturbed.
            foreach (Alert alert in this._Alerts)
            {
                if (alert == null) 
                {
                    this._Log.Error("AlertGroup :: UpdateAlerts : Failed to get Alert from Alert Collection. Alert is Null", LogType.FileOnly); 
                    continue; 
                }

                // precalculate for widget ativation/deactivation
                preIncludedState = (alert.Visible != Visibility.Visible) ? false : true;

                if (resultCollection != null && resultCollection.Contains(alert.Name))
                {
                    // The entry is cast to ItemValueResult. An entry of another type becomes null
                    // and hides the alert unless IncludeIf applies.
                    ItemValueResult itemValueResult = resultCollection[alert.Name] as ItemValueResult;
                    bool alertVisible = false;

                    // new feature added to alert group, no ItemValueResult items.  Use IncludeIf to determine visibility
                    if (!string.IsNullOrEmpty(alert.Definition.IncludeIf))
                    {
                        // When IncludeIf is set, it decides on its own, evaluated against the
                        // whole result collection. The alert's own entry value is not used.
                        AlertExpression expressionEngine = new AlertExpression(this._Log);
                        if (expressionEngine.Evaluate(alert.Definition.IncludeIf, resultCollection))
                        {
                            alertVisible = true;
                        }
                        alert.Visible = alertVisible ? Visibility.Visible : Visibility.Collapsed;
                    }
                    else if (itemValueResult == null || itemValueResult.Value == null)
                    {
                        // A missing or null value hides the alert.
                        alert.Visible = Visibility.Collapsed;
                    }
                    else
                    {
                        // bool.TryParse accepts only "True" or "False" in any letter case. For
                        // example, "true" shows the alert, while "1" fails to parse.
                        if (!bool.TryParse(itemValueResult.Value.ToString(), out alertVisible))
                        {
                            this._Log.Error(string.Format("AlertGroup:: UpdateAlerts :Failed to get converted value. Value {0} is not able to convert to bool type", itemValueResult.Value), LogType.FileOnly);
                            // A parse failure ends the whole update. Later alerts keep their old
                            // Visible, no widgets are switched for them, and the group's Visible
                            // is not recalculated.
                            return;
                        }

                        alert.Visible = alertVisible ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
                else
                {
                    // Alerts with no result are hidden, even if they have an IncludeIf expression.
                    alert.Visible = Visibility.Collapsed;
                }

                // activate/deactivate alertcontent widgets
                if (alert.AlertContent != null)
                {
                    // Only transitions trigger widget calls. Hidden to visible activates, visible
                    // to hidden deactivates, and no change does nothing.
                    if (alert.Visible == Visibility.Visible)
                    {
                        if (!preIncludedState)
                        {
                            alert.AlertContent.ActivateWidget();
                        }
                    }
                    else 
                    {
                        if (preIncludedState)
                        {
                            // Deactivation runs only for an alert that was visible before this
                            // update and is now hidden.
                            alert.AlertContent.DeactivateWidget();
                        }
                    }
                }
            }

            //Group Visiblity
            Visible = this._Alerts.Where(A => A.Visible == Visibility.Visible).FirstOrDefault() != null ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Disposes
        /// </summary>
        /// <param name="disposable">is Disposable</param>
        protected override void Dispose(bool disposable)
        {
            if (disposable && this.Alerts != null)
            {
                this.Alerts.Dispose();
                this.Alerts = null;
            }
            base.Dispose(disposable);
        }
    }
}
