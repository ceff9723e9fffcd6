using System;
using SOLRELIO.Configuration;
using SOLRELIO.Common;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// A graph is a widget with a time window and a default back colour.
    /// </summary>
    [Serializable]
    public class GraphControlDefinition : WidgetDefinition
    {
        /// <summary>
        /// Ten minutes are shown when the XML has no minutesToShow attribute.
        /// </summary>
        private int _MinutesToShow = 10;
        /// <summary>
        /// GraphControlDefinition constructor method for XML
        /// deserializer
        /// </summary>
        public GraphControlDefinition()
        {
            // The colour is given as an eight-digit hex string.
            BackColor = "FF0000FF";
        }

        /// <summary>
        /// Sets or gets the value of minutes to show
        /// </summary>
        [ConfigXMLField("minutesToShow")]
        public int MinutesToShow
        {
            get { return _MinutesToShow; }
            set { _MinutesToShow = value; }
        }
    }
}
