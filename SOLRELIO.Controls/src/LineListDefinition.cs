/*
 * Two line control definitions, for a list and a list box, that add nothing of their own; both
 * inherit TypeOf "LineControl" from the base constructor.
 */
using SOLRELIO.Common;
namespace SOLRELIO.Controls
{
    using System;
    [Serializable]
    public class LineListDefinition : LineControlDefinition
    {
        public LineListDefinition()
        {

        }
    }

    [Serializable]
    public class LineListBoxDefinition : LineControlDefinition
    {
        public LineListBoxDefinition()
        {

        }
    }
}
