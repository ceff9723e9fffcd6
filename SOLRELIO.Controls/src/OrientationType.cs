using System;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Provides a couple of constants to help determine the orientation of a
    /// loop diagram.
    /// </summary>
    public struct OrientationType
    {
        /// <summary>
        /// Vertical orientation
        /// </summary>
        public const String Vertical   = "Vertical";

        /// <summary>
        /// Horizontal orientation
        /// </summary>
        public const String Horizontal = "Horizontal";
    }
}
