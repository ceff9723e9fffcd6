/*
 * Grid control definition whose constructor presets defaults in the inherited fields: _Height 200,
 * _Width 800, and _left and _top 0.
 */
using System;
using SOLRELIO.Common;
using SOLRELIO.Configuration;

namespace SOLRELIO.Controls
{
    [Serializable]
    public class GridControlDefinition : ControlDefinition
    {
        ///<summary>
        /// Constructor
        /// </summary>
        public GridControlDefinition()
        {
            _Height = 200;
            _Width = 800;
            _left = 0;
            _top = 0;
        }      
    }
}
