namespace SOLRELIO.Network
{
    /// <summary>
    /// A HART communication channel to one device.
    /// </summary>
    public interface IHartChannel
    {
        /// <summary>
        /// Sends a HART command with its request data bytes and waits for the device's answer.
        /// </summary>
        /// <param name="command">HART command number</param>
        /// <param name="request">request data bytes</param>
        /// <returns>the reply: response code, field device status, then the reply data bytes; null when the device does not answer</returns>
        byte[] SendCommand(int command, byte[] request);
    }
}
