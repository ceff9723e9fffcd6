using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using DTMWPG.Stubs;
using DTMWPGBL;
using SOLRELIO;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Device;
using SOLRELIO.HART;
using SOLRELIO.UI;
using SOLRELIO.Util;
using SOLRELIO.Validators;
using Xunit;

namespace DTMWPG.Tests
{
    /// <summary>
    /// The business logic of 002 as a client device of the package 004_DTMWPGRev1/DTMWPGPackage creates it:
    /// formatters and validators that the variables name, features that the UI configuration names,
    /// reading and writing the device stand-in (values of the package's HartDevice.xml).
    /// </summary>
    public class BusinessLogicTests
    {
        private static readonly OperationContext Online = new OperationContext { OperationMode = OperationMode.Online };

        public BusinessLogicTests()
        {
            // the DTM's type loader finds DTMWPGBL in the package folder; here it is loaded by name
            Assembly.Load("DTMWPGBL");
        }

        private static SOLRELIOContainer CreateContainer()
        {
            return UIDeviceTests.CreateContainer(new SOLRELIOPackage(new AssemblyPackageInformation("DTMWPGPackage", "1.0.2", "", AppDomain.CurrentDomain.BaseDirectory), new NullLogger()), "DTMWPG");
        }

        private static StandInDevice CreateDevice(SOLRELIOContainer container)
        {
            container.RegisterTypeWithLifetimeManager(typeof(IClientDevice), typeof(StandInDevice));
            StandInDevice device = (StandInDevice)container.Resolve<IClientDevice>();
            Assert.True(device.Initialize());
            return device;
        }

        /// <summary>Waits until the requests queued so far, and those their callbacks queued, have run.</summary>
        private static void Settle(IClientDevice device)
        {
            Assert.True(device.ReadAsync(new OperationContext { Priority = Priorities.Background }, new ItemCollection { new Item("module_range") }, null).AsyncWaitHandle.WaitOne(5000));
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
                StandInDevice device = CreateDevice(container);
                string formatter = device.GetVariableDefinition("pressure_value").Formatter;

                // the first use creates the formatter, which reads module_range 3 and pressure_units 6
                device.GetFormattedText(formatter, 1f, null);
                Settle(device);

                Assert.Equal("123.5", device.GetFormattedText(formatter, 123.456f, null));
            }
        }

        [Fact]
        public void RangeValidatorOfAVariableRejectsAValueOutsideItsLimits()
        {
            using (SOLRELIOContainer container = CreateContainer())
            {
                StandInDevice device = CreateDevice(container);
                ValidatorDefinition definition = device.GetVariableDefinition("update_rate").Children.OfType<ValidatorDefinition>().Single();

                IValidator validator = device.GetValidator(definition.Type);
                validator.Definition = definition;

                Assert.True(validator.isValid("3600"));
                Assert.False(validator.isValid("3601"));
                Assert.False(validator.isValid("0"));
            }
        }

        [Fact]
        public void FeaturesFollowTheDeviceAndPowerModeIsReadAgainOnceExpired()
        {
            using (SOLRELIOContainer container = CreateContainer())
            {
                StandInDevice device = CreateDevice(container);
                ManualResetEvent allRead = new ManualResetEvent(false);
                device.FeatureManager.AllFeaturesReadComplete += () => allRead.Set();

                device.FeatureManager.ReadAll();
                Assert.True(allRead.WaitOne(5000));
                // the stand-in: power mode normal, the primary scale shows pressure, the others are off (250)
                Assert.False(device.IsFeatureSetMatch("IsPowerModeHigh"));
                Assert.True(device.IsFeatureSetMatch("IsPrimaryScaleVisible && !IsSecondaryScaleVisible && !IsTertiaryScaleVisible"));

                Write(device, "power_mode", 1u);
                device.FeatureManager.Expire();
                device.RefreshFeatures(new List<string> { "IsPowerModeHigh" });
                Settle(device);
                Assert.True(device.FeatureManager.GetFeature("IsPowerModeHigh").IsInitialized);
                Assert.True(device.IsFeatureSetMatch("IsPowerModeHigh"));
            }
        }

        [Fact]
        public void FormatRulesTakeFractionalEndPointsAndRejectTextThatIsNoPlainNumber()
        {
            using (SOLRELIOContainer container = CreateContainer())
            {
                StandInDevice device = CreateDevice(container);

                // a custom scale ending at 5.5 shows four decimals
                Write(device, "custom_point_1_y", 5.5f);
                CustomScaleDisplayPrecision.StringFormat = string.Empty;
                device.GetFormattedText("DTMWPGBL.CustomScaleDisplayPrecision", 1f, null);
                Settle(device);
                Assert.Equal("{0:0.0000}", CustomScaleDisplayPrecision.StringFormat);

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

    /// <summary>A client device of the package whose reads and writes go to the HART data source over the device stand-in.</summary>
    public class StandInDevice : ClientDevice
    {
        private readonly HartDataSource _DataSource;

        public StandInDevice(DeviceDefinition deviceDefinition, IDPIContainer dpiContainer)
            : base(deviceDefinition, dpiContainer)
        {
            HartConfiguration configuration = new HartConfiguration();
            configuration.Load(_Package.GetFileStream(deviceDefinition.DeviceConfiguration));
            _DataSource = new HartDataSource(configuration, new HartDevice(configuration, _Package.GetFileAbsoultePath("HartDevice.xml")), _TypeLoader, _Log);
        }

        protected override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            return _DataSource.Read(context, itemsToRead, out values, out diagnosticInfoCollection);
        }

        protected override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            return _DataSource.Write(context, itemsToWrite, out resultCollection, out diagnosticInfoCollection);
        }

        public override bool ExpireCache() { return true; }
        public override bool ExpireCacheParameters(List<string> parameters) { return true; }
        public override bool IsObserver() { return false; }
        public override void LogAuditTrailVaraibleEvents(List<VariableAuditTrailData> auditTrailCollection) { }
        public override MessageBoxResult ShowUserDialog(string msgContent, string title, MessageButtons msgBoxBtn, MessageType msgType, MessageDefault defaultBtn, bool localizedString = false) { return MessageBoxResult.OK; }
    }
}
