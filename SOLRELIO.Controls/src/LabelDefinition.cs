using SOLRELIO.Common;
using System;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// A marker definition with no attributes of its own.
    /// </summary>
    [Serializable]
    public class LabelDefinition : ControlDefinition
    {
        public LabelDefinition()
        {
        }
    }
}
