/*
 * Two image control definitions. ImageDefinition adds an imageSource attribute and turns
 * NavigationEvent off. ImageStateDefinition adds defaultState and windowType attributes.
 */
using System;
using SOLRELIO.Configuration;
using SOLRELIO.Common;

namespace SOLRELIO.Controls
{
    /// <summary>
	/// This class act as XML deserizliaing file to image Widget.
	/// </summary>
    [Serializable]
    public class ImageDefinition : ControlDefinition
    {
        [ConfigXMLField("imageSource")]
        public string ImageSource { get; set; }

        public ImageDefinition()
        {
            NavigationEvent = false;
        }

    }

    [Serializable]
    public class ImageStateDefinition : ControlDefinition
    {
        [ConfigXMLField("defaultState")]
        public string DefaultState
        {
            get;
            set;
        }

        [ConfigXMLField("windowType")]
        public string WindowType
        {
            get;
            set;
        }

    /// <summary>
    /// Defaults DefaultState to "Active" and sets the inherited Type property, not TypeOf, to
    /// "image".
    /// </summary>
    public ImageStateDefinition()
    {
        DefaultState = "Active";
        Type = "image";
    }
}
}
