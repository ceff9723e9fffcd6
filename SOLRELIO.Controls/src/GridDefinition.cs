/*
 * Layout definition for a grid with one attribute, columnCount; the constructor leaves ColumnCount
 * at zero.
 */
using System;
using SOLRELIO.Configuration;
using SOLRELIO.Common;
namespace SOLRELIO.Controls
{
    [Serializable]
    public class GridDefinition : LayoutDefinition
    {
        public GridDefinition()
        {

        }

        [ConfigXMLField("columnCount")]
        public int ColumnCount { get; set; }
    }
}
