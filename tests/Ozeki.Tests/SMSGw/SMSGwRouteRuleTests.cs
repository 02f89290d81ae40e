using Ozeki.Tests.Host;
using Xunit;

namespace Ozeki.Tests.SMSGw
{
    /// <summary>
    /// Which added connections get a default inbound route, and that no route is made twice.
    /// </summary>
    [Collection("Host")]
    public class SMSGwRouteRuleTests : IDisposable
    {
        private readonly List<OzC> _added = new List<OzC>();

        public SMSGwRouteRuleTests(HostFixture host)
        {
        }

        // The connections go again after each test, so that the gateway's menus (at most 16
        // entries) keep room for the other tests of the collection.
        public void Dispose()
        {
            _added.ForEach(c => OzConnectionManager.Instance.Remove(c));
        }

        private void Add(OzC connection)
        {
            _added.Add(connection);
            OzConnectionManager.Instance.Add(connection);
        }

        private static int RouteCount(string connectionName)
        {
            return OzRoutingRuleManager.Instance.Select().Where(r => r.Name == "in_" + connectionName).Query().Count;
        }

        [Fact]
        public void OnlyVisibleRoutedLocalSMSApplications_GetAnInboundRouteAtTheTop()
        {
            Add(new OzUser("ruleUser", "localhost"));
            Add(new OzUser("ruleUser", "example.org"));
            Add(new TestSMSApp("ruleHidden") { Visibility = OzVisibility.None });
            Add(new TestSMSApp("ruleNoMsg") { RouteOption = OzDefaultRouteOption.RouteNoMessage });
            Add(new TestSMSApp("ruleNoIn") { RouteOption = OzDefaultRouteOption.RouteNoMessage_Inbound });
            Add(new TestSMSProvider("ruleProvider", OzConnectionMode.Server));
            Add(new TestSMSApp("ruleApp"));

            Assert.Equal("in_ruleApp", OzRoutingRuleManager.Instance.Select().First().Name);
            Assert.Equal(1, RouteCount("ruleUser@localhost"));
            Assert.Equal(0, RouteCount("ruleUser@example.org"));
            Assert.Equal(0, RouteCount("ruleHidden"));
            Assert.Equal(0, RouteCount("ruleNoMsg"));
            Assert.Equal(0, RouteCount("ruleNoIn"));
            Assert.Equal(0, RouteCount("ruleProvider"));
        }

        [Fact]
        public void InboundRoute_IsNotMadeTwice_ForOneNameOrBesideALegacyRule()
        {
            Add(new TestSMSApp("twin"));
            Add(new TestSMSApp("twin"));
            OzRoutingRuleManager.Instance.Add(new OzRoutingRule("defin_legacy", FenreRaSMSGw.C_AnySMSServiceProvider, null, OzRoutingAction.Inbound));
            Add(new TestSMSApp("legacy"));
            FenreRaSMSGw.Instance.AddDefaultRoute(OzConnectionManager.Instance["admin@localhost"]);

            Assert.Equal(1, RouteCount("twin"));
            Assert.Equal(0, RouteCount("legacy"));
            Assert.Equal(1, RouteCount("admin@localhost"));
            Assert.Single(OzRoutingRuleManager.Instance.Select().Where(r => r.Name == "out_sms").Query());
        }
    }
}
