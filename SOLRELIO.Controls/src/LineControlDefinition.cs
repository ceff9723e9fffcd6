/*
 * A family of line control definitions. The base presets TypeOf to "LineControl", and each
 * subclass constructor then sets the inherited ShowUnit flag; LineLabel and LineDate also replace
 * TypeOf.
 */
using System;
using SOLRELIO.Common;

namespace SOLRELIO.Controls
{
    [Serializable]
    public class LineControlDefinition : ControlDefinition
    {
        public LineControlDefinition()
        {
            TypeOf = "LineControl";
        }
    }

    [Serializable]
    public class LineLabelDefinition : LineControlDefinition
    {
        public LineLabelDefinition()
        {
            ShowUnit = true;
            TypeOf = "LineLabel";
        }
    }

    [Serializable]
    public class LineDateDefinition: LineControlDefinition
    {
        public LineDateDefinition()
        {
            ShowUnit = false;
            TypeOf = "LineDate";
           
        }
    }

    [Serializable]
    public class LineTextDefinition : LineControlDefinition
    {
        /// <summary>
        /// The base constructor runs first, so TypeOf stays "LineControl"; this constructor only
        /// turns ShowUnit on.
        /// </summary>
        public LineTextDefinition()
        {
            ShowUnit = true;
        }
    }

}
