using System;
using SOLRELIO.Configuration;
using SOLRELIO.Common;
using System.Windows.Controls;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// The attribute names match those of the stack layout, but the default orientation here is
    /// horizontal.
    /// </summary>
    [Serializable]
    public class WrapLayoutDefinition : LayoutDefinition
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public WrapLayoutDefinition()
        {
            // By default items wrap horizontally from the top left.
            Orientation = "Horizontal";
            VerticalAlignment = "Top";
            HorizontalAlignment = "Left";
        }

        /// <summary>
        /// Orientation attribute value
        /// </summary>
        [ConfigXMLField("orientation")]
        public string Orientation { get; set; }

        /// <summary>
        /// Vertical Alignment attribute value
        /// </summary>
        [ConfigXMLField("verticalAlignment")]
        public string VerticalAlignment { get; set; }

        /// <summary>
        /// Horizontal Alignment attribute value
        /// </summary>
        [ConfigXMLField("horizontalAlignment")]
        public string HorizontalAlignment { get; set; }
    }
}
