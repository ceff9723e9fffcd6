/*
 * Final page of an aborted sensor-temperature simulation: on Next it clears the wizard's page list
 * and queues only DisableSensorTemperatureSimulation, so leaving this page goes through the write
 * that switches simulation off.
 */
namespace DTMWPGBL
{
    using SOLRELIO.Controls;
    using SOLRELIO.UI;
    using SOLRELIO.Util;

    public class AbortSensorTemperatureSimulation : MethodPage
    {
        public AbortSensorTemperatureSimulation(ILogger logger)
            : base(logger)
        {
        }

        public override void Enter()
        {
            this.Wizard.SetActionButtonState(MethodPageButtonState.Enabled);
            this.Wizard.SetActionButtonState(MethodPageButtonState.Disabled);
        }

        public override void OnNext(LoadNextCallback callback)
        {
            this.Wizard.RemoveAllPages();
            this.Wizard.AddMethodPage("DisableSensorTemperatureSimulation");
            callback.Invoke();
        }
    }
}
