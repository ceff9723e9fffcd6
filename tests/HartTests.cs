/*
 * Runs HartDataSource on the test package's HART commands against a HartDevice that answers from
 * HartDevice.xml. xUnit builds a new instance for each test, so the constructor loads a fresh
 * configuration, device and data source, and a write in one test never shows in another. Read and
 * Write wrap the data source calls and drop the diagnostics. The tests cover writes that need a
 * read first, writes that only reach the cache, decoding of replies, unimplemented commands and
 * the byte layouts of HartEncoding.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DTMWPG.Stubs;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Device;
using SOLRELIO.HART;
using Xunit;

namespace DTMWPG.Tests
{
    /// <summary>
    /// The HART data source on the test package's commands (Data/TestPackage/HartConfiguration.xml),
    /// talking to the device stand-in with the values of Data/HartDevice.xml.
    /// </summary>
    public class HartTests
    {
        /// <summary>
        /// Used by every read and write that must reach the device; the cached read below builds
        /// its own context.
        /// </summary>
        private static readonly OperationContext Online = new OperationContext { OperationMode = OperationMode.Online };
        private readonly HartDataSource _DataSource;

        public HartTests()
        {
            HartConfiguration configuration = new HartConfiguration();
            Assert.True(configuration.Load(ConfigurationTests.TestPackage().GetFileStream("HartConfiguration.xml")));
            // The device is built from the same configuration as the data source, so both sides
            // agree on command layouts.
            HartDevice device = new HartDevice(configuration, Path.Combine(ConfigurationTests.TestPackageFolder, "HartDevice.xml"));
            // the DTM's type loader finds DTMWPGBL in the package folder; here it is loaded by name
            Assembly.Load("DTMWPGBL");
            _DataSource = new HartDataSource(configuration, device, new TypeLoader(null, new NullLogger()), new NullLogger());
        }

        /// <summary>
        /// Builds one Item per name and returns the values, which are indexed by item name; the
        /// overall status comes back through status.
        /// </summary>
        private ItemValueResultCollection Read(OperationContext context, out StatusCode status, params string[] names)
        {
            ItemCollection items = new ItemCollection();
            items.AddRange(names.Select(name => new Item(name)));
            ItemValueResultCollection values;
            DiagnosticInfoCollection diagnostics;
            status = _DataSource.Read(context, items, out values, out diagnostics);
            return values;
        }

        private StatusCode Write(string name, object value)
        {
            ItemResultCollection results;
            DiagnosticInfoCollection diagnostics;
            // Writes one value per call in online mode and returns only the overall status.
            return _DataSource.Write(Online, new ItemValueCollection { new ItemValue(name, value) }, out results, out diagnostics);
        }

        [Fact]
        public void WriteCommandReadsTheMissingRequestValuesFirstAndChangesTheDevice()
        {
            Assert.True(StatusCode.IsGood(Write("upper_range", 250f)));

            StatusCode status;
            // The read is online, so these values show what the device holds after the write.
            ItemValueResultCollection values = Read(Online, out status, "range_units", "upper_range", "lower_range");
            Assert.True(StatusCode.IsGood(status));
            Assert.Equal(250f, values["upper_range"].Value);
            // without the read before the write the device would have got zeros for these
            Assert.Equal(7u, values["range_units"].Value);
            Assert.Equal(-1.5f, values["lower_range"].Value);
        }

        [Fact]
        public void WriteCommandWhoseMissingRequestValuesCannotBeReadSendsNothing()
        {
            // a device without command 15: the range units and the lower range cannot be read
            string dataFile = Path.GetTempFileName();
            // The copy differs from HartDevice.xml only by this literal replacement, which must
            // match that file's text exactly, or the test runs against the full device.
            File.WriteAllText(dataFile, File.ReadAllText(Path.Combine(ConfigurationTests.TestPackageFolder, "HartDevice.xml")).Replace("15 35 48", "35 48"));
            HartConfiguration configuration = new HartConfiguration();
            Assert.True(configuration.Load(ConfigurationTests.TestPackage().GetFileStream("HartConfiguration.xml")));
            // channel.Commands is checked below for command 35, so the write command must not go
            // out once the read of its missing values has failed.
            HeldChannel channel = new HeldChannel(new HartDevice(configuration, dataFile));
            HartDataSource dataSource = new HartDataSource(configuration, channel, new TypeLoader(null, new NullLogger()), new NullLogger());

            ItemResultCollection results;
            DiagnosticInfoCollection diagnostics;
            Assert.True(StatusCode.IsError(dataSource.Write(Online, new ItemValueCollection { new ItemValue("upper_range", 250f) }, out results, out diagnostics)));
            Assert.DoesNotContain(35, channel.Commands);
            File.Delete(dataFile);
        }

        [Fact]
        public void StaticValueWriteChangesOnlyTheCache()
        {
            // the command has no number: anything sent would get "command not implemented"
            Assert.True(StatusCode.IsGood(Write("display_precision", 3)));

            StatusCode status;
            // Cached mode does not ask the device, so the 3 has to come from the cache the write
            // filled.
            Assert.Equal(3, Read(new OperationContext { OperationMode = OperationMode.Cached }, out status, "display_precision")["display_precision"].Value);
        }

        [Fact]
        public void OperationalCommandReadDecodesBitsOfOneByteAndAScaledValue()
        {
            StatusCode status;
            // All three items are answered by one read, two as bits of a single reply byte and one
            // as a scaled number.
            ItemValueResultCollection values = Read(Online, out status, "high_power_active", "pressure_alarm", "supply_voltage");

            Assert.True(StatusCode.IsGood(status));
            Assert.Equal(false, values["high_power_active"].Value);
            Assert.Equal(true, values["pressure_alarm"].Value);
            // Compared to six decimal places, because the scaled value is a double that need not
            // equal 3.6 exactly.
            Assert.Equal(3.6, (double)values["supply_voltage"].Value, 6);
        }

        [Fact]
        public void UnimplementedCommandMakesItsItemsBad()
        {
            StatusCode status;
            // join_status comes from a command the device does not implement and range_units from
            // one it does, so the two results differ within a single read.
            ItemValueResultCollection values = Read(Online, out status, "join_status", "range_units");

            // One failed item makes the whole read's status bad, while the other item keeps its
            // good status.
            Assert.True(StatusCode.IsBad(status));
            Assert.Equal(64, values["join_status"].StatusCode.SpecErrorCode);
            Assert.True(StatusCode.IsError(values["join_status"].StatusCode));
            Assert.True(StatusCode.IsGood(values["range_units"].StatusCode));
        }

        [Fact]
        public void EncodingFollowsTheHartByteLayouts()
        {
            // The sizes are byte counts, and the values are chosen so that each one exercises a
            // different layout of the encoder.
            List<IParameter> parameters = new List<IParameter>
            {
                Field("tag", "PackedASCII", 3, "ab"),
                Field("upper_range", "Float", 4, 1f),
                Field("device_type", "Unsigned", 2, 0x266C),
                Field("long_tag", "Latin1", 4, "Äb")
            };

            byte[] data = HartEncoding.Encode(parameters);
            // Fields are laid end to end with no separators, thirteen bytes in all. Packed ASCII
            // takes three bytes for four six-bit characters. The float is four big-endian bytes,
            // so 1f is 3F 80 00 00. The unsigned value takes two big-endian bytes. Latin-1 takes
            // four bytes, with the two unused ones zero.
            Assert.Equal(new byte[] { 0x04, 0x28, 0x20, 0x3F, 0x80, 0, 0, 0x26, 0x6C, 0xC4, 0x62, 0, 0 }, data);

            // The values are cleared first so the assert sees only what Decode writes back.
            parameters.ForEach(parameter => parameter.Value = null);
            HartEncoding.Decode(data, parameters);
            // Packed ASCII has no lower case, so ab returns as AB; the unsigned field comes back
            // as a uint, and the trailing Latin-1 zeros are dropped.
            Assert.Equal(new object[] { "AB", 1f, 0x266Cu, "Äb" }, parameters.Select(parameter => parameter.Value));
        }

        /// <summary>
        /// The parameter is built from a bare reply definition holding only a name, a type and a
        /// size, which is all that Encode and Decode are given here.
        /// </summary>
        private static IParameter Field(string name, string dataType, int size, object value)
        {
            return new Parameter(new ReplyDefinition { Name = name, DataType = dataType, Size = size }) { Value = value };
        }
    }
}
