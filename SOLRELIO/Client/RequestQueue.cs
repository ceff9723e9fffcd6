using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Delegates;
using SOLRELIO.Util;

namespace SOLRELIO.Client
{
    /// <summary>A device's synchronous read, which a queued read runs.</summary>
    public delegate StatusCode DeviceRead(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnostics);

    /// <summary>A device's synchronous write, which a queued write runs.</summary>
    public delegate StatusCode DeviceWrite(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnostics);

    /// <summary>
    /// The asynchronous requests of a device: they wait in one queue, highest priority first, and
    /// run one at a time on a worker thread.
    /// </summary>
    public class RequestQueue
    {
        private readonly List<Request> _Requests = new List<Request>();
        private readonly ILogger _Log;
        private bool _Running;

        public RequestQueue(ILogger log)
        {
            _Log = log;
        }

        /// <summary>Queues the request; its handle completes after it ran, or when it is dropped.</summary>
        public IAsyncResult Enqueue(OperationContext context, bool isWrite, Action run)
        {
            Request request = new Request
            {
                Priority = context == null ? Priorities.Normal : context.Priority,
                SessionID = context == null ? null : context.SessionID,
                IsWrite = isWrite,
                Run = run,
                Result = new DeviceReadWriteAsyncResult()
            };
            lock (_Requests)
            {
                int index = _Requests.FindIndex(r => r.Priority < request.Priority);
                _Requests.Insert(index < 0 ? _Requests.Count : index, request);
                if (!_Running)
                {
                    _Running = true;
                    ThreadPool.QueueUserWorkItem(RunRequests);
                }
            }
            return request.Result;
        }

        /// <summary>Queues a read through the device's synchronous read; the callback gets its response on the worker thread.</summary>
        public IAsyncResult EnqueueRead(OperationContext context, ItemCollection itemsToRead, DeviceRead read, DeviceReadCallback callback)
        {
            return Enqueue(context, false, ReadRequest(context, itemsToRead, read, callback));
        }

        /// <summary>Queues a write through the device's synchronous write; the callback gets its response on the worker thread.</summary>
        public IAsyncResult EnqueueWrite(OperationContext context, ItemValueCollection itemsToWrite, DeviceWrite write, DeviceWriteCallback callback)
        {
            return Enqueue(context, true, WriteRequest(context, itemsToWrite, write, callback));
        }

        /// <summary>A read through the device's synchronous read that gives the callback its response.</summary>
        public static Action ReadRequest(OperationContext context, ItemCollection itemsToRead, DeviceRead read, DeviceReadCallback callback)
        {
            return () =>
            {
                ItemValueResultCollection values;
                DiagnosticInfoCollection diagnostics;
                StatusCode status = read(context, itemsToRead, out values, out diagnostics);
                if (callback != null)
                    callback(new ReadResponse(status, values, diagnostics));
            };
        }

        /// <summary>A write through the device's synchronous write that gives the callback its response.</summary>
        public static Action WriteRequest(OperationContext context, ItemValueCollection itemsToWrite, DeviceWrite write, DeviceWriteCallback callback)
        {
            return () =>
            {
                ItemResultCollection results;
                DiagnosticInfoCollection diagnostics;
                StatusCode status = write(context, itemsToWrite, out results, out diagnostics);
                if (callback != null)
                    callback(new WriteResponse(status, results, diagnostics));
            };
        }

        /// <summary>
        /// Drops the queued requests of the session (only its reads when ignoreWriteRequests); they
        /// complete without a callback. A request already running finishes.
        /// </summary>
        public void Cancel(string sessionID, bool ignoreWriteRequests)
        {
            Drop(r => r.SessionID == sessionID && !(ignoreWriteRequests && r.IsWrite));
        }

        /// <summary>Drops every queued request; a running one finishes.</summary>
        public void Clear()
        {
            Drop(r => true);
        }

        private void Drop(Predicate<Request> match)
        {
            List<Request> dropped;
            lock (_Requests)
            {
                dropped = _Requests.FindAll(match);
                _Requests.RemoveAll(dropped.Contains);
            }
            foreach (Request request in dropped)
                request.Result.IsCompleted = true;
        }

        private void RunRequests(object state)
        {
            while (true)
            {
                Request request;
                lock (_Requests)
                {
                    if (_Requests.Count == 0)
                    {
                        _Running = false;
                        return;
                    }
                    request = _Requests[0];
                    _Requests.RemoveAt(0);
                }
                try
                {
                    request.Run();
                }
                catch (Exception ex)
                {
                    _Log.Exception("RequestQueue::RunRequests: a request failed", ex);
                }
                request.Result.IsCompleted = true;
            }
        }

        private class Request
        {
            public Priorities Priority;
            public string SessionID;
            public bool IsWrite;
            public Action Run;
            public DeviceReadWriteAsyncResult Result;
        }
    }
}
