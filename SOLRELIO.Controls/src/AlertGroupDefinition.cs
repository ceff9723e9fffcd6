/*
 * Configuration element for an alert group widget. It extends the widget definition with two
 * image-source strings, read from the activeImageSource and inActiveImageSource XML attributes.
 */
using SOLRELIO.Configuration;
using System;
using SOLRELIO.Common;

namespace SOLRELIO.Controls
{
    [Serializable]
    public class AlertGroupDefinition : WidgetDefinition
    {
        [ConfigXMLField("activeImageSource")]
        public string ActiveImageSource
        {
            get;
            set;
        }
        [ConfigXMLField("inActiveImageSource")]
        public string InActiveImageSource
        {
            get;
            set;
        }
        public AlertGroupDefinition()
        {
        }
    }
}
