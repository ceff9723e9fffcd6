/*
 * Acts as the UI-side device that hands its work to a business object set through DtmBO, which it
 * reaches over the COM-visible IWPGDeviceDtm contract declared below. Reads, writes, cache expiry
 * and the audit trail send their data across that contract as serialized strings, and the string
 * replies are deserialized back into typed results. When online, Initialize loads the change
 * counter map from the business object under the key ChangeCounterMap, and Dispose writes it back
 * under the same key. DtmBO must therefore be assigned before Initialize and still be set at
 * Dispose. Popups and method overlays are shown only when the DtmState reported by the business
 * object parses to STATE_EXECUTING, and a MethodProgress flag tracks the lifetime of an overlay.
 */
using Jigfdt.Fdt100;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using SOLRELIO;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.DTM;
using SOLRELIO.Util;

namespace DTMWPGRev1
{
    public class DTMWPGUIDevice : ClientDevice
    {
        /// <summary>
        /// Business object that every device operation is forwarded to. Most methods log and return
        /// early while it is null, and Dispose sets it to null after saving the change counter map.
        /// </summary>
        private IWPGDeviceDtm _DtmBO = null;
        public IWPGDeviceDtm DtmBO { get { return _DtmBO; } set { _DtmBO = value; } }

  
        /// <summary>
        /// Passes both arguments unchanged to the base constructor. DtmBO stays null until the
        /// caller assigns it.
        /// </summary>
        public DTMWPGUIDevice(SOLRELIO.Common.DeviceDefinition deviceDefiniton, SOLRELIO.UI.IDPIContainer dpiContainer)
            : base(deviceDefiniton, dpiContainer)
        {
        }

        /// <summary>
        /// Initializes the device and, when online, the change counter configuration manager.
        /// </summary>
        /// <returns>True if the initialization succeeded false otherwise</returns>
        public override bool Initialize()
        {
            bool ret = false;
            ret = base.Initialize();

            if (ret == false)
            {
                _Log.Error("DTMWPGUIDevice:Initialize:Failed to initialize ClientUIDevice, returning false", LogType.FILE_AND_CONSOLE);
                return ret;
            }

			// Change counter tracking is set up only in online mode. Offline, no manager is
			// created here.
			if (OperationMode == OperationMode.Online)
            {
                _ConfigChangeManager = new DTMWPGChangeCounterConfig(this, 15, _Log);
                if (_ConfigChangeManager == null)
                {
                    _Log.Error("DTMWPGUIDevice::Initialize: Failed to initialize the ClientDevice, unable to create configChangeManager instance.", LogType.FILE_AND_CONSOLE);
                    return ret;
                }
                // The manager is registered with the base before the saved map is applied to it.
                // The business object is used here without a null check, so DtmBO must already be
                // set when Initialize runs online.
                InitializeConfigChangeManager(_ConfigChangeManager);

                string changeCounterMapdata = _DtmBO.GetDTMData("ChangeCounterMap", "");
                _ConfigChangeManager.SetConfigurationData(changeCounterMapdata);

            }

            return ret;
        }

        /// <summary>
        /// Only user level 0 counts as an observer. Every other level, negative ones included,
        /// returns false.
        /// </summary>
        public override Boolean IsObserver()
        {
            if (UserLevel == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Passes the session ID and the ignoreWriteRequests flag through unchanged. The flag
        /// defaults to true here, as it does on the interface.
        /// </summary>
        public override void CancelRequests(string sessionID, bool ignoreWriteRequests= true)
        {
			if (_DtmBO == null)
			{
				_Log.Error("DTMGenericUIDevice::CancelRequests: Failed to cancel the requests, _DtmBo pointer is null", LogType.FILE_AND_CONSOLE);
				return;
			}

			_DtmBO.CancelRequests(sessionID, ignoreWriteRequests);
		}

		public override bool ExpireCache()
		{
			if (_DtmBO == null)
			{
				_Log.Error("DTMWPGUIDevice::ExpireCachedParameters: Failed to expire the cache parameters, _DtmBo pointer is null", LogType.FILE_AND_CONSOLE);
				return false;
			}
			return _DtmBO.ExpireCache();
		}

		/// <summary>
		/// The list is serialized before the business object is checked, because the COM contract
		/// only accepts the parameters as one string. An empty serialization result is treated as
		/// failure.
		/// </summary>
		public override bool ExpireCacheParameters(List<string> parameters)
		{
			bool ret = false;

			string parametersData = Serializer<List<string>>.Serialize(parameters);
			if (string.IsNullOrEmpty(parametersData))
			{
				_Log.Error("DTMWPGUIDevice::ExpireCachedParameters: Failed to expire the cache parameters, unable to serialize the list of parameters", LogType.FILE_AND_CONSOLE);
				return ret;

			}

			if (_DtmBO == null)
			{
				_Log.Error("DTMWPGUIDevice::ExpireCachedParameters: Failed to expire the cache parameters, _DtmBo pointer is null", LogType.FILE_AND_CONSOLE);
				return false;
			}

			ret = _DtmBO.ExpireCacheParameters(parametersData);
			return ret;
		}

		/// <summary>
		/// Shows the named popup only while the business object reports the executing state. In any
		/// other state it only logs the current state at info level.
		/// </summary>
		public override void LaunchPopup(string popupName)
        {
            if (_DtmBO == null)
            {
                _Log.Error("DTMGenericUIDevice::LaunchPopup: dtmBo is null.failed to Launch overlay.", LogType.FILE_AND_CONSOLE);
                return;
            }
            
            if (_ShowOverlay == null)
            {
                _Log.Error("DTMGenericUIDevice::LaunchPopup: Failed to load ShowOverlay event.", LogType.FILE_AND_CONSOLE);
                return;
            }
            string state = _DtmBO.GetDTMData("DtmState", "");

            int stateValue = 1;
            DTMState currentState = DTMState.STATE_SETUP;
            // If the state text is not numeric, TryParse fails and currentState keeps STATE_SETUP,
            // so no popup is shown. A parsed number is cast without a range check, so an
            // out-of-range value still becomes a DTMState and simply fails the comparison below.
            if (Int32.TryParse(state, out stateValue))
            {
                currentState = (DTMState)stateValue;
            }
            else
            {
                _Log.Error("DTMGenericUIDevice::LaunchPopup:Failed to get dtmstate.", LogType.FILE_AND_CONSOLE);
            }
            if (currentState == DTMState.STATE_EXECUTING)
            {
                _ShowOverlay(popupName);
            }
            else
            {
                _Log.Info(string.Format("DTMGenericUIDevice::LaunchPopup:current dtm state is {0}", currentState), LogType.FILE_AND_CONSOLE);
            }
        }
        /// <summary>
        /// Follows the same state check as LaunchPopup, but it also marks a method as in progress
        /// once the overlay has been shown.
        /// </summary>
        public override void LaunchMethod(string methodName)
        {
            if (_DtmBO == null)
            {
                _Log.Error("DTMGenericUIDevice::LaunchMethod: dtmBo is null.failed to Launch method overlay.", LogType.FILE_AND_CONSOLE);
                return;
            }
            if (_ShowMethodOverlay == null)
            {
                _Log.Error("DTMGenericUIDevice::LaunchMethod: methodOverlay is null.failed to Launch method overlay.", LogType.FILE_AND_CONSOLE);
                return;
            }
            string state = _DtmBO.GetDTMData("DtmState", "");

            int stateValue = 1;
            DTMState currentState = DTMState.STATE_SETUP;
            if (Int32.TryParse(state, out stateValue))
            {
                currentState = (DTMState)stateValue;
            }
            else
            {
                _Log.Error("DTMGenericUIDevice::LaunchMethod:Failed to get dtmstate.", LogType.FILE_AND_CONSOLE);
            }
            if (currentState == DTMState.STATE_EXECUTING)
            {
                _ShowMethodOverlay(methodName);
                // bool.ToString yields "True". OnOverlayClosed writes "False" under the same key,
                // so the flag spans the overlay's lifetime.
                _DtmBO.SetDTMData("MethodProgress", true.ToString());
                
            }
            else
            {
                _Log.Info(string.Format("DTMGenericUIDevice::LaunchMethod:current dtm state is {0}", currentState), LogType.FILE_AND_CONSOLE);
            }

        }
        /// <summary>
        /// Resets MethodProgress to "False" for any overlay that closes, including popups opened by
        /// LaunchPopup.
        /// </summary>
        public override void OnOverlayClosed(Object sender)
        {
            if (_DtmBO != null)
            {
                _DtmBO.SetDTMData("MethodProgress", false.ToString());
            }
            else
            {
                _Log.Error("DTMWPGUIDevice :: OnOverlayClosed : dtmBo is null. failed to set method progress", LogType.FILE_AND_CONSOLE);
            }
        }
        /// <summary>
        /// Builds one audit entry covering every variable change in the collection and sends it to
        /// the business object in a single AuditTrailEvent call. If the resource file fails to
        /// load, nothing is sent and nothing is logged.
        /// </summary>
        public override void LogAuditTrailVaraibleEvents(List<VariableAuditTrailData> auditTrailCollection)
        {
            if (_DtmBO == null)
            {
                _Log.Error("DTMWPGUIDevice :: LogAuditTrailVaraibleEvent : dtmBo is null. Failed to load audit trail", LogType.FILE_AND_CONSOLE);
                return;
            }

            if (auditTrailCollection == null)
            {
                _Log.Error("DTMWPGUIDevice :: LogAuditTrailVaraibleEvent : auditTrailCollection is empty", LogType.FILE_AND_CONSOLE);
                return;
            }
            // The schema path and the resource file name both come from the business object. The
            // resource name request passes GetVariableAuditTrail as extended data.
            string schemaPath = _DtmBO.GetDTMData("SchemaPath");
            SOLRELIO.DTM.Parsers.VariableAuditTrail auditTrail = new SOLRELIO.DTM.Parsers.VariableAuditTrail(schemaPath, _Package, _Log);
            string resourceFileName = _DtmBO.GetDTMData("ResourceFileName", "GetVariableAuditTrail");
            bool loaded = auditTrail.LoadFromFile(resourceFileName);
            if (loaded)
            {
                foreach (VariableAuditTrailData traildata in auditTrailCollection)
                {
                    // Old and new values are recorded as their ToString text, whatever their
                    // runtime type.
                    auditTrail.AddVariableEvent(traildata.VariableName, traildata.OldValue.ToString(), traildata.NewValue.ToString());
                }
                string logentry = auditTrail.Build();
                _DtmBO.AuditTrailEvent(logentry);
            }
        }

        /// <summary>
        /// Serializes the context and the items, calls the business object, then deserializes the
        /// value and diagnostic replies independently. The returned status is the business object's
        /// result whether or not those replies deserialize.
        /// </summary>
        protected override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode ret = StatusCode.Bad;
            values = null;
 			diagnosticInfoCollection = null;
			string dataList = Serializer<ItemCollection>.Serialize(itemsToRead);
			string operationContext = Serializer<OperationContext>.Serialize(context);
            if (string.IsNullOrEmpty(dataList )|| string.IsNullOrEmpty(operationContext )|| _DtmBO ==null)
            {
                _Log.Error("DTMWPGUIDevice::Read: Serialization Failed, DtmBO or dataList and operationContext pointers are NULL, Returning Bad StatusCode", LogType.FILE_AND_CONSOLE);
                return ret;
            }
            string replyData=string.Empty;
            string diagInfo = string.Empty;
         
            // The int result is cast directly to StatusCode, so the business object must return
            // the enum's numeric values.
            ret =(StatusCode)_DtmBO.Read(operationContext, dataList, out replyData, out diagInfo);
            object deserializedData = Serializer<ItemValueResultCollection>.Deserialize(replyData);

            if (deserializedData is ItemValueResultCollection)
            {
                values = deserializedData as ItemValueResultCollection;
            }
            else
            {
                _Log.Error("DTMWPGUIDevice::Read: Failed to Deserialize the replyData, Values attribute Contains NULL data", LogType.FILE_AND_CONSOLE);
                values = null;
            }
            // This is checked on its own, so a failure to deserialize the values does not stop the
            // diagnostics from being returned.
            deserializedData = Serializer<DiagnosticInfoCollection>.Deserialize(diagInfo);
            if (deserializedData is DiagnosticInfoCollection)
            {
                diagnosticInfoCollection = deserializedData as DiagnosticInfoCollection;
            }
            else
            {
                _Log.Error("DTMWPGUIDevice::Read: Failed to Deserialize the replyData, diagnosticInfo attribute Contains NULL data", LogType.FILE_AND_CONSOLE);
                diagnosticInfoCollection = null;
            }
   
            return ret;
        }

        /// <summary>
        /// Mirrors Read, but when serialization fails or DtmBO is null it returns Bad without
        /// logging. Any out-parameter that fails to deserialize is left null.
        /// </summary>
        protected override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
			StatusCode ret = StatusCode.Bad;
			resultCollection = null;
			diagnosticInfoCollection = null;
			string operationContext = Serializer<OperationContext>.Serialize(context);
            string itemValuesCollection = Serializer<ItemValueCollection>.Serialize(itemsToWrite);
            if (string.IsNullOrEmpty(operationContext )||string.IsNullOrEmpty(itemValuesCollection ))
            {
                return ret;
            }

            string results = string.Empty;
            string diagInfo = string.Empty;
            if (_DtmBO == null)
            {
                return ret;
            }
            ret = (StatusCode)_DtmBO.Write(operationContext, itemValuesCollection, out results, out diagInfo);
 
            object deserializedData = Serializer<ItemResultCollection>.Deserialize(results);

            if (deserializedData is ItemResultCollection)
            {
                resultCollection = deserializedData as ItemResultCollection;
            }
            else
            {
                _Log.Error("DTMWPGUIDevice::Write: Failed to Deserialize the writeResults", LogType.FILE_AND_CONSOLE);
            }
            
            deserializedData = Serializer<DiagnosticInfoCollection>.Deserialize(diagInfo);
            if (deserializedData is DiagnosticInfoCollection)
            {
                diagnosticInfoCollection = deserializedData as DiagnosticInfoCollection;
            }
            else
            {
                _Log.Error("DTMWPGUIDevice::Write: Failed to Deserialize the diagnosticInfos", LogType.FILE_AND_CONSOLE);
            }
            
            return ret;
        }

        /// <summary>
        /// When localizedString is false, msgContent is treated as a resource key and looked up
        /// through _ResourceProvider. When it is true, the text is used as given.
        /// </summary>
        public override MessageBoxResult ShowUserDialog(string msgContent, string title, MessageButtons msgBoxBtn, MessageType msgType, MessageDefault defaultBtn,bool localizedString =false)
        {
            string messageContent = !localizedString ? _ResourceProvider.GetString(msgContent) : msgContent;

            // The enums cross the COM boundary as their names, for example MessageButtons values
            // as text.
            string retVal = _DtmBO.ShowUserDialog(msgType.ToString(), title, messageContent, msgBoxBtn.ToString(), defaultBtn.ToString());
            
            // The reply must be a MessageBoxResult member name or number. Enum.Parse is called
            // here without ignoreCase, so a mismatched name throws rather than returning a
            // default.
            MessageBoxResult returnVal = (MessageBoxResult)Enum.Parse(typeof(MessageBoxResult), retVal);
            
            return returnVal;
        }

        /// <summary>
        /// Saves the change counter map back to the business object before releasing the reference.
        /// This is the counterpart of the load in Initialize.
        /// </summary>
        protected override void Dispose(bool disposable)
        {
            if (_DtmBO != null)
            {
                if (_ConfigChangeManager != null)
                {
                    string changeCounterMapdata = _ConfigChangeManager.GetConfigurationData();
                    _DtmBO.SetDTMData("ChangeCounterMap",changeCounterMapdata);
                }
                _DtmBO = null;
            }
            else
            {
                _Log.Error("DTMWPGUIDevice::Dispose: DtmBO pointer is null, unable to set cache parameter data to stream", LogType.FILE_AND_CONSOLE);
            }

            // Runs whether or not DtmBO was set, so base cleanup always happens.
            base.Dispose(disposable);
        }
    }
    /// <summary>
    /// Dual COM interface for the ActiveX control, extending the device control contract.
    /// </summary>
    [GuidAttribute("C9AA16FE-FE6C-408B-93DC-2A859987328D")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IDTMWPGActiveXControl : IDeviceDTMActiveXControl
    {
        /// <summary>
        /// Delivers a named event with a single string parameter to the control.
        /// </summary>
        void NotifyDTMBOEvent(string eventName, string eventParameter);
    }

    /// <summary>
    /// Dual COM contract for the business object. Structured data crosses it as serialized strings
    /// and status as int, as Read and Write above show.
    /// </summary>
    [GuidAttribute("6FA7A81A-7CEC-4CCB-8901-9926B8B56568")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IWPGDeviceDtm : IDeviceDtm
    {
        /// <summary>
        /// Controls are registered and removed by their invokeID.
        /// </summary>
        void RegisterActiveX(string invokeID, IDeviceDTMActiveXControl activeXCtrl);
        void UnRegisterActiveX(string invokeID);
        int Read(string context, string itemsToRead, out string result, out string diagInfo);
        int Write(string context, string itemsToWrite, out string results, out string diagInfo);
        string ShowUserDialog(string msgType, string title, string msgContent, string msgButtons, string msgDefaultButton);
        /// <summary>
        /// The keys used in this file are ChangeCounterMap, DtmState, SchemaPath and
        /// ResourceFileName. Callers pass extendedData only for ResourceFileName.
        /// </summary>
        string GetDTMData(string parameterName, string extendedData = "");
        void SetDTMData(string parameterName, string value);
        string GetChannelData(string parameterPath, string protocolId, string channelName);
        bool SetChannelData(string parameterPath, string protocolId, string channelName, string channelParamXML);
        IFdtContainer GetFrameContainer();
        bool StartAuditSequence();
        bool EndAuditSequence();
        void AuditTrailEvent(string logEntry);
        void Log(string logType, string message);
		/// <summary>
		/// ignoreWriteRequests defaults to true, matching the override of CancelRequests above.
		/// </summary>
		void CancelRequests(string sessionID, bool ignoreWriteRequests =true);
		bool ExpireCache();
		bool ExpireCacheParameters(string parameters);
    }
}
