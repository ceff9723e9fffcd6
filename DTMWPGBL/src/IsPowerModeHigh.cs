using System;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Delegates;
using SOLRELIO.Device;
using SOLRELIO.Feature;
using SOLRELIO.Util;

namespace DTMWPGBL
{
    /// <summary>
    /// implements the class for checks for power mode visibility
    /// </summary>
    /// <seealso cref="SOLRELIO.Feature.FeatureBase" />
    [System.Runtime.InteropServices.ComVisible(false)]
    public class IsPowerModeHigh : FeatureBase
    {
        #region Fields

        private bool _IsPowerModeEnabled;

        #endregion Fields

        /// <summary>
        /// Initializes a new instance of the <see cref="IsPowerModeHigh"/> class.
        /// </summary>
        /// <param name="name">Name of the device</param>
        /// <param name="value">value of the device</param>
        /// <param name="device">IDevice object</param>
        /// <param name="logger">ILogger object</param>
        public IsPowerModeHigh(string name, string value, IDeviceBase device, ILogger logger)
            : base(name, device, logger)
        {
        }

        /// <summary>
        /// Read the PV from device
        /// </summary>
        public override void Read()
        {
            if (_Device is null) return;
            ItemCollection items = new ItemCollection();
            items.Add(new Item("power_mode"));
            // The power mode is read at high priority, like the mode lookup in the device status
            // image.
            _Device.ReadAsync(new OperationContext { Priority = Priorities.High}, items, readResponse =>
            {
                if ((readResponse != null) && (readResponse.ResultCollection != null))
                {
                    if (readResponse.ResultCollection["power_mode"].Value != null)
                    {
                        // Convert.ToBoolean treats any nonzero number as true, so every mode other
                        // than 0 enables the feature; a string other than true or false throws.
                        _IsPowerModeEnabled = Convert.ToBoolean(readResponse.ResultCollection["power_mode"].Value);
                    }
                }

                _IsInitialized = true;
                OnFeatureInitialized(_Name);
                if (_Device is IClientDevice)
                {
                    InitializeFeatureVariables();
                }
            });
        }

        /// <summary>
        /// Initializes the feature variables.
        /// </summary>
        private void InitializeFeatureVariables()
        {
            var hartDev = (_Device as IClientDevice).GetOrCreateVariable("power_mode");
            if (hartDev != null)
            {
                if (hartDev.Value != null)
                    _IsPowerModeEnabled = Convert.ToBoolean(hartDev.Value);
                // Change events keep the flag in step with the device after the first read, under
                // the same nonzero-means-true rule.
                hartDev.ValueChanged += Hart_lock_ValueChanged;
            }
        }

        /// <summary>
        /// Changes Hart_lock_ValueChanged.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="ValueChangedEventArgs"/> instance containing the event data.</param>
        private void Hart_lock_ValueChanged(object sender, ValueChangedEventArgs args)
        {
            if ((args != null) && (args.Value != null))
            {
                _IsPowerModeEnabled = Convert.ToBoolean(args.Value);
            }
            }

        /// <summary>
        ///     Enables the specified feature.
        /// </summary>
        /// <param name="name">Name of the feature.</param>
        /// <returns>
        ///     Returns bool value indicating whether a feature is to be enabled (true) or not (false)
        /// </returns>
        public override bool IsFeatureEnabled(string name)
        {
            // The flag stays false until a value is read, so the high power feature starts hidden.
            return _IsPowerModeEnabled;
        }
    }
}
