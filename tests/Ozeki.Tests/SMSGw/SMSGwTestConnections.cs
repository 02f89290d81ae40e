namespace Ozeki.Tests.SMSGw
{
    [OzA_Icon("App.svg")]
    [OzA_NiceTypeName("Test app")]
    public class TestSMSApp : OzC, IOzSMSApplication
    {
        public OzVisibility Visibility { get; set; } = OzVisibility.Auto;

        public OzDefaultRouteOption RouteOption { get; set; }

        public TestSMSApp(string name)
        {
            Name = name;
        }

        public override OzVisibility GetVisiblity()
        {
            return Visibility;
        }

        public override OzDefaultRouteOption GetDefaultRouteOption()
        {
            return RouteOption;
        }
    }

    [OzA_Icon("Provider.svg")]
    [OzA_NiceTypeName("Test provider")]
    public class TestSMSProvider : OzC, IOzSMSNetConnection
    {
        public TestSMSProvider(string name, OzConnectionMode mode)
        {
            Name = name;
            ConnectionMode = mode;
        }
    }
}
