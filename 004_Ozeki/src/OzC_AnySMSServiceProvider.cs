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
		static readonly OzC_AnySMSServiceProvider _connection = new OzC_AnySMSServiceProvider();

		OzC_AnySMSServiceProvider()
		{
			ID = "Any_SMS_ServiceProvider";
			Name = "Any SMS service provider";
		}

		/// <summary>
		/// The connection that stands for every service provider: one instance, so the rules made
		/// at an earlier start still name the same connection.
		/// </summary>
		public static OzC_AnySMSServiceProvider CreateAnySMSConnection()
		{
			return _connection;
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
