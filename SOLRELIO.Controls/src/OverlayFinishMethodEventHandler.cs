namespace SOLRELIO.Controls
{
    /// <summary>
    /// Delegate for Overlay Finish method events
    /// </summary>
    /// <param name="sender">object that sent the event</param>
    /// <param name="currentPage">the current page</param>
    public delegate void OverlayFinishMethodEventHandler(object sender, IWPGMethodPage currentPage);
}
