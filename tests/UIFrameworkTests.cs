/*
 * Tests rules of the UI framework that need no WPF. It covers alert conditions evaluated over read
 * results, the parsing of condition text into prefix order and distinct names, and value
 * comparison by data type. Each test builds its objects directly with a NullLogger, so no
 * container or device is needed.
 */
using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.Data;
using SOLRELIO.Util;
using Xunit;

namespace DTMWPG.Tests
{
    /// <summary>The WPF-free rules of the UI framework: conditions of alerts and features, value comparison.</summary>
    public class UIFrameworkTests
    {
        [Fact]
        public void AlertConditionIsEvaluatedOverReadResults()
        {
            AlertExpression expression = new AlertExpression(new NullLogger());
            ItemValueResultCollection results = new ItemValueResultCollection
            {
                new ItemValueResult("overpressure", 1, StatusCode.Good),
                new ItemValueResult("simulation_active", 0, StatusCode.Good)
            };

            // overpressure is 1 and simulation_active is 0, so Not simulation_active is true and
            // the whole condition holds.
            Assert.True(expression.Evaluate("overpressure And Not simulation_active", results));
            // And binds tighter than Or: (simulation_active And sensor_fail) Or overpressure.
            Assert.True(expression.Evaluate("simulation_active And sensor_fail Or overpressure", results));
            // Both groups contain simulation_active, which is 0, so both Ands are false and so is
            // their Or.
            Assert.False(expression.Evaluate("(overpressure And simulation_active) Or (sensor_fail And simulation_active)", results));
            // Changing the stored value in place makes Not simulation_active false, so the same
            // condition now fails.
            results["simulation_active"].Value = 1;
            Assert.False(expression.Evaluate("overpressure And Not simulation_active", results));
        }

        [Fact]
        public void ExpressionParserGivesPrefixOrderAndNames()
        {
            ExpressionParser words = new ExpressionParser("A And Not (B Or C)");
            // Each operator comes before its operands: And, then A, then Not over the Or of B and
            // C.
            Assert.Equal(new[] { "And", "A", "Not", "Or", "B", "C" }, words.PrefixArray);
            // FeatureList holds only operand names, in order of first appearance.
            Assert.Equal(new[] { "A", "B", "C" }, words.FeatureList);

            // Not binds tighter than And, And tighter than Or; the plain operand of Or comes first.
            ExpressionParser symbols = new ExpressionParser("a && !b || a");
            Assert.Equal(new[] { "Or", "a", "And", "a", "Not", "b" }, symbols.PrefixArray);
            // a appears twice in the text but is listed once.
            Assert.Equal(new[] { "a", "b" }, symbols.FeatureList);
        }

        [Fact]
        public void ValueComparerComparesByDataType()
        {
            // With the Float type, the text "5.0" is read as a number, so it equals 5f.
            Assert.Equal(0, new ValueComparer("Float", new NullLogger()).Comapre(5f, "5.0"));
            // a typed "0.1" is the device's 0.1f
            Assert.Equal(0, new ValueComparer("Float", new NullLogger()).Comapre(0.1f, "0.1"));
            Assert.Equal(0, new ValueComparer("Bool", new NullLogger()).Comapre(true, "True"));
            // With the String type the texts are compared as they stand, so "5.0" and "5" differ.
            Assert.NotEqual(0, new ValueComparer("String", new NullLogger()).Comapre("5.0", "5"));
            // A null value differs from 0.
            Assert.NotEqual(0, new ValueComparer("Unsigned", new NullLogger()).Comapre(null, 0));
            // Two nulls compare as equal.
            Assert.Equal(0, new ValueComparer("Unsigned", new NullLogger()).Comapre(null, null));

            // Both bounds are inclusive: 10 is within 1 to 10, while 11 in the next line is not.
            Assert.True(ValueComparer.IsValueWithInRange<long>(10, 1, 10));
            Assert.False(ValueComparer.IsValueWithInRange<long>(11, 1, 10));
        }
    }
}
