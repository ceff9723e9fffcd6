// Stand-in for the FDT 1.2 COM interop assembly Jigfdt.Fdt100: only the interfaces and members
// that this DTM and its frame stand-in call. There is no COM here; the frame stand-in
// (stubs/FdtFrame) implements the frame side in plain C#.
namespace Jigfdt.Fdt100
{
    /// <summary>The DTM business object as the frame sees it.</summary>
    public interface IDtm
    {
        /// <summary>First call after creation: the DTM's system tag and the frame's container.</summary>
        bool Environment(string systemTag, IFdtContainer container);

        /// <summary>Starts a new dataset for the device type.</summary>
        bool InitNew(string deviceType);

        /// <summary>Tells the DTM the user's information (XML with the attribute userLevel).</summary>
        bool Config(string userInfo);

        /// <summary>Sets the language of the DTM's texts (a Windows language ID, e.g. 1033).</summary>
        bool SetLanguage(int languageId);

        /// <summary>Gives the DTM the frame's communication to its device.</summary>
        bool SetCommunication(IFdtCommunication communication);

        /// <summary>The functions the DTM offers: standard functions by applicationId, its own by functionId (XML).</summary>
        string GetFunctions(string operationState);

        /// <summary>Runs a function of the DTM named by the function call XML (attribute functionId).</summary>
        bool InvokeFunctionRequest(string invokeId, string functionCall);

        /// <summary>The frame is about to release the DTM.</summary>
        bool PrepareToRelease();
    }

    /// <summary>The device identification a frame's scan asks for (FDT 1.2.1).</summary>
    public interface IDtmInformation2
    {
        string GetDeviceIdentificationInformation(string protocolId);
    }

    /// <summary>Online diagnosis: the DTM's dataset compared with the device.</summary>
    public interface IDtmOnlineDiagnosis
    {
        string Compare();
    }

    /// <summary>Transfer of the dataset between the DTM and the device; the end is told through IDtmEvents.</summary>
    public interface IDtmOnlineParameter
    {
        bool DownloadRequest(string invokeId, string parameterPath);
        bool UploadRequest(string invokeId, string parameterPath);
    }

    /// <summary>The DTM's documentation (the printed report).</summary>
    public interface IDtmDocumentation
    {
        string GetDocumentation(string functionCall);
    }

    /// <summary>The DTM's user interface as the frame learns it from the business object.</summary>
    public interface IDtmActiveXInformation
    {
        /// <summary>The ProgID of the user interface the frame creates for the function call (XML with the attribute applicationId).</summary>
        string GetActiveXProgId(string functionCall);
    }

    /// <summary>A DTM user interface that the frame embeds.</summary>
    public interface IDtmActiveXControl
    {
        bool Init(string invokeId, string functionCall, IDtm dtm);
        bool PrepareToRelease();
    }

    /// <summary>The frame's container services for a DTM.</summary>
    public interface IFdtContainer
    {
        bool SaveRequest(string systemTag);

        /// <summary>The folder of the frame's FDT schemas.</summary>
        string GetXmlSchemaPath();
    }

    /// <summary>Events a DTM reports to the frame.</summary>
    public interface IDtmEvents
    {
        void OnApplicationClosed(string invokeId);
        void OnDownloadFinished(string invokeId, bool success);
        void OnUploadFinished(string invokeId, bool success);
        void OnErrorMessage(string systemTag, string errorMessage);

        /// <summary>Shows (show true) or closes the frame's progress bar for the DTM.</summary>
        void OnProgress(string systemTag, string title, short percent, bool show);
    }

    /// <summary>Audit-trail entries a DTM hands to the frame, grouped in transactions (FDT 1.2.1).</summary>
    public interface IDtmAuditTrailEvents
    {
        void OnStartTransaction(string systemTag);
        void OnAuditTrailEvent(string systemTag, string logEntry);
        void OnEndTransaction(string systemTag);
    }

    /// <summary>The frame's user dialogs; the answer is the name of the button pressed.</summary>
    public interface IFdtDialog
    {
        string UserDialog(string systemTag, string msgType, string title, string msgContent, string msgButtons, string msgDefaultButton);
    }

    /// <summary>The frame's services for embedded DTM user interfaces.</summary>
    public interface IFdtActiveX
    {
        bool CloseActiveXControlRequest(string invokeId);
    }

    /// <summary>The frame's communication to the DTM's device; the answers come through IFdtCommunicationEvents.</summary>
    public interface IFdtCommunication
    {
        bool ConnectRequest(IFdtCommunicationEvents callback, string invokeId, string protocolId, string systemTag);
        bool DisconnectRequest(string communicationReference, string invokeId);
    }

    /// <summary>The frame's answers to a DTM's connect and disconnect requests.</summary>
    public interface IFdtCommunicationEvents
    {
        /// <summary>The reference of the connection, or an empty one when the frame could not connect.</summary>
        void OnConnectResponse(string invokeId, string communicationReference);
        void OnDisconnectResponse(string invokeId, string communicationReference);
    }
}
