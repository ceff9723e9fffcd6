/*
 * Passes the device and monitor interval to ConfigChangeManager and names config_change_counter as
 * the only configuration parameter, in a new list on each call.
 */
namespace DTMWPGRev1 {
    using System.Collections.Generic;
    using SOLRELIO.Client;
    using SOLRELIO.Device;
    using SOLRELIO.UI;
    using SOLRELIO.Util;

    public class DTMWPGChangeCounterConfig : ConfigChangeManager {

        public DTMWPGChangeCounterConfig(IClientDevice device, int monitorInterval, ILogger logger)
            : base(device, monitorInterval){
        }

        public override List<string> GetConfigParameters(){
            return new List<string>() { "config_change_counter" };
        }
    }
}
