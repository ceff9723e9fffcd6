using System;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
namespace SOLRELIO.Controls
{
    [Serializable]
    public class PVAssignmentDefinition : ControlDefinition
    {
        /// <summary>
        /// Gets or sets the value of 'controltype' attribute value
        /// </summary>
        [ConfigXMLField("controltype")]
        public string ControlType { get; set; }

        /// <summary>
        /// Gets or sets the value of 'horizontalAlignment' attribute value
        /// </summary>
        [ConfigXMLField("horizontalAlignment")]
        public bool HorizontalAlignment
        {
            get {
                return _horizontalAlignment;
            }
            set {
                _horizontalAlignment = value;
            }
        }

        /// <summary>
        /// Gets or sets the value of 'ConstantItemName' attribute value
        /// </summary>
        [ConfigXMLField("constantItemName")]
        public string ConstantItemName { get; set; }

         bool _horizontalAlignment;

        public PVAssignmentDefinition()
        {
            
        }
    }
}
