/*
 * Property grid layout definition with no members beyond those of the layout definition.
 */
using System;
using SOLRELIO.Configuration;
using SOLRELIO.Common;

namespace SOLRELIO.Controls
{
    [Serializable]
    public class PropertyGridDefinition : LayoutDefinition
    {
        public PropertyGridDefinition()
        {

        }
    }
}
