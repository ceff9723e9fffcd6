using SOLRELIO.Configuration;
using SOLRELIO.Common;
using System;

namespace SOLRELIO.Controls
{
    /// <summary>
	/// This class act as XML deserizliaing file to StaticTextBlock Widget.
	/// </summary>
    [Serializable]
    public class StaticTextBlockDefinition : ControlDefinition
    {
        private string _FontWeight;
        private int _FontSize;
        private string _FieldWidth;
      
        /// <summary>
        /// Constructor
        /// </summary>
        public StaticTextBlockDefinition()
        {
            // The default font weight is "Normal"; the font size stays at zero unless it is set.
            _FontWeight = "Normal";
        }

        /// <summary>
        /// Gets or sets the value of font weight
        /// </summary>
        [ConfigXMLField("fontWeight")]
        public string FontWeight
        {
            get
            {
                return _FontWeight;
            }
            set
            {
                _FontWeight = value;
            }
        }

        /// <summary>
        /// Gets or sets the value of font size
        /// </summary>
        [ConfigXMLField("fontSize")]
        public int FontSize
        {
            get { return _FontSize; }
            set { _FontSize = value; }
        }

        /// <summary>
        /// Sets/Gets Field Width
        /// </summary>
        [ConfigXMLField("fieldWidth")]
        public string FieldWidth
        {
            get
            {
                // Both a null and an empty width come back as "600".
                if (string.IsNullOrEmpty(_FieldWidth))
                {
                    return "600";
                }
                else
                {
                    return _FieldWidth;
                }
            }
            set { _FieldWidth = value; }
        }

        [ConfigXMLField("textWrapping")]
        public string TextWrapping
        {
            // This is null when the attribute is missing.
            get;
            set;
        }
    }
}
