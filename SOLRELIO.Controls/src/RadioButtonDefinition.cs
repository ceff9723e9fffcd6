using SOLRELIO.Configuration;
using SOLRELIO.Common;
using System;

namespace SOLRELIO.Controls
{
    /// <summary>
	/// This class act as XML deserizliaing file to RadioButton Widget.
	/// </summary>
    [Serializable]
    public class RadioButtonDefinition : ControlDefinition
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public RadioButtonDefinition()
        {
        }

        /// <summary>
        /// This is null when the XML has no imageSource attribute.
        /// </summary>
        private string _ImageSource;

        /// <summary>
        /// Gets or sets the value of Image Source
        /// </summary>
        [ConfigXMLField("imageSource")]
        public string ImageSource
        {
            get { return this._ImageSource; }
            set { this._ImageSource = value; }
        }

        /// <summary>
        /// The margins are kept as raw strings exactly as they appear in the XML.
        /// </summary>
        [ConfigXMLField("imageMargin")]
        public string ImageMargin { get; set; }

        [ConfigXMLField("radiobuttonMargin")]
        public string RadiobuttonMargin { get; set; }
    }
}
