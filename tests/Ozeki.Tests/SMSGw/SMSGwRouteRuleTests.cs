/*
 * Checks which installed connections get a default inbound route (named in_ plus the connection
 * name), that such a route is never made twice, and the gateway's menu limit of 16 listed
 * connections. Install records every id it creates. Dispose, which xUnit calls after each test,
 * removes them all, so the shared host's routes and menus stay as they were for the other classes
 * in the collection.
 */
using Ozeki.Tests.Host;
using Xunit;

namespace Ozeki.Tests.SMSGw
{
    /// <summary>
    /// Which installed connections get a default inbound route, that no route is made twice, and
    /// the menu limit.
    /// </summary>
    [Collection("Host")]
    public class SMSGwRouteRuleTests : IDisposable
    {
        private readonly HostConsole _console;
        private readonly List<string> _installed = new List<string>();

        public SMSGwRouteRuleTests(HostFixture host)
        {
            _console = host.Console;
        }

        // The connections go again after each test, so that the gateway's menus (at most 16
        // entries) keep room for the other tests of the collection.
        public void Dispose()
        {
            _installed.ForEach(id => _console.Type(".remove " + id));
        }

        private string Install(string line)
        {
            string printed = _console.Type(".install " + line).Single();
            Assert.StartsWith("Installed ", printed);
            // The id is the text inside the last parentheses of the printed line; for example, a
            // line ending "(ruleUser@localhost)" gives ruleUser@localhost.
            string id = printed.Substring(printed.LastIndexOf('(') + 1).TrimEnd(')');
            _installed.Add(id);
            return id;
        }

        private static int RouteCount(string connectionName)
        {
            return OzRoutingRuleManager.Instance.Select().Where(r => r.Name == "in_" + connectionName).Query().Count;
        }

        private List<string> Listed()
        {
            // Takes the indented lines under the "Users and applications" heading, up to the next
            // heading, and drops those containing ")/", which carry a connection's action links.
            return _console.Type(".menus SMS Gateway").SkipWhile(l => l != "Users and applications").Skip(1)
                .TakeWhile(l => l.StartsWith("  ")).Where(l => !l.Contains(")/")).ToList();
        }

        [Fact]
        public void OnlyVisibleRoutedLocalSMSApplications_GetAnInboundRouteAtTheTop()
        {
            Install("OzUser ruleUser localhost");
            // The same user name on a non-local domain gets no route, as asserted below.
            Install("OzUser ruleUser example.org");
            Install("TestHiddenSMSApp ruleHidden");
            Install("TestNoMessageSMSApp ruleNoMsg");
            Install("TestNoInboundSMSApp ruleNoIn");
            Install("TestSMSApp ruleApp");

            // The new app's route is first in the list, so new inbound routes go to the top.
            Assert.StartsWith("1. in_ruleApp:", _console.Type(".routes")[0]);
            Assert.Equal(1, RouteCount("ruleUser@localhost"));
            Assert.Equal(0, RouteCount("ruleUser@example.org"));
            Assert.Equal(0, RouteCount("ruleHidden"));
            Assert.Equal(0, RouteCount("ruleNoMsg"));
            Assert.Equal(0, RouteCount("ruleNoIn"));
        }

        [Fact]
        public void InboundRoute_IsNotMadeTwice_ForOneNameOrBesideALegacyRule()
        {
            // Installing already made in_twin; calling AddDefaultRoute again must leave one.
            FenreRaSMSGw.Instance.AddDefaultRoute(OzConnectionManager.Instance[Install("TestSMSApp twin")]);
            // An older rule named defin_legacy already covers the connection named legacy, so
            // installing it adds no in_legacy.
            OzRoutingRuleManager.Instance.Add(new OzRoutingRule("defin_legacy", FenreRaSMSGw.C_AnySMSServiceProvider, null, OzRoutingAction.Inbound));
            Install("TestSMSApp legacy");
            // admin@localhost already has its route from the first launch.
            FenreRaSMSGw.Instance.AddDefaultRoute(OzConnectionManager.Instance["admin@localhost"]);

            Assert.Equal(1, RouteCount("twin"));
            Assert.Equal(0, RouteCount("legacy"));
            Assert.Equal(1, RouteCount("admin@localhost"));
            Assert.Single(OzRoutingRuleManager.Instance.Select().Where(r => r.Name == "out_sms").Query());
        }

        [Fact]
        public void MenuLimit_CountsOnlyListedConnections_AcrossRemovalsRenamesAndRestarts()
        {
            int i = 0;
            // Fills the menu up to 16 listed connections, failing if 20 installs are not enough.
            while (Listed().Count < 16)
            {
                Assert.True(i < 20, "the menu never filled");
                Install("TestSMSApp limit" + i++);
            }
            string unlisted = Install("TestSMSApp over1");
            Install("TestSMSApp over2");
            Assert.DoesNotContain(Listed(), l => l.Contains("over"));

            // Neither removing nor renaming a connection that was never listed frees a place, and
            // a restart does not count the listed ones again.
            _console.Type(".remove " + unlisted);
            _console.Type(".rename over2 over2renamed");
            FenreRaSMSGw.Instance.HostStopApp();
            FenreRaSMSGw.Instance.HostStartApp();
            Install("TestSMSApp over3");
            Assert.DoesNotContain(Listed(), l => l.Contains("over"));

            // Removing a listed connection does free a place, which the next install takes, so the
            // count stays 16.
            _console.Type(".remove limit0");
            Install("TestSMSApp fits");
            Assert.Contains(Listed(), l => l.Contains("<b>fits</b>"));
            Assert.Equal(16, Listed().Count);
        }
    }
}
