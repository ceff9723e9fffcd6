using Jigfdt.Fdt100;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Localization;

namespace SOLRELIO.DTM
{
    /// <summary>
    /// The DTM as a download manager uses it: its devices and dataset, and reads and writes that
    /// take their results by reference.
    /// </summary>
    public interface IDownloadDtm
    {
        OnlineDevice OnlineDevice { get; }
        OfflineDevice OfflineDevice { get; }
        DeviceConfiguration FDADeviceConfiguration { get; }
        CommunicationStatus ConnectionStatus { get; }
        bool IsPrepareToReleaseCalled { get; }
        IResourceProvider ResourceProvider { get; }

        IFdtContainer GetFrameContainer();
        VariableDefinition GetVariableDefinition(string name);
        StatusCode Read(OperationContext context, ItemCollection itemsToRead, ref ItemValueResultCollection values, ref DiagnosticInfoCollection diagnosticInfoCollection);
        StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, ref ItemResultCollection resultCollection, ref DiagnosticInfoCollection diagnosticInfoCollection);
        void OnDownloadFinished(string invokeId, bool success);
        void OnUploadFinished(string invokeId, bool success);
        void ReportErrorToFrame(string message);
    }
}
