namespace SOLRELIO.Formatters
{
    /// <summary>
    /// Turns a value into display text. The device creates formatters by the type of their
    /// FormatterDefinition with the constructor (IDeviceBase, FormatterDefinition, ILogger).
    /// </summary>
    public interface IFormatter
    {
        void InitializeFormatter();
        string Format(object value, string formatString);
    }
}
