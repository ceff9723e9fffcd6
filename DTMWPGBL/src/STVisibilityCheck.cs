using System;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Delegates;
using SOLRELIO.Device;
using SOLRELIO.Feature;
using SOLRELIO.Util;

namespace DTMWPGBL
{
    /// <summary>
    /// implements the class for checks for primary scale visibility
    /// </summary>
    /// <seealso cref="SOLRELIO.Feature.FeatureBase" />
    [System.Runtime.InteropServices.ComVisible(false)]
    public class IsPrimaryScaleVisible : FeatureBase
    {
        #region Fields

        private string _value;
        private bool _IsPrimaryScaleVisible;

        #endregion Fields

        /// <summary>
        /// Initializes a new instance of the <see cref="IsPrimaryScaleVisible"/> class.
        /// </summary>
        /// <param name="name">Name of the device</param>
        /// <param name="value">value of the device</param>
        /// <param name="device">IDevice object</param>
        /// <param name="logger">ILogger object</param>
        public IsPrimaryScaleVisible(string name, string value, IDeviceBase device, ILogger logger)
            : base(name, device, logger)
        {
        }

        /// <summary>
        /// Read the PV from device
        /// </summary>
        public override void Read()
        {
            // Without a device the feature never becomes initialized and no initialization event
            // is raised.
            if (_Device is null) return;
            ItemCollection items = new ItemCollection();
            items.Add(new Item("dial_primary_scale_variable"));
            // The first value comes from one async read; the initialized flag and event are set in
            // the callback even when the read returned nothing.
            _Device.ReadAsync(new OperationContext(), items, readResponse =>
            {
                if ((readResponse != null) && (readResponse.ResultCollection != null))
                {
                    // The indexer assumes the response holds the requested name; a null value
                    // keeps the earlier text.
                    if (readResponse.ResultCollection["dial_primary_scale_variable"].Value != null)
                    {
                        _value = readResponse.ResultCollection["dial_primary_scale_variable"].Value.ToString();
                    }
                }

                _IsInitialized = true;
                OnFeatureInitialized(_Name);
                // Only client devices expose live variables, so the value keeps updating from
                // change events there and stays at the one-time read elsewhere.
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
            var deviceVariable = (_Device as IClientDevice).GetOrCreateVariable("dial_primary_scale_variable");
            if (deviceVariable != null)
            {
                if (deviceVariable.Value != null)
                    _value = deviceVariable.Value.ToString();
                // The handler is attached on every completed Read, so repeated reads attach it
                // more than once; extra copies only store the same text again.
                deviceVariable.ValueChanged += primary_variable_changed;
            }
        }

        /// <summary>
        /// Changes primary_variable_changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="ValueChangedEventArgs"/> instance containing the event data.</param>
        private void primary_variable_changed(object sender, ValueChangedEventArgs args)
        {
                if ((args != null) && (args.Value != null))
                {
                    _value = args.Value.ToString();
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
            // The scale is hidden only when the selected variable reads exactly "250"; any other
            // value, and an unread null, shows it.
            _IsPrimaryScaleVisible =
            Convert.ToString(_value) == "250" ? false : true;
            {
                return _IsPrimaryScaleVisible;
            }
        }
    }

    /// <summary>
    /// implements the class for checks for secondary scale visibility
    /// </summary>
    /// <seealso cref="SOLRELIO.Feature.FeatureBase" />
    [System.Runtime.InteropServices.ComVisible(false)]
    public class IsSecondaryScaleVisible : FeatureBase
    {
        #region Fields

        private string _value;
        private bool _IsSecondaryScaleVisible;

        #endregion Fields

        /// <summary>
        /// Initializes a new instance of the <see cref="IsSecondaryScaleVisible"/> class.
        /// </summary>
        /// <param name="name">Name of the device</param>
        /// <param name="value">value of the device</param>
        /// <param name="device">IDevice object</param>
        /// <param name="logger">ILogger object</param>
        public IsSecondaryScaleVisible(string name, string value, IDeviceBase device, ILogger logger)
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
            items.Add(new Item("dial_secondary_scale_variable"));
            _Device.ReadAsync(new OperationContext(), items, readResponse =>
            {
                if ((readResponse != null) && (readResponse.ResultCollection != null))
                {
                    if (readResponse.ResultCollection["dial_secondary_scale_variable"].Value != null)
                    {
                        _value = readResponse.ResultCollection["dial_secondary_scale_variable"].Value.ToString();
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
            var deviceVariable = (_Device as IClientDevice).GetOrCreateVariable("dial_secondary_scale_variable");
            if (deviceVariable != null)
            {
                if (deviceVariable.Value != null)
                    _value = deviceVariable.Value.ToString();
                deviceVariable.ValueChanged += secondary_variable_changed;
            }
        }

        /// <summary>
        /// Changes secondary_variable_changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="ValueChangedEventArgs"/> instance containing the event data.</param>
        private void secondary_variable_changed(object sender, ValueChangedEventArgs args)
        {
                if ((args != null) && (args.Value != null))
                {
                    _value = args.Value.ToString();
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
            // Same rule as the primary scale: exactly "250" hides this scale, and null or any
            // other text shows it.
            _IsSecondaryScaleVisible =
            Convert.ToString(_value) == "250" ? false : true;
            {
                return _IsSecondaryScaleVisible;
            }
        }
    }
    /// <summary>
    /// implements the class for checks for tertiary scale visibility
    /// </summary>
    /// <seealso cref="SOLRELIO.Feature.FeatureBase" />
    [System.Runtime.InteropServices.ComVisible(false)]
    public class IsTertiaryScaleVisible : FeatureBase
    {
        #region Fields

        private string _value;
        private bool _IsTertiaryScaleVisible;

        #endregion Fields

        /// <summary>
        /// Initializes a new instance of the <see cref="IsTertiaryScaleVisible"/> class.
        /// </summary>
        /// <param name="name">Name of the device</param>
        /// <param name="value">value of the device</param>
        /// <param name="device">IDevice object</param>
        /// <param name="logger">ILogger object</param>
        public IsTertiaryScaleVisible(string name, string value, IDeviceBase device, ILogger logger)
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
            items.Add(new Item("dial_tertiary_scale_variable"));
            _Device.ReadAsync(new OperationContext(), items, readResponse =>
            {
                if ((readResponse != null) && (readResponse.ResultCollection != null))
                {
                    if (readResponse.ResultCollection["dial_tertiary_scale_variable"].Value != null)
                    {
                        _value = readResponse.ResultCollection["dial_tertiary_scale_variable"].Value.ToString();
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
            var deviceVariable = (_Device as IClientDevice).GetOrCreateVariable("dial_tertiary_scale_variable");
            if (deviceVariable != null)
            {
                if (deviceVariable.Value != null)
                    _value = deviceVariable.Value.ToString();
                deviceVariable.ValueChanged += tertiary_variable_changed;
            }
        }

        /// <summary>
        /// Changes tertiary_variable_changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="ValueChangedEventArgs"/> instance containing the event data.</param>
        private void tertiary_variable_changed(object sender, ValueChangedEventArgs args)
        {
                if ((args != null) && (args.Value != null))
                {
                    _value = args.Value.ToString();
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
            // Same rule again: exactly "250" hides the tertiary scale; until a value arrives the
            // scale is shown.
            _IsTertiaryScaleVisible =
            Convert.ToString(_value) == "250" ? false : true;
            {
                return _IsTertiaryScaleVisible;
            }
        }
    }
}
