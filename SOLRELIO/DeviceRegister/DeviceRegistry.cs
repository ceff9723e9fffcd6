/*
 * Reads the package's device list through the Configuration base and looks up device definitions
 * by name. Load passes the file's stream to the base Load and logs when that returns false.
 */
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Util;

namespace SOLRELIO.DeviceRegister
{
    /// <summary>The devices a package supports, read from its DeviceRegistry.xml.</summary>
    public class DeviceRegistry : Configuration.Configuration
    {
        public const string RegistryFile = "DeviceRegistry.xml";

        private readonly IDPIPackage _Package;
        private readonly ILogger _Log;

        public DeviceRegistry(IDPIPackage package, ILogger log)
        {
            _Package = package;
            _Log = log;
        }

        public bool Load()
        {
            bool loaded = Load(_Package.GetFileStream(RegistryFile));
            if (!loaded)
                _Log.Error("DeviceRegistry::Load: " + RegistryFile + " could not be read");
            return loaded;
        }

        /// <summary>The device definition of that name, or null.</summary>
        public DeviceDefinition GetDeviceDefinition(string name)
        {
            // The match uses string ==, which is exact and case-sensitive; with duplicate names
            // the first one found is returned.
            return FindAll<DeviceDefinition>().FirstOrDefault(definition => definition.Name == name);
        }
    }
}
