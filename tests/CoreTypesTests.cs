/*
 * Checks two shared types on their own. One is how StatusCode sorts a code into good, bad and
 * error. The other is how Serializer<T> writes item values to XML text and reads them back, giving
 * null where it can do neither.
 */
using System.Collections.Generic;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Util;
using Xunit;

namespace DTMWPG.Tests
{
    public class CoreTypesTests
    {
        [Fact]
        public void StatusCodeClassifiesGoodWarningAndError()
        {
            Assert.True(StatusCode.IsGood(StatusCode.Good));
            Assert.False(StatusCode.IsError(StatusCode.Good));
            Assert.True(StatusCode.IsError(StatusCode.Bad));
            Assert.True(StatusCode.IsBad(StatusCode.Bad));

            // This hand-built code counts as neither good, error nor bad, so the three checks are
            // not complements of one another.
            StatusCode warning = new StatusCode(8, "Warning", "update in progress");
            Assert.False(StatusCode.IsGood(warning));
            Assert.False(StatusCode.IsError(warning));
            Assert.False(StatusCode.IsBad(warning));
        }

        [Fact]
        public void SerializerRoundTripsItemValuesAndRefusesWhatItCannotWrite()
        {
            ItemValueCollection values = new ItemValueCollection
            {
                new ItemValue("pressure_units", 7),
                new ItemValue("tag", "PT-101"),
                new ItemValue("upper_range", 12.5f)
            };

            // The values are an int, a string and a float, and the asserts after the round trip
            // compare against those same types, so the XML has to keep each value's type.
            string xml = Serializer<ItemValueCollection>.Serialize(values);
            ItemValueCollection back = Serializer<ItemValueCollection>.Deserialize(xml) as ItemValueCollection;

            Assert.NotNull(back);
            Assert.Equal(3, back.Count);
            Assert.Equal(7, back["pressure_units"].Value);
            Assert.Equal("PT-101", back["tag"].Value);
            Assert.Equal(12.5f, back["upper_range"].Value);

            // Failure shows as a null result, not an exception: an object array holding a plain
            // object cannot be written, and unterminated text cannot be read.
            Assert.Null(Serializer<ItemValue>.Serialize(new ItemValue("bad", new object[] { new System.Object() })));
            Assert.Null(Serializer<ItemValueCollection>.Deserialize("<notXml"));
        }
    }
}
