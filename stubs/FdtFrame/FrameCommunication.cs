// Stand-in for the frame's HART communication (the HART modem or multiplexer the frame drives): it
// connects a DTM to the HART device stand-in and passes the DTM's HART commands on to it.
using Jigfdt.Fdt100;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace DTMWPG.Stubs
{
    /// <summary>
    /// The frame's communication for one DTM: a HART channel to the device while connected; the
    /// connect and disconnect requests are answered at once through the DTM's callback.
    /// </summary>
    public class FrameCommunication : IFdtCommunication, IHartChannel
    {
        private readonly IHartChannel _Device;
        private IFdtCommunicationEvents _Callback;
        private string _Reference;

        public FrameCommunication(IHartChannel device)
        {
            _Device = device;
        }

        /// <summary>Connects for the HART protocol; any other protocol gets an empty reference.</summary>
        public bool ConnectRequest(IFdtCommunicationEvents callback, string invokeId, string protocolId, string systemTag)
        {
            bool hart = protocolId == EnumUtility.GetEnumDescription(Protocols.HART);
            _Callback = callback;
            _Reference = hart ? "HART:" + systemTag : null;
            callback.OnConnectResponse(invokeId, _Reference ?? string.Empty);
            return true;
        }

        public bool DisconnectRequest(string communicationReference, string invokeId)
        {
            if (_Reference == null || communicationReference != _Reference)
                return false;
            _Reference = null;
            _Callback.OnDisconnectResponse(invokeId, communicationReference);
            return true;
        }

        /// <summary>The device's answer while connected, else none.</summary>
        public byte[] SendCommand(int command, byte[] request)
        {
            return _Reference == null ? null : _Device.SendCommand(command, request);
        }
    }
}
