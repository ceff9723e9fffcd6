namespace DTMWPGBL
{
    /// <summary>
    /// The delegate to invoke once confirmation is made.
    /// </summary>
    /// <param name="result">The result of the MessageBox operation.</param>
    public delegate void ResultCallback(bool result);
}
