using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Jigfdt.Fdt100;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Delegates;
using SOLRELIO.Device;
using SOLRELIO.DeviceRegister;
using SOLRELIO.Feature;
using SOLRELIO.HART;
using SOLRELIO.Localization;
using SOLRELIO.Util;

namespace SOLRELIO.DTM
{
    /// <summary>
    /// The device side of a DTM business object: its package, device definition and configuration,
    /// the offline dataset, the connection to the device over the frame's communication (with the
    /// online device on it, which has the device configuration's features, and the check of the
    /// device), the upload, the UIs registered with the business object and the FDT state the
    /// frame's calls move it through:
    /// STATE_SETUP until the dataset is new, OfflineReady, OfflineMaintenance once the frame gave a
    /// communication, Online while connected to an accepted device.
    /// Reads and writes whose context is Offline or Unknown (or Standard while not connected) go to
    /// the offline dataset, the others to the device, except the DTM's own items (those that no
    /// command of the device reads or writes), which stay in the dataset. A protocol's subclass
    /// supplies the configuration, the data source and the identification; the DTM's subclass the
    /// download and the compare.
    /// </summary>
    public abstract class DeviceDTMBase : IDownloadDtm, IFdtCommunicationEvents, IDisposable
    {
        /// <summary>The language file loaded until the frame sets another language.</summary>
        public const string DefaultLanguageFile = "_1033.Application.lang";

        private const string ResourceSection = "resourceSection";

        #region Fields

        protected ILogger _Log;
        protected IDPIPackage _Package;
        protected string _DtmDevTypeID;
        protected string _ActiveXProgID;
        protected string _FrameSchemaPath = string.Empty;
        protected string _SystemTag = string.Empty;
        protected DTMState _DtmState = DTMState.STATE_SETUP;
        protected CommunicationStatus _ConnectionStatus = CommunicationStatus.NotConnected;
        protected OnlineDevice _OnlineDevice;
        protected OfflineDevice _OfflineDevice;
        protected ITypeLoader _TypeLoader;

        private GenericDeviceDTM2 _Dtm;
        private DeviceDefinition _DeviceDefinition;
        private DeviceConfiguration _DeviceConfiguration;
        private ResourceProvider _ResourceProvider;
        private IFdtCommunication _Communication;
        private string _CommunicationReference;
        private string _ConnectResponse;
        private bool _IsPrepareToReleaseCalled;
        private readonly RequestQueue _Requests;
        private readonly Dictionary<string, IDeviceDTMActiveXControl> _ActiveXControlMap = new Dictionary<string, IDeviceDTMActiveXControl>();
        private readonly List<CancellationToken> _Jobs = new List<CancellationToken>();
        private readonly ManualResetEvent _OnlineSignal = new ManualResetEvent(true);
        private readonly ManualResetEvent _ConnectEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _DisconnectEvent = new ManualResetEvent(false);

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the device side of a DTM.
        /// </summary>
        /// <param name="logger">logger</param>
        /// <param name="package">the DTM's package</param>
        /// <param name="dtmDevTypeID">the DTM's device type ID</param>
        /// <param name="activeXProgID">ProgID of the DTM's UI class</param>
        protected DeviceDTMBase(ILogger logger, IDPIPackage package, string dtmDevTypeID, string activeXProgID)
        {
            _Log = logger;
            _Package = package;
            _DtmDevTypeID = dtmDevTypeID;
            _ActiveXProgID = activeXProgID;
            _Requests = new RequestQueue(logger);
            ConnectionTimeOut = 5000;
            DisConnectionTimeOut = 5000;
        }

        #endregion

        #region Properties and events

        /// <summary>Raised after connecting, to check that the device is one the DTM supports.</summary>
        public event DeviceValidationDelegate DeviceValidate;

        /// <summary>How long a connect waits for the frame's answer, in milliseconds.</summary>
        public int ConnectionTimeOut { get; set; }

        /// <summary>How long a disconnect waits for the frame's answer, in milliseconds.</summary>
        public int DisConnectionTimeOut { get; set; }

        /// <summary>The texts of the package's language file.</summary>
        public IResourceProvider ResourceProvider { get { return _ResourceProvider; } }
        /// <summary>The connected device, or null while not connected.</summary>
        public OnlineDevice OnlineDevice { get { return _OnlineDevice; } }
        public OfflineDevice OfflineDevice { get { return _OfflineDevice; } }
        /// <summary>The device of the package's registry: its identity and supported revisions.</summary>
        public DeviceDefinition DeviceDefinition { get { return _DeviceDefinition; } }
        public DeviceConfiguration FDADeviceConfiguration { get { return _DeviceConfiguration; } }
        public CommunicationStatus ConnectionStatus { get { return _ConnectionStatus; } }
        public DTMState DtmState { get { return _DtmState; } }
        public bool IsPrepareToReleaseCalled { get { return _IsPrepareToReleaseCalled; } }
        public string SystemTag { get { return _SystemTag; } }
        /// <summary>The frame's schema folder, ending with a separator (empty when the frame gave none).</summary>
        public string SchemaPath { get { return _FrameSchemaPath; } }

        /// <summary>The UIs registered with the business object, by invoke ID.</summary>
        public IDictionary<string, IDeviceDTMActiveXControl> ActiveXControlMap { get { return _ActiveXControlMap; } }

        internal ITypeLoader TypeLoader { get { return _TypeLoader; } }
        internal string ActiveXProgID { get { return _ActiveXProgID; } }

        #endregion

        #region Hooks of the subclasses

        /// <summary>The configuration class of the protocol's device configuration.</summary>
        protected abstract DeviceConfiguration CreateDeviceConfiguration();

        /// <summary>The data source over the frame's communication; null when it is no channel of the protocol.</summary>
        protected abstract IDataSource CreateDataSource(IFdtCommunication communication);

        /// <summary>The protocol ID the DTM connects with.</summary>
        protected abstract string ProtocolId { get; }

        /// <summary>The device identification document for a frame's scan of that protocol.</summary>
        public abstract string GetDeviceIdentificationInformation(string protocolId);

        /// <summary>The items an upload reads into the offline dataset, in upload order.</summary>
        public abstract ItemCollection GetUploadItemCollection();

        /// <summary>Writes the offline dataset to the device; ends with OnDownloadFinished, false when cancelled.</summary>
        protected abstract void StartDownload(string invokeId, CancellationToken cancelToken);

        /// <summary>The compare document of the offline dataset and the device (FDT IDtmOnlineDiagnosis::Compare).</summary>
        public abstract string IDtmOnlineDiagnosis_Compare();

        #endregion

        #region Initialization

        /// <summary>
        /// Loads the package: the first device of its registry, the device configuration and the
        /// language file, and starts the offline dataset from the default values.
        /// </summary>
        /// <param name="dtm">the business object</param>
        /// <returns>false when the package, its registry or the device configuration can't be read</returns>
        public bool Initialize(GenericDeviceDTM2 dtm)
        {
            _Dtm = dtm;
            _SystemTag = dtm.SystemTag;
            IFdtContainer container = dtm.GetFrameContainer();
            string schemaPath = container == null ? null : container.GetXmlSchemaPath();
            if (!string.IsNullOrEmpty(schemaPath))
                _FrameSchemaPath = schemaPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ? schemaPath : schemaPath + System.IO.Path.DirectorySeparatorChar;

            if (!_Package.Load())
                return false;
            _TypeLoader = new TypeLoader(_Package, _Log);
            DeviceRegistry registry = new DeviceRegistry(_Package, _Log);
            if (!registry.Load())
                return false;
            _DeviceDefinition = registry.FindAll<DeviceDefinition>().FirstOrDefault();
            if (_DeviceDefinition == null)
            {
                _Log.Error("DeviceDTMBase::Initialize: the device registry defines no device");
                return false;
            }

            _DeviceConfiguration = CreateDeviceConfiguration();
            if (!_DeviceConfiguration.Load(_Package.GetFileStream(_DeviceDefinition.DeviceConfiguration)))
            {
                _Log.Error(string.Format("DeviceDTMBase::Initialize: device configuration {0} could not be read", _DeviceDefinition.DeviceConfiguration));
                return false;
            }

            _ResourceProvider = new ResourceProvider(_Package, _DeviceDefinition.LanguageFolder, _Log);
            if (!_ResourceProvider.Load(DefaultLanguageFile))
                _Log.Error("DeviceDTMBase::Initialize: the language file could not be read");

            _OfflineDevice = new OfflineDevice(_DeviceConfiguration, _Log);
            return true;
        }

        /// <summary>The frame starts a new dataset: the DTM is ready offline.</summary>
        public void InitNew()
        {
            if (_DtmState == DTMState.STATE_SETUP)
                _DtmState = DTMState.OfflineReady;
        }

        /// <summary>The frame gives the communication to the device.</summary>
        public void SetCommunication(IFdtCommunication communication)
        {
            _Communication = communication;
            if (_DtmState != DTMState.Online)
                _DtmState = communication == null ? DTMState.OfflineReady : DTMState.OfflineMaintenance;
        }

        #endregion

        #region Connection

        /// <summary>
        /// Connects over the frame's communication, builds the online device and checks the device
        /// (DeviceValidate). A device found Invalid, or one that could not be checked, is
        /// disconnected again; its message goes to the frame, as does the message of a Valid device.
        /// </summary>
        /// <returns>true when the DTM is online</returns>
        public bool GoOnline(string invokeId)
        {
            if (_ConnectionStatus == CommunicationStatus.Connected)
                return true;
            if (_Communication == null)
            {
                _Log.Error("DeviceDTMBase::GoOnline: the frame has given no communication");
                return false;
            }
            _OnlineSignal.Reset();
            try
            {
                _ConnectEvent.Reset();
                _ConnectResponse = null;
                if (!_Communication.ConnectRequest(this, invokeId, ProtocolId, _SystemTag)
                    || !_ConnectEvent.WaitOne(ConnectionTimeOut) || string.IsNullOrEmpty(_ConnectResponse))
                {
                    _Log.Error("DeviceDTMBase::GoOnline: the frame could not connect");
                    return false;
                }
                _CommunicationReference = _ConnectResponse;
                IDataSource dataSource = CreateDataSource(_Communication);
                if (dataSource == null)
                {
                    Disconnect(invokeId);
                    return false;
                }
                _OnlineDevice = new OnlineDevice(dataSource, _DeviceConfiguration, _Package, _ResourceProvider, _DeviceConfiguration.FindAll<FeatureDefinition>(), _TypeLoader, _Requests, _Log);
                _ConnectionStatus = CommunicationStatus.Connected;

                DeviceValidationResult validation = ValidateDevice();
                if (validation == null || validation.State == DeviceValidity.Invalid)
                {
                    ReportErrorToFrame(validation == null || string.IsNullOrEmpty(validation.Message) ? _ResourceProvider.GetString("res_InvalidDevice") : validation.Message);
                    Disconnect(invokeId);
                    return false;
                }
                if (!string.IsNullOrEmpty(validation.Message))
                    ReportErrorToFrame(validation.Message);
                _DtmState = DTMState.Online;
                NotifyUI("OnlineStateChanged", true.ToString());
                return true;
            }
            finally
            {
                _OnlineSignal.Set();
            }
        }

        /// <summary>Disconnects from the device; the DTM works on its offline dataset again.</summary>
        public bool GoOffline(string invokeId)
        {
            if (_ConnectionStatus != CommunicationStatus.Connected)
                return true;
            _OnlineSignal.Reset();
            try
            {
                Disconnect(invokeId);
                _DtmState = DTMState.OfflineMaintenance;
                NotifyUI("OnlineStateChanged", false.ToString());
                return true;
            }
            finally
            {
                _OnlineSignal.Set();
            }
        }

        /// <summary>Waits until a connect or disconnect under way has ended (at most ConnectionTimeOut).</summary>
        public void WaitForOnlineSignalEvent()
        {
            if (!_OnlineSignal.WaitOne(ConnectionTimeOut))
                _Log.Error("DeviceDTMBase::WaitForOnlineSignalEvent: the online state did not settle in time");
        }

        private DeviceValidationResult ValidateDevice()
        {
            DeviceValidationDelegate handler = DeviceValidate;
            return handler == null ? new DeviceValidationResult(DeviceValidity.Valid, string.Empty) : handler();
        }

        private void Disconnect(string invokeId)
        {
            _DisconnectEvent.Reset();
            if (!_Communication.DisconnectRequest(_CommunicationReference, invokeId) || !_DisconnectEvent.WaitOne(DisConnectionTimeOut))
                _Log.Error("DeviceDTMBase::Disconnect: the frame did not confirm the disconnect");
            _Requests.Clear();
            _ConnectionStatus = CommunicationStatus.Disconnected;
            _OnlineDevice = null;
            _CommunicationReference = null;
        }

        void IFdtCommunicationEvents.OnConnectResponse(string invokeId, string communicationReference)
        {
            _ConnectResponse = communicationReference;
            _ConnectEvent.Set();
        }

        void IFdtCommunicationEvents.OnDisconnectResponse(string invokeId, string communicationReference)
        {
            _DisconnectEvent.Set();
        }

        #endregion

        #region Data access

        /// <summary>The names of the menu groups of the package's UI configuration: the frame applicationIds that have a view.</summary>
        public IEnumerable<string> GetMenuGroupNames()
        {
            UIConfiguration configuration = new UIConfiguration();
            if (!configuration.Load(_Package.GetFileStream(_DeviceDefinition.UIConfiguration)))
                return new string[0];
            return configuration.FindAll<MenuGroupDefinition>().Select(menu => menu.Name).ToList();
        }

        /// <summary>The definition of a variable of the device configuration, or null.</summary>
        public VariableDefinition GetVariableDefinition(string name)
        {
            return _DeviceConfiguration == null ? null : _DeviceConfiguration.GetVariableDefinition(name);
        }

        /// <summary>
        /// The absolute path of a file named in the device configuration's resource section, or an
        /// empty string.
        /// </summary>
        public string GetResourcePath(string resourceName)
        {
            Section section = _DeviceConfiguration == null ? null : _DeviceConfiguration.GetSection(ResourceSection);
            ResourceDefinition resource = section == null ? null : section.Children.OfType<ResourceDefinition>().FirstOrDefault(r => r.Name == resourceName);
            if (resource == null || string.IsNullOrEmpty(resource.File))
            {
                _Log.Error(string.Format("DeviceDTMBase::GetResourcePath: no resource {0}", resourceName));
                return string.Empty;
            }
            return _Package.GetFileAbsoultePath(resource.File);
        }

        /// <summary>Reads from the offline dataset or the device, as the context says (the DTM's own items from the dataset); without a connection the device's items are Bad.</summary>
        public StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            if (IsOffline(context))
                return _OfflineDevice.Read(context, itemsToRead, out values, out diagnosticInfoCollection);
            OnlineDevice device = _OnlineDevice;
            if (device != null)
            {
                ItemCollection ownItems = new ItemCollection();
                ItemCollection deviceItems = new ItemCollection();
                foreach (Item item in itemsToRead)
                    (IsOwnItem(device, item) ? ownItems : deviceItems).Add(item);
                ItemValueResultCollection ownValues;
                DiagnosticInfoCollection ownDiagnostics;
                StatusCode ownStatus = _OfflineDevice.Read(context, ownItems, out ownValues, out ownDiagnostics);
                StatusCode status = device.Read(context, deviceItems, out values, out diagnosticInfoCollection);
                values.AddRange(ownValues);
                diagnosticInfoCollection.AddRange(ownDiagnostics);
                return StatusCode.IsGood(ownStatus) ? status : ownStatus;
            }
            values = BadValues(itemsToRead);
            diagnosticInfoCollection = NotConnected();
            return StatusCode.Bad;
        }

        /// <summary>Writes to the offline dataset or the device, as the context says (the DTM's own items to the dataset).</summary>
        public StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            if (IsOffline(context))
                return _OfflineDevice.Write(context, itemsToWrite, out resultCollection, out diagnosticInfoCollection);
            OnlineDevice device = _OnlineDevice;
            if (device != null)
            {
                ItemValueCollection ownItems = new ItemValueCollection();
                ItemValueCollection deviceItems = new ItemValueCollection();
                foreach (ItemValue item in itemsToWrite)
                    (IsOwnItem(device, item) ? ownItems : deviceItems).Add(item);
                ItemResultCollection ownResults;
                DiagnosticInfoCollection ownDiagnostics;
                StatusCode ownStatus = _OfflineDevice.Write(context, ownItems, out ownResults, out ownDiagnostics);
                StatusCode status = device.Write(context, deviceItems, out resultCollection, out diagnosticInfoCollection);
                resultCollection.AddRange(ownResults);
                diagnosticInfoCollection.AddRange(ownDiagnostics);
                return StatusCode.IsGood(ownStatus) ? status : ownStatus;
            }
            resultCollection = BadResults(itemsToWrite);
            diagnosticInfoCollection = NotConnected();
            return StatusCode.Bad;
        }

        StatusCode IDownloadDtm.Read(OperationContext context, ItemCollection itemsToRead, ref ItemValueResultCollection values, ref DiagnosticInfoCollection diagnosticInfoCollection)
        {
            return Read(context, itemsToRead, out values, out diagnosticInfoCollection);
        }

        StatusCode IDownloadDtm.Write(OperationContext context, ItemValueCollection itemsToWrite, ref ItemResultCollection resultCollection, ref DiagnosticInfoCollection diagnosticInfoCollection)
        {
            return Write(context, itemsToWrite, out resultCollection, out diagnosticInfoCollection);
        }

        /// <summary>Queues a read (see Read); the callback gets its response on the worker thread.</summary>
        public IAsyncResult ReadAsync(OperationContext context, ItemCollection itemsToRead, DeviceReadCallback callback)
        {
            return _Requests.EnqueueRead(context, itemsToRead, Read, callback);
        }

        /// <summary>Queues a write (see Write); the callback gets its response on the worker thread.</summary>
        public IAsyncResult WriteAsync(OperationContext context, ItemValueCollection itemsToWrite, DeviceWriteCallback callback)
        {
            return _Requests.EnqueueWrite(context, itemsToWrite, Write, callback);
        }

        /// <summary>Drops the queued requests of the session (only its reads when ignoreWriteRequests).</summary>
        public void CancelRequests(string sessionID, bool ignoreWriteRequests)
        {
            _Requests.Cancel(sessionID, ignoreWriteRequests);
        }

        /// <summary>A Bad value for each item, for reads that reached no device.</summary>
        internal static ItemValueResultCollection BadValues(ItemCollection items)
        {
            ItemValueResultCollection values = new ItemValueResultCollection();
            values.AddRange(items.Select(item => new ItemValueResult(item.Name, null, StatusCode.Bad)));
            return values;
        }

        /// <summary>A Bad result for each item, for writes that reached no device.</summary>
        internal static ItemResultCollection BadResults(ItemValueCollection items)
        {
            ItemResultCollection results = new ItemResultCollection();
            results.AddRange(items.Select(item => new ItemResult(new ItemIdentifier(item.Name)) { StatusCode = StatusCode.Bad }));
            return results;
        }

        /// <summary>An item of the DTM's own: no command of the device reads or writes it.</summary>
        private static bool IsOwnItem(OnlineDevice device, Item item)
        {
            ItemCollection items = new ItemCollection { item };
            return device.DataSource.GroupVariablesByCommand(items, CommandType.Read).Count == 0
                && device.DataSource.GroupVariablesByCommand(items, CommandType.Write).Count == 0;
        }

        private bool IsOffline(OperationContext context)
        {
            return context == null || context.OperationMode == OperationMode.Offline || context.OperationMode == OperationMode.Unknown
                || (context.OperationMode == OperationMode.Standard && _ConnectionStatus != CommunicationStatus.Connected);
        }

        private DiagnosticInfoCollection NotConnected()
        {
            _Log.Error("DeviceDTMBase: the device is not connected");
            return new DiagnosticInfoCollection { new DiagnosticInfo { Message = "the device is not connected" } };
        }

        #endregion

        #region Upload and download

        /// <summary>Starts an upload of the upload items into the offline dataset; OnUploadFinished tells the end.</summary>
        public bool UploadRequest(string invokeId)
        {
            return RunJob(token => Upload(invokeId));
        }

        /// <summary>Starts the download of the offline dataset; OnDownloadFinished tells the end.</summary>
        public bool DownloadRequest(string invokeId)
        {
            return RunJob(token => StartDownload(invokeId, token));
        }

        private void Upload(string invokeId)
        {
            OnlineDevice device = _OnlineDevice;
            if (device == null)
            {
                _Log.Error("DeviceDTMBase::Upload: the device is not connected");
                OnUploadFinished(invokeId, false);
                return;
            }
            ItemValueResultCollection values;
            DiagnosticInfoCollection diagnostics;
            StatusCode status = device.Read(new OperationContext { OperationMode = OperationMode.Online }, GetUploadItemCollection(), out values, out diagnostics);
            ItemValueCollection uploaded = new ItemValueCollection();
            uploaded.AddRange(values.Where(value => StatusCode.IsGood(value.StatusCode)).Select(value => new ItemValue(value.Name, value.Value)));
            ItemResultCollection results;
            StatusCode stored = _OfflineDevice.Write(new OperationContext { OperationMode = OperationMode.Offline }, uploaded, out results, out diagnostics);
            OnUploadFinished(invokeId, !StatusCode.IsError(status) && StatusCode.IsGood(stored));
        }

        private bool RunJob(Action<CancellationToken> job)
        {
            CancellationToken token = new CancellationToken();
            lock (_Jobs)
                _Jobs.Add(token);
            return ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    job(token);
                }
                catch (Exception ex)
                {
                    _Log.Exception("DeviceDTMBase: a job failed", ex);
                }
                finally
                {
                    lock (_Jobs)
                        _Jobs.Remove(token);
                }
            });
        }

        #endregion

        #region Frame and UI

        /// <summary>The frame's container, or null before the frame gave one.</summary>
        public IFdtContainer GetFrameContainer()
        {
            return _Dtm == null ? null : _Dtm.GetFrameContainer();
        }

        /// <summary>Tells the frame that a download ended.</summary>
        public void OnDownloadFinished(string invokeId, bool success)
        {
            _Log.Info(string.Format("DeviceDTMBase::OnDownloadFinished: {0} {1}", invokeId, success));
            IDtmEvents events = GetFrameContainer() as IDtmEvents;
            if (events != null)
                events.OnDownloadFinished(invokeId, success);
        }

        /// <summary>Tells the frame and the UIs that an upload ended.</summary>
        public void OnUploadFinished(string invokeId, bool success)
        {
            _Log.Info(string.Format("DeviceDTMBase::OnUploadFinished: {0} {1}", invokeId, success));
            IDtmEvents events = GetFrameContainer() as IDtmEvents;
            if (events != null)
                events.OnUploadFinished(invokeId, success);
            NotifyUI("UploadFinished", success.ToString());
        }

        /// <summary>Shows a message to the user through the frame.</summary>
        public void ReportErrorToFrame(string message)
        {
            _Log.Error(string.Format("DeviceDTMBase::ReportErrorToFrame: {0}", message));
            IDtmEvents events = GetFrameContainer() as IDtmEvents;
            if (events != null)
                events.OnErrorMessage(_SystemTag, message);
        }

        /// <summary>Tells the UIs of an event, when any is registered (the business object's handler names the UI class).</summary>
        internal void NotifyUI(string eventName, string eventParameter)
        {
            lock (_ActiveXControlMap)
                if (_ActiveXControlMap.Count == 0)
                    return;
            _Dtm.NotifyDTMEventToUI(eventName, eventParameter);
        }

        /// <summary>The frame is about to release the DTM: running jobs are asked to stop.</summary>
        public void PrepareToRelease()
        {
            _IsPrepareToReleaseCalled = true;
            lock (_Jobs)
                _Jobs.ForEach(job => job.Cancel());
        }

        /// <summary>Disconnects and drops the queued reads.</summary>
        public void Dispose()
        {
            if (_ConnectionStatus == CommunicationStatus.Connected)
                Disconnect(string.Empty);
            _Requests.Clear();
        }

        #endregion
    }
}
