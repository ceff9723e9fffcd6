using SOLRELIO.Device;

namespace SOLRELIO.Delegates
{
    /// <summary>Checks the device just connected; null when it could not be checked.</summary>
    public delegate DeviceValidationResult DeviceValidationDelegate();
}
