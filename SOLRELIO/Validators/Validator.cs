using SOLRELIO.Common;
using SOLRELIO.Device;
using SOLRELIO.Util;

namespace SOLRELIO.Validators
{
    /// <summary>
    /// Base of the validators a package names under its variables. The device creates one per class
    /// with (IClientDevice, ILogger) and initializes it once; a control sets the definition it checks
    /// against before each isValid.
    /// </summary>
    public abstract class Validator : IValidator
    {
        protected IClientDevice _Device;
        protected ILogger _Log;
        protected bool _IsInitialized;

        /// <summary>Creates the validator for a device.</summary>
        protected Validator(IClientDevice device, ILogger logger)
        {
            _Device = device;
            _Log = logger;
        }

        /// <summary>The definition (format, limits) the next values are checked against.</summary>
        public abstract ValidatorDefinition Definition { set; }

        /// <summary>Takes the device settings the check depends on.</summary>
        public abstract void InitializeValidator();

        /// <summary>True when the value passes the check.</summary>
        public abstract bool isValid(object value);

        /// <summary>Records whether the validator could take its settings.</summary>
        protected void OnValidatorInitialized(bool initialized)
        {
            _IsInitialized = initialized;
            _Log.Debug(string.Format("{0}: validator initialized: {1}", GetType().Name, initialized));
        }
    }
}
