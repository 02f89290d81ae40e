/*
 * Connection types that the gateway tests install by name: a plain SMS application, three variants
 * of it that change only their visibility or default route option, and an SMS provider type. The
 * attributes give the icon and the type name that menus show, such as "(Test app)".
 */
namespace Ozeki.Tests.SMSGw
{
    [OzA_Icon("App.svg")]
    [OzA_NiceTypeName("Test app")]
    public class TestSMSApp : OzC, IOzSMSApplication
    {
        public TestSMSApp(string name)
        {
            Name = name;
        }
    }

    [OzA_NiceTypeName("Hidden test app")]
    public class TestHiddenSMSApp : TestSMSApp
    {
        public TestHiddenSMSApp(string name) : base(name)
        {
        }

        public override OzVisibility GetVisiblity()
        {
            return OzVisibility.None;
        }
    }

    [OzA_NiceTypeName("Unrouted test app")]
    public class TestNoMessageSMSApp : TestSMSApp
    {
        public TestNoMessageSMSApp(string name) : base(name)
        {
        }

        public override OzDefaultRouteOption GetDefaultRouteOption()
        {
            return OzDefaultRouteOption.RouteNoMessage;
        }
    }

    [OzA_NiceTypeName("Outbound-only test app")]
    public class TestNoInboundSMSApp : TestSMSApp
    {
        public TestNoInboundSMSApp(string name) : base(name)
        {
        }

        /// <summary>
        /// The route tests expect no inbound route for a connection with this option.
        /// </summary>
        public override OzDefaultRouteOption GetDefaultRouteOption()
        {
            return OzDefaultRouteOption.RouteNoMessage_Inbound;
        }
    }

    [OzA_Icon("Provider.svg")]
    [OzA_NiceTypeName("Test provider")]
    public class TestSMSProvider : OzC, IOzSMSNetConnection
    {
        public TestSMSProvider(string name)
        {
            Name = name;
        }
    }
}
