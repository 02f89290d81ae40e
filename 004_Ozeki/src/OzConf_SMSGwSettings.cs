using System.Runtime.Serialization;

namespace Ozeki
{
	/// <summary>
	/// The settings of the SMS gateway app.
	/// </summary>
	[DataContract(Name = "OzConf_SMSGwSettings", Namespace = "Ozeki")]
	public class OzConf_SMSGwSettings : OzConf
	{
		/// <summary>
		/// True until the app has started once (and created its default routes).
		/// </summary>
		[DataMember]
		public bool FirstLaunch { get; set; }

		/// <summary>
		/// Creates the settings of a gateway that has not started yet.
		/// </summary>
		public OzConf_SMSGwSettings()
		{
			FirstLaunch = true;
		}
	}
}
