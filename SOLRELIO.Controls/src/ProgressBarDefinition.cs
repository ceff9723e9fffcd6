/*
 * Progress bar control definition read from the minimum, maximum and foreground XML attributes.
 * The constructor sets nothing, so Minimum and Maximum start at zero and Foreground starts at
 * null.
 */
using System;
using SOLRELIO.Configuration;
using SOLRELIO.Common;

namespace SOLRELIO.Controls
{
    [Serializable]
    public class ProgressBarDefinition : ControlDefinition
    {
        [ConfigXMLField("minimum")]
        public int Minimum { get; set; }

        [ConfigXMLField("maximum")]
        public int Maximum { get; set; }

        [ConfigXMLField("foreground")]
        public string Foreground { get; set; }

        public ProgressBarDefinition()
        {
           
        }
       
    }
}
