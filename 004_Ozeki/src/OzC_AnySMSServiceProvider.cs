using System.Runtime.Serialization;

namespace Ozeki
{
	/// <summary>
	/// The "any SMS service provider" end of routing rules: stands for every service provider
	/// connection. It is not shown anywhere.
	/// </summary>
	[DataContract(Name = "OzC_AnySMSServiceProvider", Namespace = "Ozeki")]
	public class OzC_AnySMSServiceProvider : OzC, IOzSMSNetConnection
	{
		OzC_AnySMSServiceProvider()
		{
			ID = "Any_SMS_ServiceProvider";
			Name = "Any SMS service provider";
		}

		/// <summary>
		/// Creates the connection that stands for every service provider.
		/// </summary>
		public static OzC_AnySMSServiceProvider CreateAnySMSConnection()
		{
			return new OzC_AnySMSServiceProvider();
		}

		/// <summary>
		/// None: the connection is not listed.
		/// </summary>
		public override OzVisibility GetVisiblity()
		{
			return OzVisibility.None;
		}
	}
}
