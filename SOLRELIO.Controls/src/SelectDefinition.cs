using SOLRELIO.Configuration;
using SOLRELIO.Common;

namespace SOLRELIO.Controls
{
    using System;
    /// <summary>
    /// This base adds nothing; its line variant is the one that adds attributes.
    /// </summary>
    [Serializable]
    public class SelectDefinition : ControlDefinition
    {
        public SelectDefinition()
        {
        }
    }

    /// <summary>
    /// When attributes are absent, the margin and weight strings stay null and editing stays off.
    /// </summary>
    [Serializable]
    public class LineSelectDefinition : SelectDefinition
    {
        public LineSelectDefinition()
        {

        }

        #region XML Schema Fields

        /// <summary>
        /// Gets or sets the label Margin value
        /// </summary>
        [ConfigXMLField("labelMargin")]
        public string LabelMargin { get; set; }

        /// <summary>
        /// Gets or sets the font Weight value
        /// </summary>
        [ConfigXMLField("fontWeight")]
        public string FontWeight { get; set; }

        /// <summary>
        /// Gets or sets the is Editable value
        /// </summary>
        [ConfigXMLField("isEditable")]
        public bool IsEditable { get; set; }

        #endregion
    }
}
