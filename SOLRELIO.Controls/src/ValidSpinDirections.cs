using System;
namespace SOLRELIO.Controls
{
    /// <summary>
    /// A enumeration of boolean flags that determine which spin directions
    /// are enabled.
    /// </summary>
    [Flags]
    public enum ValidSpinDirections : int
    {
        /// <summary>
        /// Flag values are distinct bits, so Increase | Decrease gives 3, meaning both directions
        /// are enabled.
        /// </summary>
        None     = 0x00000000,
        Increase = 0x00000001,
        Decrease = 0x00000002
    }
}
