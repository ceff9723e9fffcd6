/*
 * Copies values from the DTM to the connected device. Start initializes the base, checks
 * CanDownload, opens the status bar and waits for the online device's features to be read.
 * GetWPGDTMDownloadItemsOrderMap then builds batches of variable names. Each batch is read once
 * through the DTM, and the values are written to the device in online mode. Start ends by
 * reporting the outcome through OnDownloadFinished with the stored invoke id.
 */
namespace DTMWPGRev1 {
    using System;
    using System.Collections.Generic;
    using System.Text;
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;
    using SOLRELIO.Core;
    using SOLRELIO.Data;
    using SOLRELIO.DTM;
    using SOLRELIO.Util;
    using Delegates = SOLRELIO.Delegates;

    public class DTMWPGDownloadManager : DownloadManager {

        private const string _DownloadSection = "downloadSection";


        public DTMWPGDownloadManager(ILogger log)
            : base(log) {
        }


        // Download method
        public override void Start(CancellationToken cancelToken) {
            // If initialization fails, only the base is disposed; OnDownloadFinished is not called
            // on this path, unlike the CanDownload and missing-device paths below.
            bool isInitSuccess = base.Initialize(cancelToken);
            if (!isInitSuccess) {
                _Log.Error("DTMWPGDownloadManager::Start: Failed to Initialize download operation. Download Failed", LogType.Diagnosis);
                base.Dispose();
                return;
            }

            bool canDownload = CanDownload();
            if (canDownload == false) {
                _Log.Error("DTMWPGDownloadManager::Start: canDownload is false, Download finished.", LogType.Diagnosis);
                _Dtm.OnDownloadFinished(_InvokeId, false);
                base.Dispose();
                return;
            }
            bool failed = false;

            // The status bar is opened before the device check, so the early return below must
            // close it before disposing.
            base.InitializeStatusBar();

            // Because _Dtm is dereferenced in this branch, a null _Dtm throws here; with a DTM but
            // no online device the download is reported as failed.
            if (_Dtm == null || _Dtm.OnlineDevice == null) {
                _Log.Error("DTMWPGDownloadManager::Start:Failed to upload the data, Dtm or Device pointer is null", LogType.Diagnosis);
                base.CloseStatusBar();
                _Dtm.OnDownloadFinished(_InvokeId, false);
                base.Dispose();
                return;
            }

            //If each IDeviceDtm require their features to be updated before
            //the items get read, then have AllFeaturesReadComplete handle the
            //rest of this routine...
            if (_AllFeatureReadEvent != null) {
                // The event is reset before ReadAll so that WaitOne waits for this read, not an
                // earlier signal. WaitOne has no timeout, so Start blocks until something sets
                // _AllFeatureReadEvent.
                _AllFeatureReadEvent.Reset();
            }
            if (base.Dtm.OnlineDevice.FeatureManager != null) {
                base.Dtm.OnlineDevice.FeatureManager.AllFeaturesReadComplete += new Delegates.AllFeaturesReadCompleteDelegate(base.FeatureManager_OnAllFeaturesReadComplete);
                base.Dtm.OnlineDevice.FeatureManager.ReadAll();

                if (_AllFeatureReadEvent != null) {
                    _AllFeatureReadEvent.WaitOne();
                }
            }

            //To check if  Device manager failed to read the required features
            if (failed) {
                base.CloseStatusBar();
                return;
            }

            // Each inner list is one batch read and written together, so _NoOfItems and
            // nCurrentItem count batches, not variables.
            List<List<string>> allItemsToDownload = GetWPGDTMDownloadItemsOrderMap();
            _NoOfItems = (int)allItemsToDownload.Count;
            int nCurrentItem = 0;
            short percentageComplete = 1;
            bool bDownloadFailed = false;
            _Log.Debug(String.Format("DTMWPGDownloadManager::Start: Number of items to download = {0}", _NoOfItems), LogType.Diagnosis);

            //Read the offline items, write them to the device and display a message with Percentage complete
            foreach (List<string> downloadItems in allItemsToDownload) {

                //list is null
                if (downloadItems == null) {
                    _Log.Error("DTMWPGDownloadManager::Start: downloadItems Pointer is null, doesn't Contain any items to Download.", LogType.Diagnosis);
                    continue;
                }
                // Cancellation and disconnection are checked only between batches, never within
                // one; cancel sets failed and disconnection bDownloadFailed, and both report false
                // at the end.
                if (cancelToken.IsCancellationRequested) {
                    failed = true;
                    _Log.Debug("DTMWPGDownloadManager::Start: Download operation cancelled by the user.", LogType.Diagnosis);
                    break;
                }
                // Any status other than OnLine ends the loop; batches already written stay on the
                // device.
                if (base.Dtm.ConnectionStatus != CommunicationStatus.OnLine) {
                    bDownloadFailed = true;
                    _Log.Debug("DTMWPGDownloadManager::Start: Device disconnected. Download operation failed", LogType.Diagnosis);
                    break;
                }

                if (downloadItems != null) {
                    StringBuilder itemNames = new StringBuilder();
                    itemNames.Append("Downloading ");
                    ItemCollection readItems = new ItemCollection();
                    bool bReadAsyncSuccess = true;

                    foreach (string uploadItemName in downloadItems) {
                        if (String.IsNullOrEmpty(uploadItemName)) {
                            _Log.Error("DTMWPGDownloadManager::Start: uploadItemName doesn't contain item to Upload, uploadItemName Pointer is NULL", LogType.Diagnosis);
                            continue;
                        }

                        // A name without a definition is skipped and never added to readItems, so
                        // it drops out of the read and write.
                        VariableDefinition downloadItemDef = _Dtm.GetVariableDefinition(uploadItemName);
                        if (downloadItemDef == null) {
                            _Log.Error(String.Format("DTMWPGDownloadManager::Start: Failed to get VariableDefinition, downloadItemDef Pointer is NULL"), LogType.Diagnosis);
                            continue;
                        }
                        // add the item and download the values to the status message
                        itemNames.Append(base.GetLocalizedString(downloadItemDef.Label));
                        // The item is read by its definition Name; the localized Label is used
                        // only in the status text.
                        readItems.Add(new Item(downloadItemDef.Name));
                        // Progress comes from batches finished before this one. For example, with
                        // 4 batches the third batch has nCurrentItem 2, so 2 / 4 = 0.5 and 50 is
                        // shown; the first batch always shows 0.
                        float percent = (float)(nCurrentItem) / (float)_NoOfItems;
                        percentageComplete = (short)(percent * 100);
                        base.DisplayStatusBar(percentageComplete, itemNames.ToString());
                        if (downloadItems.Count > 1) {
                            // In a batch of several items the text is reset to "Downloading "
                            // after each one, so each status update names a single item.
                            itemNames.Replace(itemNames.ToString(), "Downloading ");
                        }
                    }

                    if (!bReadAsyncSuccess) {
                        nCurrentItem++;
                        continue;
                    }

                    ItemValueResultCollection readResult = null;
                    DiagnosticInfoCollection diagnosticInfoCollection = null;

                    // One read covers the whole batch, and its results become the values for the
                    // write.
                    StatusCode returnstatusCode = _Dtm.Read(new OperationContext(), readItems, ref readResult, ref diagnosticInfoCollection);


                    if (StatusCode.IsGood(returnstatusCode)) {

                        ItemValueCollection writevalues = new ItemValueCollection();
                        ItemResultCollection writeResult = null;

                        // Null results are skipped; every other name and value is copied unchanged
                        // into the write collection.
                        foreach (ItemValueResult result in readResult) {
                            if (result == null) {
                                continue;
                            }
                            ItemValue value = new ItemValue
                                                  {
                                                      Name = result.Name,
                                                      Value = result.Value
                                                  };
                            writevalues.Add(value);
                        }

                        // Highest priority and online mode send this write to the connected device
                        // rather than to stored data.
                        OperationContext writeOperationContext = new OperationContext()
                                                                     {
                                                                         Priority = Priorities.Highest,
                                                                         OperationMode = OperationMode.Online
                                                                     };
                        returnstatusCode = _Dtm.Write(writeOperationContext, writevalues, ref writeResult, ref diagnosticInfoCollection);
                        if (StatusCode.IsError(returnstatusCode)) {
                            //We have to consider the situation that the device is re-initialized (recovery request)
                            // at that moment when the communication is interrupted. Then this situation is treated as an normal case.
                            bDownloadFailed = true;
                            // Once PrepareToRelease has been called, a write error ends the
                            // download early and reports it as successful. Remaining batches are
                            // not processed, and this batch is not counted in nCurrentItem.
                            if (_Dtm.IsPrepareToReleaseCalled) {
                                base.CloseStatusBar();
                                _Log.Debug(String.Format("DTMWPGDownloadManager::Start: Download operation completed. Number of items downloaded = {0}", nCurrentItem), LogType.Diagnosis);
                                _Dtm.OnDownloadFinished(_InvokeId, true);
                                base.Dispose();
                                return;
                            }

                            // The message lists every item written in this batch, because
                            // writeResult is not checked to find which ones failed. After
                            // reporting, the loop moves on to the next batch.
                            StringBuilder itemsFailed = new StringBuilder();
                            itemsFailed.AppendLine("Write Item Failed for the below Items.");

                            foreach (ItemValue item in writevalues) {
                                VariableDefinition referVar = _Dtm.GetVariableDefinition(item.Name);
                                itemsFailed.AppendLine(base.GetLocalizedString(referVar.Label));
                            }
                            _Dtm.ReportErrorToFrame(itemsFailed.ToString());
                        }
                    } else {
                        // A failed read is only logged: bDownloadFailed is not set and the batch
                        // is still counted, so the download can still be reported as successful.
                        StringBuilder eStringBuilder = new StringBuilder("Read Offline failed for the below Items.");
                        foreach (Item item in readItems) {
                            VariableDefinition itemDev = _Dtm.GetVariableDefinition(item.Name);
                            eStringBuilder.AppendLine(base.GetLocalizedString(itemDev.Label));
                        }
                        _Log.Error(String.Format("DownloadHandler::Start: {0}", eStringBuilder.ToString()), LogType.Diagnosis);
                    }
                    // Batches skipped because they are null are not counted here, so an all-null
                    // map leaves nCurrentItem at 0.
                    nCurrentItem++;
                }
            }

            //close the status bar
            base.CloseStatusBar();
            // The result is true only when the download was not cancelled, at least one batch was
            // processed and no write error occurred. For example, 3 batches with one write error
            // give false.
            if (!failed) {
                bool eventToReturn = true;
                if (nCurrentItem <= 0) {
                    _Dtm.ReportErrorToFrame("No items to download, data exchange impossible!!!");
                    _Log.Error("DownloadHandler::Start: No items to download, data exchange impossible!!!", LogType.Diagnosis);
                    eventToReturn = false;
                } else if (bDownloadFailed) {
                    _Log.Error("DownloadHandler::Start: download operation failed", LogType.Diagnosis);
                    eventToReturn = false;
                }
                _Dtm.OnDownloadFinished(_InvokeId, eventToReturn);
            } else {
                _Dtm.OnDownloadFinished(_InvokeId, false);
            }
        }


        #region Protected Methods
        /// <summary>
        /// Returns an empty list when the DTM, its configuration, the download section or the
        /// online data source is missing. Otherwise it collects the items of every enabled group
        /// and lets the data source split them into batches.
        /// </summary>
        protected List<List<string>> GetWPGDTMDownloadItemsOrderMap() {
            
            List<List<string>> downloadItems = new List<List<string>>();
            if (_Dtm == null || _Dtm.FDADeviceConfiguration == null) {
                return downloadItems;
            }

            //Create an Item Collection based on the download section
	        ItemCollection allDTMDownloadItemsCollection = new ItemCollection();

	        Section sectionNode = ((SOLRELIO.Configuration.Configuration)_Dtm.FDADeviceConfiguration).GetSection(_DownloadSection);
	        if (sectionNode == null || sectionNode.Children == null) {
		        _Log.Error("DTMWPGDownloadManager :: GetDownloadItemCollection: Failed to get Get download section for the Name, unable to get download section", LogType.Diagnosis);
		        return downloadItems;
	        }

	        foreach (IConfigurationElement groupNodeIt in sectionNode.Children) {
		        ConfigurationElement groupNode = (ConfigurationElement)((object)groupNodeIt);

		        if (groupNode == null) {
			        _Log.Error("DTMWPGDownloadManager :: GetDownloadItemCollection: failed to get download group defination is null", LogType.Diagnosis);
			        continue;
		        }

		        //Read the state of the ReadFeatureInfo
		        OperationContext operationContext = new OperationContext();
                Item item = new Item(groupNode.Name);

                ItemValueResult result = null;
		        DiagnosticInfo additionalInfo = null;
		        // The group's own name is read as an item from the offline device to decide
		        // whether the group is enabled.
		        StatusCode sc = _Dtm.OfflineDevice.Read(operationContext, item, out result, out additionalInfo);
                // A group is skipped on a read error, a null value, text that bool.TryParse
                // rejects (such as "1") or false; only "true" in any letter case enables it.
                if (StatusCode.IsError(sc) || result == null || result.Value == null) {
                    continue;
                }

                bool value = false;

                if (!bool.TryParse(result.Value.ToString(), out value)) {
                    continue;
                }

                if (!value) {
                    continue;
                }

                // Every child of an enabled group is added by name, without checking for
                // duplicates across groups.
                foreach (IConfigurationElement itemNodeIt in groupNode.Children) {
                    ConfigurationElement itemNode = (ConfigurationElement)((object)itemNodeIt);

                    if (itemNode == null) {
                        _Log.Debug("DTMWPGDownloadManager::GetDownloadItemCollection: failed to get download item", LogType.Diagnosis);
                        continue;
                    }
                    allDTMDownloadItemsCollection.Add(new Item(itemNode.Name));
                }
            }

            // Without an online data source nothing can be grouped, so items collected above are
            // discarded and an empty list is returned.
            if (_Dtm == null || _Dtm.OnlineDevice == null || _Dtm.OnlineDevice.DataSource == null) {
                return downloadItems;
            }

            //call API to group the item collecion to dowanload
            Dictionary<string, List<string>> allDTMDownloadItemsMap = _Dtm.OnlineDevice.DataSource.GroupVariablesByCommand(allDTMDownloadItemsCollection, CommandType.Read);

            //Order the items to download based on the grouping
            if (allDTMDownloadItemsMap != null &&
                allDTMDownloadItemsMap.Values != null &&
                allDTMDownloadItemsMap.Values.Count >= 0) {
                downloadItems = new List<List<string>>(allDTMDownloadItemsMap.Values);
            } else {
                _Log.Info("DataSource::GetIncusDTMDownloadItemsOrderMap: Failed to group the Items to download. Returning items without grouping.", LogType.Diagnosis);
            }
            return downloadItems;
        }
        #endregion
    }
}
