namespace SOLRELIO.Controls
{
    /// <summary>
    /// Spin direction enumerated type
    /// </summary>
    public enum SpinDirection : int
    {
        /// <summary>
        /// increasing
        /// </summary>
        Increase,
        /// <summary>
        /// decreasing
        /// </summary>
        Decrease
    }
}
