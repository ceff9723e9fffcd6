/*
 * Layout definition for a group control with a unitLabel attribute; the constructor sets UnitLabel
 * to an empty string so that it starts out non-null.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using System;
namespace SOLRELIO.Controls
{
    [Serializable]
    public class GroupControlDefinition : LayoutDefinition
    {
        public GroupControlDefinition()
        {
            UnitLabel = string.Empty;
        }
        [ConfigXMLField("unitLabel")]
        public string UnitLabel { get; set; }
    }
}
