/*
 * Space control definition with no members of its own; all of its settings come from the control
 * definition.
 */
using System;
using SOLRELIO.Configuration;
using SOLRELIO.Common;

namespace SOLRELIO.Controls
{
    [Serializable]
    public class SpaceControlDefinition : ControlDefinition
    {
        ///<summary>
        /// Constructor
        /// </summary>
        public SpaceControlDefinition()
        {
        }
    }
}
