/*
 * Shows a warning dialog when the user sets the dial update rate to the value 2, after the base
 * class has handled the change.
 */
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Device;
using SOLRELIO.DeviceUI.Mediators;
using SOLRELIO.UI;
using SOLRELIO.Util;
using System.Linq;
using System.Text;

namespace DTMWPGBL
{
    class PostEditActionDialUpdateRate : WidgetMediatorBase, IWidgetMediator
    {
        IWidgetController Controller;

        public PostEditActionDialUpdateRate(string name, IWidgetController dataConfiguration, ILogger logger)
            : base(name, dataConfiguration, logger)
        {
            this.Controller = dataConfiguration;

        }

        /// <summary>
        /// The match is on the string form of UserValue, so only a value whose ToString gives
        /// exactly "2" triggers the dialog. Its text comes from the device's resource provider
        /// under high_dial_power_warning_text.
        /// </summary>
        public override void UserValueChanged(object sender, DataItemEventArgs eventArgs)
        {
            base.UserValueChanged(sender, eventArgs);
            if (eventArgs.Item.Name == null && eventArgs.Item.Value == null && eventArgs == null)
            {
                _Log.Info("PostEditActionDialUpdateRate : UserValueChanged : eventArgs is null", LogType.Error);
                return;
            }

            if (eventArgs.Item.Name == "dial_update_rate" && eventArgs.Item.UserValue.ToString() == "2")
            {
                // The base-class _Device must also be set, even though the dialog goes through
                // Controller.Device.
                if (Controller == null || Controller.Device == null || _Device == null)
                {
                    _Log.Error("PostEditActionDialUpdateRate :: UserValueChanged : Controller or Controller.Device or _Device is NULL", LogType.Error);
                    return;
                }
                Controller.Device.ShowUserDialog(Controller.Device.ResourceProvider.GetString("high_dial_power_warning_text"), "res_headerDevice", MessageButtons.OK, MessageType.Warning, MessageDefault.First, false);
            }
        }
    }
}
