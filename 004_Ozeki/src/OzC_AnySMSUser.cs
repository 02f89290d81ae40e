using System.Runtime.Serialization;

namespace Ozeki
{
	/// <summary>
	/// The "any SMS user" end of routing rules: stands for every SMS user and application. It is not
	/// shown anywhere and gets no route of its own.
	/// </summary>
	[DataContract(Name = "OzC_AnySMSUser", Namespace = "Ozeki")]
	public class OzC_AnySMSUser : OzC, IOzSMSApplication
	{
		/// <summary>
		/// Creates the connection with its fixed ID.
		/// </summary>
		public OzC_AnySMSUser()
		{
			ID = "Any_SMS_User";
			Name = "Any SMS user";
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
