using System;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Provides a set of file names for the status images that are displayed.
    /// </summary>
    public struct Images
    {
        /// <summary>
        /// Bad image name.
        /// </summary>
        public const String Bad       = "Bad.gif";

        /// <summary>
        /// Degraded image name.
        /// </summary>
        public const String Degraded  = "Degraded.gif";

        /// <summary>
        /// Simulated image name.
        /// </summary>
        public const String Simulated = "Simulated.gif";

        /// <summary>
        /// Good image name.
        /// </summary>
        public const String Good      = "Good.gif";
    }
}
