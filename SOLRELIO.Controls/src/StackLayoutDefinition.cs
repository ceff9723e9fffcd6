using System;
using SOLRELIO.Configuration;
using SOLRELIO.Common;
using System.Windows.Controls;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// The layout strings are kept as text, so they must match the names WPF uses for orientation
    /// and alignment values.
    /// </summary>
    [Serializable]
    public class StackLayoutDefinition : LayoutDefinition
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public StackLayoutDefinition()
        {
            // By default the stack is vertical and anchored to the top left.
            Orientation = "Vertical";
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
