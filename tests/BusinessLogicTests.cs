using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using DTMWPG.Stubs;
using DTMWPGBL;
using DTMWPGRev1;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Device;
using SOLRELIO.Util;
using SOLRELIO.Validators;
using Xunit;

namespace DTMWPG.Tests
{
    /// <summary>
    /// The business logic of 002 on the UI device of the package DTMWPGRev1/DTMWPGPackage, built as the UI
    /// control builds it and online on the frame's business object over the device stand-in (values of the
    /// package's HartDevice.xml): formatters and validators that the variables name, features that the UI
    /// configuration names.
    /// </summary>
    public class BusinessLogicTests
    {
        private static readonly OperationContext Online = new OperationContext { OperationMode = OperationMode.Online };

        public BusinessLogicTests()
        {
            // the DTM's type loader finds DTMWPGBL in the package folder; here it is loaded by name
            Assembly.Load("DTMWPGBL");
        }

        internal static SOLRELIOContainer CreateContainer()
        {
            return UIDeviceTests.CreateContainer(new SOLRELIOPackage(new AssemblyPackageInformation("DTMWPGPackage", "1.0.2", "", AppDomain.CurrentDomain.BaseDirectory), new NullLogger()), "DTMWPG");
        }

        internal static DTMWPGUIDevice CreateDevice(SOLRELIOContainer container, FdtFrame frame = null)
        {
            frame = frame ?? DtmTests.StartDtm();
            Assert.True(frame.GoOnline());
            DTMWPGUIDevice device = DtmTests.CreateUIDevice<DTMWPGUIDevice>(container, frame, OperationMode.Online);
            Assert.True(device.Initialize());
            return device;
        }

        /// <summary>Whether the condition comes true within 5 s, while the device's requests run.</summary>
        internal static bool Eventually(Func<bool> condition)
        {
            return SpinWait.SpinUntil(condition, 5000);
        }

        private static void Write(IClientDevice device, string name, object value)
        {
            WriteResponse response = null;
            Assert.True(device.WriteAsync(Online, new ItemValueCollection { new ItemValue(name, value) }, r => response = r).AsyncWaitHandle.WaitOne(5000));
            Assert.True(StatusCode.IsGood(response.Status), name);
        }

        [Fact]
        public void PressureIsShownWithThePrecisionOfTheDevicesModuleRangeAndUnit()
        {
            using (SOLRELIOContainer container = CreateContainer())
            {
                DTMWPGUIDevice device = CreateDevice(container);
                string formatter = device.GetVariableDefinition("pressure_value").Formatter;

                // the first use creates the formatter, which reads module_range 3 and pressure_units 6
                Assert.True(Eventually(() => device.GetFormattedText(formatter, 123.456f, null) == "123.5"));
            }
        }

        /// <summary>The unit a PV control shows: the item of the enumeration of the variable that its variable's unit names.</summary>
        [Fact]
        public void UnitTextOfAVariableComesFromTheEnumerationOfItsUnitVariable()
        {
            using (SOLRELIOContainer container = CreateContainer())
            {
                DTMWPGUIDevice device = CreateDevice(container);
                Assert.Equal("res_degC", device.FDADeviceConfiguration.GetUnitText("drilled_sensor_temperature_value", 32));
                Assert.Null(device.FDADeviceConfiguration.GetUnitText("Long_Tag", 32));
            }
        }

        [Fact]
        public void RangeValidatorOfAVariableRejectsAValueOutsideItsLimits()
        {
            using (SOLRELIOContainer container = CreateContainer())
            {
                DTMWPGUIDevice device = CreateDevice(container);
                ValidatorDefinition definition = device.GetVariableDefinition("update_rate").Children.OfType<ValidatorDefinition>().Single();

                IValidator validator = device.GetValidator(definition.Type);
                validator.Definition = definition;

                Assert.True(validator.isValid("3600"));
                Assert.False(validator.isValid("3601"));
                Assert.False(validator.isValid("0"));
            }
        }

        [Fact]
        public void FeaturesReadTheDeviceThroughTheUIDevicesModeAndAgainOnceExpired()
        {
            using (SOLRELIOContainer container = CreateContainer())
            {
                DTMWPGUIDevice device = CreateDevice(container);
                ManualResetEvent allRead = new ManualResetEvent(false);
                device.FeatureManager.AllFeaturesReadComplete += () => allRead.Set();

                device.FeatureManager.ReadAll();
                Assert.True(allRead.WaitOne(5000));
                // the stand-in: power mode normal, the primary scale shows pressure, the others are off (250)
                Assert.False(device.IsFeatureSetMatch("IsPowerModeHigh"));
                Assert.True(device.IsFeatureSetMatch("IsPrimaryScaleVisible && !IsSecondaryScaleVisible && !IsTertiaryScaleVisible"));

                // the features read without a mode: online, that is the device's value, not the dataset's
                Write(device, "power_mode", 1u);
                Write(device, "dial_secondary_scale_variable", 2u);
                device.FeatureManager.Expire();
                device.RefreshFeatures(new List<string> { "IsPowerModeHigh && IsSecondaryScaleVisible" });
                Assert.True(Eventually(() => device.IsFeatureSetMatch("IsPowerModeHigh && IsSecondaryScaleVisible")));
            }
        }

        [Fact]
        public void BurstTriggerLevelAndDateOfTheDeviceShowThroughTheFormattersTheirVariablesName()
        {
            using (SOLRELIOContainer container = CreateContainer())
            {
                DTMWPGUIDevice device = CreateDevice(container);
                ReadResponse read = null;
                Assert.True(device.ReadAsync(Online, new ItemCollection { new Item("compat_burst_trig_level_1"), new Item("device_date") }, r => read = r).AsyncWaitHandle.WaitOne(5000));
                Func<string, string> shown = name =>
                {
                    VariableDefinition variable = device.GetVariableDefinition(name);
                    return device.GetFormattedText(variable.Formatter, read.ResultCollection[name].Value, variable.FormatString);
                };

                // burst message 2 publishes command 48: its trigger level 12.3456 shows two decimals once the formatter read that
                Assert.True(Eventually(() => shown("compat_burst_trig_level_1") == "12.35"));
                Assert.Equal(new DateTime(2024, 3, 15).ToString("d"), shown("device_date"));
            }
        }

        [Fact]
        public void FormatRulesTakeFractionalEndPointsAndRejectTextThatIsNoPlainNumber()
        {
            using (SOLRELIOContainer container = CreateContainer())
            {
                DTMWPGUIDevice device = CreateDevice(container);

                // a custom scale ending at 5.5 shows four decimals
                Write(device, "custom_point_1_y", 5.5f);
                CustomScaleDisplayPrecision.StringFormat = string.Empty;
                device.GetFormattedText("DTMWPGBL.CustomScaleDisplayPrecision", 1f, null);
                Assert.True(Eventually(() => CustomScaleDisplayPrecision.StringFormat == "{0:0.0000}"));

                // a thousands separator or an exponent parses as a float but is no input the mask allows
                ValidatorDefinition definition = device.GetVariableDefinition("custom_point_1_y").Children.OfType<ValidatorDefinition>().Single();
                IValidator validator = device.GetValidator(definition.Type);
                validator.Definition = definition;
                Assert.True(validator.isValid("-1234.5678"));
                Assert.False(validator.isValid("1,234"));
                Assert.False(validator.isValid("1e3"));

            }

        }
    }
}
