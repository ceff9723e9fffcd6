/*
 * Tests the configuration layer. ConfigurationReader turns XML elements into typed definitions,
 * where attributes set both inherited and own properties and children keep document order.
 * DeviceConfiguration and DeviceRegistry then load the files of a test package kept in the Data
 * folder beside the test binaries. TestPackage, TestPackageFolder and NullLogger are shared with
 * the other test classes, which build their packages and data sources from them.
 */
using System.IO;
using System.Linq;
using System.Xml;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Controls;
using SOLRELIO.Core;
using SOLRELIO.DeviceRegister;
using SOLRELIO.Util;
using Xunit;

namespace DTMWPG.Tests
{
    public class ConfigurationTests
    {
        /// <summary>
        /// Resolved from the application base directory, so the Data folder must be copied to the
        /// build output; HartTests also reads HartDevice.xml from here.
        /// </summary>
        internal static readonly string TestPackageFolder = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Data");

        /// <summary>
        /// Each call builds a new package over TestPackageFolder, so no test shares loaded package
        /// state with another.
        /// </summary>
        internal static SOLRELIOPackage TestPackage()
        {
            return new SOLRELIOPackage(new AssemblyPackageInformation("TestPackage", "1.0.0", "", TestPackageFolder), new NullLogger());
        }

        /// <summary>
        /// Malformed text makes LoadXml throw before the reader runs. Only the root element is
        /// handed to ConfigurationReader, which picks the definition class from the element name:
        /// Button gives ButtonDefinition, Widget gives WidgetDefinition, and an unknown name gives
        /// a plain ConfigurationElement.
        /// </summary>
        private static IConfigurationElement ReadXml(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return ConfigurationReader.Read(document.DocumentElement);
        }

        [Fact]
        public void AttributesSetInheritedAndOwnPropertiesByTheirXmlNames()
        {
            // The as-cast gives null instead of throwing when the reader makes some other type, so
            // the NotNull below is what catches a wrong element mapping.
            ButtonDefinition button = ReadXml("<Button name=\"Zero\" typeOf=\"Button\" dataItem=\"pressure\" width=\"80\" visible=\"false\" minwidth=\"40\" />") as ButtonDefinition;

            Assert.NotNull(button);
            Assert.Equal("Button", button.TypeOf);
            Assert.Equal("pressure", button.DataItem);
            Assert.Equal(80, button.Width);
            Assert.False(button.Visible);
            Assert.Equal(40, button.MinWidth);
            // absent attributes keep what the constructors set
            Assert.Equal("Event", button.ActionType);
            Assert.Equal(-1, button.Height);
            Assert.True(button.Enabled);
        }

        [Fact]
        public void ChildrenAreReadInOrderAndFoundByName()
        {
            // Unknown has no definition class, yet it still counts as the second child and can be
            // found by its name.
            IConfigurationElement widget = ReadXml("<Widget name=\"W\"><View><Grid name=\"Layout\" /></View><Unknown name=\"x\" /></Widget>");

            Assert.IsType<WidgetDefinition>(widget);
            Assert.Equal(2, widget.Children.Count);
            Assert.IsType<ViewDefinition>(widget.Children[0]);
            // Layout is looked up on the View, the element that directly holds it.
            Assert.IsType<GridDefinition>(widget.Children[0].GetElement("Layout"));
            Assert.IsType<ConfigurationElement>(widget.GetElement("x"));
            Assert.True(widget.ContainsElement("x"));
            // A name no child has yields null, not an exception.
            Assert.Null(widget.GetElement("missing"));
        }

        [Fact]
        public void DeviceConfigurationFindsVariablesAndEnumerationLabels()
        {
            DeviceConfiguration configuration = new DeviceConfiguration();
            // Load returns a bool, and it must be true before the lookups below mean anything.
            Assert.True(configuration.Load(TestPackage().GetFileStream("DeviceConfiguration.xml")));

            VariableDefinition pressure = configuration.GetVariableDefinition("pressure");
            Assert.Equal("Dynamic", pressure.StorageType);
            Assert.True(pressure.IsEditable);
            // GetEnumLabel takes the enumeration name and the value as a string, so 6 and 7 each
            // map to their own label and 99 has none.
            Assert.Equal("res_psi", configuration.GetEnumLabel("pressure_units", "6"));
            Assert.Equal("res_bar", configuration.GetEnumLabel("pressure_units", "7"));
            Assert.Null(configuration.GetEnumLabel("pressure_units", "99"));
            // Single throws unless the section holds exactly one enumeration, and that enumeration
            // must have the two items looked up above.
            Assert.Equal(2, configuration.GetSection("enumSection").Children.OfType<EnumerationDefinition>().Single().Items.Count());
        }

        [Fact]
        public void RegistryGivesTheClientDeviceTypeOfADevice()
        {
            // The registry reads its device list from the package; an unknown device name gives
            // null rather than an error.
            DeviceRegistry registry = new DeviceRegistry(TestPackage(), new NullLogger());
            Assert.True(registry.Load());

            DeviceDefinition device = registry.GetDeviceDefinition("TestGauge");
            Assert.Equal("DTMWPGRev1.DTMWPGUIDevice", device.ClientDeviceDefinition.Type);
            Assert.Equal("9836", device.DeviceTypeCode);
            Assert.Equal(3, device.MaxVersion);
            Assert.Null(registry.GetDeviceDefinition("Other"));
        }
    }

    /// <summary>A logger that drops everything, for tests.</summary>
    internal class NullLogger : ILogger
    {
        /// <summary>
        /// Every member has an empty body, so logging in the code under test never affects results
        /// or throws.
        /// </summary>
        public void Debug(string message, LogType type = LogType.FileOnly) { }
        public void Info(string message, LogType type = LogType.FileOnly) { }
        public void Warning(string message, LogType type = LogType.FileOnly) { }
        public void Error(string message, LogType type = LogType.FileOnly) { }
        public void Fatal(string message, LogType type = LogType.FileOnly) { }
        public void Exception(string message, System.Exception ex, LogType type = LogType.FileOnly) { }
        public void EnterBlockMessage(string message, LogType type = LogType.FileOnly) { }
        public void LeaveBlockMessage(string message, LogType type = LogType.FileOnly) { }
    }
}
