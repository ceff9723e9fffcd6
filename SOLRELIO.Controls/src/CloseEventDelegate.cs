namespace SOLRELIO.Controls
{
    /// <summary>Tells the host that a view asked to be closed.</summary>
    public delegate void CloseEventDelegate();
}
