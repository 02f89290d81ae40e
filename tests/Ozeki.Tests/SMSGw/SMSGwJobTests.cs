/*
 * Drives the SMS gateway app, started by the shared host fixture, mostly through HostConsole
 * commands whose printed lines are matched. All classes in the "Host" collection share one host.
 * So any test here that installs a connection or creates a task removes it again, and two tests
 * stop and start the app to see what a second start does. App and Console are shortcuts to the
 * gateway's singleton instance and to the fixture's console.
 */
using Ozeki.Tests.Host;
using Xunit;

namespace Ozeki.Tests.SMSGw
{
    /// <summary>
    /// The SMS gateway's jobs, with the app installed and started by the host start and reached
    /// through its typed lines.
    /// </summary>
    [Collection("Host")]
    public class SMSGwJobTests
    {
        private readonly HostFixture _host;

        public SMSGwJobTests(HostFixture host)
        {
            _host = host;
        }

        private static FenreRaSMSGw App => FenreRaSMSGw.Instance;

        private HostConsole Console => _host.Console;

        [Fact]
        public void FirstLaunch_CreatesTheDefaultRoutesOnce_AndClearsTheFlag()
        {
            Assert.True(App.IsStarted);
            // A second start meets a gateway that already has its default routes, which is what
            // "once" checks.
            App.HostStopApp();
            App.HostStartApp();

            List<string> routes = Console.Type(".routes");
            int inAdmin = routes.FindIndex(l => l.EndsWith(". in_admin@localhost: Any SMS service provider -> admin@localhost (Inbound)"));
            int outSms = routes.FindIndex(l => l.EndsWith(". out_sms: Any SMS user -> Any SMS service provider (Outbound)"));
            // Both routes must be found, and the admin inbound route must be listed before
            // out_sms.
            Assert.True(inAdmin >= 0 && inAdmin < outSms);
            // The restart must not add a second out_sms route.
            Assert.Single(routes, l => l.Contains(". out_sms:"));
            Assert.Same(FenreRaSMSGw.C_AnySMSUser, OzConnectionManager.Instance["Any_SMS_User"]);
            // The start clears the FirstLaunch flag in the stored gateway settings.
            Assert.False(OzSMSGwConfigManager.Instance.SelectByType<OzConf_SMSGwSettings>().FirstLaunch);
        }

        [Fact]
        public void InstallPath_RefusesAnSMSProviderTypeUnlicensed_InstalledRenamedAndRemovedConnectionsFollowInRoutesAndMenus()
        {
            // The gateway refuses the provider type, and no connection named jobProvider is left
            // behind.
            Assert.Contains(".install failed: SMS Gateway does not allow a connection of type TestSMSProvider to be installed", Console.Type(".install TestSMSProvider jobProvider"));
            Assert.DoesNotContain(OzConnectionManager.Instance.Select().Query(), c => c.Name == "jobProvider");

            // A successful install prints exactly one line.
            string installed = Console.Type(".install TestSMSApp jobApp").Single();
            Assert.StartsWith("Installed jobApp (", installed);
            Assert.Contains(Console.Type(".routes"), l => l.EndsWith(". in_jobApp: Any SMS service provider -> jobApp (Inbound)"));
            List<string> menus = Console.Type(".menus SMS Gateway");
            Assert.Contains("Service provider connections", menus);
            // The new app is listed under its own name, with its type name and an Uninstall link.
            Assert.Contains(menus, l => l.StartsWith("  <b>jobApp</b> (Test app)/Uninstall -> /SMS+Gateway/?a=Home&Uninstall="));

            Assert.StartsWith("Renamed ", Console.Type(".rename jobApp jobApp2").Single());
            menus = Console.Type(".menus SMS Gateway");
            // After the rename the old name is gone from the menus, and the new name carries a
            // Configure link.
            Assert.DoesNotContain(menus, l => l.Contains("<b>jobApp</b>"));
            Assert.Contains(menus, l => l.StartsWith("  <b>jobApp2</b> (Test app)/Configure -> "));

            Assert.Equal("Removed jobApp2", Console.Type(".remove jobApp2").Single());
            // After removal, no menu line mentions the app.
            Assert.DoesNotContain(Console.Type(".menus SMS Gateway"), l => l.Contains("jobApp"));
        }

        [Fact]
        public void LegacyUrls_AreRewrittenToTheNewPages_OthersAreNot()
        {
            Assert.Equal("/default?layout=SINGLEWINDOW&CONTENT=HEALTH -> /SMS+Gateway/?a=Server+load&ngp=default&layout=SINGLEWINDOW&CONTENT=HEALTH",
                Console.Type(".url /default?layout=SINGLEWINDOW&CONTENT=HEALTH").Single());
            // Each line reads old -> new; the old a parameter is carried over as ang, and the old
            // query follows ngp=default.
            Assert.Equal("/default?layout=MENUVIEW&MAIN=USERMAIN&MENU=USERMENU&folder=inbox&a=x -> /SMS+Gateway/?a=User+queue&ngp=default&layout=MENUVIEW&MAIN=USERMAIN&MENU=USERMENU&folder=inbox&ang=x",
                Console.Type(".url /default?layout=MENUVIEW&MAIN=USERMAIN&MENU=USERMENU&folder=inbox&a=x").Single());
            // The query can be given as a second word; layout, MENU and MAIN together pick the
            // Driver install page, while the next line, without MAIN, is not rewritten.
            Assert.Equal("/default -> /SMS+Gateway/?a=Driver+install&ngp=default&layout=MENUVIEW&MENU=DRIVERS&MAIN=DRIVERINSTALL",
                Console.Type(".url /default layout=MENUVIEW&MENU=DRIVERS&MAIN=DRIVERINSTALL").Single());
            Assert.Equal("/default -> (not rewritten)", Console.Type(".url /default layout=MENUVIEW&MENU=DRIVERS").Single());
            Assert.Equal("/index.html -> (not rewritten)", Console.Type(".url /index.html").Single());
            // An address already on the new path is not rewritten, but it is redirected to the
            // Routing page with the name kept.
            Assert.Equal("/SMS+Gateway/?a=Home&Settings_NavigationPanel_SelectedPanel=Routes&name=out_sms -> (not rewritten), redirected to /SMS+Gateway/?a=Routing&ViewRoutes=Outbound&name=out_sms",
                Console.Type(".url /SMS+Gateway/?a=Home&Settings_NavigationPanel_SelectedPanel=Routes&name=out_sms").Single());
        }

        [Fact]
        public void LicenceNotice_ShowsOneTrayBalloon_AlsoAfterARestart()
        {
            // The restart comes first so that the notice is checked on a second start too.
            App.HostStopApp();
            App.HostStartApp();

            List<string> printed = Console.Type(".licence This copy is not licensed.");

            // Exactly one tray line is printed, which is the single balloon, followed by the
            // confirmation.
            Assert.Equal(new[] { "TRAY License: This copy is not licensed.", "Licence notice sent" }, printed);
            Assert.Equal("FenreRaLicense_desktop.svg", OzFeatureTrayIcon.Instance.LastHint.Icon);
            Assert.True(OzDeliverySuccessSystem.Instance.IsRunning);
            Assert.Contains(typeof(OzAlarm_SMSConnectionDown), OzTypeSelector_Reg<OzAlarm>.GetRegisteredTypes());
        }

        [Fact]
        public void MessageQueue_OpensAsTheGatewaysGrid_ListingTheQueuedMessages()
        {
            // Creates a repeated task whose Test button puts a message into the Scheduler's
            // outbox.
            Console.Type(".new OzRepeatedTask Name=queued&MessageText=queued text&Minutes=1");
            try
            {
                List<string> grid = Console.Type(".list OzRepeatedTask");
                Console.Type(".click " + HostConsole.Control(grid, "queued |", "button Test"));

                List<string> queue = Console.Type(".queue Scheduler");
                // The queue page opens as the gateway's grid for the Scheduler outbox, and its
                // last line is the export/import format.
                Assert.Equal("message queue Scheduler outbox", queue[0]);
                Assert.Contains(queue, l => l.EndsWith(": Scheduler |  |  | queued text"));
                Assert.Equal("    export/import as .ozmsg", queue.Last());
            }
            finally
            {
                // The task is removed even when an assert fails, because the host is shared by the
                // whole collection.
                OzRepeatedTaskManager.Instance.Remove(OzRepeatedTaskManager.Instance.Select().Query().Single(t => t.Name == "queued"));
            }
        }
    }
}
