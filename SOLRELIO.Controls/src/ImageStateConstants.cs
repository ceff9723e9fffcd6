using System;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Constants used in the 'ImageState' property of a Widget Page Generator
    /// control. 
    /// </summary>
    public struct ImageStateConstants
    {
        /// <summary>
        /// Good state constant
        /// </summary>
        public const String Good   = "Good";

        /// <summary>
        /// Polled state constant
        /// </summary>
        public const String Polled = "Polled";

        /// <summary>
        /// In burst state constant
        /// </summary>
        public const String Burst  = "Burst";

        /// <summary>
        /// In a method constant
        /// </summary>
        public const String Method = "method";
    }
}
