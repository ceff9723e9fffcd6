/*
 * Layout definition whose constructor presets TypeOf to "GroupLayout"; it declares no attributes
 * of its own.
 */
using System;
using SOLRELIO.Configuration;
using SOLRELIO.Common;
using System.Windows.Controls;

namespace SOLRELIO.Controls
{
    [Serializable]
    public class BorderLayoutDefinition : LayoutDefinition
    {
        public BorderLayoutDefinition()
        {
            TypeOf = "GroupLayout";
        }
    }
}
