using System;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Contains a FontWeights Font Weight contstants 
    /// </summary>
    public struct FontWeights
    {
        /// <summary>
        /// Weights are names held as strings rather than WPF FontWeight values, so a misspelling
        /// compiles and only fails where the name is matched.
        /// </summary>
        public const String Normal   = "Normal";
        public const String SemiBold = "SemiBold";
        public const String Bold     = "Bold";
    }
}
