/*
 * Runs call request tasks one at a time in FIFO order. EnqueueRequest only queues.
 * TryStartNextRequest dequeues and starts a task when none is pending, registering it in the
 * shared CallRequestTaskContainer under the ID that its Init returns. Each started task's Finished
 * event clears the pending state and starts the next queued task, so the queue keeps draining on
 * its own once started. Dequeuing and flag changes happen under _sync, while the NextRequest and
 * RequestFinished events and the task's Start run after the lock is released.
 */
using System;
using System.Collections.Generic;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Schedules request operations for a SIP call. Manages the order and execution of requests.
    /// </summary>
    public class CallRequestScheduler : ICallRequestScheduler
    {
        private CallRequestTaskContainer _requestContainer;
        private Queue<ICallRequestTask> _requestQueue;
        private CallRequestTaskID _currentRequestId;
        /// <summary>
        /// True from the moment a task is dequeued until its Finished event fires; while it is set,
        /// GetNextRequest returns null and the queue does not advance.
        /// </summary>
        private bool _pendingRequest;
        private object _sync;
        private ILog _logger;

        /// <summary>
        /// An event, emitted after a SIP request has been initiated.
        /// </summary>
        public event EventHandler<GenericEventArgs<ICallRequestTask>> NextRequest;

        /// <summary>
        /// An event, emitted after a SIP request has terminated.
        /// </summary>
        public event EventHandler<GenericEventArgs<ICallRequestTask>> RequestFinished;

        /// <summary>
        /// Constructs a new CallRequestScheduler
        /// </summary>
        public CallRequestScheduler(string loggerName, CallRequestTaskContainer container)
        {
            _requestContainer = container;
            _requestQueue = new Queue<ICallRequestTask>();
            _sync = new object();
            _logger = LogManager.GetLogger(loggerName + ".RequestQueue");
        }

        /// <summary>
        /// Enqueues a request
        /// </summary>
        public void EnqueueRequest(ICallRequestTask request)
        {
            lock (_sync)
            {
                LogManager.LogWithCode(_logger, 31502, $"Enqueuing request: {request.Type}");
                _requestQueue.Enqueue(request);
            }
        }

        /// <summary>
        /// Tries to start the next request
        /// </summary>
        public bool TryStartNextRequest()
        {
            ICallRequestTask request = null;
            LogManager.LogWithCode(_logger, 31502, $"Trying to start next request.");

            lock (_sync)
            {
                // Only the choice of task is locked, so Start and the NextRequest handlers do not
                // run while _sync is held.
                request = GetNextRequest();     
            }
            
            return StartRequest(request);
        }

        /// <summary>
        /// Closes the request scheduler.
        /// </summary>
        public void Close()
        {
            lock (_sync)
            {
                // Replacing the queue drops every task not yet dequeued; a task that is already
                // running and the pending flag are left as they are.
                _requestQueue = new Queue<ICallRequestTask>();
                LogManager.LogWithCode(_logger, 31502, "Closed");
            }
        }

        private bool StartRequest(ICallRequestTask request)
        {
            if (request == null)
                return false;

            LogManager.LogWithCode(_logger, 31502, $"Starting request: {request.Type}");
            OnNextRequest(request);
            // Returns whatever the task's Start reports; AbstractCallRequestTask reports false
            // when the task was already started.
            return request.Start();
        }

        private void EndRequest()
        {
            ICallRequestTask request = null;
            lock (_sync)
            {
                LogManager.LogWithCode(_logger, 31502, $"Preparing to start next request.");
                // Clearing the pending state first lets GetNextRequest dequeue the following task
                // within the same lock.
                _currentRequestId = null;
                _pendingRequest = false;
                request = GetNextRequest();
            }

            StartRequest(request);
        }

        /// Blocking operation, locked by calling function
        private ICallRequestTask GetNextRequest()
        {
            if (_pendingRequest)
            {
                LogManager.LogWithCode(_logger, 31502, $"NextRequest() failed. Pending request: {_currentRequestId.Method}");
                return null;
            }
            if (_requestQueue.Count == 0)
            {
                LogManager.LogWithCode(_logger, 31502, $"NextRequest() failed. No more requests in the queue.");
                return null;
            }

            var request = _requestQueue.Dequeue();
            if (request == null)
            {
                LogManager.LogWithCode(_logger, 31502, $"NextRequest() failed. Request queue contained null request.");
                // A null entry is skipped by recursing; each recursion consumes one queue item, so
                // the depth is bounded by the queue length.
                return GetNextRequest();
            }

            var newRequestId = request.Init();

            // Add fails when the container already holds an equal ID (same method, CSeq, call ID
            // and direction); that task has already had Init called, is dropped without being
            // started, and the next one is tried.
            if (!_requestContainer.Add(newRequestId, request))
            {
                LogManager.LogWithCode(_logger, 31502, $"NextRequest() failed. Pending requests already contains ID {newRequestId}");
                return GetNextRequest();
            }

            // The subscription routes this task's completion back into EndRequest, which starts
            // the next queued task.
            request.Finished += nextRequest_Finished;
            _pendingRequest = true;
            _currentRequestId = newRequestId;
            return request;
        }

        private void nextRequest_Finished(object sender, EventArgs e)
        {
            var request = sender as ICallRequestTask;
            if (request == null)
                return;

            lock (_sync)
            {
                // Unsubscribing means a repeated Finished from the same task cannot advance the
                // queue a second time.
                request.Finished -= nextRequest_Finished;
                LogManager.LogWithCode(_logger, 31502, $"{request.Type} request finished.");
            }

            // RequestFinished handlers run before the next task is started.
            OnRequestFinished(request);
            EndRequest();
        }

        private void OnNextRequest(ICallRequestTask request)
        {
            var handler = NextRequest;
            if (handler != null)
                handler(this, new GenericEventArgs<ICallRequestTask>(request));
        }

        private void OnRequestFinished(ICallRequestTask request)
        {
            var handler = RequestFinished;
            if (handler != null)
                handler(this, new GenericEventArgs<ICallRequestTask>(request));
        }
    }
}
