using System;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Provides a couple of constants to help determine the 'kind' of variable
    /// being used
    /// </summary>
    public struct StorageType
    {
        /// <summary>
        /// Static storage type, which implies that the variable is only updated
        /// one time.
        /// </summary>
        public const String Static   = "Static";

        /// <summary>
        /// Dynamic storage type, which implies the variable can have many updates.
        /// </summary>
        public const String Dynamic  = "Dynamic";
    }
}
