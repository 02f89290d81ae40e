using Ozeki.Tests.Host;
using Xunit;

namespace Ozeki.Tests.SMSGw
{
    /// <summary>
    /// Which added connections get a default inbound route, and that no route is made twice.
    /// </summary>
    [Collection("Host")]
    public class SMSGwRouteRuleTests
    {
        public SMSGwRouteRuleTests(HostFixture host)
        {
        }

        private static int RouteCount(string connectionName)
        {
            return OzRoutingRuleManager.Instance.Select().Where(r => r.Name == "in_" + connectionName).Query().Count;
        }

        [Fact]
        public void OnlyVisibleRoutedLocalSMSApplications_GetAnInboundRouteAtTheTop()
        {
            OzConnectionManager.Instance.Add(new OzUser("ruleUser", "localhost"));
            OzConnectionManager.Instance.Add(new OzUser("ruleUser", "example.org"));
            OzConnectionManager.Instance.Add(new TestSMSApp("ruleHidden") { Visibility = OzVisibility.None });
            OzConnectionManager.Instance.Add(new TestSMSApp("ruleNoMsg") { RouteOption = OzDefaultRouteOption.RouteNoMessage });
            OzConnectionManager.Instance.Add(new TestSMSApp("ruleNoIn") { RouteOption = OzDefaultRouteOption.RouteNoMessage_Inbound });
            OzConnectionManager.Instance.Add(new TestSMSProvider("ruleProvider", OzConnectionMode.Server));
            OzConnectionManager.Instance.Add(new TestSMSApp("ruleApp"));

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
            OzConnectionManager.Instance.Add(new TestSMSApp("twin"));
            OzConnectionManager.Instance.Add(new TestSMSApp("twin"));
            OzRoutingRuleManager.Instance.Add(new OzRoutingRule("defin_legacy", FenreRaSMSGw.C_AnySMSServiceProvider, null, OzRoutingAction.Inbound));
            OzConnectionManager.Instance.Add(new TestSMSApp("legacy"));
            FenreRaSMSGw.Instance.AddDefaultRoute(OzConnectionManager.Instance["admin@localhost"]);

            Assert.Equal(1, RouteCount("twin"));
            Assert.Equal(0, RouteCount("legacy"));
            Assert.Equal(1, RouteCount("admin@localhost"));
            Assert.Single(OzRoutingRuleManager.Instance.Select().Where(r => r.Name == "out_sms").Query());
        }
    }
}
