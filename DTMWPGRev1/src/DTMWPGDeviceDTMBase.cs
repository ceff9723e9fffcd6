/*
 * Specializes the HART device DTM base for this device. It builds the device identification XML,
 * starts this package's download manager, and produces the online-compare result. Identification
 * picks a resource and an output folder by protocol, loads the identification file, overwrites its
 * device type ID and builds the XML, returning an empty string if any step fails. The compare
 * checks the DTM state and then loads the OnlineCompare schema. Each non-dynamic upload item is
 * re-read from the device, and every mismatch is recorded as a numbered status entry. Both methods
 * use state inherited from the base class: the frame schema path, package, logger, DTM state and
 * connection status.
 */
using System;
using System.IO;
using System.Linq;

using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.DTM;
using SOLRELIO.Util;
using SOLRELIO.HARTDTM;
using SOLRELIO.HARTDTM.Parser;
using SOLRELIO.Delegates;

namespace DTMWPGRev1
{
    /// <summary>
    /// DTM business object that DeviceDORTEVIKConfigDTM.Initialize creates, passing its own COM
    /// GUID as the device type ID. Only the identification, download and compare hooks are
    /// overridden here; everything else comes from HartDeviceDTMBase.
    /// </summary>
    public class DTMWPGDeviceDTMBase : HartDeviceDTMBase
    {
        #region constructor

        /// <summary>
        /// Contructor for DeviceDTMBase
        /// </summary>
        /// <param name="logger">Logger instance.</param>
        /// <param name="package">Package instance.</param>
        /// <param name="dtmDevTypeID">Device type ID.</param>
        /// <param name="activeXProgID">ActiveX ProgID.</param>
        public DTMWPGDeviceDTMBase(ILogger logger, SOLRELIO.Core.IDPIPackage package, string dtmDevTypeID, string activeXProgID) :
            base(logger, package, dtmDevTypeID, activeXProgID)
        {
        }

        #endregion

        #region Public and Protected Methods
        /// <summary>
        /// Handles device identification.
        /// </summary>
        /// <param name="protocolId">Protocol ID.</param>
        /// <param name="request">Request xml.</param>
        /// <returns>returns device identification xml.</returns>
        protected override string HandleDeviceIdentificationInformation(string request, string protocolId)
        {
            string deviceIdentificationXML = string.Empty;
            string identificationResource = string.Empty;
            string outFilesLocation = string.Empty;
            // Protocol matching ignores case: both the incoming ID and the DORTEVIK enum
            // description are lower-cased before comparing. An ID that differs from the
            // description only in letter case still takes the wireless branch.
            if (protocolId.ToLower().ToString() == EnumUtility.GetEnumDescription(Protocols.DORTEVIK).ToLower().ToString())
            {
                identificationResource = this.GetResourcePath("GetWirelessDeviceIdentification");
                // The frame schema path and the lower-cased protocol description are joined
                // directly, with no separator inserted between them.
                string dortevikPath = string.Format("{0}{1}", this._FrameSchemaPath, EnumUtility.GetEnumDescription(Protocols.DORTEVIK).ToLower().ToString());
                // If that protocol folder does not exist, output files go to the package's AppData
                // DTM folder instead. The identification resource is the wireless one either way.
                if (!System.IO.Directory.Exists(dortevikPath))
                {
                    outFilesLocation = _Package.GetFileAbsoultePath("\\AppData\\DTM\\");
                }
                else
                {
                    outFilesLocation = this._FrameSchemaPath;
                }
            }
            else
            {
                // Every other protocol uses the generic identification resource and writes output
                // to the frame schema path.
                identificationResource = this.GetResourcePath("GetDeviceIdentification");
                outFilesLocation = this._FrameSchemaPath;
            }

            HartDeviceIdentification deviceIdentification = new HartDeviceIdentification(outFilesLocation, protocolId, this._Package, this._Log);
            // If the chosen resource cannot be parsed, the method logs the error and returns the
            // empty string, so the caller gets no XML rather than a partial document.
            bool loaded = deviceIdentification.LoadFromFile(identificationResource);
            if (!loaded)
            {
                _Log.Error(string.Format("DTMWPGDeviceDTMBase::HandleDeviceIdentificationInformation: Parsing Failed for the Device Identification file {0}", identificationResource));
                return deviceIdentificationXML;
            }

            // The loaded identification's device type ID attribute is overwritten with the fixed
            // value "9836", whichever branch chose the resource. If the attribute cannot be set,
            // an empty string is returned.
            bool deviceTypeModified = deviceIdentification.SetDeviceTypeID("9836");
            if (!deviceTypeModified)
            {
                _Log.Error(string.Format("DTMWPGDeviceDTMBase::HandleDeviceIdentificationInformation: Unable to update deviceTypeID attribute value {0}", "9836"));
                return deviceIdentificationXML;
            }
            // Only reached when loading and the device type update both succeeded.
            deviceIdentificationXML = deviceIdentification.Build();
            return deviceIdentificationXML;
        }

        /// <summary>
        /// Each download gets a new DTMWPGDownloadManager bound to this DTM, the invoke ID and the
        /// current system tag. The caller's cancellation token is handed to Start.
        /// </summary>
        protected override void StartDownload(string invokeId, CancellationToken cancelToken)
        {
            DTMWPGDownloadManager DownloadManager = new DTMWPGDownloadManager(_Log) { Dtm = this, InvokeID = invokeId, SystemTag = _SystemTag };
            if (DownloadManager != null)
            {
                DownloadManager.Start(cancelToken);
            }
        }

        public override string IDtmOnlineDiagnosis_Compare()
        {
            string resultXML = string.Empty;
            // The nested checks accept exactly three states: Online, OfflineReady and
            // OfflineMaintenance. Any other state is logged and returns an empty string before any
            // XML is built.
            if (DTMState.Online != _DtmState)
            {
                if (DTMState.OfflineReady != _DtmState)
                {
                    if (DTMState.OfflineMaintenance != _DtmState)
                    {
                        _Log.Error(string.Format("DeviceDTMBase::IDtmOnlineDiagnosis_Compare: State machine Failed, Current State = {0},Returning Empty string", _DtmState));
                        return resultXML;
                    }
                }
            }

            // The compare document is built under the frame schema path. If the OnlineCompare
            // resource fails to load, the method returns an empty string. Past this point, a
            // document is always built and returned, even when communication fails.
            SOLRELIO.DTM.Parsers.OnlineCompare statusResult = new SOLRELIO.DTM.Parsers.OnlineCompare(this._FrameSchemaPath, this._Package, this._Log);
            //Load Online Compare schema 
            string resource = this.GetResourcePath("GetOnlineCompare");
            bool loaded = statusResult.LoadFromFile(resource);
            if (!loaded)
            {
                _Log.Error(string.Format("DeviceDTMBase::IDtmOnlineDiagnosis_Compare: Failed to load {0} file", resource));
                return resultXML;
            }

            // Only in the Online state does the method block on the online signal before reading.
            // The two offline states go straight to the connection check.
            if (_DtmState == DTMState.Online)
            {
                WaitForOnlineSignalEvent();
            }
            //resetting vairable.
            bool CommunicationFailed = false;
            int resultCounter = 0;
            // The device is read only while connected. Any other connection status goes to the
            // else branch, which records a communication error instead of comparisons.
            if (this._ConnectionStatus == CommunicationStatus.Connected)
            {
                if (_OnlineDevice != null)
                {
                    // The online device's cache is expired before the per-item reads below, which
                    // request FromCachedDevice mode.
                    this._OnlineDevice.ExpireCache();
                }
                //From UI perspective we have to dispaly the value in uploading system orders
                ItemCollection OfflineUploadItems = this.GetUploadItemCollection();
                if (OfflineUploadItems != null && OfflineUploadItems.Count > 0)
                {
                    ItemValueResultCollection itemValues = null;
                    SOLRELIO.Common.DiagnosticInfoCollection diagnostics = null;
                    //Online read from device and compare result return in items 
                    SOLRELIO.Common.StatusCode status = this.Read(new SOLRELIO.Common.OperationContext(), OfflineUploadItems, out itemValues, out diagnostics);
                    // This bulk read over the upload items supplies the DTM side of each
                    // comparison (dtm_value). If it fails, only an error is logged and no items
                    // are compared.
                    if (StatusCode.IsGood(status))
                    {
                        foreach (SOLRELIO.Data.ItemValueResult readItemResult in itemValues)
                        {
                            if (readItemResult != null)
                            {
                                // An item with no variable definition is logged and skipped; it
                                // does not count as a mismatch and does not stop the loop.
                                SOLRELIO.Common.VariableDefinition offlineItem = this.GetVariableDefinition(readItemResult.Name);
                                if (offlineItem == null)
                                {
                                    _Log.Error(string.Format("DeviceDTMBase::IDtmOnlineDiagnosis_Compare: VariableDefinition is Null for ItemName = {0}", readItemResult.Name));
                                }
                                else
                                {
                                    // Variables with Dynamic storage are skipped with a debug log
                                    // and never produce a status entry.
                                    if (offlineItem.StorageType.Equals("Dynamic"))
                                    {
                                        _Log.Debug(string.Format("DeviceDTMBase::IDtmOnlineDiagnosis_Compare: Variable {0} is dynamic. It cann't be compare", readItemResult.Name));
                                    }
                                    else
                                    {
                                        ItemValueResult onlineItem = null;

                                        //Read single variable value from device.
                                        OperationContext context = new SOLRELIO.Common.OperationContext();
                                        // Each remaining item is re-read on its own, at normal
                                        // priority in FromCachedDevice mode. This single-item
                                        // value is the device side of the comparison.
                                        context.Priority = SOLRELIO.Core.Priorities.Normal;
                                        context.OperationMode = OperationMode.FromCachedDevice;

                                        ItemCollection itemIdentifiers = new ItemCollection();
                                        itemIdentifiers.Add(new Item(readItemResult.Name));

                                        //Read the Item value
                                        IAsyncResult res = this.ReadAsync(context, itemIdentifiers, delegate(ReadResponse readResponse)
                                        {
                                            // The callback stores the first result as onlineItem
                                            // and overwrites the shared status variable with that
                                            // result's status code. The check after the wait
                                            // therefore tests the per-item status, not the bulk
                                            // read's status.
                                            if (readResponse != null && readResponse.ResultCollection != null)
                                            {
                                                //Get the item
                                                onlineItem = readResponse.ResultCollection.FirstOrDefault();

                                                //Get the Status
                                                status = readResponse.ResultCollection.FirstOrDefault().StatusCode;
                                            }
                                        });
                                        // Blocks this thread until the async read signals
                                        // completion; only then are the captured onlineItem and
                                        // status tested.
                                        res.AsyncWaitHandle.WaitOne();

                                        if (onlineItem != null && StatusCode.IsGood(status))
                                        {
                                            string device_value = string.Empty;
                                            string dtm_value = string.Empty;

                                            // Float items are formatted to two decimals on both
                                            // sides. For example, 1.004 and 1.0 both become "1.00"
                                            // and count as equal. Other types are compared by
                                            // their exact ToString text.
                                            if (offlineItem.DataType.Equals("Float"))//Can be double as well
                                            {
                                                device_value = onlineItem.Value == null ? string.Empty : string.Format("{0:0.00}", onlineItem.Value);
                                                dtm_value = readItemResult.Value == null ? string.Empty : string.Format("{0:0.00}", readItemResult.Value);
                                            }
                                            else
                                            {
                                                // A null value becomes an empty string, so two nulls
                                                // compare equal, while a null against any text is a
                                                // mismatch.
                                                device_value = onlineItem.Value == null ? string.Empty : onlineItem.Value.ToString();
                                                dtm_value = readItemResult.Value == null ? string.Empty : readItemResult.Value.ToString();
                                            }

                                            // Each mismatch adds a status entry with the next
                                            // index, starting at 0. Despite its name, the
                                            // CommunicationFailed flag marks "values differ" (or a
                                            // failed read), and it suppresses the "equal" flag.
                                            if (!device_value.Equals(dtm_value))
                                            {
                                                //Status Entry node
                                                CommunicationFailed = true;
                                                // The DTM value is listed first, e.g. "Dtm value =
                                                // 1.00, Device value = 2.50", and the entry is keyed
                                                // by the device item's name.
                                                string comparedResult = string.Format("Dtm value = {0}, Device value = {1}", dtm_value, device_value);
                                                statusResult.SetStatusEntry(resultCounter, onlineItem.Name, comparedResult);

                                                resultCounter = resultCounter + 1;
                                            }
                                        }
                                        else
                                        {
                                            // A failed or empty single-item read records a generic
                                            // communication error and breaks out of the item loop,
                                            // so later items are not compared. Mismatch entries
                                            // written before the break stay in the document.
                                            statusResult.SetCommunicationError("unknownError", "communication error data exchange not possible");
                                            CommunicationFailed = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        _Log.Error("DeviceDTMBase::IDtmOnlineDiagnosis_Compare: Offline Item Read Failed");
                    }
                }
                else
                {
                    _Log.Error("DeviceDTMBase::IDtmOnlineDiagnosis_Compare: DTM doesn't have items to compare");
                }

                // The "equal" flag is written only when no mismatch or failed single read set the
                // flag above.
                if (!CommunicationFailed)
                {
                    statusResult.SetStatusFlag("equal");
                    _Log.Debug("DeviceDTMBase::IDtmOnlineDiagnosis_Compare: Values are equal");
                }
                else
                {
                    _Log.Debug("DeviceDTMBase::IDtmOnlineDiagnosis_Compare: Values are not equal");
                }
            }
            else
            {
                _Log.Debug(string.Format("DeviceDTMBase::IDtmOnlineDiagnosis_Compare: Connection Status = {0}, returning compare result with communication error", this._ConnectionStatus.ToString()));
                string errorCode = "unknownError";
                // Connection status maps to an error code: NotConnected gives "noConnection",
                // Disconnected gives "abort", and any other status keeps "unknownError". The
                // system tag is passed along with it.
                if (_ConnectionStatus == CommunicationStatus.NotConnected)
                {
                    errorCode = "noConnection";
                }
                else if (_ConnectionStatus == CommunicationStatus.Disconnected)
                {
                    errorCode = "abort";
                }
                statusResult.SetCommunicationError(errorCode, this._SystemTag); //systemTag
            }

            // The built XML is logged at info level and returned to the caller.
            resultXML = statusResult.Build();
            _Log.Info(string.Format("DeviceDTMBase::IDtmOnlineDiagnosis_Compare:Compare result Xml ={0}", resultXML));
            return resultXML;
        }

        #endregion Public and Protected Methods
    }
}
