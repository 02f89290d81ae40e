using System.Runtime.Serialization;

namespace Ozeki
{
	/// <summary>
	/// Alarm raised when an SMS service provider connection goes down.
	/// </summary>
	[DataContract(Name = "OzAlarm_SMSConnectionDown", Namespace = "Ozeki")]
	public class OzAlarm_SMSConnectionDown : OzAlarm
	{
	}

	/// <summary>
	/// Alarm raised when a selected connection goes down.
	/// </summary>
	[DataContract(Name = "OzAlaram_SelectedConnectionDown", Namespace = "Ozeki")]
	public class OzAlaram_SelectedConnectionDown : OzAlarm
	{
	}

	/// <summary>
	/// Alarm raised when a message could not be sent.
	/// </summary>
	[DataContract(Name = "OzAlaram_MessageNotSent", Namespace = "Ozeki")]
	public class OzAlaram_MessageNotSent : OzAlarm
	{
	}
}
