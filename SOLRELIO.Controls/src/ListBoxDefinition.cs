using SOLRELIO.Common;
using System;

namespace SOLRELIO.Controls
{
    /// <summary>
	/// This class act as XML deserizliaing file to ListBox Widget.
	/// </summary>
    [Serializable]
    public class ListBoxDefinition : ControlDefinition
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ListBoxDefinition()
        {
        }
    }
}
