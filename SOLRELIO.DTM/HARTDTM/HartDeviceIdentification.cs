using System.Xml;
using SOLRELIO.Core;
using SOLRELIO.DTM.Parsers;
using SOLRELIO.Util;

namespace SOLRELIO.HARTDTM.Parser
{
    /// <summary>The device identification document that a frame's scan asks for, for one protocol.</summary>
    public class HartDeviceIdentification : TemplateDocument
    {
        private readonly string _ProtocolId;

        public HartDeviceIdentification(string outFilesLocation, string protocolId, IDPIPackage package, ILogger log)
            : base(outFilesLocation, package, log)
        {
            _ProtocolId = protocolId;
        }

        /// <summary>Sets the device type ID of the identification; false when the template has no deviceTypeID.</summary>
        public bool SetDeviceTypeID(string id)
        {
            if (_Document == null)
                return false;
            XmlElement element = _Document.SelectSingleNode("//*[@deviceTypeID]") as XmlElement;
            if (element == null)
                return false;
            element.SetAttribute("deviceTypeID", id);
            element.SetAttribute("protocolId", _ProtocolId);
            return true;
        }
    }
}
