/*
 * Tests that the UI-side device passes cache-expiry requests on to its business object.
 * CreateContainer builds the container in a fixed order: package, type loader and logger first,
 * then a loaded device registry, then the chosen device definition. The test resolves the UI
 * device from that container, attaches a fake business object and initializes the device. The fake
 * records the serialized parameter text it receives. This shows that a null list is refused before
 * the business object is called, and that a real list arrives as text that deserializes back to
 * the same names.
 */
using System.Collections.Generic;
using DTMWPGRev1;
using Jigfdt.Fdt100;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Device;
using SOLRELIO.DeviceRegister;
using SOLRELIO.DTM;
using SOLRELIO.UI;
using SOLRELIO.Util;
using Xunit;

namespace DTMWPG.Tests
{
    public class UIDeviceTests
    {
        /// <summary>
        /// A container set up as the UI's BuildDevice does it: package, type loader and logger, and the
        /// definition of the package's device (by default the test package's).
        /// </summary>
        internal static SOLRELIOContainer CreateContainer(SOLRELIOPackage package = null, string deviceName = "TestGauge")
        {
            ILogger log = new NullLogger();
            SOLRELIOContainer container = new SOLRELIOContainer(log);
            package = package ?? ConfigurationTests.TestPackage();
            // The container registers itself, so resolved types that depend on IDPIContainer get
            // this same instance.
            container.RegisterInstanceWithLifetimeManager<IDPIContainer>(container);
            container.RegisterInstanceWithLifetimeManager<IDPIPackage>(package);
            container.RegisterInstanceWithLifetimeManager<ITypeLoader>(new TypeLoader(package, log));
            container.RegisterInstanceWithLifetimeManager<ILogger>(log);
            // DeviceRegistry is resolved from the container, so it sees the package, loader and
            // logger registered above.
            DeviceRegistry registry = container.Resolve<DeviceRegistry>();
            // Load must succeed before any definition is looked up; the test fails here otherwise.
            Assert.True(registry.Load());
            // deviceName must name a device in the loaded package; the definition it finds is
            // available to types resolved later, such as the UI device.
            container.RegisterInstance<DeviceDefinition>(registry.GetDeviceDefinition(deviceName));
            return container;
        }

        [Fact]
        public void ExpireCacheParametersFailsWithoutAListBeforeTheBusinessObjectIsAsked()
        {
            FakeDtm dtm = new FakeDtm();
            using (SOLRELIOContainer container = CreateContainer())
            {
                // The UI device mapping is added only in this test, after the shared setup.
                container.RegisterTypeWithLifetimeManager(typeof(IClientDevice), typeof(DTMWPGUIDevice));
                DTMWPGUIDevice device = (DTMWPGUIDevice)container.Resolve<IClientDevice>();
                // The business object is attached before Initialize, so the device has it from the
                // start.
                device.DtmBO = dtm;
                Assert.True(device.Initialize());

                // A null list makes the call return false.
                Assert.False(device.ExpireCacheParameters(null));
                // The fake's field is still null, which shows the refusal happened before the
                // business object was reached.
                Assert.Null(dtm.ExpiredParameters);

                Assert.True(device.ExpireCacheParameters(new List<string> { "pressure" }));
                // The list {"pressure"} reaches the fake as one serialized string, and
                // deserializing it with the same serializer gives back the single name.
                Assert.Equal(new List<string> { "pressure" }, Serializer<List<string>>.Deserialize(dtm.ExpiredParameters));
            }
        }

        /// <summary>The BO side of the UI device: it records the parameters it is asked to expire.</summary>
        private class FakeDtm : IWPGDeviceDtm
        {
            /// <summary>
            /// Holds the last text passed to ExpireCacheParameters and stays null until that call.
            /// </summary>
            public string ExpiredParameters;

            /// <summary>
            /// Only cache expiry is exercised, so the other members are inert stubs returning zero,
            /// null, empty or fixed values.
            /// </summary>
            public int Read(string context, string itemsToRead, out string result, out string diagInfo) { result = diagInfo = null; return 0; }
            public int Write(string context, string itemsToWrite, out string results, out string diagInfo) { results = diagInfo = null; return 0; }
            public string GetDTMData(string parameterName, string extendedData = "") { return string.Empty; }
            public void SetDTMData(string parameterName, string value) { }
            /// <summary>
            /// Returning true lets the UI device's own result report success.
            /// </summary>
            public bool ExpireCacheParameters(string parameters) { ExpiredParameters = parameters; return true; }
            public bool ExpireCache() { return true; }
            public void CancelRequests(string sessionID, bool ignoreWriteRequests = true) { }
            public void Log(string logType, string message) { }
            public void RegisterActiveX(string invokeID, IDeviceDTMActiveXControl activeXCtrl) { }
            public void UnRegisterActiveX(string invokeID) { }
            public string ShowUserDialog(string msgType, string title, string msgContent, string msgButtons, string msgDefaultButton) { return "OK"; }
            public string GetChannelData(string parameterPath, string protocolId, string channelName) { return null; }
            public bool SetChannelData(string parameterPath, string protocolId, string channelName, string channelParamXML) { return false; }
            public IFdtContainer GetFrameContainer() { return null; }
            public bool StartAuditSequence() { return true; }
            public bool EndAuditSequence() { return true; }
            public void AuditTrailEvent(string logEntry) { }
        }
    }
}
