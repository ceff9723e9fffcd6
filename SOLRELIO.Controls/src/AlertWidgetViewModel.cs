/*
 * Backs the alert widget with a collection of alert groups created empty in the constructor.
 * Dispose disposes each group and then clears and releases the collection.
 */
namespace SOLRELIO.Controls
{
    using SOLRELIO.Core;
    using SOLRELIO.Util;

    /// <summary>
    /// AlertWidgetViewModel
    /// </summary>
    public class AlertWidgetViewModel : SOLRELIOBase
    {
        // Fields ///////////////////////////////////////////////////////
        private AlertGroupCollection    _GroupCollection;

        // Constructors /////////////////////////////////////////////////
        public AlertWidgetViewModel(ILogger logger) : base(logger) 
        {
            // _Log is assigned here again, and the group collection below is built with the same
            // logger.
            this._Log               = logger;
            // Starts empty. Alerts reach it through AddAlertToGroup.
            this._GroupCollection   = new AlertGroupCollection(this._Log);
        }  
       
        // Properties ///////////////////////////////////////////////////
        public AlertGroupCollection GroupCollection                     { get { return this._GroupCollection; }           set { this._GroupCollection = value;     this.OnPropertyChanged("GroupCollection");} }

        // Methods //////////////////////////////////////////////////////
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this._GroupCollection != null)
                {
                     // Each group is disposed first, which disposes its alerts in turn.
                     foreach (AlertGroup alertGroup in this._GroupCollection)
                     {
                         if (alertGroup != null && alertGroup != null)
                         {
                            alertGroup.Dispose();
                         }
                     }
                     // Cleared after all groups are disposed, so the collection is never modified
                     // while it is being enumerated.
                     this._GroupCollection.Clear();
                     // GroupCollection reads null afterwards. Nothing raises a property change for
                     // this.
                     this._GroupCollection = null;
                }
            }
            // The base class cleanup runs last.
            base.Dispose(disposing);
        }
    }
}
