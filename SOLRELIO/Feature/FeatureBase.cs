using SOLRELIO.Delegates;
using SOLRELIO.Device;
using SOLRELIO.Util;

namespace SOLRELIO.Feature
{
    /// <summary>
    /// Base of the features a package names in its UI configuration. A feature reads its state from
    /// the device in Read and, once it has, sets _IsInitialized and calls OnFeatureInitialized.
    /// </summary>
    public abstract class FeatureBase : IFeature
    {
        protected IDeviceBase _Device;
        protected ILogger _Log;
        protected string _Name;
        protected bool _IsInitialized;

        /// <summary>Creates the feature of that name for a device.</summary>
        protected FeatureBase(string name, IDeviceBase device, ILogger logger)
        {
            _Name = name;
            _Device = device;
            _Log = logger;
        }

        public string Name { get { return _Name; } }

        /// <summary>True once the state has been read and until it is expired.</summary>
        public bool IsInitialized { get { return _IsInitialized; } }

        /// <summary>Raised when the feature has read its state.</summary>
        public event FeatureReadDelegate OnFeatureRead;

        /// <summary>Reads the state from the device.</summary>
        public abstract void Read();

        /// <summary>Whether the feature holds for the state last read.</summary>
        public abstract bool IsFeatureEnabled(string name);

        /// <summary>Marks the state as stale, so that it is read again.</summary>
        public virtual void Expire()
        {
            _IsInitialized = false;
        }

        /// <summary>Tells the listeners that the feature of that name has read its state.</summary>
        protected void OnFeatureInitialized(string name)
        {
            FeatureReadDelegate handler = OnFeatureRead;
            if (handler != null)
                handler(this, new FeatureChangedEventArgs(name));
        }
    }
}
