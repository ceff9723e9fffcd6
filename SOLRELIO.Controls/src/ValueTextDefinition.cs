/*
 * Value text control definition. Like TextDefinition, its constructor presets TypeOf to "Text", so
 * the two share that type.
 */
using System;
using SOLRELIO.Configuration;
using SOLRELIO.Common;

namespace SOLRELIO.Controls
{
    [Serializable]
    public class ValueTextDefinition : ControlDefinition
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ValueTextDefinition()
        {
            TypeOf = "Text";
        }
    }
}
