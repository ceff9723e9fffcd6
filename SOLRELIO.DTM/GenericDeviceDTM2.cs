using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;
using Jigfdt.Fdt100;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Util;

namespace SOLRELIO.DTM
{
    /// <summary>
    /// Base of a device DTM's business object: the FDT interfaces the frame calls and the
    /// business-object interface its UIs call (data exchange as serialised strings, DTM data,
    /// dialogs, audit trail, logging). The frame's first call (Environment) runs InitializeLogger
    /// and Initialize, which builds the device side (_DtmBase) from the package that
    /// GetPackageAssemblyInfo names; the calls are then handed to the device side.
    /// </summary>
    [ComVisible(true)]
    public abstract class GenericDeviceDTM2 : IDtm, IDtmInformation2, IDtmOnlineDiagnosis, IDtmOnlineParameter, IDtmDocumentation, IDtmActiveXInformation, IDeviceDtm
    {
        /// <summary>Function ID of a function call that connects to the device.</summary>
        public const string GoOnlineFunction = "GoOnline";

        /// <summary>Function ID of a function call that disconnects from the device.</summary>
        public const string GoOfflineFunction = "GoOffline";

        /// <summary>Function ID of the DTM function that opens the About view.</summary>
        public const string AboutFunction = "About";

        #region Fields

        protected string _DTMPath = string.Empty;
        protected ILogger _Log;
        protected DeviceDTMBase _DtmBase;

        private string _SystemTag = string.Empty;
        private IFdtContainer _FrameContainer;
        private FDTUserLevel _UserLevel = FDTUserLevel.Observer;
        private string _ChangeCounterMap = string.Empty;
        private bool _MethodProgress;

        #endregion

        #region Hooks of the business object

        /// <summary>Creates _Log.</summary>
        protected abstract void InitializeLogger();

        /// <summary>Creates and initializes _DtmBase; throws when it can't.</summary>
        protected abstract void Initialize();

        /// <summary>The package the DTM ships with.</summary>
        protected abstract AssemblyPackageInformation GetPackageAssemblyInfo();

        /// <summary>Tells every registered UI of a business-object event ("LanguageChanged", "OnlineStateChanged", "UploadFinished").</summary>
        public virtual void NotifyDTMEventToUI(string eventName, string eventParameter)
        {
            foreach (IDeviceDTMActiveXControl control in new List<IDeviceDTMActiveXControl>(_DtmBase.ActiveXControlMap.Values))
                control.NotifyDTMBOEvent(eventName, eventParameter);
        }

        internal string SystemTag { get { return _SystemTag; } }

        #endregion

        #region FDT: IDtm

        bool IDtm.Environment(string systemTag, IFdtContainer container)
        {
            _SystemTag = systemTag;
            _FrameContainer = container;
            try
            {
                InitializeLogger();
                Initialize();
            }
            catch (Exception ex)
            {
                if (_Log != null)
                    _Log.Exception("GenericDeviceDTM2::Environment: the DTM could not be initialized", ex);
                return false;
            }
            return _DtmBase != null;
        }

        bool IDtm.InitNew(string deviceType)
        {
            if (_DtmBase == null)
                return false;
            _DtmBase.InitNew();
            return true;
        }

        /// <summary>Takes the user level from the attribute userLevel of the user information (an FDTUserLevel name).</summary>
        bool IDtm.Config(string userInfo)
        {
            XmlElement user = LoadXml(userInfo, "userLevel");
            FDTUserLevel level;
            if (user == null || !Enum.TryParse(user.GetAttribute("userLevel"), true, out level))
            {
                _Log.Error(string.Format("GenericDeviceDTM2::Config: no user level in {0}", userInfo));
                return false;
            }
            _UserLevel = level;
            return true;
        }

        bool IDtm.SetLanguage(int languageId)
        {
            if (_DtmBase == null)
                return false;
            _DtmBase.ResourceProvider.OnLanguageChanged(languageId.ToString());
            _DtmBase.NotifyUI("LanguageChanged", languageId.ToString());
            return true;
        }

        bool IDtm.SetCommunication(IFdtCommunication communication)
        {
            if (_DtmBase == null)
                return false;
            _DtmBase.SetCommunication(communication);
            return true;
        }

        /// <summary>
        /// The functions the frame offers for the DTM, in every operation state: a StandardFunction (applicationId)
        /// for each menu group of the package and the Function (functionId) About, in DtmFunctions.
        /// </summary>
        string IDtm.GetFunctions(string operationState)
        {
            if (_DtmBase == null)
                return string.Empty;
            XmlDocument document = new XmlDocument();
            XmlElement functions = (XmlElement)document.AppendChild(document.CreateElement("DtmFunctions"));
            foreach (string application in _DtmBase.GetMenuGroupNames())
                ((XmlElement)functions.AppendChild(document.CreateElement("StandardFunction"))).SetAttribute("applicationId", application);
            ((XmlElement)functions.AppendChild(document.CreateElement("Function"))).SetAttribute("functionId", AboutFunction);
            return document.OuterXml;
        }

        /// <summary>Runs the functions GoOnline and GoOffline; the result tells whether the DTM got there.</summary>
        bool IDtm.InvokeFunctionRequest(string invokeId, string functionCall)
        {
            XmlElement call = LoadXml(functionCall, "functionId");
            string function = call == null ? null : call.GetAttribute("functionId");
            if (_DtmBase == null || (function != GoOnlineFunction && function != GoOfflineFunction))
            {
                _Log.Error(string.Format("GenericDeviceDTM2::InvokeFunctionRequest: no function for {0}", functionCall));
                return false;
            }
            return function == GoOnlineFunction ? _DtmBase.GoOnline(invokeId) : _DtmBase.GoOffline(invokeId);
        }

        bool IDtm.PrepareToRelease()
        {
            if (_DtmBase != null)
                _DtmBase.PrepareToRelease();
            return true;
        }

        #endregion

        #region FDT: identification, compare, upload and download, documentation

        string IDtmInformation2.GetDeviceIdentificationInformation(string protocolId)
        {
            return _DtmBase == null ? string.Empty : _DtmBase.GetDeviceIdentificationInformation(protocolId);
        }

        string IDtmOnlineDiagnosis.Compare()
        {
            return _DtmBase == null ? string.Empty : _DtmBase.IDtmOnlineDiagnosis_Compare();
        }

        bool IDtmOnlineParameter.DownloadRequest(string invokeId, string parameterPath)
        {
            return _DtmBase != null && _DtmBase.DownloadRequest(invokeId);
        }

        bool IDtmOnlineParameter.UploadRequest(string invokeId, string parameterPath)
        {
            return _DtmBase != null && _DtmBase.UploadRequest(invokeId);
        }

        /// <summary>The report of the print items of the package's print section.</summary>
        string IDtmDocumentation.GetDocumentation(string functionCall)
        {
            return _DtmBase == null ? string.Empty : new PrintReport(_DtmBase, _Log).Build();
        }

        #endregion

        #region FDT: user interface

        /// <summary>The ProgID of the DTM's UI class, the one UI for every function call.</summary>
        string IDtmActiveXInformation.GetActiveXProgId(string functionCall)
        {
            return _DtmBase == null ? string.Empty : _DtmBase.ActiveXProgID;
        }

        #endregion

        #region Business object: UIs and DTM data

        /// <summary>
        /// A UI opened for the invoke ID; it is told of the business object's events from now on, and at once
        /// that the DTM is online when it is (it missed that event).
        /// </summary>
        public void RegisterActiveX(string invokeID, IDeviceDTMActiveXControl activeXCtrl)
        {
            lock (_DtmBase.ActiveXControlMap)
                _DtmBase.ActiveXControlMap[invokeID] = activeXCtrl;
            if (_DtmBase.DtmState == DTMState.Online)
                activeXCtrl.NotifyDTMBOEvent("OnlineStateChanged", true.ToString());
        }

        /// <summary>The UI of the invoke ID is closing.</summary>
        public void UnRegisterActiveX(string invokeID)
        {
            lock (_DtmBase.ActiveXControlMap)
                _DtmBase.ActiveXControlMap.Remove(invokeID);
        }

        /// <summary>The frame's container given at Environment.</summary>
        public IFdtContainer GetFrameContainer()
        {
            return _FrameContainer;
        }

        /// <summary>
        /// A value of the DTM for its UIs: SystemTag, DtmName, UserLevel (int), DtmState (int: STATE_EXECUTING
        /// while the DTM is ready offline or online and not being released, else STATE_SETUP),
        /// ChangeCounterMap, MethodProgress, SchemaPath, ResourceFileName (the path of the resource
        /// named by extendedData), ParameterLabel (the text of the resource key extendedData) and
        /// ActiveXViewDefinition (for the function call XML extendedData: ApplicationID and Menu are its
        /// attribute applicationId, or functionId for a DTM function, Mode is Online for fdtOnlineParameterize, else Offline).
        /// Empty for an unknown name.
        /// </summary>
        public string GetDTMData(string parameterName, string extendedData = "")
        {
            switch (parameterName)
            {
                case "SystemTag":
                    return _SystemTag;
                case "DtmName":
                    return _DtmBase.DeviceDefinition.Name;
                case "UserLevel":
                    return ((int)_UserLevel).ToString();
                case "DtmState":
                    DTMState state = _DtmBase.DtmState;
                    bool executing = !_DtmBase.IsPrepareToReleaseCalled
                        && (state == DTMState.Online || state == DTMState.OfflineReady || state == DTMState.OfflineMaintenance);
                    return ((int)(executing ? DTMState.STATE_EXECUTING : DTMState.STATE_SETUP)).ToString();
                case "ChangeCounterMap":
                    return _ChangeCounterMap;
                case "MethodProgress":
                    return _MethodProgress.ToString();
                case "SchemaPath":
                    return _DtmBase.SchemaPath;
                case "ResourceFileName":
                    return _DtmBase.GetResourcePath(extendedData);
                case "ParameterLabel":
                    return _DtmBase.ResourceProvider.GetString(extendedData);
                case "ActiveXViewDefinition":
                    XmlElement call = LoadXml(extendedData, "applicationId") ?? LoadXml(extendedData, "functionId");
                    if (call == null)
                        break;
                    string application = call.HasAttribute("applicationId") ? call.GetAttribute("applicationId") : call.GetAttribute("functionId");
                    return Serializer<ActiveXViewDefinition>.Serialize(new ActiveXViewDefinition
                    {
                        ApplicationID = application,
                        Menu = application,
                        Mode = application == "fdtOnlineParameterize" ? OperationMode.Online : OperationMode.Offline
                    });
            }
            _Log.Error(string.Format("GenericDeviceDTM2::GetDTMData: no value for {0} ({1})", parameterName, extendedData));
            return string.Empty;
        }

        /// <summary>Keeps ChangeCounterMap and MethodProgress ("True"/"False") of the UIs.</summary>
        public void SetDTMData(string parameterName, string value)
        {
            switch (parameterName)
            {
                case "ChangeCounterMap":
                    _ChangeCounterMap = value ?? string.Empty;
                    return;
                case "MethodProgress":
                    if (bool.TryParse(value, out _MethodProgress))
                        return;
                    break;
            }
            _Log.Error(string.Format("GenericDeviceDTM2::SetDTMData: {0} = {1} is not kept", parameterName, value));
        }

        /// <summary>A device DTM has no channels.</summary>
        public string GetChannelData(string parameterPath, string protocolId, string channelName)
        {
            _Log.Error(string.Format("GenericDeviceDTM2::GetChannelData: a device DTM has no channel {0}", channelName));
            return string.Empty;
        }

        /// <summary>A device DTM has no channels.</summary>
        public bool SetChannelData(string parameterPath, string protocolId, string channelName, string channelParamXML)
        {
            _Log.Error(string.Format("GenericDeviceDTM2::SetChannelData: a device DTM has no channel {0}", channelName));
            return false;
        }

        #endregion

        #region Business object: data exchange

        /// <summary>
        /// Reads for a UI: the context and items come as Serializer strings, the values and
        /// diagnostics go back the same way; the result is the status code as an int. The read waits
        /// in the business object's queue; cancelled there, its items are Bad.
        /// </summary>
        public int Read(string context, string itemsToRead, out string result, out string diagInfo)
        {
            result = null;
            diagInfo = null;
            OperationContext operationContext = Serializer<OperationContext>.Deserialize(context) as OperationContext;
            ItemCollection items = Serializer<ItemCollection>.Deserialize(itemsToRead) as ItemCollection;
            if (operationContext == null || items == null)
            {
                _Log.Error("GenericDeviceDTM2::Read: the request could not be read");
                return (int)StatusCode.Bad;
            }
            ReadResponse response = null;
            _DtmBase.ReadAsync(operationContext, items, readResponse => response = readResponse).AsyncWaitHandle.WaitOne();
            response = response ?? new ReadResponse(StatusCode.Bad, DeviceDTMBase.BadValues(items), Cancelled());
            result = Serializer<ItemValueResultCollection>.Serialize(response.ResultCollection);
            diagInfo = Serializer<DiagnosticInfoCollection>.Serialize(response.DiagnosticInfoColleciton);
            return (int)response.Status;
        }

        /// <summary>Writes for a UI, with Serializer strings and the queue as Read.</summary>
        public int Write(string context, string itemsToWrite, out string results, out string diagInfo)
        {
            results = null;
            diagInfo = null;
            OperationContext operationContext = Serializer<OperationContext>.Deserialize(context) as OperationContext;
            ItemValueCollection items = Serializer<ItemValueCollection>.Deserialize(itemsToWrite) as ItemValueCollection;
            if (operationContext == null || items == null)
            {
                _Log.Error("GenericDeviceDTM2::Write: the request could not be read");
                return (int)StatusCode.Bad;
            }
            WriteResponse response = null;
            _DtmBase.WriteAsync(operationContext, items, writeResponse => response = writeResponse).AsyncWaitHandle.WaitOne();
            response = response ?? new WriteResponse(StatusCode.Bad, DeviceDTMBase.BadResults(items), Cancelled());
            results = Serializer<ItemResultCollection>.Serialize(response.ResultCollection);
            diagInfo = Serializer<DiagnosticInfoCollection>.Serialize(response.DiagnosticInfoColleciton);
            return (int)response.Status;
        }

        /// <summary>Drops the UIs' requests of the session that wait in the business object's queue (only its reads when ignoreWriteRequests).</summary>
        public void CancelRequests(string sessionID, bool ignoreWriteRequests = true)
        {
            _DtmBase.CancelRequests(sessionID, ignoreWriteRequests);
        }

        private static DiagnosticInfoCollection Cancelled()
        {
            return new DiagnosticInfoCollection { new DiagnosticInfo { Message = "the request was cancelled" } };
        }

        /// <summary>Drops the device values cached while online (offline there is no cache).</summary>
        public bool ExpireCache()
        {
            OnlineDevice device = _DtmBase.OnlineDevice;
            if (device != null)
                device.ExpireCache();
            return true;
        }

        /// <summary>Drops the cached values of the parameters (a Serializer list of names).</summary>
        public bool ExpireCacheParameters(string parameters)
        {
            List<string> names = Serializer<List<string>>.Deserialize(parameters) as List<string>;
            if (names == null)
            {
                _Log.Error("GenericDeviceDTM2::ExpireCacheParameters: the parameters could not be read");
                return false;
            }
            OnlineDevice device = _DtmBase.OnlineDevice;
            if (device != null)
                device.ExpireCache(names);
            return true;
        }

        #endregion

        #region Business object: dialogs, audit trail, log

        /// <summary>Asks the user through the frame; the title is a resource key or a text. The answer is a MessageBoxResult name.</summary>
        public string ShowUserDialog(string msgType, string title, string msgContent, string msgButtons, string msgDefaultButton)
        {
            IFdtDialog dialog = _FrameContainer as IFdtDialog;
            if (dialog == null)
            {
                _Log.Error(string.Format("GenericDeviceDTM2::ShowUserDialog: the frame shows no dialogs, {0} not shown", msgContent));
                return MessageBoxResult.None.ToString();
            }
            return dialog.UserDialog(_SystemTag, msgType, _DtmBase.ResourceProvider.GetString(title), msgContent, msgButtons, msgDefaultButton);
        }

        /// <summary>Starts an audit-trail transaction of the frame; false when the frame keeps no audit trail.</summary>
        public bool StartAuditSequence()
        {
            IDtmAuditTrailEvents audit = AuditTrail();
            if (audit != null)
                audit.OnStartTransaction(_SystemTag);
            return audit != null;
        }

        /// <summary>Ends the frame's audit-trail transaction; false when the frame keeps no audit trail.</summary>
        public bool EndAuditSequence()
        {
            IDtmAuditTrailEvents audit = AuditTrail();
            if (audit != null)
                audit.OnEndTransaction(_SystemTag);
            return audit != null;
        }

        /// <summary>Hands an audit-trail document (e.g. of a UI's writes) to the frame.</summary>
        public void AuditTrailEvent(string logEntry)
        {
            IDtmAuditTrailEvents audit = AuditTrail();
            if (audit != null)
                audit.OnAuditTrailEvent(_SystemTag, logEntry);
        }

        /// <summary>Logs a UI's message at the level named (Debug, Info, Warning, Error, Fatal, EnterBlock, LeaveBlock).</summary>
        public void Log(string logType, string message)
        {
            switch (logType)
            {
                case "Debug": _Log.Debug(message); break;
                case "Warning": _Log.Warning(message); break;
                case "Error": _Log.Error(message); break;
                case "Fatal": _Log.Fatal(message); break;
                case "EnterBlock": _Log.EnterBlockMessage(message); break;
                case "LeaveBlock": _Log.LeaveBlockMessage(message); break;
                default: _Log.Info(message); break;
            }
        }

        private IDtmAuditTrailEvents AuditTrail()
        {
            IDtmAuditTrailEvents audit = _FrameContainer as IDtmAuditTrailEvents;
            if (audit == null)
                _Log.Error("GenericDeviceDTM2: the frame keeps no audit trail");
            return audit;
        }

        #endregion

        /// <summary>The first element of the XML that has the attribute, or null.</summary>
        private XmlElement LoadXml(string xml, string attribute)
        {
            XmlDocument document = new XmlDocument();
            try
            {
                document.LoadXml(xml ?? string.Empty);
            }
            catch (XmlException)
            {
                return null;
            }
            return document.SelectSingleNode(string.Format("//*[@{0}]", attribute)) as XmlElement;
        }
    }
}
