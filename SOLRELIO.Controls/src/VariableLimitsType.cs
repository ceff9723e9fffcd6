using System;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// To be used by controls with the property that indicates the kind of
    /// limits to attach to a variable - Dynamic or Static.
    /// </summary>
    public struct VariableLimitsType
    {
        /// <summary>
        /// Dynamic variable
        /// </summary>
        public const String Dynamic  = "Dynamic";

        /// <summary>
        /// Static variable
        /// </summary>
        public const String Static   = "Static";
    }
}
