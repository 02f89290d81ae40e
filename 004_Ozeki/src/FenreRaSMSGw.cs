/*
 * Runs the SMS Gateway application on top of FenreRaGw. It supplies the app name, icon, labeling
 * and config manager, builds the Edit, View and Help menus, registers hidden pages and a URL
 * rewriter that maps legacy URLs onto current page names, and keeps the Service provider and Users
 * and Applications menus in step with the connection manager. StartApp2 creates the pending-entry
 * lists, registers menus for existing connections, subscribes to connection events, creates the
 * Any SMS provider and user, adds first-launch routes and flushes queued entries. Entries
 * requested before their parent menu exists wait in those lists under a shared lock. StopApp2
 * reverses the subscriptions and stops delivery tracking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Runtime.Serialization;
using System.Text.Encodings.Web;

namespace Ozeki
{
	[DataContract(Name = "FenreRaSMSGw", Namespace = "Ozeki")]
	public partial class FenreRaSMSGw : FenreRaGw
	{
		public const string App_icon = "FenreRaSMSGw_desktop.svg";

		const string SQLLoggerMenu = "SQL logger events";
		const string SystemDBMenu = "System DB events";
		/// <summary>
		/// One lock object serves two purposes: the double-checked creation in Instance, and every
		/// access to the two pending-entry lists.
		/// </summary>
		static readonly object sync = new object();

		/// <summary>
		/// Users and applications whose menu entry was requested before the Users and Applications
		/// menu existed; createDriverAndUserMenu drains it. It is null until StartApp2 creates it.
		/// </summary>
		List<IOzSMSApplication> _userPages;
		/// <summary>
		/// Service provider connections queued the same way, waiting for the Service provider
		/// connections menu.
		/// </summary>
		List<IOzSMSNetConnection> _driverPages;

		/// <summary>
		/// Counts the connections that have built a menu entry. The Register methods stop adding
		/// entries once a count exceeds MaxCount.
		/// </summary>
		int _driversCountInMenu = 0;
		int _usersCountInMenu = 0;
		/// <summary>
		/// Because the check is "count &gt; MaxCount", registration still runs at a count of 15.
		/// That raises the count to 16, and only then are further new entries refused, so each menu
		/// takes at most 16 counted entries.
		/// </summary>
		const int MaxCount = 15;

		/// <summary>
		/// Relative query shared by the folder, tab and connect/disconnect links. Callers append
		/// the connection ID and extra parameters.
		/// </summary>
		const string detailsPagePrefix = "?a=connection_details&ConnectionID=";

		public const string PageName_SMSGatewayHomeF2 = "HomeF2";
		public const string PageName_SMSGatewayHomeNG = "HomeNG";
		public const string PageName_SMSGatewayAjaxNG = "AjaxNG";
		public const string PageName_SMSGatewaySettings = "Preferences";
		public const string PageName_Gateway_MessageLimitation = "Message limitation";
		public const string PageName_SMSGateway_Messages = "Messages";
		public const string PageName_SMSGateway_ManagementConsole = "Management console";
		public const string PageName_SMSGateway_ServerLoad = "Server load";
		public const string PageName_SMSGateway_UserQueueList = "User queue overview";
		public const string PageName_SMSGateway_SubmitReferences = "Submit references";
		public const string PageName_SMSGateway_ScheduledJobs = "Scheduled jobs";
		public const string PageName_SMSGateway_MultipartRegistry = "Multipart SMS registry";
		public const string PageName_SMSGateway_ServerEvents = "Server events";
		public const string PageName_SMSGateway_ErrorCodes = "Error codes";
		public const string PageName_SMSGateway_ComposeOld = "ComposeOld";
		public const string PageName_SMSGateway_Addressbook = "Addressbook";

		public string PageName_SMSGateway_NavPanelListManagement;

		public const string Label_Gateway_DriverInstall = "Add service provider connection";
		public const string Label_SMSGateway_AddUserOrApplication = "Add user or application";
		public const string PageName_SMSGateway_HTTPAPI = "smsgatewayapi";

		public const string PageName_SMSGateway_AddressbookImport = "Addressbook import";
		public const string PageName_SMSGateway_AddressbookConfig = "Addressbook config";
		public const string PageName_SMSGateway_Reporting = "Reporting";

		public const string PageName_SMSGateway_Alarms = "Alarms";

		public const string PageName_SMSGateway_Activation = "Activation";

		public static OzC_AnySMSServiceProvider C_AnySMSServiceProvider;
		public static OzC_AnySMSUser C_AnySMSUser;

		static FenreRaSMSGw _instance;

		#region instance
		/// <summary>
		/// Creates the object on first use with a double-checked lock. PerformInitLoadedOrCreated2
		/// can later replace the stored reference.
		/// </summary>
		public static FenreRaSMSGw Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (sync)
					{
						if (_instance == null)
						{
							_instance = new FenreRaSMSGw();
						}
					}
				}
				return _instance;
			}
		}
		FenreRaSMSGw() : base()
		{
		}
		/// <summary>
		/// Whichever object runs this init hook becomes the one Instance returns. That covers an
		/// object the framework loaded or created, not only one made through Instance.
		/// </summary>
		protected override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
		{
			_instance = this;
		}
		#endregion

		#region implement abstract methods
		public override string AppName
		{
			get
			{
				return "SMS Gateway";
			}
		}

		public override string Slogen
		{
			get
			{
				return String.Empty;
			}
		}

		public override string Icon
		{
			get
			{
				return App_icon;
			}
		}
		#endregion

		#region override
		protected override FenreRaLabeling DefaultLabel()
		{
			return FenreRaLabeling_SMSGw.Instance;
		}

		public override OzItemManager<OzConf> GetConfigManager()
		{
			return OzSMSGwConfigManager.Instance;
		}
		#endregion

		#region create default route for admin user
		/// <summary>
		/// Runs its work only on the first launch. FirstLaunch is cleared and saved before the
		/// routes are added, so if adding them throws, later starts do not try again. The
		/// admin@localhost connection must already exist, because First throws on an empty match.
		/// </summary>
		void createDefaultRouteForAdmin()
		{
			OzConf_SMSGwSettings smsSettings = OzSMSGwConfigManager.Instance.SelectByType<OzConf_SMSGwSettings>();
			if (!smsSettings.FirstLaunch)
			{
				return;
			}
			smsSettings.FirstLaunch = false;
			OzSMSGwConfigManager.Instance.UpdateItem(smsSettings);
			OzC c = OzConnectionManager.Instance.Select().Where(x => x.ID == "admin@localhost").First();
			AddDefaultRoute(c);
		}
		#endregion

		/// <summary>
		/// Types that do not implement IOzSMSNetConnection are always allowed. SMS client types are
		/// allowed only while the connection-count constraint permits another one.
		/// </summary>
		public override bool CanInstallConnectionType(Type t)
		{
			if (!t.GetInterfaces().Contains(typeof(IOzSMSNetConnection)))
			{
				return true;
			}
			if (OzConstraint_SMSConnectionCount.Instance.CanInstallSMSClient())
			{
				return true;
			}
			return false;
		}

		public override string Icon_Toolbar_Connections()
		{
			return "RadioTower_top_menu.svg";
		}

		public override string ProductCode
		{
			get
			{
				return "OZ2OZK";
			}
		}

		void subscribeForLicenseNotifications()
		{
			OzFeatureLicensing.Instance.OnLicenseMessageNotification += Instance_OnLicenseMessageNotification;
		}

		/// <summary>
		/// Shows each licensing message as a tray balloon hint; e.Item is the message text.
		/// </summary>
		void Instance_OnLicenseMessageNotification(object sender, OzEventArgs<String> e)
		{
			OzTrayStatusHint hint = new OzTrayStatusHint("FenreRaLicense_desktop.svg", "License", e.Item);
			OzFeatureTrayIcon.Instance.ShowBalloonHint(hint);
		}



		#region menu creation
		/// <summary>
		/// The Reporting page type is looked up by name, so its menu entry appears only when that
		/// type can be found at run time. Alarms is always added.
		/// </summary>
		protected override void createEditMenuItems(OzGSN editMenu)
		{
			Type reporting = OzReflection.FindTypeByName("Page_MessageReporting");
			if (reporting != null)
			{
				editMenu.AddChildType(PageName_SMSGateway_Reporting, reporting, OzVisibility.Admin_WelcomePage, "databases_top_menu.svg");
			}
			editMenu.AddChildType(PageName_SMSGateway_Alarms, typeof(Page_Alarms), OzVisibility.Admin_WelcomePage, "Alerts_top_menu.png");
			editMenu.AddSeparator();
		}

		protected override String menuNameOfConnections()
		{
			return "Service provider connections";
		}

		protected override String menuNameOfConnectionInstall()
		{
			return Label_Gateway_DriverInstall;
		}

		protected override void createViewMenuItems(OzGSN viewMenu)
		{
			// The Messages link points at the connection details action with no connection ID.
			viewMenu.AddLink(PageName_SMSGateway_Messages, "?a=" + OzCommonStrings.UrlEncode("connection_details"), "MessageBubble_top_menu.svg", OzTargetPage.ContentLayout);
			viewMenu.AddLink(PageName_SMSGateway_ManagementConsole, HomeURL, "Wrench_top_menu.svg", OzTargetPage.ContentLayout);
			viewMenu.AddChildType(PageName_SMSGateway_SubmitReferences, typeof(Page_SubmitReferences), OzVisibility.Admin_WelcomePage, "RouteLeftToRight_top_menu.svg");
			// Scheduled jobs is listed only when the Page_ScheduledJobs type can be found,
			// matching the check in CreateGatewayPages.
			Type scheduledJobType = OzReflection.FindTypeByName("Page_ScheduledJobs");
			if (scheduledJobType != null)
			{
				viewMenu.AddChildType(PageName_SMSGateway_ScheduledJobs, scheduledJobType, OzVisibility.Admin_WelcomePage, "OzTimerTypeIcon.png");
			}
		}

		protected override string menuNameOfEvents()
		{
			return PageName_SMSGateway_ServerEvents;
		}

		protected override void createHelpMenuItems(OzGSN helpMenu)
		{
			helpMenu.AddLink("Online documentation", "http://docs.sms-gateway.example", "onlineDocumentation_top_menu.png", OzTargetPage.NewBlankPage);
			helpMenu.AddChildType(PageName_SMSGateway_Activation, typeof(Page_ProductActivation), OzVisibility.Admin_WelcomePage, "ProductActivation_top_menu.svg");
			helpMenu.AddSeparator();
		}
		#endregion menu creation

		/// <summary>
		/// Does nothing until the View menu exists. Otherwise it adds the link, which
		/// RegisterMenuItem skips if the label is already there, and then rebuilds the rendered
		/// menu.
		/// </summary>
		public void RegisterSQLLoggerEventsMenu()
		{
			if (_viewMenu == null)
			{
				return;
			}
			RegisterMenuItem(_viewMenu, SQLLoggerMenu, "/default?layout=SINGLEWINDOW&CONTENT=SERVEREVENTS&logsource=Reporting", "databases_top_menu.svg");
			RefreshMenu();
		}

		/// <summary>
		/// Removes the entry by the same label used to add it. Like the other three methods here,
		/// it is a no-op before the View menu exists.
		/// </summary>
		public void UnregisterSQLLoggerEventsMenu()
		{
			if (_viewMenu == null)
			{
				return;
			}
			UnregisterMenuItem(_viewMenu, SQLLoggerMenu);
			RefreshMenu();
		}

		public void RegisterSystemDBMenu()
		{
			if (_viewMenu == null)
			{
				return;
			}
			RegisterMenuItem(_viewMenu, SystemDBMenu, "/default?layout=SINGLEWINDOW&CONTENT=SERVEREVENTS&logsource=SystemDB", "databases_top_menu.svg");
			RefreshMenu();
		}

		public void UnregisterSystemDBMenu()
		{
			if (_viewMenu == null)
			{
				return;
			}
			UnregisterMenuItem(_viewMenu, SystemDBMenu);
			RefreshMenu();
		}

		#region add driver and user to "Service providers" and "Users and Applications" menu
		/// <summary>
		/// Drains both pending lists once the parent menus may exist, registering connections in ID
		/// order and then clearing each list. A connection whose parent menu is still missing is
		/// queued again by the Register call. The lock is the same one the Register methods take,
		/// and a C# lock can be taken again by the thread that already holds it.
		/// </summary>
		void createDriverAndUserMenu()
		{
			lock (sync)
			{
				_driverPages.Sort((IOzSMSNetConnection x, IOzSMSNetConnection y) => x.ID.CompareTo(y.ID));
				foreach (IOzSMSNetConnection c in _driverPages)
				{
					RegisterDriverMenuitem(c);
				}
				_driverPages.Clear();

				_userPages.Sort((IOzSMSApplication x, IOzSMSApplication y) => x.ID.CompareTo(y.ID));
				foreach (IOzSMSApplication c in _userPages)
				{
					RegisterUserMenuitem(c);
				}
				_userPages.Clear();
			}
		}

		/// <summary>
		/// The count check runs first, so once the cap is passed a new connection is neither shown
		/// nor queued.
		/// </summary>
		public void RegisterDriverMenuitem(IOzSMSNetConnection c)
		{
			if (_driversCountInMenu > MaxCount)
			{
				return;
			}

			// The parent menu does not exist yet, so the connection is queued once for
			// createDriverAndUserMenu and nothing is counted.
			if (_serviceProvidersMenu == null)
			{
				lock (sync)
				{
					if (!_driverPages.Contains(c))
					{
						_driverPages.Add(c);
					}
				}
				return;
			}

			OzC driver = c as OzC;
			// Read before rememberMenuLabel runs, so the count below reflects the state before
			// this registration.
			bool listed = isListed(driver);
			// This HTML label is also the child key of the menu entry. It is remembered under the
			// connection's ID, so UnregisterDriverMenuItem removes this entry even after a rename.
			String driverUrl = rememberMenuLabel(driver);
			String driverIcon = GetCIcon(driver);
			// The top entry has no URL of its own. The child entries below are keyed by label
			// paths built from driverUrl.
			RegisterMenuItem(_serviceProvidersMenu, driverUrl, String.Empty, driverIcon);

			RegisterFolders(driver, _serviceProvidersMenu, driverUrl + "/View messages");
			RegisterMenuItemTabLabel(driver.ID, "Configure", _serviceProvidersMenu, driverUrl + "/Configure", "OzGPC_SmartWelcome_Cog.svg");
			RegisterMenuItemTabLabel(driver.ID, "Events", _serviceProvidersMenu, driverUrl + "/View events", "sysevents_top_menu.svg");
			RegisterConnectDisconnect(driver, _serviceProvidersMenu, driverUrl);
			// The driver name goes through the JavaScript encoder before it is placed inside the
			// quoted confirm() text, so quotes in the name cannot end the string early.
			RegisterMenuItem(_serviceProvidersMenu, driverUrl + "/Uninstall", "/SMS+Gateway/?a=Home&Uninstall=" + OzCommonStrings.UrlEncode(driver.ID), "RecycleBin_top_menu.svg").OnClickJS = "onclick=\"return confirm('Are you sure you wish to uninstall " + JavaScriptEncoder.Default.Encode(driver.Name ?? String.Empty) + "?')\"";

			// Incremented only once the entry is built, not when the connection is queued, and only
			// for a connection not listed yet (a restart registers the listed ones again).
			if (!listed)
			{
				_driversCountInMenu++;
			}
			RefreshMenu();
		}

		/// <summary>
		/// Connections that no user may see are left out entirely, before the cap or the queue are
		/// considered.
		/// </summary>
		public void RegisterUserMenuitem(IOzSMSApplication user)
		{
			OzC u = (OzC)user;
			if (u.GetVisiblity() == OzVisibility.None)
			{
				return;
			}

			if (_usersCountInMenu > MaxCount)
			{
				return;
			}

			if (_usersAndApplicationsMenu == null)
			{
				lock (sync)
				{
					if (!_userPages.Contains(user))
					{
						_userPages.Add(user);
					}
				}
				return;
			}

			bool listed = isListed(u);
			String userUrl = rememberMenuLabel(u);
			String userIcon = GetCIcon(u);
			String userName = u.Name;

			RegisterMenuItem(_usersAndApplicationsMenu, userUrl, String.Empty, userIcon);

			RegisterFolders(u, _usersAndApplicationsMenu, userUrl + "/View messages");
			// Only the built-in admin user gets a New message entry. It is also the one user
			// without an Uninstall entry, so it cannot be removed from the menu.
			if (u.ID == "admin@localhost")
			{
				RegisterMenuItemTabLabel(u.ID, "New", _usersAndApplicationsMenu, userUrl + "/New message", "MessageBubble_top_menu.svg");
			}
			RegisterMenuItemTabLabel(u.ID, "Configure", _usersAndApplicationsMenu, userUrl + "/Configure", "OzGPC_SmartWelcome_Cog.svg");
			RegisterMenuItemTabLabel(u.ID, "Events", _usersAndApplicationsMenu, userUrl + "/View events", "sysevents_top_menu.svg");
			RegisterConnectDisconnect(u, _usersAndApplicationsMenu, userUrl);
			if (u.ID != "admin@localhost")
			{
				RegisterMenuItem(_usersAndApplicationsMenu, userUrl + "/Uninstall", "/SMS+Gateway/?a=Home&Uninstall=" + OzCommonStrings.UrlEncode(u.ID), "RecycleBin_top_menu.svg").OnClickJS = "onclick=\"return confirm('Are you sure you wish to uninstall " + JavaScriptEncoder.Default.Encode(userName ?? String.Empty) + "?')\"";
			}

			if (!listed)
			{
				_usersCountInMenu++;
			}
			RefreshMenu();
		}

		/// <summary>
		/// When a connection has more than one folder-list power, the later checks overwrite the
		/// earlier ones, so the SMS variant wins over the Nice variant, which wins over the plain
		/// one.
		/// </summary>
		void RegisterFolders(OzC c, OzGSN gsn, String menuName)
		{
			if (c == null)
			{
				return;
			}
			OzPower powerFolders = null;
			if (c.PowerHost.HasPower<OzPowerFolderList>())
			{
				powerFolders = c.PowerHost.GetPower<OzPowerFolderList>();
			}
			if (c.PowerHost.HasPower<OzPowerFolderListNice>())
			{
				powerFolders = c.PowerHost.GetPower<OzPowerFolderListNice>();
			}
			if (c.PowerHost.HasPower<OzPowerFolderListSMS>())
			{
				powerFolders = c.PowerHost.GetPower<OzPowerFolderListSMS>();
			}
			if (powerFolders == null)
			{
				return;
			}
			// Only table items that are OzControlTableItem_C and belong to the "Folders" section
			// become menu entries.
			List<OzControlTableItem> folders = powerFolders.GetControlTableItems(new OzHttpRequestParams()).Where(x => x is OzControlTableItem_C && x.Section == "Folders").ToList();

			// The View messages parent is added only when at least one folder exists, so a
			// connection without folders gets no empty submenu.
			if (folders.Count > 0)
			{
				RegisterMenuItem(gsn, menuName, String.Empty, "Envelope_top_menu.svg");
			}
			foreach (OzControlTableItem folder in folders)
			{
				RegisterFolder(c, gsn, menuName, folder as OzControlTableItem_C);
			}
		}

		/// <summary>
		/// Skips items that are null or have no name. For example, connection ID "smpp1" and folder
		/// "Inbox" give the URL "?a=connection_details&amp;ConnectionID=smpp1&amp;TableItem=Inbox"
		/// under the label menuName/Inbox.
		/// </summary>
		void RegisterFolder(OzC c, OzGSN gsn, String menuName, OzControlTableItem_C tableItem)
		{
			if (tableItem == null || String.IsNullOrEmpty(tableItem.Name))
			{
				return;
			}
			String name = tableItem.Name;
			String idEncoded = OzCommonStrings.UrlEncode(c.ID);
			String url = detailsPagePrefix + idEncoded + "&TableItem=" + OzCommonStrings.UrlEncode(name);
			RegisterMenuItem(gsn, menuName + "/" + name, url, tableItem.Icon);
		}

		/// <summary>
		/// Opens the details page with a given tab selected. The tab control parameter name
		/// contains the encoded ID, so ID "smpp1" and tab "Events" give
		/// "...ConnectionID=smpp1&amp;EntityDetails_TabControl_smpp1_SelectedTab=Events". The tab
		/// name itself is not encoded.
		/// </summary>
		void RegisterMenuItemTabLabel(String id, String tabName, OzGSN gsn, String name, String icon)
		{
			String idEncoded = OzCommonStrings.UrlEncode(id);
			String url = detailsPagePrefix + idEncoded + "&EntityDetails_TabControl_" + idEncoded + "_SelectedTab=" + tabName;
			RegisterMenuItem(gsn, name, url, icon);
		}

		/// <summary>
		/// Only client-mode connections get these entries. Connect and Disconnect are both added
		/// whatever the current connection state is.
		/// </summary>
		void RegisterConnectDisconnect(OzC c, OzGSN gsn, String menuName)
		{
			if (c.ConnectionMode != OzConnectionMode.Client)
			{
				return;
			}
			String url = detailsPagePrefix + c.ID + "&Action=";
			RegisterMenuItem(gsn, menuName + "/Connect", url + "Connect", "PowerCord_top_menu.svg");
			RegisterMenuItem(gsn, menuName + "/Disconnect", url + "Disconnect", "CrosslinedPowerCord_top_menu.svg");
		}

		/// <summary>
		/// Both the menu lookup and the removal go through the label remembered at registration.
		/// The count goes down only for a connection that was listed, which mirrors the rule for
		/// raising it.
		/// </summary>
		public void UnregisterDriverMenuItem(IOzSMSNetConnection driver)
		{
			// Only a listed connection gave up a place in the menu.
			bool listed = isListed(driver as OzC);
			String driverUrl = forgetMenuLabel(driver as OzC);
			UnregisterMenuItem(_serviceProvidersMenu, driverUrl);
			if (listed)
			{
				_driversCountInMenu--;
			}
			RefreshMenu();
		}

		public void UnregisterUserMenuItem(IOzSMSApplication user)
		{
			bool listed = isListed(user as OzC);
			String userUrl = forgetMenuLabel(user as OzC);
			UnregisterMenuItem(_usersAndApplicationsMenu, userUrl);
			if (listed)
			{
				_usersCountInMenu--;
			}
			RefreshMenu();
		}

		/// <summary>
		/// Idempotent by label. If a child with that name exists, it is returned unchanged, with
		/// its old URL and icon. A null parent gives null, so callers that chain on the result need
		/// the parent menu to exist.
		/// </summary>
		OzGSN RegisterMenuItem(OzGSN gsn, String name, String url, String icon)
		{
			if (gsn == null)
			{
				return null;
			}
			OzGSN child = gsn.FindChild(name);
			if (child != null)
			{
				return child;
			}
			return gsn.AddLink(name, url, icon, OzTargetPage.ContentLayout);
		}

		void UnregisterMenuItem(OzGSN gsn, String childName)
		{
			if (gsn == null)
			{
				return;
			}
			gsn.RemoveChild(childName);
		}

		String GetCUrl(OzC driver)
		{
			// Both parts are HTML-encoded because the label is rendered as markup. Example: Name
			// "A&B" with short type name "SMPP" gives "<b>A&amp;B</b> (SMPP)".
			return "<b>" + WebUtility.HtmlEncode(driver.Name) + "</b> (" + WebUtility.HtmlEncode(driver.EntityDescription.NiceTypeNameShort) + ")";
		}

		/// <summary>
		/// Reads the icon attribute on the runtime type. It prefers the 16x16 image, then the
		/// general icon name, and falls back to the power cord icon when both are empty.
		/// </summary>
		String GetCIcon(OzC driver)
		{
			OzA_Icon icon = OzReflection.GetCustomAttribute<OzA_Icon>(driver.GetType());
			String i = String.IsNullOrEmpty(icon.Mini16x16) ? icon.Name : icon.Mini16x16;
			if (String.IsNullOrEmpty(i))
			{
				i = "PowerCord_top_menu.svg";
			}
			return i;
		}

		/// <summary>
		/// Rebuilds and redraws only when the sitemap menu is an OzGPC_AppMenu. Any other menu
		/// type, or no menu, is left as it is.
		/// </summary>
		void RefreshMenu()
		{
			OzGPC menu = AppSitemap.GetMenu();
			if (menu == null || !(menu is OzGPC_AppMenu))
			{
				return;
			}
			(menu as OzGPC_AppMenu).RegenerateMenu(null);
			menu.Refresh();
		}

		/// <summary>
		/// The application check comes first, so a connection that implements both interfaces is
		/// handled as a user. unRegMenuItems checks in the same order so removal finds the same
		/// menu. Connections of neither kind are ignored.
		/// </summary>
		void regMenuItems(OzC c)
		{
			IOzSMSApplication u = c as IOzSMSApplication;
			if (u != null)
			{
				RegisterUserMenuitem(u);
				return;
			}
			IOzSMSNetConnection d = c as IOzSMSNetConnection;
			if (d != null)
			{
				RegisterDriverMenuitem(d);
				return;
			}
		}

		void unRegMenuItems(OzC c)
		{
			IOzSMSApplication u = c as IOzSMSApplication;
			if (u != null)
			{
				UnregisterUserMenuItem(u);
				return;
			}
			IOzSMSNetConnection d = c as IOzSMSNetConnection;
			if (d != null)
			{
				UnregisterDriverMenuItem(d);
				return;
			}
		}
		#endregion add driver and user to "Service providers" and "Users and Applications" menu

		#region create pages
		/// <summary>
		/// Installs the URL rewriter and then the app's pages. Each is added with
		/// OzVisibility.None, and Submit references, Scheduled jobs, Reporting and Server events
		/// are limited to the Administrators group. Scheduled jobs and Reporting are added only
		/// when their types are found by name.
		/// </summary>
		public override void CreateGatewayPages()
		{
			OzHttpRequestFilterURLRewriter.Instance.AddRewriter(urlRewriter);

			AppSitemap.AddChildType(PageName_SMSGateway_Alarms, typeof(Page_Alarms), OzVisibility.None, String.Empty);
			// The Connections page takes the connection manager as its constructor argument.
			AppSitemap.AddChildTypeWithInitParam("Connections", typeof(Page_Manager<OzC>), new object[1] { OzConnectionManager.Instance }, OzVisibility.None, String.Empty);
			AppSitemap.AddChildType("ConnectionList", typeof(Page_NG_Connections), OzVisibility.None, String.Empty);
			OzSitemap p = AppSitemap.AddChildType(PageName_SMSGateway_SubmitReferences, typeof(Page_SubmitReferences), OzVisibility.None, String.Empty);
			p.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);

			Type scheduledJobType = OzReflection.FindTypeByName("Page_ScheduledJobs");
			if (scheduledJobType != null)
			{
				p = AppSitemap.AddChildType(PageName_SMSGateway_ScheduledJobs, scheduledJobType, OzVisibility.None, String.Empty);
				p.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);
			}

			AppSitemap.AddChildType("Services", typeof(Page_SMSGw_Advanced), OzVisibility.None, String.Empty);

			Type messageReport = OzReflection.FindTypeByName("Page_MessageReporting");
			if (messageReport != null)
			{
				p = AppSitemap.AddChildType(PageName_SMSGateway_Reporting, messageReport, OzVisibility.None, String.Empty);
				p.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);
			}

			p = AppSitemap.AddChildType(PageName_SMSGateway_ServerEvents, typeof(Page_SystemEvents), OzVisibility.None, String.Empty);
			p.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);

			AppSitemap.AddChildType(PageName_SMSGateway_Activation, typeof(Page_ProductActivation), OzVisibility.None, String.Empty);
		}

		protected override Type getConnectionInstallPageType()
		{
			return typeof(Page_Install_Solo_SMS_Connection);
		}

		/// <summary>
		/// Registers the pages that show a single record of each listed type. Three of them are
		/// looked up by type name rather than by a compile-time type.
		/// </summary>
		protected override void createDetailsPages()
		{
			AppSitemap.AddDetailsPageByTypeName("OzMessageReporter", true);
			AppSitemap.AddDetailsPage<OzSrv>(typeof(Page_SrvDetails), true);
			AppSitemap.AddDetailsPageByTypeName("OzHLRRecord", true);
			AppSitemap.AddDetailsPage<OzAlarm>(true);
			AppSitemap.AddDetailsPageByTypeName("OzScheduledJob", true);
		}

		/// <summary>
		/// Tries each rule in turn and returns the first rewritten URL, or null when nothing
		/// matches. Most checks are plain prefix matches, so order matters. A user-menu URL that
		/// contains "folder" is sent to the queue view before the broader "User props" rule can
		/// claim it, and "/default?user=" catches every URL that starts that way.
		/// </summary>
		string urlRewriter(IOzHttpListenerContext context)
		{
			String inputURL = context.Request.RawUrl;

			string url;
			if (redirectToQueueView(context, inputURL, out url))
			{
				return url;
			}

			if (redirectToRouting(context, inputURL, out url))
			{
				return url;
			}

			// A bare "/default" carries its parameters in the request body. Rebuilding them into a
			// query string lets the prefix rules below match it.
			if (inputURL == "/default")
			{
				inputURL = createInputURLFromPostParams(context);
			}

			if (redirectTo(inputURL, "/" + NameEncoded + "/reporting.csv", PageName_SMSGateway_Reporting, out url))
			{
				return url;
			}
			if (redirectTo(inputURL, "/driverprops", "Driver props", out url))
			{
				return url;
			}
			if (redirectTo(inputURL, "/ozmsgexport", "User message export", out url))
			{
				return url;
			}
			if (redirectTo(inputURL, "/default?layout=MENUVIEW&MENU=DRIVERMENU&MAIN=DRIVERMAIN", "Driver props", out url))
			{
				return url;
			}
			if (redirectTo(inputURL, "/default?layout=MENUVIEW&MENU=DRIVERS&MAIN=DRIVERINSTALL", "Driver install", out url))
			{
				return url;
			}
			if (redirectTo(inputURL, "/default?layout=MENUVIEW&MENU=DRIVERS&MAIN=DRIVERMAIN", "Driver uninstall", out url))
			{
				return url;
			}
			if (redirectTo(inputURL, "/userprops", "User props", out url))
			{
				return url;
			}
			if (redirectTo(inputURL, "/default?layout=MENUVIEW&MAIN=USERMAIN&MENU=USERMENU", "User props", out url))
			{
				return url;
			}
			if (redirectTo(inputURL, "/default?layout=MENUVIEW&MENU=USERS&MAIN=USERMAIN", "User install name", out url))
			{
				return url;
			}
			if (redirectTo(inputURL, "/default?layout=MENUVIEW&MENU=USERS&MAIN=USERINSTALL", "User install", out url))
			{
				return url;
			}
			if (redirectTo(inputURL, "/default?layout=MENUVIEW&MENU=ROUTINGMENU&MAIN=ROUTINGINBOUND", "Inbound routing", out url))
			{
				return url;
			}
			if (redirectTo(inputURL, "/default?layout=MENUVIEW&MENU=ROUTINGMENU&MAIN=ROUTINGOUTBOUND", "Outbound routing", out url))
			{
				return url;
			}
			if (redirectTo(inputURL, "/default?layout=MENUVIEW&MENU=ROUTINGMENU&MAIN=LISTMANAGEMENT", "List management", out url))
			{
				return url;
			}
			if (redirectTo(inputURL, "/default?layout=EMPTY&MENU=ROUTINGMENU&MAIN=LISTMANAGEMENT", "List management", out url))
			{
				return url;
			}
			if (redirectTo(inputURL, "/default?layout=SINGLEWINDOW&CONTENT=SERVERPREFERENCES", "Server preferences", out url))
			{
				return url;
			}
			if (redirectTo(inputURL, "/default?layout=SINGLEWINDOW&CONTENT=USERQUEUE", PageName_SMSGateway_UserQueueList, out url))
			{
				return url;
			}
			if (redirectTo(inputURL, "/default?layout=SINGLEWINDOW&CONTENT=DELIVERYREFERENCES", PageName_SMSGateway_SubmitReferences, out url))
			{
				return url;
			}
			if (redirectTo(inputURL, "/default?layout=SINGLEWINDOW&CONTENT=MULTIPARTREGISTRY", PageName_SMSGateway_MultipartRegistry, out url))
			{
				return url;
			}
			if (redirectTo(inputURL, "/default?layout=SINGLEWINDOW&CONTENT=MESSAGELIMITATION", PageName_Gateway_MessageLimitation, out url))
			{
				return url;
			}
			if (redirectTo(inputURL, "/default?layout=SINGLEWINDOW&CONTENT=SERVEREVENTS", PageName_SMSGateway_ServerEvents, out url))
			{
				return url;
			}
			if (redirectTo(inputURL, "/default?layout=SINGLEWINDOW&CONTENT=HEALTH", PageName_SMSGateway_ServerLoad, out url))
			{
				return url;
			}
			if (redirectTo(inputURL, "/default?layout=SINGLEWINDOW&CONTENT=ERRORCODES", PageName_SMSGateway_ErrorCodes, out url))
			{
				return url;
			}

			if (redirectTo(inputURL, "/default?layout=MENUVIEW&MENU=COMPOSEMENU&MAIN=COMPOSE", "Compose", out url))
			{
				return url;
			}
			if (redirectTo(inputURL, "/default?layout=MENUVIEW&MENU=COMPOSEMENU2&MAIN=COMPOSE", "Compose", out url))
			{
				return url;
			}
			if (redirectTo(inputURL, "/compose", "Compose", out url))
			{
				return url;
			}
			if (redirectTo(inputURL, "/default?layout=MENUVIEW&MENU=COMPOSEMENU2&MAIN=ADDRESSBOOK", PageName_SMSGateway_Addressbook, out url))
			{
				return url;
			}
			if (redirectTo(inputURL, "/default?layout=MENUVIEW&MENU=COMPOSEMENU&MAIN=ADDRESSBOOK", PageName_SMSGateway_Addressbook, out url))
			{
				return url;
			}
			if (redirectTo(inputURL, "/default?layout=EMPTY&MAIN=COMPOSEMENU2&groupmode=delitems", PageName_SMSGateway_Addressbook, out url))
			{
				return url;
			}
			if (redirectTo(inputURL, "/desktop?layout=MENUVIEW&MENU=COMPOSEMENU2&MAIN=ADDRESSBOOKIMPORT", PageName_SMSGateway_AddressbookImport, out url))
			{
				return url;
			}
			if (redirectTo(inputURL, "/default?user=", PageName_SMSGateway_AddressbookConfig, out url))
			{
				return url;
			}
			if (redirectTo(inputURL, "/admin_addressbook_all_contacts", "Compose", out url))
			{
				return url;
			}

			if (redirectTo(inputURL, "/ajax/ajax", PageName_SMSGatewayAjaxNG, out url))
			{
				return url;
			}

			return null;
		}

		/// <summary>
		/// Handles links to a named route: it decodes the name, finds the rule and sends the
		/// browser to the Routing page. The view is Outbound when the rule's source is an
		/// application and Inbound otherwise. The redirect is issued on the response here and false
		/// is returned, so urlRewriter goes on to the remaining checks.
		/// </summary>
		bool redirectToRouting(IOzHttpListenerContext context, String inputURL, out String redirectURL)
		{
			String match = "/" + NameEncoded + "/?a=Home&Settings_NavigationPanel_SelectedPanel=Routes&name=";
			if (inputURL.StartsWith(match))
			{
				String name = OzHttpUtility.UrlDecode(inputURL.Substring(match.Length));
				OzRoutingRule rule = OzRoutingRuleManager.Instance.Select().Where(x => x.Name == name).First();
				if (rule != null)
				{
					String url = "/" + OzHttpUtility.UrlEncode(AppName) + "/?a=";
					if (rule.Source is IOzSMSApplication)
					{
						url += "Routing&ViewRoutes=Outbound&name=" + OzHttpUtility.UrlEncode(name);
					}
					else
					{
						url += "Routing&ViewRoutes=Inbound&name=" + OzHttpUtility.UrlEncode(name);
					}
					context.Response.Redirect(url);
				}
			}
			redirectURL = "";
			return false;
		}

		/// <summary>
		/// Turns a legacy user-menu URL that mentions a folder into the User queue page. The old
		/// URL is passed along in ngp, in the same way as redirectTo.
		/// </summary>
		bool redirectToQueueView(IOzHttpListenerContext context, String inputURL, out String redirectURL)
		{
			if (inputURL.StartsWith("/default?layout=MENUVIEW&MAIN=USERMAIN&MENU=USERMENU") && inputURL.Contains("folder"))
			{
				String url = OzCommonStrings.ReplaceFirst(inputURL, "?", "&").Substring(1);
				url = OzCommonStrings.ReplaceFirst(url, "&a=", "&ang=");
				redirectURL = "/" + NameEncoded + "/?a=" + OzCommonStrings.UrlEncode("User queue") + "&ngp=" + url;
				return true;
			}
			redirectURL = "";
			return false;
		}

		/// <summary>
		/// Rebuilds only the parameters the rewrite rules look at. For example, layout=SINGLEWINDOW
		/// with CONTENT=HEALTH gives "/default?layout=SINGLEWINDOW&amp;CONTENT=HEALTH", which maps
		/// to Server load. Any missing key gives "/default", which matches no rule.
		/// </summary>
		String createInputURLFromPostParams(IOzHttpListenerContext context)
		{
			Dictionary<String, String> p = OzHttpRequestQueue.ProcessRequestParams(context);

			if (!p.ContainsKey("layout"))
			{
				return "/default";
			}
			if (p["layout"] == "SINGLEWINDOW")
			{
				if (!p.ContainsKey("CONTENT"))
				{
					return "/default";
				}
				return "/default?layout=SINGLEWINDOW&CONTENT=" + p["CONTENT"];
			}
			else if (p["layout"] == "MENUVIEW")
			{
				if (!p.ContainsKey("MENU"))
				{
					return "/default";
				}
				if (!p.ContainsKey("MAIN"))
				{
					return "/default";
				}
				// MENU is always placed before MAIN. Rules written with MAIN first can therefore
				// match only a URL that arrived that way in its query string.
				return "/default?layout=MENUVIEW&MENU=" + p["MENU"] + "&MAIN=" + p["MAIN"];
			}
			return "/default";
		}

		/// <summary>
		/// Packs the old URL into the ngp parameter of the target page. For "/compose?to=1&amp;a=2"
		/// with target "Compose", the first "?" becomes "&amp;" and the leading slash is dropped,
		/// giving "compose&amp;to=1&amp;a=2". Then "&amp;a=" becomes "&amp;ang=" so it cannot clash
		/// with the new a= parameter, and the result is "/" + NameEncoded +
		/// "/?a=Compose&amp;ngp=compose&amp;to=1&amp;ang=2".
		/// </summary>
		bool redirectTo(String inputURL, String match, String toPage, out String redirectUrl)
		{
			if (inputURL.StartsWith(match))
			{
				String url = OzCommonStrings.ReplaceFirst(inputURL, "?", "&").Substring(1);
				url = OzCommonStrings.ReplaceFirst(url, "&a=", "&ang=");
				redirectUrl = "/" + NameEncoded + "/?a=" + OzCommonStrings.UrlEncode(toPage) + "&ngp=" + url;
				return true;
			}
			redirectUrl = "";
			return false;
		}
		#endregion create pages

		#region start, stop methods
		/// <summary>
		/// The order matters. The pending lists must exist before existing connections register,
		/// since those may be queued. The Any SMS connections must exist before default routes
		/// reference them. Queued entries are flushed only after all existing connections have had
		/// their turn.
		/// </summary>
		protected override void StartApp2()
		{
			_userPages = new List<IOzSMSApplication>();
			_driverPages = new List<IOzSMSNetConnection>();

			registerMessageQueueExportGPC();
			subscribeConnectionManagerEvents();
			createAnySMSConnections();
			createDefaultRouteForAdmin();
			createDriverAndUserMenu();
			startAlarmEvents();
			subscribeForLicenseNotifications();

			// The delivery tracking system logs to the same source as the application, set before
			// it starts.
			OzDeliverySuccessSystem.Instance.LogSource = M.LogSource;
			OzDeliverySuccessSystem.Instance.Start();
		}

		/// <summary>
		/// Stops delivery tracking first, then stops reacting to connection changes, so no menu
		/// updates arrive after this point.
		/// </summary>
		protected override void StopApp2()
		{
			OzDeliverySuccessSystem.Instance.Stop();
			unSubscribeConnectionManagerEvents();
			// Subscribed again by the next start; otherwise each notice would show once per start.
			OzFeatureLicensing.Instance.OnLicenseMessageNotification -= Instance_OnLicenseMessageNotification;
		}

		/// <summary>
		/// Makes the three SMS alarm types available to OzAlarm type selection.
		/// </summary>
		void startAlarmEvents()
		{
			OzTypeSelector_Reg<OzAlarm>.RegisterType(typeof(OzAlarm_SMSConnectionDown));
			OzTypeSelector_Reg<OzAlarm>.RegisterType(typeof(OzAlaram_SelectedConnectionDown));
			OzTypeSelector_Reg<OzAlarm>.RegisterType(typeof(OzAlaram_MessageNotSent));
		}
		#endregion start, stop methods

		#region create AnySMSConnection
		/// <summary>
		/// Sets the two static connections that the default routes use as their source and
		/// destination. This must run before any default route is created.
		/// </summary>
		void createAnySMSConnections()
		{
			C_AnySMSServiceProvider = OzC_AnySMSServiceProvider.CreateAnySMSConnection();

			createAnySMSUser();
		}

		/// <summary>
		/// Reuses a stored "Any_SMS_User" if there is one. Otherwise it creates a new one and adds
		/// it as a protected item, unless an item with its ID is already present.
		/// </summary>
		void createAnySMSUser()
		{
			if (OzConnectionManager.Instance.ContainsKey("Any_SMS_User"))
			{
				C_AnySMSUser = OzConnectionManager.Instance["Any_SMS_User"] as OzC_AnySMSUser;
			}
			else
			{
				C_AnySMSUser = new OzC_AnySMSUser();
				if (!OzConnectionManager.Instance.ContainsKey(C_AnySMSUser.ID))
				{
					OzConnectionManager.Instance.AddProtectedItem(C_AnySMSUser);
				}
			}
		}
		#endregion create AnySMSConnection

		/// <summary>
		/// Every eligible connection gets an inbound route. Only admin@localhost also triggers the
		/// shared outbound route.
		/// </summary>
		public void AddDefaultRoute(OzC c)
		{
			createDefaultInboundRoute(c);
			if (c.ID == "admin@localhost")
			{
				createDefaultOutboundRoute();
			}
		}

		/// <summary>
		/// Builds the predicate x =&gt; x.GetType() == typeof(OzRoutingCondition_ContainsTag). This
		/// is an exact type test, so subclasses do not match. The matching conditions are passed to
		/// Remove, and the new condition is then put at position 0. A rule with no condition
		/// manager is left unchanged.
		/// </summary>
		void addConditionToRoutingRule(OzRoutingRule rule, OzRoutingCondition_ContainsTag cond)
		{
			if (rule.ConditionManager == null)
			{
				return;
			}
			OzRoutingCondition_Manager cm = rule.ConditionManager;
			ParameterExpression x = Expression.Parameter(typeof(OzRoutingCondition), "x");
			cm.Remove((Expression.Lambda<Func<OzRoutingCondition, bool>>(Expression.Equal(Expression.Call(x, typeof(Object).GetMethod("GetType"), new Expression[0]), Expression.Constant(typeof(OzRoutingCondition_ContainsTag), typeof(Type)), false, typeof(Type).GetMethod("op_Equality")), new ParameterExpression[] { x })));
			rule.ConditionManager.Insert(0, cond);
		}

		void createDefaultInboundRoute(OzC c)
		{
			if (c.GetVisiblity() == OzVisibility.None)
			{
				// if the driver or DLR management interface is not accessable by any users, do not send msgs to them
				return;
			}
			if (c.GetDefaultRouteOption() == OzDefaultRouteOption.RouteNoMessage)
			{
				return;
			}
			if (c.GetDefaultRouteOption() == OzDefaultRouteOption.RouteNoMessage_Inbound)
			{
				return;
			}
			// An existing rule named "defin_" or "in_" plus the connection name blocks a new one.
			// For name "alice", either "defin_alice" or "in_alice" stops creation, and otherwise
			// the rule "in_alice" is created.
			if (OzRoutingRuleManager.Instance.ContainsKey("defin_" + c.Name))
			{
				return;
			}
			if (OzRoutingRuleManager.Instance.ContainsKey("in_" + c.Name))
			{
				return;
			}

			// Routes from the Any SMS service provider to this connection. It is inserted at index
			// 0 so it comes before existing rules.
			OzRoutingRule rule = new OzRoutingRule("in_" + c.Name, C_AnySMSServiceProvider, c, OzRoutingAction.Inbound);
			OzRoutingRuleManager.Instance.Insert(0, rule);
		}

		/// <summary>
		/// Only applications qualify. The Any SMS user is excluded, and OzUser accounts qualify
		/// only in the "localhost" domain.
		/// </summary>
		bool canCreateDefaultInboundRoute(OzC c)
		{
			if (!(c is IOzSMSApplication))
			{
				return false;
			}
			if (c is OzC_AnySMSUser)
			{
				return false;
			}
			// user belongs to other domains
			if ((c is OzUser) && (c.Domain != "localhost"))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Adds "out_sms" from the Any SMS user to the Any SMS service provider, unless it or
		/// "defout_sms" already exists. Unlike inbound rules, it is appended at the end.
		/// </summary>
		void createDefaultOutboundRoute()
		{
			if (OzRoutingRuleManager.Instance.ContainsKey("defout_sms"))
			{
				return;
			}
			if (OzRoutingRuleManager.Instance.ContainsKey("out_sms"))
			{
				return;
			}

			OzRoutingRule rule = new OzRoutingRule("out_sms", C_AnySMSUser, C_AnySMSServiceProvider, OzRoutingAction.Outbound);
			OzRoutingRuleManager.Instance.Add(rule);
		}

		#region export messages in csv/xml format
		/// <summary>
		/// Makes OzGPC_MessageQueue build its grid through this object's grid creator.
		/// </summary>
		void registerMessageQueueExportGPC()
		{
			OzGPC_MessageQueue.GridCreator = createMessageQueueGrid;
		}
		#endregion export messages in csv/xml format

		#region subscribe connection events
		/// <summary>
		/// Registers existing connections before subscribing, so connections already present are
		/// added by this call and later changes arrive as events.
		/// </summary>
		void subscribeConnectionManagerEvents()
		{
			registerMenuItemsOfExistingConnections();

			OzConnectionManager.Instance.OnItemAdded += connMan_OnItemAdded;
			OzConnectionManager.Instance.OnItemDeleted += connMan_OnItemDeleted;
			OzConnectionManager.Instance.OnItemLoaded += connMan_OnItemLoaded;
			OzConnectionManager.Instance.OnItemUpdated += connMan_OnItemUpdated;
		}

		void registerMenuItemsOfExistingConnections()
		{
			// Skips the two Any SMS connections, which have no menu entries. The rest are ordered
			// by type name, then by name.
			var items = OzConnectionManager.Instance.Select().Where(c =>
															   (c is IOzSMSNetConnection || c is IOzSMSApplication)
															   && !(c is OzC_AnySMSServiceProvider || c is OzC_AnySMSUser))
															  .Query()
															  .OrderBy(c => c.EntityDescription.NiceTypeName)
															  .ThenBy(c => c.Name);
			foreach (OzC c in items)
			{
				regMenuItems(c);
			}
		}

		void unSubscribeConnectionManagerEvents()
		{
			OzConnectionManager.Instance.OnItemAdded -= connMan_OnItemAdded;
			OzConnectionManager.Instance.OnItemDeleted -= connMan_OnItemDeleted;
			OzConnectionManager.Instance.OnItemLoaded -= connMan_OnItemLoaded;
			OzConnectionManager.Instance.OnItemUpdated -= connMan_OnItemUpdated;
		}

		/// <summary>
		/// An update removes the old entries and rebuilds them, so changes such as a rename show up
		/// under the new label.
		/// </summary>
		void connMan_OnItemUpdated(object sender, OzEventArgs<OzC> e)
		{
			unRegMenuItems(e.Item);
			regMenuItems(e.Item);
		}

		void connMan_OnItemLoaded(object sender, OzItemListArgs<OzC> e)
		{
			foreach (OzC c in e.Items)
			{
				regMenuItems(c);
			}
		}

		void connMan_OnItemDeleted(object sender, OzEventArgs<OzC> e)
		{
			unRegMenuItems(e.Item);
		}

		/// <summary>
		/// A new connection is shown in the menus first. If it qualifies, it then gets a default
		/// inbound route.
		/// </summary>
		void connMan_OnItemAdded(object sender, OzEventArgs<OzC> e)
		{
			OzC c = e.Item as OzC;
			regMenuItems(c);
			if (canCreateDefaultInboundRoute(c))
			{
				createDefaultInboundRoute(c as OzC);
			}
		}
		#endregion subscribe connection events
	}
}
