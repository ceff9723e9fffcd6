using SOLRELIO.Common;
using SOLRELIO.Configuration;
using System;

namespace SOLRELIO.Controls
{
    /// <summary>
	/// This class act as XML deserizliaing file to Button Widget.
	/// </summary>
    [Serializable]
    public class ButtonDefinition : ControlDefinition
    {
        private string _ActionType;
        private string _Action;
        private string _HorizontalAlignment;
        private int _minwidth;
        private int _minheight;

        /// <summary>
        /// Constructor
        /// </summary>
        public ButtonDefinition()
        {
            // An action type of "Event" is used when the attribute is absent.
            _ActionType = "Event";
            _HorizontalAlignment = "Stretch";
        }

        /// <summary>
        ///Gets or sets the value of 'Action' 
        /// </summary>
        [ConfigXMLField("action")]
        public string Action
        {
            get
            {
                // With no action attribute, the button's Name is used as its action.
                if (_Action == null)
                    return Name;
                else
                    return _Action;
            }
            set { _Action = value; }
        }

        /// <summary>
        ///Gets or sets the value of ''ActionType'  
        /// </summary>
        [ConfigXMLField("actionType")]
        public string ActionType
        {
            get { return _ActionType; }
            set { _ActionType = value; }
        }

        [ConfigXMLField("horizontalAlignment")]
        public string HorizontalAlignment
        {
            get
            {
                return _HorizontalAlignment;
            }
            set
            {
                _HorizontalAlignment = value;
            }
        }

        /// <summary>
        /// Min Width
        /// </summary>
        [ConfigXMLField("minwidth")]
        public int MinWidth
        {
            // Both minimum sizes stay at zero unless they are set in the XML.
            get { return _minwidth; }
            set { _minwidth = value; }
        }

        /// <summary>
        /// Min Height
        /// </summary>
        [ConfigXMLField("minheight")]
        public int MinHeight
        {
            get { return _minheight; }
            set { _minheight = value; }
        }

        /// <summary>
        /// Style
        /// </summary>
        [ConfigXMLField("style")]
        public string Style { get; set; }
    }
}
