/*
 * Configuration elements for tables: a layout with a column-reorder flag, header and body parts
 * preset to the names "Header" and "Body", columns with style and width-type strings, and rows
 * with no fields of their own.
 */
using System;

using SOLRELIO.Configuration;

using SOLRELIO.Common;
using SOLRELIO.Util;

namespace SOLRELIO.Controls
{
    [Serializable]
    public class TableLayoutDefinition : ControlDefinition
    {
        public TableLayoutDefinition()
        {
            // Column reordering stays off until canUserReorderColumns is set to true.
            CanUserReorderColumns = false;
        }

        #region Config XML Fields
        [ConfigXMLField("canUserReorderColumns")]
        public bool CanUserReorderColumns { get; set; } 
        #endregion

    }

    [Serializable]
    public class TableHeaderDefinition : ControlDefinition
    {
        public TableHeaderDefinition()
        {
            this.Name = "Header";
        }

    }

    [Serializable]
    public class TableBodyDefinition : ControlDefinition
    {
        public TableBodyDefinition()
        {
            this.Name = "Body";
        }
    }

    [Serializable]
    public class TableColumnDefinition : ControlDefinition
    {
        public TableColumnDefinition()
        {

        }

        [ConfigXMLField("style")]
        public string Style { get; set; }

        /// <summary>
        /// WidthType is a free-form string; this class neither checks nor interprets its value.
        /// </summary>
        [ConfigXMLField("widthType")]
        public string WidthType { get; set; }

    }
    [Serializable]
    public class TableRowDefinition : ControlDefinition
    {
        public TableRowDefinition()
        {

        }
    } 
}
