/*
 * Checks the real device package, copied into the test output, through the same classes the DTM
 * uses. It covers the registry entry, the cross references inside the device configuration, and a
 * HartDataSource run against a HartDevice built from the package's HartDevice.xml. xUnit makes a
 * new instance for each test, so the constructor loads the configuration afresh every time before
 * any lookups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using DTMWPG.Stubs;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Device;
using SOLRELIO.DeviceRegister;
using SOLRELIO.HART;
using SOLRELIO.Util;
using Xunit;

namespace DTMWPG.Tests
{
    /// <summary>
    /// The device package DTMWPGRev1/DTMWPGPackage (copied beside the tests) read through the
    /// framework's own classes, and the device stand-in run on its commands and HartDevice.xml.
    /// </summary>
    public class PackageTests
    {
        private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Folder is the output directory, so the package's files must sit there for the registry
        /// and configuration loads to succeed.
        /// </summary>
        private readonly SOLRELIOPackage _Package = new SOLRELIOPackage(new AssemblyPackageInformation("DTMWPGPackage", "1.0.2", "", Folder), new NullLogger());
        /// <summary>
        /// Loaded from DeviceConfiguration.xml, so variables, enumerations, sections and HART
        /// commands all come from one file.
        /// </summary>
        private readonly HartConfiguration _Configuration = new HartConfiguration();

        public PackageTests()
        {
            Assert.True(_Configuration.Load(_Package.GetFileStream("DeviceConfiguration.xml")));
            // the DTM's type loader finds DTMWPGBL in the package folder; here it is loaded by name
            Assembly.Load("DTMWPGBL");
        }

        /// <summary>
        /// A name counts as a variable when GetVariableDefinition finds it; the checks below use
        /// this for item names, units and expression items.
        /// </summary>
        private bool IsVariable(string name)
        {
            return _Configuration.GetVariableDefinition(name) != null;
        }

        [Fact]
        public void RegistryNamesTheDeviceItsFilesAndItsClientDevice()
        {
            DeviceRegistry registry = new DeviceRegistry(_Package, new NullLogger());
            Assert.True(registry.Load());

            DeviceDefinition device = registry.GetDeviceDefinition("DTMWPG");
            // Compared as one array, so a failure shows both codes side by side.
            Assert.Equal(new[] { "96", "9836" }, new[] { device.VendorCode, device.DeviceTypeCode });
            Assert.Equal(1, device.MinVersion);
            Assert.Equal(1, device.MaxVersion);
            Assert.Equal("DTMWPGRev1.DTMWPGUIDevice", device.ClientDeviceDefinition.Type);
            // The configuration file the registry names must exist on disk under the package
            // folder.
            Assert.True(File.Exists(_Package.GetFileAbsoultePath(device.DeviceConfiguration)));
        }

        [Fact]
        public void EveryNameTheConfigurationUsesIsDefined()
        {
            // Each item name of each command must be a variable, and the message names the command
            // and the item so a failure points at the entry.
            foreach (HartCommandDefinition command in _Configuration.Commands)
                Assert.All(command.ItemNames, name => Assert.True(IsVariable(name), command.Name + ": " + name));

            Section download = _Configuration.GetSection("downloadSection");
            // The count pins the download section to twenty-four groups, so adding or removing a
            // group means updating this number.
            Assert.Equal(24, download.Children.Count);
            foreach (IConfigurationElement group in download.Children)
            {
                // Each group is named after a Bool variable, and every item under it needs both a
                // read and a write command.
                Assert.Equal("Bool", _Configuration.GetVariableDefinition(group.Name).DataType);
                Assert.All(group.Children, item => Assert.True(_Configuration.GetCommand(item.Name, CommandType.Read) != null && _Configuration.GetCommand(item.Name, CommandType.Write) != null, item.Name));
            }

            // Each expression must itself have a read command, and every item under each of its
            // states must be a variable.
            foreach (ExprCommandDefinition expression in _Configuration.GetSection("ExpressionSection").Children.OfType<ExprCommandDefinition>())
            {
                Assert.NotNull(_Configuration.GetCommand(expression.Name, CommandType.Read));
                Assert.All(expression.Children.SelectMany(state => state.Children), item => Assert.True(IsVariable(item.Name), item.Name));
            }

            foreach (VariableDefinition variable in _Configuration.Variables)
            {
                // Enumeration and unit references are optional, but when present they must
                // resolve; a unit names another variable, not a unit string.
                Assert.True(variable.Enum == null || _Configuration.GetEnumeration(variable.Enum) != null, variable.Name);
                Assert.True(variable.Unit == null || IsVariable(variable.Unit), variable.Name);
            }
            Assert.Equal("Dynamic", _Configuration.GetVariableDefinition("config_change_counter").StorageType);
            Assert.NotNull(_Configuration.GetEnumeration("pressure_units_enum"));
            Assert.NotNull(_Configuration.GetEnumeration("DialExtScUnitsEnumeration"));

            XDocument document = XDocument.Load(_Package.GetFileAbsoultePath("DeviceConfiguration.xml"));
            // Every Resource element at any depth must name, in its file attribute, a file that
            // exists in the package.
            Assert.All(document.Descendants("Resource"), resource => Assert.True(File.Exists(_Package.GetFileAbsoultePath((string)resource.Attribute("file")))));
        }

        [Fact]
        public void StandInAnswersCommandZeroAndEveryReadCommandFromItsValues()
        {
            string dataFile = _Package.GetFileAbsoultePath("HartDevice.xml");
            // The package's own configuration runs against a device that answers from the
            // package's HartDevice.xml.
            HartDataSource dataSource = new HartDataSource(_Configuration, new HartDevice(_Configuration, dataFile), new TypeLoader(_Package, new NullLogger()), new NullLogger());
            OperationContext online = new OperationContext { OperationMode = OperationMode.Online };

            ItemValueResultCollection values;
            DiagnosticInfoCollection diagnostics;
            ItemCollection identity = new ItemCollection { new Item("manufacturer_id"), new Item("DevTypeCodeExp"), new Item("software_revision") };
            Assert.True(StatusCode.IsGood(dataSource.Read(online, identity, out values, out diagnostics)));
            // The three identity items are read together and must come back as unsigned values.
            Assert.Equal(new object[] { 96u, 9836u, 1u }, identity.Select(item => values[item.Name].Value));

            // every field a numbered command carries has a value, save bits laid over a whole byte
            HashSet<string> known = new HashSet<string>(XDocument.Load(dataFile).Descendants("Value").Select(value => (string)value.Attribute("name")));
            // Only commands with a non-negative number are checked against the data file.
            foreach (HartCommandDefinition command in _Configuration.Commands.Where(command => command.Number >= 0))
            {
                IEnumerable<ParameterDefinition> fields = command.Transactions.SelectMany(transaction => transaction.Children.OfType<ParameterDefinition>());
                // Fields that carry their own Value are left out as well.
                Assert.All(fields.Where(field => field.Value == null && !(field.DataType == "Bit" && field.Offset >= 0)), field => Assert.Contains(field.Name, known));
                // Write commands get only the field check; only read commands are run against the
                // device.
                if (command.CommandType != CommandType.Read)
                    continue;
                ItemCollection items = new ItemCollection();
                items.AddRange(command.ItemNames.Select(name => new Item(name)));
                Assert.True(StatusCode.IsGood(dataSource.Read(online, items, out values, out diagnostics)), command.Name);
                // A good status alone is not enough: every returned value must be set.
                Assert.All(values, value => Assert.NotNull(value.Value));
            }
        }
    }
}
