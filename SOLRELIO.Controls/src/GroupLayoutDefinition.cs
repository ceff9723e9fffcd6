using System;
using SOLRELIO.Configuration;
using SOLRELIO.Common;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Implements the Group  layout.
    /// </summary>
    [Serializable]
    public class GroupLayoutDefinition : LayoutDefinition
    {
        /// <summary>
        /// Default Constructor
        /// </summary>

        public GroupLayoutDefinition()
        {
            // A group layout is given the SOLRELIOBorder type by default.
            TypeOf = "SOLRELIOBorder";
        }
    }
}
