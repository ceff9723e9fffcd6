using SOLRELIO.Common;
using System;

namespace SOLRELIO.Controls
{

    /// <summary>
	/// This class act as XML deserizliaing file to List Widget.
	/// </summary>
    [Serializable]
    public class ListDefinition : ControlDefinition
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ListDefinition()
        {
        }
    }
}
