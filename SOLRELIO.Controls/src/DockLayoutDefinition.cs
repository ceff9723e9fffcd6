using System;
using SOLRELIO.Configuration;
using SOLRELIO.Common;
using System.Windows.Controls;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Implements the Dock layout.
    /// </summary>
    [Serializable]
    public class DockLayoutDefinition : LayoutDefinition
    {
        /// <summary>
        /// Gets or Sets the is last child fill attribute value
        /// </summary>
        [ConfigXMLField("isLastChildFill")]
        public bool IsLastChildFill { get; set; }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public DockLayoutDefinition()
        {
            // By default the last child fills the remaining space.
            IsLastChildFill = true;
        }
    }
}
