namespace DTMWPGBL
{   
    using SOLRELIO.Controls;
    using SOLRELIO.UI;
    using SOLRELIO.Util;

    /// <summary>
    /// This method page allows the user to view the simulate mode warning that will be shown when
    /// the simulation mode is put in fixed mode  
    /// </summary>
    public class SensorTemperatureSimulationWarning : MethodPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SensorTemperatureSimulationWarning" /> class.
        /// </summary>
        /// <param name="Logger">ILogger instance to be used for logging internal events.</param>
        public SensorTemperatureSimulationWarning(ILogger Logger)
            : base(Logger)
        {           
        }

        /// <summary>
        /// This is called when the method page is displayed.
        /// It stores the fixed simulation mode, adds the abort method and enables the widget.
        /// </summary>
        public override void Enter()
        {
            // The value 1 under manualFixed records the fixed simulation mode for the later pages.
            Controller.SetObject("manualFixed", 1);
            // The abort method is registered only while this warning is shown, so cancelling here
            // runs OperationCancelled.
            Wizard.AddAbortMethod("OperationCancelled", true);          
            Wizard.IsWidgetEnabled = true;                   
        }
     
        /// <summary>
        /// Called when Next button is clicked
        /// </summary>
        /// <param name="callback">Invoked to continue operation when we are complete</param>
        public override void OnNext(LoadNextCallback callback)
        {
            // The abort method is removed before moving on because the value page registers its
            // own AbortSensorTemperatureSimulation.
            Wizard.RemoveAbortMethod("OperationCancelled");            
            Wizard.AddMethodPage("SensorTemperatureValuePage");
            callback.Invoke();            
        }
    }
}
