/*
 * Control definition for a date field; its constructor presets TypeOf to "Date".
 */
using System;
using SOLRELIO.Common;

namespace SOLRELIO.Controls
{
    [Serializable]
    public class DateDefinition : ControlDefinition
    {
        public DateDefinition()
        {
            TypeOf = "Date";
        }
    }
}
