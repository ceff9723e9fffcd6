/*
 * GaugeControlDefinition extends ControlDefinition with a gauge type, overall and optimal range
 * limits, radii for the dial parts, and a source and a color for each of six limit caps, three low
 * and three high. Limits and sources are kept as strings, so any conversion to numbers happens
 * where they are read; the radii are ints and read 0 until set. Each property is tied by
 * ConfigXMLField to the XML attribute named in its attribute.
 */
using System;

using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Util;

namespace SOLRELIO.Controls
{
    [Serializable]
    public class GaugeControlDefinition : ControlDefinition
    {
        #region Xml Config Elements
        /// <summary>
        /// The XML key is "guageType", spelled as in the property name, not "gaugeType".
        /// </summary>
        [ConfigXMLField("guageType")]
        public string GuageType
        {
            get;
            set;
        }

        //Limits for Gauge
        [ConfigXMLField("lowerLimit")]
        public string LowerLimit
        {
            get;
            set;
        }

        [ConfigXMLField("upperLimit")]
        public string UpperLimit
        {
            get;
            set;
        }

        /// <summary>
        /// The properties are OptimalRangeLow and OptimalRangeHigh, but their XML keys are the
        /// shorter optimalLow and optimalHigh.
        /// </summary>
        [ConfigXMLField("optimalLow")]
        public string OptimalRangeLow
        {
            get;
            set;
        }

        [ConfigXMLField("optimalHigh")]
        public string OptimalRangeHigh
        {
            get;
            set;
        }

        [ConfigXMLField("radius")]
        public int Radius
        {
            get;
            set;
        }

        [ConfigXMLField("scaleRadius")]
        public int ScaleRadius
        {
            get;
            set;
        }

        [ConfigXMLField("scaleLabelRadius")]
        public int ScaleLabelRadius
        {
            get;
            set;
        }

        [ConfigXMLField("rangeIndicatorRadius")]
        public int RangeIndicatorRadius
        {
            get;
            set;
        }

        //Limit Cap Sources.
        [ConfigXMLField("loLimitSource")]
        public string LoLimitSource { get; set; }

        [ConfigXMLField("loFailSource")]
        public string LoFailSource { get; set; }

        /// <summary>
        /// Key and property both spell the middle level "Warm"; each side has a Limit, Fail and
        /// Warm source and a matching color below.
        /// </summary>
        [ConfigXMLField("loWarmSource")]
        public string LoWarmSource { get; set; }

        [ConfigXMLField("hiLimitSource")]
        public string HiLimitSource { get; set; }

        [ConfigXMLField("hiFailSource")]
        public string HiFailSource { get; set; }

        [ConfigXMLField("hiWarmSource")]
        public string HiWarmSource { get; set; }

        //Limit colors.
        [ConfigXMLField("loLimitColor")]
        public string LoLimitColor { get; set; }

        [ConfigXMLField("loFailColor")]
        public string LoFailColor { get; set; }

        [ConfigXMLField("loWarmColor")]
        public string LoWarmColor { get; set; }

        /// <summary>
        /// The high colors are declared warm, fail, limit, the reverse of the low colors' order.
        /// </summary>
        [ConfigXMLField("hiWarmColor")]
        public string HiWarmColor { get; set; }

        [ConfigXMLField("hiFailColor")]
        public string HiFailColor { get; set; }

        [ConfigXMLField("hiLimitColor")]
        public string HiLimitColor { get; set; }

        #endregion
    } ;
}
