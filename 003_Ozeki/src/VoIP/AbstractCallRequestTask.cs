/*
 * Base for a call request task: Start runs the subclass's OnStart at most once per instance, and
 * OnFinished raises Finished at most once, even when several threads call it, by swapping the
 * finished field to 1 with Interlocked.
 */
using System;
using System.Threading;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Represents a basic implementation of IRequestTask class
    /// </summary>
    public abstract class AbstractCallRequestTask : ICallRequestTask
    {
        private bool started;
        protected int finished;

        public abstract string Type { get; }
        public CallRequestTaskID RequestID { get; set; }
        public event EventHandler Finished;

        public abstract CallRequestTaskID Init();

        public bool Start()
        {
            // A second call returns false without running OnStart again.
            if (started)
                return false;
            started = true;
            return OnStart();
        }

        public virtual void OnResponseReceived(ICallResponse response)
        {
            // intentionally no implementation
        }

        public virtual void OnRequestReceived(ICallRequestArgs args)
        {
            // intentionally no implementation
        }

        protected abstract bool OnStart();

        protected virtual void OnFinished()
        {
            // Ensure finished event is only raised once
            if (Interlocked.Exchange(ref finished, 1) != 0)
                return;

            // Copying the delegate to a local keeps a concurrent unsubscribe from nulling it
            // between the check and the call.
            var handler = Finished;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
