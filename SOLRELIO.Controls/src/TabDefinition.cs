/*
 * Configuration elements for tab widgets and their parts: the header and body definitions preset
 * Name to "Header" and "Body", and TabItemDefinition adds one flag, headerTemplateStyle, which is
 * false until set.
 */
using System;

using SOLRELIO.Configuration;

using SOLRELIO.Common;
using SOLRELIO.Util;

namespace SOLRELIO.Controls
{
    [Serializable]  
    public class TabWidgetDefinition : WidgetDefinition
    {
        public TabWidgetDefinition()
        {
         
        }

    }    
    [Serializable]
    public class TabControlDefinition : ControlDefinition
    {
        public TabControlDefinition()
        { 
        }
    }

    [Serializable]
    public class TabItemDefinition : ControlDefinition
    {
        public TabItemDefinition()
        {
            // Assigned false explicitly, the same as the bool default, so a tab item uses no
            // header template style until configured.
            HeaderTemplateStyle = false;
        }

        #region Config XML Fields
        [ConfigXMLField("headerTemplateStyle")]
        public bool HeaderTemplateStyle { get; set; }
        #endregion

    }

    [Serializable]
    public class TabHeaderDefinition : ControlDefinition
    {
        public TabHeaderDefinition()
        {
            
            // Tab headers and bodies take the same fixed names, "Header" and "Body", as the table
            // header and body definitions.
            this.Name = "Header";
        }
    }

    [Serializable]
    public class TabBodyDefinition : ControlDefinition
    {
        public TabBodyDefinition()
        {
           
            this.Name = "Body";
        }
    }

}
