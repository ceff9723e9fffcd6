namespace SOLRELIO.Common
{
    /// <summary>
    /// Whether a device command reads items from the device or writes them to it.
    /// </summary>
    public enum CommandType
    {
        Read,
        Write
    }
}
