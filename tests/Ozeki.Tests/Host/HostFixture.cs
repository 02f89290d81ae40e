using System.Collections.Concurrent;
using Xunit;

namespace Ozeki.Tests.Host
{
    /// <summary>
    /// One host start for the whole test run, as the host start program joins the parts. The apps are
    /// singletons, so every test that needs the started host joins the "Host" collection.
    /// </summary>
    public sealed class HostFixture : IDisposable
    {
        /// <summary>The scheduler's heartbeat entry name.</summary>
        public const string SchedulerHeartbeat = "FenreRaScheduler/scheduleExecution";

        /// <summary>The host start's console.</summary>
        public HostConsole Console { get; } = new HostConsole();

        /// <summary>The host start.</summary>
        public OzHostRunner Runner => Console.Runner;

        /// <summary>The scheduler's heartbeat, taken off its timer: tests beat it themselves.</summary>
        public OzHeartBeatEntry Heartbeat { get; }

        /// <summary>True when the heartbeat was repeating before the tests took it over.</summary>
        public bool HeartbeatWasScheduled { get; }

        /// <summary>Every message the apps sent out.</summary>
        public ConcurrentQueue<OzMessage> Sent { get; } = new ConcurrentQueue<OzMessage>();

        public HostFixture()
        {
            OzMessageRouter.Instance.OnMessageOut += (s, e) => Sent.Enqueue(e.Item);
            Runner.Start();

            OzBackgroundThread background = OzFeatureBackground.Instance.BackgroundThreadCPUAsync;
            Heartbeat = background.Find(SchedulerHeartbeat);
            HeartbeatWasScheduled = Heartbeat != null && Heartbeat.IsScheduled;
            // A real beat falling inside a test would make it depend on the clock.
            background.Unschedule(Heartbeat);
        }

        /// <summary>The messages sent out with that text.</summary>
        public List<OzMessage> SentWithText(string text)
        {
            return Sent.Where(m => m.Text == text).ToList();
        }

        public void Dispose()
        {
            Runner.Stop();
        }
    }

    [CollectionDefinition("Host")]
    public class HostCollection : ICollectionFixture<HostFixture>
    {
    }
}
