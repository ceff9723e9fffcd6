using System;
using System.Threading;
using Jigfdt.Fdt100;
using SOLRELIO.Util;

namespace SOLRELIO.DTM
{
    /// <summary>
    /// Base of a DTM's download of its offline dataset to the device: the DTM, the frame's progress
    /// bar, the wait for the device's features, localized texts and the cancel token. The DTM's
    /// subclass runs the download in Start.
    /// </summary>
    public abstract class DownloadManager : IDisposable
    {
        #region Fields

        protected ILogger _Log;
        protected IDownloadDtm _Dtm;
        protected string _InvokeId = string.Empty;
        protected string _SystemTag = string.Empty;
        protected CancellationToken _CancelToken;

        /// <summary>Set when the online device's features have all been read.</summary>
        protected EventWaitHandle _AllFeatureReadEvent;

        /// <summary>The number of batches to download, for the progress.</summary>
        protected int _NoOfItems;

        #endregion

        protected DownloadManager(ILogger log)
        {
            _Log = log;
        }

        /// <summary>The DTM whose dataset is downloaded.</summary>
        public IDownloadDtm Dtm
        {
            get { return _Dtm; }
            set { _Dtm = value; }
        }

        /// <summary>The invoke ID of the frame's download request, told back at the end.</summary>
        public string InvokeID
        {
            get { return _InvokeId; }
            set { _InvokeId = value; }
        }

        /// <summary>The DTM's system tag, for the frame's progress bar.</summary>
        public string SystemTag
        {
            get { return _SystemTag; }
            set { _SystemTag = value; }
        }

        /// <summary>Runs the download; it ends with the DTM's OnDownloadFinished, false when it is cancelled.</summary>
        public abstract void Start(CancellationToken cancelToken);

        /// <summary>Takes the cancel token and prepares the feature wait; false without a DTM or a token.</summary>
        protected bool Initialize(CancellationToken cancelToken)
        {
            if (_Dtm == null || cancelToken == null)
            {
                _Log.Error("DownloadManager::Initialize: no DTM or no cancel token");
                return false;
            }
            _CancelToken = cancelToken;
            _AllFeatureReadEvent = new ManualResetEvent(false);
            return true;
        }

        /// <summary>A download needs the device online and must not be cancelled already.</summary>
        protected bool CanDownload()
        {
            return _Dtm.ConnectionStatus == CommunicationStatus.OnLine && !_CancelToken.IsCancellationRequested;
        }

        /// <summary>Shows the frame's progress bar at 0 percent.</summary>
        protected void InitializeStatusBar()
        {
            DisplayStatusBar(0, GetLocalizedString("res_Download"));
        }

        /// <summary>Shows the progress in the frame's progress bar.</summary>
        protected void DisplayStatusBar(short percent, string text)
        {
            IDtmEvents events = _Dtm.GetFrameContainer() as IDtmEvents;
            if (events != null)
                events.OnProgress(_SystemTag, text, percent, true);
        }

        /// <summary>Closes the frame's progress bar.</summary>
        protected void CloseStatusBar()
        {
            IDtmEvents events = _Dtm.GetFrameContainer() as IDtmEvents;
            if (events != null)
                events.OnProgress(_SystemTag, string.Empty, 100, false);
        }

        /// <summary>The text of a resource key in the DTM's language.</summary>
        protected string GetLocalizedString(string key)
        {
            return _Dtm.ResourceProvider.GetString(key);
        }

        /// <summary>The handler of the feature manager's AllFeaturesReadComplete: ends the feature wait.</summary>
        protected void FeatureManager_OnAllFeaturesReadComplete()
        {
            if (_AllFeatureReadEvent != null)
                _AllFeatureReadEvent.Set();
        }

        /// <summary>Stops listening to the features and frees the wait handle.</summary>
        public void Dispose()
        {
            OnlineDevice device = _Dtm == null ? null : _Dtm.OnlineDevice;
            if (device != null && device.FeatureManager != null)
                device.FeatureManager.AllFeaturesReadComplete -= FeatureManager_OnAllFeaturesReadComplete;
            if (_AllFeatureReadEvent != null)
                _AllFeatureReadEvent.Close();
            _AllFeatureReadEvent = null;
        }
    }
}
