/*
 * Configuration elements for charts: ChartControlDefinition adds limit, color and time-window
 * fields to ControlDefinition, and DataPointDefinition is a ControlDefinition with nothing of its
 * own.
 */
using System;

using SOLRELIO.Configuration;

using SOLRELIO.Common;
using SOLRELIO.Util;

namespace SOLRELIO.Controls
{
    [Serializable]
    public class ChartControlDefinition : ControlDefinition
    {
        public ChartControlDefinition()
        {
            // Charts start with this BackColor in place of the base default; it is kept as a
            // string here, not parsed.
            base.BackColor = "000000FF";
        }
        #region Config XML Fields

        [ConfigXMLField("chartLimit")]
        public string ChartLimit { get; set; }

        /// <summary>
        /// MinutesToShow reads 10 until it is set.
        /// </summary>
        private int _MinutesToShow = 10;

        [ConfigXMLField("minutesToShow")]
        public int MinutesToShow
        {
            get { return _MinutesToShow; }
            set { _MinutesToShow = value; }
        }

        [ConfigXMLField("lowerLimit")]
        public string LowerLimit { get; set; }

        [ConfigXMLField("upperLimit")]
        public string UpperLimit { get; set; }

        [ConfigXMLField("color")]
        public string Color { get; set; }

        #endregion
    }
    
    [Serializable]
    public class DataPointDefinition:ControlDefinition
    {
        public DataPointDefinition()
        {

        }
    }

}
