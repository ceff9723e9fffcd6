/*
 * PDQControlDefinition adds no members; everything it has comes from the control definition.
 */
using System;
using SOLRELIO.Configuration;
using SOLRELIO.Common;

namespace SOLRELIO.Controls
{
    [Serializable]
    public class PDQControlDefinition : ControlDefinition
    {
        public PDQControlDefinition()
        {
        }
    }
}
