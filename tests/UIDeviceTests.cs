using System;
using System.Collections.Generic;
using DTMWPGRev1;
using Jigfdt.Fdt100;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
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
            container.RegisterInstanceWithLifetimeManager<IDPIContainer>(container);
            container.RegisterInstanceWithLifetimeManager<IDPIPackage>(package);
            container.RegisterInstanceWithLifetimeManager<ITypeLoader>(new TypeLoader(package, log));
            container.RegisterInstanceWithLifetimeManager<ILogger>(log);
            DeviceRegistry registry = container.Resolve<DeviceRegistry>();
            Assert.True(registry.Load());
            container.RegisterInstance<DeviceDefinition>(registry.GetDeviceDefinition(deviceName));
            return container;
        }

        private static DTMWPGUIDevice CreateDevice(SOLRELIOContainer container, FakeDtm dtm, OperationMode mode)
        {
            container.RegisterTypeWithLifetimeManager(typeof(IClientDevice), typeof(DTMWPGUIDevice));
            DTMWPGUIDevice device = (DTMWPGUIDevice)container.Resolve<IClientDevice>();
            device.DtmBO = dtm;
            device.OperationMode = mode;
            Assert.True(device.Initialize());
            return device;
        }

        [Fact]
        public void ReadAndWriteCrossToTheBusinessObjectAsStringsAndComeBackAsResults()
        {
            FakeDtm dtm = new FakeDtm();
            dtm.Values["pressure"] = 12.5f;
            using (SOLRELIOContainer container = CreateContainer())
            {
                DTMWPGUIDevice device = CreateDevice(container, dtm, OperationMode.Offline);

                ReadResponse read = null;
                IAsyncResult readResult = device.ReadAsync(new OperationContext { Priority = Priorities.High, SessionID = "S1" }, new ItemCollection { new Item("pressure") }, response => read = response);
                Assert.True(readResult.AsyncWaitHandle.WaitOne(5000));

                OperationContext sentContext = (OperationContext)Serializer<OperationContext>.Deserialize(dtm.LastContext);
                Assert.Equal(Priorities.High, sentContext.Priority);
                Assert.Equal("S1", sentContext.SessionID);
                Assert.Equal("pressure", ((ItemCollection)Serializer<ItemCollection>.Deserialize(dtm.LastItems))[0].Name);
                Assert.True(StatusCode.IsGood(read.Status));
                Assert.Equal(12.5f, read.ResultCollection["pressure"].Value);
                Assert.NotNull(read.DiagnosticInfoColleciton);

                WriteResponse written = null;
                dtm.WriteStatus = 8;
                IAsyncResult writeResult = device.WriteAsync(new OperationContext { OperationMode = OperationMode.Online }, new ItemValueCollection { new ItemValue("pressure_units", 7) }, response => written = response);
                Assert.True(writeResult.AsyncWaitHandle.WaitOne(5000));

                Assert.Equal(OperationMode.Online, ((OperationContext)Serializer<OperationContext>.Deserialize(dtm.LastContext)).OperationMode);
                Assert.Equal(7, dtm.Values["pressure_units"]);
                Assert.True(written.Status == 8u);
                Assert.True(written.ResultCollection.Contains("pressure_units"));
            }
        }

        [Fact]
        public void ExpireCacheParametersFailsWithoutAListBeforeTheBusinessObjectIsAsked()
        {
            FakeDtm dtm = new FakeDtm();
            using (SOLRELIOContainer container = CreateContainer())
            {
                DTMWPGUIDevice device = CreateDevice(container, dtm, OperationMode.Offline);

                Assert.False(device.ExpireCacheParameters(null));
                Assert.Null(dtm.ExpiredParameters);

                Assert.True(device.ExpireCacheParameters(new List<string> { "pressure" }));
                Assert.Equal(new List<string> { "pressure" }, Serializer<List<string>>.Deserialize(dtm.ExpiredParameters));
            }
        }

        [Fact]
        public void PopupIsShownOnlyWhileTheDtmExecutes()
        {
            FakeDtm dtm = new FakeDtm();
            List<string> shown = new List<string>();
            using (SOLRELIOContainer container = CreateContainer())
            {
                DTMWPGUIDevice device = CreateDevice(container, dtm, OperationMode.Offline);
                device.ShowOverlay += popupName => shown.Add(popupName);

                dtm.Data["DtmState"] = ((int)DTMState.STATE_SETUP).ToString();
                device.LaunchPopup("Setup");
                dtm.Data["DtmState"] = ((int)DTMState.STATE_EXECUTING).ToString();
                device.LaunchPopup("Executing");

                Assert.Equal(new List<string> { "Executing" }, shown);
            }
        }

        [Fact]
        public void ChangeCounterMapIsRestoredOnlineAndSavedWhenTheContainerDisposesTheDevice()
        {
            FakeDtm dtm = new FakeDtm();
            dtm.Data["ChangeCounterMap"] = "config_change_counter=3";
            SOLRELIOContainer container = CreateContainer();
            CreateDevice(container, dtm, OperationMode.Online);

            container.Dispose();

            Assert.Equal("config_change_counter=3", dtm.Set["ChangeCounterMap"]);
        }

        /// <summary>
        /// The BO side of the UI device: answers reads from its values and stores writes, from and to
        /// the serialised strings it is sent; answers GetDTMData from a table and records SetDTMData.
        /// </summary>
        private class FakeDtm : IWPGDeviceDtm
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
            public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
            public readonly Dictionary<string, string> Set = new Dictionary<string, string>();
            public string LastContext;
            public string LastItems;
            public string ExpiredParameters;
            public int WriteStatus;

            public int Read(string context, string itemsToRead, out string result, out string diagInfo)
            {
                LastContext = context;
                LastItems = itemsToRead;
                ItemValueResultCollection values = new ItemValueResultCollection();
                foreach (Item item in (ItemCollection)Serializer<ItemCollection>.Deserialize(itemsToRead))
                    values.Add(new ItemValueResult(item.Name, Values[item.Name], StatusCode.Good));
                result = Serializer<ItemValueResultCollection>.Serialize(values);
                diagInfo = Serializer<DiagnosticInfoCollection>.Serialize(new DiagnosticInfoCollection());
                return 0;
            }

            public int Write(string context, string itemsToWrite, out string results, out string diagInfo)
            {
                LastContext = context;
                LastItems = itemsToWrite;
                ItemResultCollection written = new ItemResultCollection();
                foreach (ItemValue value in (ItemValueCollection)Serializer<ItemValueCollection>.Deserialize(itemsToWrite))
                {
                    Values[value.Name] = value.Value;
                    written.Add(new ItemResult(new ItemIdentifier(value.Name)) { StatusCode = WriteStatus });
                }
                results = Serializer<ItemResultCollection>.Serialize(written);
                diagInfo = Serializer<DiagnosticInfoCollection>.Serialize(new DiagnosticInfoCollection());
                return WriteStatus;
            }

            public string GetDTMData(string parameterName, string extendedData = "")
            {
                string value;
                return Data.TryGetValue(parameterName, out value) ? value : string.Empty;
            }

            public void SetDTMData(string parameterName, string value) { Set[parameterName] = value; }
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
