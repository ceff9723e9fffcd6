/*
 * First page of supply-voltage simulation. Enter marks the run as manually fixed by storing 1
 * under supplyManualFixed and registers OperationCancelled as an abort method. OnNext unregisters
 * it and queues SupplyVoltageValuePage.
 */
namespace DTMWPGBL
{
    using SOLRELIO.Controls;
    using SOLRELIO.UI;
    using SOLRELIO.Util;
    using SOLRELIO.Client;
    using SOLRELIO.Common;
    using SOLRELIO.Data;
    using SOLRELIO.Delegates;

    public class SupplyVoltageSimulationWarning : MethodPage
    {
        public SupplyVoltageSimulationWarning(ILogger Logger)
        : base(Logger)
        {
        }

        #region Methods

        /// <summary>
        /// DPI calls Enter() when it displays this page
        /// </summary>
        public override void Enter()
        {
            this.Controller.SetObject("supplyManualFixed", 1);
            this.Wizard.AddAbortMethod("OperationCancelled",true);
            this.Wizard.IsWidgetEnabled = true;
            
        }

        public override void OnNext(LoadNextCallback callback)
        {
            // OperationCancelled is registered in Enter and removed here, so it is not left
            // registered once Next leaves this page.
            this.Wizard.RemoveAbortMethod("OperationCancelled");
            this.Wizard.AddMethodPage("SupplyVoltageValuePage");
            callback.Invoke();
        }

        #endregion
    }
}
