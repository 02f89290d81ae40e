/*
 * Checks how the host runner routes a typed line by its first word. A known connection's answer is
 * returned and printed, while an unknown name returns null and prints a notice.
 */
using Xunit;

namespace Ozeki.Tests.Host
{
    [Collection("Host")]
    public class HostRulesTests
    {
        private readonly HostFixture _host;

        public HostRulesTests(HostFixture host)
        {
            _host = host;
        }

        [Fact]
        public void TypedLine_IsDeliveredToTheNamedConnection_UnknownConnectionIsReported()
        {
            Assert.Equal(OzProcResult.DONT_KNOW, _host.Runner.Deliver("scheduler hello"));
            Assert.Contains("IN Scheduler: DONT_KNOW", _host.Console.Text);

            Assert.Null(_host.Runner.Deliver("NoSuchConnection hello"));
            Assert.Contains("No connection named 'NoSuchConnection'", _host.Console.Text);
        }
    }
}
