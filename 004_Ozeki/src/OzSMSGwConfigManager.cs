using System.Collections.Generic;

namespace Ozeki
{
	/// <summary>
	/// Keeps the settings items of the SMS gateway app.
	/// </summary>
	public class OzSMSGwConfigManager : OzItemManager<OzConf>
	{
		static readonly object sync = new object();
		static OzSMSGwConfigManager _instance;

		/// <summary>
		/// The settings manager of the SMS gateway.
		/// </summary>
		public static OzSMSGwConfigManager Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (sync)
					{
						if (_instance == null)
						{
							_instance = new OzSMSGwConfigManager();
						}
					}
				}
				return _instance;
			}
		}

		OzSMSGwConfigManager()
		{
			MakePersistent(FenreRaSMSGw.Instance);
		}

		/// <summary>
		/// On the first start the gateway's settings exist with their defaults.
		/// </summary>
		public override List<OzConf> CreateDefaultEntries()
		{
			return new List<OzConf> { new OzConf_SMSGwSettings() };
		}
	}
}
