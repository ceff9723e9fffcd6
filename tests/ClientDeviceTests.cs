/*
 * Tests the framework's client device against TestDevice, a ClientDevice whose reads answer from
 * its Values table with Good status, whose writes change nothing and whose ExpireCache only counts
 * its calls. Each device test builds a container, registers TestDevice for IClientDevice, resolves
 * and initializes it, and then drives subscriptions, feature expressions or a change counter
 * manager through it. The resource provider test needs no device. TestFeature gives feature
 * results that depend only on whether the feature has been read and on its configured value.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DTMWPGRev1;
using SOLRELIO;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Delegates;
using SOLRELIO.Device;
using SOLRELIO.Feature;
using SOLRELIO.Localization;
using SOLRELIO.UI;
using SOLRELIO.Util;
using Xunit;

// Mono's runtime has crashed now and then while test classes that start worker threads loaded
// classes in parallel; the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DTMWPG.Tests
{
    public class ClientDeviceTests
    {
        /// <summary>
        /// TestDevice is registered for IClientDevice before resolving, so the cast cannot fail,
        /// and the container's resolution supplies the DeviceDefinition and IDPIContainer that its
        /// constructor takes. Initialize must succeed before any subscription or feature call is
        /// made.
        /// </summary>
        private static TestDevice CreateDevice(SOLRELIOContainer container)
        {
            container.RegisterTypeWithLifetimeManager(typeof(IClientDevice), typeof(TestDevice));
            TestDevice device = (TestDevice)container.Resolve<IClientDevice>();
            Assert.True(device.Initialize());
            return device;
        }

        [Fact]
        public void SubscriptionReadsAtItsIntervalUntilRemovedAndOnlyOnceWhenUpdateOnce()
        {
            using (SOLRELIOContainer container = UIDeviceTests.CreateContainer())
            {
                TestDevice device = CreateDevice(container);
                // Every read of pressure answers 1.5 from this table, so each subscription update
                // should carry that value.
                device.Values["pressure"] = 1.5f;

                IDeviceDataSubscription repeating = device.CreateSubscription("repeating", "S");
                repeating.AddItem(new Item("pressure"));
                repeating.SubscriptionInterval = 20;
                int updates = 0;
                object lastValue = null;
                ManualResetEvent threeUpdates = new ManualResetEvent(false);
                // The handler can run on another thread, so Interlocked keeps the count exact. The
                // event is set on exactly the third update, and later updates leave it set.
                repeating.DeviceSubscriptionEvent += (sender, e) =>
                {
                    lastValue = e.Response.ResultCollection["pressure"].Value;
                    if (Interlocked.Increment(ref updates) == 3)
                        threeUpdates.Set();
                };
                device.AddSubscription(repeating);
                repeating.Subscribe();
                // lastValue is checked only after three updates have arrived and the subscription
                // has been removed, so it holds a value read from the table and not null.
                Assert.True(threeUpdates.WaitOne(5000));
                device.RemoveSubscription(repeating);
                Assert.Equal(1.5f, lastValue);

                IDeviceDataSubscription once = device.CreateSubscription("once", "S");
                once.AddItem(new Item("pressure"));
                once.SubscriptionInterval = 20;
                // This subscription is started with Subscribe alone, unlike the first one, which
                // is also added to the device. The pause leaves time for repeated reads, so a
                // count of exactly 1 shows that it stopped after one update.
                once.isUpdateOnce = true;
                int onceUpdates = 0;
                once.DeviceSubscriptionEvent += (sender, e) => Interlocked.Increment(ref onceUpdates);
                once.Subscribe();
                Thread.Sleep(300);
                Assert.Equal(1, onceUpdates);
                Assert.True(once.UpdatedOnce);
            }
        }

        [Fact]
        public void FeaturesOfTheUIConfigurationDecideExpressionsOnceRead()
        {
            using (SOLRELIOContainer container = UIDeviceTests.CreateContainer())
            {
                TestDevice device = CreateDevice(container);
                // The empty expression matches. A feature that has not been read does not match,
                // because TestFeature.IsFeatureEnabled requires IsInitialized.
                Assert.True(device.IsFeatureSetMatch(""));
                Assert.False(device.IsFeatureSetMatch("IsMetric"));

                bool allRead = false;
                device.FeatureManager.AllFeaturesReadComplete += () => allRead = true;
                // TestFeature.Read raises its event within the call, so ReadAll completes before
                // it returns and allRead is checked without waiting.
                device.FeatureManager.ReadAll();
                Assert.True(allRead);
                // These results follow from IsMetric being configured "on" and IsHighPower not.
                // The name Unknown belongs to no feature and never matches.
                Assert.True(device.IsFeatureSetMatch("IsMetric"));
                Assert.True(device.IsFeatureSetMatch("!IsHighPower && IsMetric"));
                Assert.False(device.IsFeatureSetMatch("IsHighPower && IsMetric"));
                Assert.True(device.IsFeatureSetMatch("IsHighPower || IsMetric"));
                Assert.False(device.IsFeatureSetMatch("Unknown"));

                // Expire clears every feature's IsInitialized. RefreshFeatures then reads only the
                // features that the listed expressions name, so IsHighPower stays unread.
                device.FeatureManager.Expire();
                device.RefreshFeatures(new List<string> { "IsMetric" });
                Assert.True(device.FeatureManager.GetFeature("IsMetric").IsInitialized);
                Assert.False(device.FeatureManager.GetFeature("IsHighPower").IsInitialized);
            }
        }

        [Fact]
        public void ResourceProviderGivesTheTextsOfTheLoadedLanguageAndTheKeysItLacks()
        {
            ResourceProvider provider = new ResourceProvider(ConfigurationTests.TestPackage(), null, new NullLogger());
            Assert.True(provider.Load("_1033.Application.lang"));
            Assert.Equal("Pressure gauge", provider.GetString("res_DeviceName"));
            // A key the loaded language lacks comes back unchanged as its own text.
            Assert.Equal("res_Missing", provider.GetString("res_Missing"));

            List<string> changes = new List<string>();
            provider.LanguageChanged += language => changes.Add(language);
            // Only the known language 1031 raises LanguageChanged; 9999 raises nothing. After the
            // change, texts come from language 1031 without another Load call.
            provider.OnLanguageChanged("1031");
            provider.OnLanguageChanged("9999");
            Assert.Equal(new List<string> { "1031" }, changes);
            Assert.Equal("Manometer", provider.GetString("res_DeviceName"));
        }

        [Fact]
        public void ChangeManagerSeesACounterThatDiffersFromItsMapAndTheDeviceExpiresItsCache()
        {
            using (SOLRELIOContainer container = UIDeviceTests.CreateContainer())
            {
                TestDevice device = CreateDevice(container);
                // The device answers 4 while the manager's map holds 3. That difference should
                // raise ConfigurationChanged, store 4 in the map and expire the device's cache
                // exactly once.
                device.Values["config_change_counter"] = 4;
                DTMWPGChangeCounterConfig manager = new DTMWPGChangeCounterConfig(device, 1, new NullLogger());
                manager.SetConfigurationData("config_change_counter=3");
                device.StartWatching(manager);
                ManualResetEvent changed = new ManualResetEvent(false);
                manager.ConfigurationChanged += (sender, e) => changed.Set();

                Assert.True(changed.WaitOne(5000));
                Assert.Equal("config_change_counter=4", manager.GetConfigurationData());
                Assert.Equal(1, device.ExpireCalls);
            }
        }
    }

    /// <summary>A client device over a table of values.</summary>
    public class TestDevice : ClientDevice
    {
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public int ExpireCalls;

        public TestDevice(DeviceDefinition deviceDefinition, IDPIContainer dpiContainer)
            : base(deviceDefinition, dpiContainer)
        {
        }

        /// <summary>
        /// InitializeConfigChangeManager is protected, so the tests reach it through this method.
        /// </summary>
        public void StartWatching(ConfigChangeManager manager)
        {
            InitializeConfigChangeManager(manager);
        }

        protected override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            values = new ItemValueResultCollection();
            foreach (Item item in itemsToRead)
                values.Add(new ItemValueResult(item.Name, Values.ContainsKey(item.Name) ? Values[item.Name] : null, StatusCode.Good));
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            return StatusCode.Good;
        }

        protected override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // Values is left untouched and the result collection stays empty, so a write never
            // shows in later reads.
            resultCollection = new ItemResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            return StatusCode.Good;
        }

        /// <summary>
        /// The remaining overrides do nothing or give fixed answers. ShowUserDialog always returns
        /// OK, so no dialog can stop a test.
        /// </summary>
        public override void CancelRequests(string sessionID, bool ignoreWriteRequests = true) { }
        public override bool ExpireCache() { Interlocked.Increment(ref ExpireCalls); return true; }
        public override bool ExpireCacheParameters(List<string> parameters) { return true; }
        public override bool IsObserver() { return false; }
        public override void LogAuditTrailVaraibleEvents(List<VariableAuditTrailData> auditTrailCollection) { }
        public override MessageBoxResult ShowUserDialog(string msgContent, string title, MessageButtons msgBoxBtn, MessageType msgType, MessageDefault defaultBtn, bool localizedString = false) { return MessageBoxResult.OK; }
    }

    /// <summary>A feature of the test package's UI configuration: enabled once read when its value is "on".</summary>
    public class TestFeature : IFeature
    {
        private readonly string _Value;

        /// <summary>
        /// The device and logger arguments are not kept.
        /// </summary>
        public TestFeature(string name, string value, IDeviceBase device, ILogger logger)
        {
            Name = name;
            _Value = value;
        }

        public string Name { get; private set; }
        public bool IsInitialized { get; private set; }
        public event FeatureReadDelegate OnFeatureRead;

        /// <summary>
        /// Marks the feature as read and raises OnFeatureRead with its name before returning.
        /// </summary>
        public void Read()
        {
            IsInitialized = true;
            if (OnFeatureRead != null)
                OnFeatureRead(this, new FeatureChangedEventArgs(Name));
        }

        /// <summary>
        /// The name argument is ignored. The result is true only after Read and only when the
        /// configured value is "on"; Expire makes it false again until the next Read.
        /// </summary>
        public bool IsFeatureEnabled(string name) { return IsInitialized && _Value == "on"; }
        public void Expire() { IsInitialized = false; }
    }
}
