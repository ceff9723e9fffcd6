namespace SOLRELIO.Controls
{
    /// <summary>How a control lays out its label, value and unit.</summary>
    public enum ControlStyle
    {
        Wave,
        Line,
        Plain,
        TextUnit
    }
}
