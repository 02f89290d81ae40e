using Ozeki.Tests.Host;
using Xunit;

namespace Ozeki.Tests.SMSGw
{
    /// <summary>
    /// The SMS gateway's jobs, with the app installed and started by the host start.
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

        private static List<string> MenuEntries(string menu)
        {
            return App.AppSitemap.FindChild(menu).Children.Select(c => c.Name).ToList();
        }

        private static List<OzRoutingRule> Rules => OzRoutingRuleManager.Instance.Select().Query();

        [Fact]
        public void FirstLaunch_CreatesTheDefaultRoutesOnce_AndClearsTheFlag()
        {
            Assert.True(App.IsStarted);
            App.HostStopApp();
            App.HostStartApp();

            OzRoutingRule inAdmin = Assert.Single(Rules, r => r.Name == "in_admin@localhost");
            OzRoutingRule outSms = Assert.Single(Rules, r => r.Name == "out_sms");
            Assert.True(Rules.IndexOf(inAdmin) < Rules.IndexOf(outSms));
            Assert.Same(FenreRaSMSGw.C_AnySMSServiceProvider, inAdmin.Source);
            Assert.Equal("admin@localhost", inAdmin.Target.ID);
            Assert.Equal(OzRoutingAction.Inbound, inAdmin.Action);
            Assert.Same(FenreRaSMSGw.C_AnySMSUser, outSms.Source);
            Assert.Same(FenreRaSMSGw.C_AnySMSServiceProvider, outSms.Target);
            Assert.Equal(OzRoutingAction.Outbound, outSms.Action);
            Assert.Same(FenreRaSMSGw.C_AnySMSUser, OzConnectionManager.Instance["Any_SMS_User"]);
            Assert.False(OzSMSGwConfigManager.Instance.SelectByType<OzConf_SMSGwSettings>().FirstLaunch);
        }

        [Fact]
        public void AddingConnections_CreatesRouteAndMenuEntries_DeletingAndRenamingUpdateTheMenus()
        {
            Assert.Contains("<b>admin@localhost</b> (User)/New message", MenuEntries("Users and applications"));

            TestSMSApp app = new TestSMSApp("jobApp");
            TestSMSProvider provider = new TestSMSProvider("jobProvider", OzConnectionMode.Client);
            OzConnectionManager.Instance.Add(app);
            OzConnectionManager.Instance.Add(provider);

            OzRoutingRule route = Assert.Single(Rules, r => r.Name == "in_jobApp");
            Assert.Same(app, route.Target);
            Assert.DoesNotContain(Rules, r => r.Name == "in_jobProvider");
            Assert.Contains("<b>jobApp</b> (Test app)/Uninstall", MenuEntries("Users and applications"));
            List<string> providers = MenuEntries("Service provider connections");
            Assert.Contains("<b>jobProvider</b> (Test provider)", providers);
            Assert.Contains("<b>jobProvider</b> (Test provider)/Connect", providers);
            Assert.Contains("<b>jobProvider</b> (Test provider)/Disconnect", providers);
            Assert.Equal("?a=connection_details&ConnectionID=" + provider.ID + "&Action=Connect",
                App.AppSitemap.FindChild("Service provider connections").FindChild("<b>jobProvider</b> (Test provider)/Connect").Url);

            app.Name = "jobApp2";
            OzConnectionManager.Instance.UpdateItem(app);
            OzConnectionManager.Instance.Remove(provider);

            List<string> users = MenuEntries("Users and applications");
            Assert.DoesNotContain(users, e => e.StartsWith("<b>jobApp</b>"));
            Assert.Contains("<b>jobApp2</b> (Test app)/Configure", users);
            Assert.DoesNotContain(MenuEntries("Service provider connections"), e => e.Contains("jobProvider"));
        }

        [Fact]
        public void LegacyUrls_AreRewrittenToTheNewPages_OthersGiveNull()
        {
            string Rewrite(string url, string body = "")
            {
                return OzHttpRequestFilterURLRewriter.Instance.Rewrite(new OzHttpListenerContext(url, body));
            }

            Assert.Equal("/SMS+Gateway/?a=Server+load&ngp=default&layout=SINGLEWINDOW&CONTENT=HEALTH",
                Rewrite("/default?layout=SINGLEWINDOW&CONTENT=HEALTH"));
            Assert.Equal("/SMS+Gateway/?a=User+queue&ngp=default&layout=MENUVIEW&MAIN=USERMAIN&MENU=USERMENU&folder=inbox&ang=x",
                Rewrite("/default?layout=MENUVIEW&MAIN=USERMAIN&MENU=USERMENU&folder=inbox&a=x"));
            Assert.Equal("/SMS+Gateway/?a=User+props&ngp=default&layout=MENUVIEW&MAIN=USERMAIN&MENU=USERMENU",
                Rewrite("/default?layout=MENUVIEW&MAIN=USERMAIN&MENU=USERMENU"));
            Assert.Equal("/SMS+Gateway/?a=Driver+install&ngp=default&layout=MENUVIEW&MENU=DRIVERS&MAIN=DRIVERINSTALL",
                Rewrite("/default", "layout=MENUVIEW&MENU=DRIVERS&MAIN=DRIVERINSTALL"));
            Assert.Null(Rewrite("/default", "layout=MENUVIEW&MENU=DRIVERS"));
            Assert.Null(Rewrite("/index.html"));

            OzHttpListenerContext routes = new OzHttpListenerContext("/SMS+Gateway/?a=Home&Settings_NavigationPanel_SelectedPanel=Routes&name=out_sms");
            Assert.Null(OzHttpRequestFilterURLRewriter.Instance.Rewrite(routes));
            Assert.Equal("/SMS+Gateway/?a=Routing&ViewRoutes=Outbound&name=out_sms", routes.Response.RedirectLocation);
        }

        [Fact]
        public void InstallingAnSMSConnectionType_IsRefusedByTheUnlicensedCopy_OtherTypesMayBeInstalled()
        {
            Assert.False(App.CanInstallConnectionType(typeof(TestSMSProvider)));
            Assert.True(App.CanInstallConnectionType(typeof(TestSMSApp)));
            Assert.True(App.CanInstallConnectionType(typeof(OzUser)));
        }

        [Fact]
        public void LicenceNotice_BecomesATrayBalloon_AlarmsAreRegistered_DeliverySystemFollowsTheApp()
        {
            OzFeatureLicensing.Instance.Notify("This copy is not licensed.");
            OzTrayStatusHint hint = OzFeatureTrayIcon.Instance.LastHint;
            Assert.Equal(("FenreRaLicense_desktop.svg", "License", "This copy is not licensed."), (hint.Icon, hint.Title, hint.Text));

            List<Type> alarms = OzTypeSelector_Reg<OzAlarm>.GetRegisteredTypes();
            Assert.Contains(typeof(OzAlarm_SMSConnectionDown), alarms);
            Assert.Contains(typeof(OzAlaram_SelectedConnectionDown), alarms);
            Assert.Contains(typeof(OzAlaram_MessageNotSent), alarms);

            Assert.True(OzDeliverySuccessSystem.Instance.IsRunning);
            App.HostStopApp();
            Assert.False(OzDeliverySuccessSystem.Instance.IsRunning);
            App.HostStartApp();
            Assert.True(OzDeliverySuccessSystem.Instance.IsRunning);
        }

        [Fact]
        public void MessageQueueGrid_IsBuiltWithExportImportAttached()
        {
            OzGPC_MessageQueue view = new OzGPC_MessageQueue(new OzMessageQueue("Outbox"));

            OzGPC_GridExportImport<OzMessage> exp = view.Grid.Grid.Model.ExportImport;
            Assert.NotNull(exp);
            Assert.Same(view.Grid.Grid, exp.Grid);
            Assert.Same(view.Queue, view.Grid.Grid.Manager);
            Assert.Equal(OzExportImportMode.EXPORT_IMPORT, exp.Mode);
        }
    }
}
