using System.Linq;
using Jigfdt.Fdt100;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.DTM;
using SOLRELIO.HART;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.HARTDTM
{
    /// <summary>
    /// The device side of a HART DTM: the package's HART configuration, the HART data source on the
    /// frame's HART channel, the upload of the dataset's variables a read command reads, and the frame's
    /// device identification request handed to the DTM.
    /// </summary>
    public abstract class HartDeviceDTMBase : DeviceDTMBase
    {
        /// <summary>
        /// Creates the device side of a HART DTM.
        /// </summary>
        /// <param name="logger">logger</param>
        /// <param name="package">the DTM's package</param>
        /// <param name="dtmDevTypeID">the DTM's device type ID</param>
        /// <param name="activeXProgID">ProgID of the DTM's UI class</param>
        protected HartDeviceDTMBase(ILogger logger, IDPIPackage package, string dtmDevTypeID, string activeXProgID)
            : base(logger, package, dtmDevTypeID, activeXProgID)
        {
        }

        /// <summary>The identification document of the device for a frame's scan of that protocol; empty on failure.</summary>
        protected abstract string HandleDeviceIdentificationInformation(string request, string protocolId);

        /// <summary>The frame's identification request names only the protocol; the request handed on is empty.</summary>
        public override string GetDeviceIdentificationInformation(string protocolId)
        {
            return HandleDeviceIdentificationInformation(string.Empty, protocolId);
        }

        /// <summary>
        /// The variables of the dataset that a read command reads, in the order of the device
        /// configuration; Dynamic ones (measured, status and action values) are no part of the dataset.
        /// </summary>
        public override ItemCollection GetUploadItemCollection()
        {
            HartConfiguration configuration = (HartConfiguration)FDADeviceConfiguration;
            ItemCollection items = new ItemCollection();
            items.AddRange(configuration.FindAll<VariableDefinition>()
                .Where(variable => variable.StorageType != "Dynamic" && configuration.GetCommand(variable.Name, CommandType.Read) != null)
                .Select(variable => new Item(variable.Name)));
            return items;
        }

        protected override string ProtocolId
        {
            get { return EnumUtility.GetEnumDescription(Protocols.HART); }
        }

        protected override DeviceConfiguration CreateDeviceConfiguration()
        {
            return new HartConfiguration();
        }

        /// <summary>The HART data source on the frame's communication, which must be a HART channel.</summary>
        protected override IDataSource CreateDataSource(IFdtCommunication communication)
        {
            IHartChannel channel = communication as IHartChannel;
            if (channel == null)
            {
                _Log.Error("HartDeviceDTMBase::CreateDataSource: the frame's communication is no HART channel");
                return null;
            }
            return new HartDataSource((HartConfiguration)FDADeviceConfiguration, channel, _TypeLoader, _Log);
        }
    }
}
