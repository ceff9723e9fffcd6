using System;
using System.Threading;
using SOLRELIO.Common;
using SOLRELIO.Data;

namespace SOLRELIO.Client
{
    /// <summary>The outcome of an asynchronous read: the status and the values read.</summary>
    public class ReadResponse
    {
        public ReadResponse(StatusCode status, ItemValueResultCollection resultCollection, DiagnosticInfoCollection diagnosticInfoCollection)
        {
            Status = status;
            ResultCollection = resultCollection;
            DiagnosticInfoColleciton = diagnosticInfoCollection;
        }

        public StatusCode Status { get; private set; }
        public ItemValueResultCollection ResultCollection { get; private set; }
        public DiagnosticInfoCollection DiagnosticInfoColleciton { get; private set; }
    }

    /// <summary>The outcome of an asynchronous write: the status and one result per item written.</summary>
    public class WriteResponse
    {
        public WriteResponse(StatusCode status, ItemResultCollection resultCollection, DiagnosticInfoCollection diagnosticInfoCollection)
        {
            Status = status;
            ResultCollection = resultCollection;
            DiagnosticInfoColleciton = diagnosticInfoCollection;
        }

        public StatusCode Status { get; private set; }
        public ItemResultCollection ResultCollection { get; private set; }
        public DiagnosticInfoCollection DiagnosticInfoColleciton { get; private set; }
    }

    /// <summary>
    /// The handle of an asynchronous read or write. It completes after the callback has run, or
    /// without a callback when the request is cancelled.
    /// </summary>
    public class DeviceReadWriteAsyncResult : IAsyncResult
    {
        private readonly ManualResetEvent _WaitHandle = new ManualResetEvent(false);
        private volatile bool _IsCompleted;

        public object AsyncState { get; set; }

        public WaitHandle AsyncWaitHandle { get { return _WaitHandle; } }

        public bool CompletedSynchronously { get { return false; } }

        /// <summary>Setting it true releases the waiters.</summary>
        public bool IsCompleted
        {
            get { return _IsCompleted; }
            set
            {
                _IsCompleted = value;
                if (value)
                    _WaitHandle.Set();
                else
                    _WaitHandle.Reset();
            }
        }
    }
}
