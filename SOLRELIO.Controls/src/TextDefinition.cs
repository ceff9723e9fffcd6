/*
 * Text control definition whose constructor presets TypeOf to "Text".
 */
using System;
using SOLRELIO.Common;

namespace SOLRELIO.Controls
{
    [Serializable]
    public class TextDefinition : ControlDefinition
    {
        public TextDefinition()
        {
            TypeOf = "Text";
        }
    }
}
