/*
 * Tests for the DTM business object, run inside an FdtFrame on a device built from the package's
 * HartDevice.xml. StartDtm can first rewrite some of the device's values in a temporary copy of
 * that file. The tests then drive GoOnline, Upload, Compare, Download, Read, Write and Print
 * through the frame. They check the outcome in the frame's messages, in the returned XML, or by
 * reading the device back through a second HART master that bypasses the DTM's dataset.
 * HeldChannel sits between the DTM and the device so a test can block commands, learn when one
 * arrives, list the command numbers and silence the device, and UI-device tests resolve a
 * DTMWPGUIDevice subclass from a container and bind it to the frame's business object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using DTMWPG.Stubs;
using DTMWPGRev1;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Device;
using SOLRELIO.DTM;
using SOLRELIO.HART;
using SOLRELIO.Network;
using Xunit;

namespace DTMWPG.Tests
{
    /// <summary>
    /// The DTM's jobs from its business object as the frame stand-in creates and starts it, on the
    /// device stand-in with the package's HartDevice.xml.
    /// </summary>
    public class DtmTests
    {
        /// <summary>
        /// The test output directory, which holds DTMWPGRev1.dll and the DTMWPGPackage folder that
        /// every helper reads from.
        /// </summary>
        private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// The frame, started with the business object: the class with its ProgID in DTMWPGRev1.dll,
        /// as the frame finds it. The device has
        /// the package's values, with the (name, value) pairs given changed.
        /// </summary>
        internal static FdtFrame StartDtm(params string[] deviceValues)
        {
            // With no overrides the frame reads the package file itself, which is never modified.
            string dataFile = Path.Combine(Folder, "DTMWPGPackage", "HartDevice.xml");
            // deviceValues is a flat list of (name, value) pairs, so ("software_revision", "2")
            // changes one Value element. An odd count makes deviceValues[i + 1] throw, and Single
            // throws if a name matches no element or more than one.
            if (deviceValues.Length > 0)
            {
                XDocument values = XDocument.Load(dataFile);
                for (int i = 0; i < deviceValues.Length; i += 2)
                    values.Descendants("Value").Single(value => (string)value.Attribute("name") == deviceValues[i]).SetAttributeValue("value", deviceValues[i + 1]);
                // The changed document goes to a new temporary file, so each test's overrides stay
                // separate from the package and from other tests.
                dataFile = Path.GetTempFileName();
                values.Save(dataFile);
            }
            FdtFrame frame = new FdtFrame(Folder, dataFile);
            // Only the temporary copy is deleted, once the frame has been constructed from it.
            if (deviceValues.Length > 0)
                File.Delete(dataFile);
            // The business object is located by reflection in the DTM assembly and created with
            // its parameterless constructor, as a frame would create it. The test fails right away
            // if Start refuses it.
            Type businessObject = FdtFrame.FindBusinessObject(Path.Combine(Folder, "DTMWPGRev1.dll"));
            Assert.True(frame.Start(Activator.CreateInstance(businessObject)));
            return frame;
        }

        /// <summary>Another HART master on the same device (a handheld), to change or see the device's values.</summary>
        private static HartDataSource OtherMaster(FdtFrame frame)
        {
            // A separate HartDataSource on the frame's device, configured from the package's
            // DeviceConfiguration.xml. Its reads and writes reach the device directly and leave
            // the DTM's dataset untouched. A new one is built on every call, and its logging is
            // discarded.
            HartConfiguration configuration = new HartConfiguration();
            configuration.Load(File.OpenRead(Path.Combine(Folder, "DTMWPGPackage", "DeviceConfiguration.xml")));
            return new HartDataSource(configuration, frame.Device, new TypeLoader(null, new NullLogger()), new NullLogger());
        }

        private static object DeviceValue(FdtFrame frame, string name)
        {
            // Reads one item online through the other master and returns the raw value in the
            // device's own type. That is why callers compare pressure_units with 6u and the scale
            // with 100f.
            ItemValueResultCollection values;
            DiagnosticInfoCollection diagnostics;
            OtherMaster(frame).Read(new OperationContext { OperationMode = OperationMode.Online }, new ItemCollection { new Item(name) }, out values, out diagnostics);
            return values[name].Value;
        }

        /// <summary>The DTM online, on the device through a held channel.</summary>
        private static FdtFrame StartOnline(out HeldChannel channel)
        {
            // Communication is set before GoOnline, so every command the DTM sends from then on
            // passes through the held channel. Open starts set, so nothing blocks until a test
            // resets it.
            FdtFrame frame = StartDtm();
            channel = new HeldChannel(frame.Device);
            Assert.True(((Jigfdt.Fdt100.IDtm)frame.Dtm).SetCommunication(new FrameCommunication(channel)));
            Assert.True(frame.GoOnline());
            return frame;
        }

        /// <summary>A UI device of the test package (as UIDeviceTests build it) on the frame's business object.</summary>
        internal static T CreateUIDevice<T>(SOLRELIOContainer container, FdtFrame frame, OperationMode mode) where T : DTMWPGUIDevice
        {
            // Registering T as IClientDevice makes Resolve build a T, with its constructor
            // dependencies taken from the container. The business object and the mode are assigned
            // only after construction.
            container.RegisterTypeWithLifetimeManager(typeof(IClientDevice), typeof(T));
            T device = (T)container.Resolve<IClientDevice>();
            device.DtmBO = (IWPGDeviceDtm)frame.Dtm;
            device.OperationMode = mode;
            return device;
        }

        [Fact]
        public void IdentificationOfTheWirelessProtocolCarriesTheDeviceType()
        {
            FdtFrame frame = StartDtm();

            // The identification must contain exactly one DeviceType element, and its deviceTypeID
            // is expected to be 9836.
            XElement deviceType = XDocument.Parse(frame.Identify("DORTEVIK")).Descendants("DeviceType").Single();
            Assert.Equal("9836", (string)deviceType.Attribute("deviceTypeID"));
        }

        [Fact]
        public void OnlineWithTheStandInDeviceIsValid()
        {
            FdtFrame frame = StartDtm();

            // An unchanged package device passes the identity and revision checks, so going online
            // leaves no message.
            Assert.True(frame.GoOnline());
            Assert.Empty(frame.Messages);
        }

        [Fact]
        public void DeviceOfAnotherTypeStaysOfflineWithTheResourceMessage()
        {
            // Changing the expanded device type code makes the identity check fail. GoOnline
            // returns false, and the frame receives that single message.
            FdtFrame frame = StartDtm("DevTypeCodeExp", "9999");

            Assert.False(frame.GoOnline());
            Assert.Equal(new[] { "message: The connected device is not a DORTEVIK wireless pressure gauge." }, frame.Messages);
        }

        [Fact]
        public void RevisionOutOfRangeGoesOnlineWithTheResourceMessage()
        {
            // A software revision of 2 is outside the supported range but does not block the
            // connection: the DTM goes online and only warns.
            FdtFrame frame = StartDtm("software_revision", "2");

            Assert.True(frame.GoOnline());
            Assert.Equal(new[] { "message: The device revision 2 is not supported by this DTM (supported from revision 1)." }, frame.Messages);
        }

        [Fact]
        public void CompareIsEqualAfterTheUploadThenTellsTheItemTheDeviceChanged()
        {
            FdtFrame frame = StartDtm();
            // Before any connection, Compare reports a noConnection communication error instead of
            // a comparison.
            Assert.Equal("noConnection", (string)XDocument.Parse(frame.Compare()).Root.Element("CommunicationError").Attribute("communicationError"));

            Assert.True(frame.GoOnline());
            // Right after an upload, the dataset and the device agree, so the status is equal and
            // there are no entries.
            Assert.True(frame.Upload());
            XElement equal = XDocument.Parse(frame.Compare()).Root;
            Assert.Equal("equal", (string)equal.Attribute("statusFlag"));
            Assert.Empty(equal.Descendants("StatusEntry"));

            ItemResultCollection results;
            DiagnosticInfoCollection diagnostics;
            // The other master changes the tag on the device only. The DTM's dataset still holds
            // the uploaded tag, so the next Compare must find exactly this difference.
            OtherMaster(frame).Write(new OperationContext { OperationMode = OperationMode.Online }, new ItemValueCollection { new ItemValue("Long_Tag", "OTHER TAG") }, out results, out diagnostics);
            XElement changed = XDocument.Parse(frame.Compare()).Root;
            Assert.Equal("notEqual", (string)changed.Attribute("statusFlag"));
            XElement entry = changed.Descendants("StatusEntry").Single();
            Assert.Equal("Long_Tag", (string)entry.Attribute("name"));
            // The entry text names the dataset value first, then the device value.
            Assert.Equal("Dtm value = PRESSURE GAUGE 1, Device value = OTHER TAG", (string)entry.Attribute("text"));
        }

        [Fact]
        public void CompareWithADeviceThatStopsAnsweringIsACommunicationErrorAndNotEqual()
        {
            HeldChannel channel;
            FdtFrame frame = StartOnline(out channel);
            Assert.True(frame.Upload());
            // With Silent set, every command still passes the channel and is listed, but it
            // returns no answer, so the device seems to stop responding mid-session.
            channel.Silent = true;

            XElement result = XDocument.Parse(frame.Compare()).Root;
            Assert.NotNull(result.Element("CommunicationError"));
            Assert.NotEqual("equal", (string)result.Attribute("statusFlag"));
        }

        [Fact]
        public void DownloadWritesTheSelectedGroupsOfTheDatasetAndFinishes()
        {
            HeldChannel channel;
            FdtFrame frame = StartOnline(out channel);
            Assert.True(frame.Upload());
            // Offline writes change only the dataset. Setting Group2_download to false deselects
            // that group for the next download.
            Assert.True(StatusCode.IsGood(frame.Write(OperationMode.Offline, "Long_Tag", "NEW TAG")));
            Assert.True(StatusCode.IsGood(frame.Write(OperationMode.Offline, "pressure_units", "7")));
            Assert.True(StatusCode.IsGood(frame.Write(OperationMode.Offline, "Group2_download", "false")));

            Assert.True(frame.Download());

            // The new tag reached the device, but pressure_units is still 6 and not the 7 written
            // to the dataset. The test therefore expects the unit to belong to the deselected
            // group.
            Assert.Equal("NEW TAG", DeviceValue(frame, "Long_Tag"));
            Assert.Equal(6u, DeviceValue(frame, "pressure_units"));

            // a download cancelled on its way (the frame releases the DTM) still tells the frame its end, failed
            channel.Open.Reset();
            channel.Entered.Reset();
            // succeeded starts true, so a false afterwards can only come from the Download call
            // itself.
            bool succeeded = true;
            Thread download = new Thread(() => succeeded = frame.Download());
            download.Start();
            // Open was reset, so the download's first command blocks inside the channel. Entered
            // proves the download is under way before the release begins.
            Assert.True(channel.Entered.WaitOne(5000));
            ((Jigfdt.Fdt100.IDtm)frame.Dtm).PrepareToRelease();
            // Letting the held command through after PrepareToRelease: the download must end
            // within ten seconds and report failure.
            channel.Open.Set();
            Assert.True(download.Join(10000));
            Assert.False(succeeded);
        }

        [Fact]
        public void StatusImageOfADeviceWithNoActiveStateIsGoodWithAGoodStatus()
        {
            FdtFrame frame = StartDtm();
            Assert.True(frame.GoOnline());

            ItemValueResultCollection values;
            // A device with no active status condition must read as the text Good, with a good
            // item status and not only a good call status.
            frame.Read(OperationMode.Online, out values, "device_status_image");
            Assert.Equal("Good", values["device_status_image"].Value);
            Assert.True(StatusCode.IsGood(values["device_status_image"].StatusCode));
        }

        [Fact]
        public void UIDeviceReadsAndWritesTheDeviceThroughTheBusinessObject()
        {
            FdtFrame frame = StartDtm();
            Assert.True(frame.GoOnline());
            using (SOLRELIOContainer container = UIDeviceTests.CreateContainer())
            {
                DTMWPGUIDevice device = CreateUIDevice<DTMWPGUIDevice>(container, frame, OperationMode.Online);
                OperationContext online = new OperationContext { OperationMode = OperationMode.Online };

                WriteResponse written = null;
                // Each call completes on its wait handle, and the callback stores the response. A
                // five-second limit keeps a lost request from hanging the test.
                Assert.True(device.WriteAsync(online, new ItemValueCollection { new ItemValue("Long_Tag", "UI TAG") }, response => written = response).AsyncWaitHandle.WaitOne(5000));
                ReadResponse read = null;
                Assert.True(device.ReadAsync(online, new ItemCollection { new Item("Long_Tag"), new Item("pressure_units") }, response => read = response).AsyncWaitHandle.WaitOne(5000));

                Assert.True(StatusCode.IsGood(written.Status));
                // The other master confirms that the UI write reached the device itself and not
                // only the DTM's dataset.
                Assert.Equal("UI TAG", DeviceValue(frame, "Long_Tag"));
                Assert.True(StatusCode.IsGood(read.Status));
                Assert.Equal("UI TAG", read.ResultCollection["Long_Tag"].Value);
                Assert.Equal(6u, read.ResultCollection["pressure_units"].Value);
            }
        }

        /// <summary>Online, a wizard's choice (no command reads or writes it) is the dataset's, with its type; the device is not asked.</summary>
        [Fact]
        public void UIDeviceReadsAndWritesTheDtmsOwnItemsInTheDatasetOnline()
        {
            HeldChannel channel;
            FdtFrame frame = StartOnline(out channel);
            using (SOLRELIOContainer container = UIDeviceTests.CreateContainer())
            {
                DTMWPGUIDevice device = CreateUIDevice<DTMWPGUIDevice>(container, frame, OperationMode.Online);
                OperationContext online = new OperationContext { OperationMode = OperationMode.Online };
                // Drops the commands sent while going online, so only the UI calls below are
                // counted.
                channel.Commands.Clear();

                WriteResponse written = null;
                Assert.True(device.WriteAsync(online, new ItemValueCollection { new ItemValue("YesOptimize", true) }, response => written = response).AsyncWaitHandle.WaitOne(5000));
                ReadResponse read = null;
                Assert.True(device.ReadAsync(online, new ItemCollection { new Item("YesOptimize"), new Item("Attempttojoin"), new Item("pressure_units") }, response => read = response).AsyncWaitHandle.WaitOne(5000));

                Assert.True(StatusCode.IsGood(written.Status));
                Assert.True(StatusCode.IsGood(read.Status));
                // YesOptimize and Attempttojoin are read from the dataset, and Attempttojoin gives
                // false without having been written. Only the pressure_units read sends command
                // 130 to the device.
                Assert.Equal(true, read.ResultCollection["YesOptimize"].Value);
                Assert.Equal(false, read.ResultCollection["Attempttojoin"].Value);
                Assert.Equal(6u, read.ResultCollection["pressure_units"].Value);
                Assert.Equal(new[] { 130 }, channel.Commands);
                ItemValueResultCollection dataset;
                // The online UI write to YesOptimize is visible in the offline dataset.
                Assert.True(StatusCode.IsGood(frame.Read(OperationMode.Offline, out dataset, "YesOptimize")));
                Assert.Equal(true, dataset["YesOptimize"].Value);
            }
        }

        [Fact]
        public void UIRequestsWaitInTheBusinessObjectsQueueWhereCancelDropsTheSessionsReads()
        {
            HeldChannel channel;
            FdtFrame frame = StartOnline(out channel);
            using (SOLRELIOContainer container = UIDeviceTests.CreateContainer())
            {
                DTMWPGUIDevice device = CreateUIDevice<DTMWPGUIDevice>(container, frame, OperationMode.Online);
                // The session ID lets CancelRequests pick out a session's requests, and the
                // priority orders them in the business object's queue.
                Func<string, Priorities, OperationContext> context = (session, priority) => new OperationContext { SessionID = session, Priority = priority, OperationMode = OperationMode.Online };
                // a write and a read first, so that the requests below reach the queue quickly (the serializers are made)
                Assert.True(device.WriteAsync(context("S0", Priorities.Normal), new ItemValueCollection { new ItemValue("Long_Tag", "KEPT") }, null).AsyncWaitHandle.WaitOne(5000));
                Assert.True(device.ReadAsync(context("S0", Priorities.Normal), new ItemCollection { new Item("Long_Tag") }, null).AsyncWaitHandle.WaitOne(5000));
                // From here on the channel holds commands. The first read enters it and stays
                // blocked there, so every later request waits in the queue behind it.
                channel.Open.Reset();
                channel.Entered.Reset();
                channel.Commands.Clear();
                List<IAsyncResult> requests = new List<IAsyncResult> { device.ReadAsync(context("S0", Priorities.Normal), new ItemCollection { new Item("pressure_units") }, null) };
                Assert.True(channel.Entered.WaitOne(5000));

                List<ReadResponse> dropped = new List<ReadResponse>();
                // Five reads in session S1. Their callbacks can run on different threads, so each
                // addition is locked.
                for (int i = 0; i < 5; i++)
                    requests.Add(device.ReadAsync(context("S1", Priorities.Normal), new ItemCollection { new Item("Long_Tag") }, response => { lock (dropped) dropped.Add(response); }));
                // An S1 write. The expected commands show that cancelling S1 leaves it in the
                // queue.
                requests.Add(device.WriteAsync(context("S1", Priorities.Normal), new ItemValueCollection { new ItemValue("Long_Tag", "KEPT") }, null));
                // A High-priority read from another session, expected to pass ahead of the queued
                // S1 write.
                requests.Add(device.ReadAsync(context("S2", Priorities.High), new ItemCollection { new Item("module_range") }, null));
                // each request reaches the business object on a thread of its own
                Thread.Sleep(1000);
                // Cancelling S1 before the held command is released, so its reads are still
                // waiting in the queue.
                device.CancelRequests("S1");
                channel.Open.Set();

                // All eight requests must finish within five seconds each, the dropped ones
                // included.
                Assert.True(requests.All(request => request.AsyncWaitHandle.WaitOne(5000)));
                // read_units, read_device_info (High first), write_long_tag; no read_long_tag
                Assert.Equal(new[] { 130, 132, 129 }, channel.Commands);
                // Every dropped read answers with a bad overall status and a bad status for its
                // item, so no callback is left without a response.
                Assert.Equal(5, dropped.Count(response => StatusCode.IsBad(response.Status) && StatusCode.IsBad(response.ResultCollection["Long_Tag"].StatusCode)));
            }
        }

        [Fact]
        public void OnlineWriteOfAValueItsFieldCannotHoldIsBadAndSendsNothing()
        {
            FdtFrame frame = StartDtm();
            Assert.True(frame.GoOnline());

            // Each value fails the check for its field: text where a number is expected, a unit
            // code the field cannot hold, 1e40 beyond the range of a float, and a 33-character
            // tag. In each case the write must be refused before any command is sent.
            Assert.True(StatusCode.IsBad(frame.Write(OperationMode.Online, "pressure_units", "bar")));
            Assert.True(StatusCode.IsBad(frame.Write(OperationMode.Online, "pressure_units", "999")));
            Assert.True(StatusCode.IsBad(frame.Write(OperationMode.Online, "dial_primary_scale_urv", "1e40")));
            Assert.True(StatusCode.IsBad(frame.Write(OperationMode.Online, "Long_Tag", new string('T', 33))));

            // The device still holds its package values. The final valid write shows the
            // connection is still usable after the refusals.
            Assert.Equal(6u, DeviceValue(frame, "pressure_units"));
            Assert.Equal(100f, DeviceValue(frame, "dial_primary_scale_urv"));
            Assert.Equal("PRESSURE GAUGE 1", DeviceValue(frame, "Long_Tag"));
            Assert.True(StatusCode.IsGood(frame.Write(OperationMode.Online, "pressure_units", "7")));
        }

        [Fact]
        public void AuditTrailOfAUIWriteReachesTheFrameAsOneDocument()
        {
            FdtFrame frame = StartDtm();
            using (SOLRELIOContainer container = UIDeviceTests.CreateContainer())
            {
                DTMWPGUIDevice device = CreateUIDevice<DTMWPGUIDevice>(container, frame, OperationMode.Offline);

                // One change, given with new and old value, must become one audit document that
                // the frame receives.
                device.LogAuditTrailVaraibleEvents(new List<VariableAuditTrailData> { new VariableAuditTrailData("Long_Tag", "NEW TAG", "OLD TAG") });

                // The frame holds exactly one audit document, and its single VariableEvent carries
                // name, oldValue and newValue.
                XElement entry = XDocument.Parse(frame.AuditTrail.Single()).Descendants("VariableEvent").Single();
                Assert.Equal(new[] { "Long_Tag", "OLD TAG", "NEW TAG" }, new[] { "name", "oldValue", "newValue" }.Select(name => (string)entry.Attribute(name)));
            }
        }

        [Fact]
        public void ChangeCounterMapSavedAtDisposeComesBackAtTheNextInitialize()
        {
            FdtFrame frame = StartDtm();
            Assert.True(frame.GoOnline());
            using (SOLRELIOContainer container = UIDeviceTests.CreateContainer())
            {
                // Disposing the first container at the end of its using block ends this UI device.
                // That comes after the counter map has been set.
                ProbeUIDevice first = CreateUIDevice<ProbeUIDevice>(container, frame, OperationMode.Online);
                Assert.True(first.Initialize());
                first.ChangeManager.SetConfigurationData("config_change_counter=4");
            }

            using (SOLRELIOContainer container = UIDeviceTests.CreateContainer())
            {
                // A new UI device on the same business object must get back, on Initialize, the
                // map the first one set.
                ProbeUIDevice next = CreateUIDevice<ProbeUIDevice>(container, frame, OperationMode.Online);
                Assert.True(next.Initialize());
                Assert.Equal("config_change_counter=4", next.ChangeManager.GetConfigurationData());
            }
        }

        [Fact]
        public void PopupsOpenWhileTheDtmIsReadyButNotOnceItIsBeingReleased()
        {
            FdtFrame frame = StartDtm();
            List<string> shown = new List<string>();
            using (SOLRELIOContainer container = UIDeviceTests.CreateContainer())
            {
                DTMWPGUIDevice device = CreateUIDevice<DTMWPGUIDevice>(container, frame, OperationMode.Offline);
                device.ShowOverlay += popupName => shown.Add(popupName);

                // The first popup opens while the DTM is ready. The one after PrepareToRelease
                // must not raise ShowOverlay.
                device.LaunchPopup("Ready");
                ((Jigfdt.Fdt100.IDtm)frame.Dtm).PrepareToRelease();
                device.LaunchPopup("Releasing");
            }

            Assert.Equal(new[] { "Ready" }, shown);
        }

        [Fact]
        public void ReportPrintsThePlainItemFromTheDatasetAndAnEnumeratedOneAsItsText()
        {
            FdtFrame frame = StartDtm();
            // Both values are written offline only. The report must print them from the dataset,
            // with no connection.
            Assert.True(StatusCode.IsGood(frame.Write(OperationMode.Offline, "Long_Tag", "PRINTED TAG")));
            Assert.True(StatusCode.IsGood(frame.Write(OperationMode.Offline, "pressure_units", "7")));

            DateTime start = DateTime.Now;
            // Print must return well within PrintItemTimeOut, which it does only if no item leaves
            // it waiting.
            XDocument report = XDocument.Parse(frame.Print());
            // every item answers, also one without a value, so the report does not wait out its time-out
            Assert.True(DateTime.Now - start < TimeSpan.FromMilliseconds(PrintReport.PrintItemTimeOut));
            // Picks the single PrintItem line with the given item name.
            Func<string, XElement> line = name => report.Descendants("PrintItem").Single(item => (string)item.Attribute("name") == name);

            // The plain tag prints with its label, its dataset value and a Good status. Unit code
            // 7 prints as its enumeration text, bar.
            Assert.Equal(new[] { "Long tag", "PRINTED TAG", "Good" }, new[] { "label", "value", "status" }.Select(name => (string)line("Long_Tag").Attribute(name)));
            Assert.Equal("bar", (string)line("pressure_units").Attribute("value"));
        }

        [Fact]
        public void WithoutConnectionDeviceReadsAreBadAndDownloadFails()
        {
            FdtFrame frame = StartDtm();

            ItemValueResultCollection values;
            // Without GoOnline, an online read fails both as a call and for the item.
            Assert.True(StatusCode.IsBad(frame.Read(OperationMode.Online, out values, "Long_Tag")));
            Assert.True(StatusCode.IsBad(values["Long_Tag"].StatusCode));
            Assert.False(frame.Download());
            // A failed download still reports its end to the frame, as download 1 with False.
            Assert.Contains("download 1 finished: False", frame.Messages);
        }

        [Fact]
        public void DatasetRefusesTextThatIsNoValueOfTheVariable()
        {
            FdtFrame frame = StartDtm();

            // The offline dataset refuses text that is not a value of the variable. Reading the
            // item from the dataset afterwards is also expected to be bad.
            Assert.True(StatusCode.IsBad(frame.Write(OperationMode.Offline, "pressure_units", "bar")));
            ItemValueResultCollection values;
            Assert.True(StatusCode.IsBad(frame.Read(OperationMode.Offline, out values, "pressure_units")));
        }
    }

    /// <summary>The frame's channel to the device, held while Open is reset; it lists the commands that passed.</summary>
    public class HeldChannel : IHartChannel
    {
        /// <summary>
        /// Set at start, so commands pass. A test resets it to hold the next command inside
        /// SendCommand.
        /// </summary>
        public readonly ManualResetEvent Open = new ManualResetEvent(true);
        /// <summary>
        /// Signalled by every command before it waits on Open, so a test learns that a command has
        /// reached the channel.
        /// </summary>
        public readonly ManualResetEvent Entered = new ManualResetEvent(false);
        /// <summary>
        /// Command numbers in the order they passed Open. A command is added only after it is
        /// released, under a lock because commands can arrive on several threads.
        /// </summary>
        public readonly List<int> Commands = new List<int>();
        /// <summary>
        /// When true, commands are listed but never forwarded, and the caller gets null as if the
        /// device did not answer.
        /// </summary>
        public bool Silent;
        private readonly IHartChannel _Device;

        public HeldChannel(IHartChannel device)
        {
            _Device = device;
        }

        public byte[] SendCommand(int command, byte[] request)
        {
            // Entered is signalled before the wait, so a test can see the command arrive while it
            // is still held.
            Entered.Set();
            Open.WaitOne();
            lock (Commands)
                Commands.Add(command);
            // A silent channel skips the device entirely. Otherwise the device's answer is
            // returned as it is.
            return Silent ? null : _Device.SendCommand(command, request);
        }
    }

    /// <summary>A UI device that shows its change-counter manager.</summary>
    public class ProbeUIDevice : DTMWPGUIDevice
    {
        /// <summary>
        /// Passes its dependencies through to the base class, so the container can build it like
        /// any UI device.
        /// </summary>
        public ProbeUIDevice(DeviceDefinition deviceDefiniton, SOLRELIO.UI.IDPIContainer dpiContainer)
            : base(deviceDefiniton, dpiContainer)
        {
        }

        /// <summary>
        /// Makes the base class's change-counter manager visible, so a test can set and read its
        /// configuration data.
        /// </summary>
        public ConfigChangeManager ChangeManager { get { return _ConfigChangeManager; } }
    }
}
