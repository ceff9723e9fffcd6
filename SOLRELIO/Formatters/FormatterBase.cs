using SOLRELIO.Common;
using SOLRELIO.Device;
using SOLRELIO.Util;

namespace SOLRELIO.Formatters
{
    /// <summary>
    /// Base of the formatters a package names for its variables. The device creates one by type name
    /// with (IDeviceBase, FormatterDefinition, ILogger) and initializes it; a formatter whose format
    /// follows device settings reads them in InitializeFormatter and reports with OnFormatterInitialized.
    /// </summary>
    public abstract class FormatterBase : IFormatter
    {
        protected IDeviceBase _Device;
        protected FormatterDefinition _Definition;
        protected ILogger _Log;
        protected bool _IsInitialized;

        /// <summary>Creates the formatter of a definition for a device.</summary>
        protected FormatterBase(IDeviceBase device, FormatterDefinition definition, ILogger logger)
        {
            _Device = device;
            _Definition = definition;
            _Log = logger;
        }

        /// <summary>Takes the device settings the format depends on.</summary>
        public abstract void InitializeFormatter();

        /// <summary>The display text of the value.</summary>
        public abstract string Format(object value, string formatString);

        /// <summary>Records that the formatter has taken its settings.</summary>
        protected void OnFormatterInitialized()
        {
            _Log.Debug(string.Format("{0}: formatter initialized", GetType().Name));
        }
    }
}
