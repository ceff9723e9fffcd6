using System;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Constants for the text alignment of a control.
    /// </summary>
    public struct TextAlignments
    {
        /// <summary>
        /// Left
        /// </summary>
        public const String Left   = "Left";

        /// <summary>
        /// Right
        /// </summary>
        public const String Right  = "Right";
    }
}
