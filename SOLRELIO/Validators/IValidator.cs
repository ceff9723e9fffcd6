using SOLRELIO.Common;

namespace SOLRELIO.Validators
{
    /// <summary>
    /// Checks a value the user entered. The device creates validators by type name with the
    /// constructor (IClientDevice, ILogger) and initializes each once.
    /// </summary>
    public interface IValidator
    {
        ValidatorDefinition Definition { set; }
        void InitializeValidator();
        bool isValid(object value);
    }
}
