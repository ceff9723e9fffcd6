/*
 * Control definition that the widget and group box definitions build on; it adds no members
 * itself.
 */
using System;
using SOLRELIO.Configuration;
using SOLRELIO.Common;

namespace SOLRELIO.Controls
{
    [Serializable]
    public class ContainerDefinition : ControlDefinition
    {
        ///<summary>
        /// Constrcutor 
        /// </summary>
        public ContainerDefinition()
        {

        }
    }
}
