namespace Ozeki
{
	/// <summary>
	/// The labels (product texts) of the SMS gateway app.
	/// </summary>
	public class FenreRaLabeling_SMSGw : FenreRaLabeling
	{
		/// <summary>
		/// The labels of the SMS gateway.
		/// </summary>
		public static FenreRaLabeling_SMSGw Instance { get; } = new FenreRaLabeling_SMSGw();

		FenreRaLabeling_SMSGw()
		{
		}
	}
}
