namespace SOLRELIO.Device
{
    /// <summary>Whether a connected device is one the DTM supports.</summary>
    public enum DeviceValidity
    {
        Valid,
        Invalid
    }

    /// <summary>The outcome of checking a connected device, with the message for the user (empty when there is none).</summary>
    public class DeviceValidationResult
    {
        public DeviceValidationResult(DeviceValidity state, string message)
        {
            State = state;
            Message = message;
        }

        public DeviceValidity State { get; private set; }
        public string Message { get; private set; }
    }
}
