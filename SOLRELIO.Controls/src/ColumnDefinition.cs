using SOLRELIO.Configuration;
using System;

namespace SOLRELIO.Controls
{
    [Serializable]
    public class ColumnDefinition : ConfigurationElement
    {
        #region Constructors
        public ColumnDefinition()
        {
            // The width defaults to 800 when the attribute is absent.
            Width = 800;
        }
        #endregion

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        /// <value>The width.</value>
        [ConfigXMLField("width")]
        public int Width { get; set; }
    }
}
