/*
 * Queues request tasks, tries to start the next one with a bool result, and closes.
 */
namespace Ozeki.VoIP
{
    public interface ICallRequestScheduler
    {
        void EnqueueRequest(ICallRequestTask request);
        bool TryStartNextRequest();
        void Close();
    }
}
