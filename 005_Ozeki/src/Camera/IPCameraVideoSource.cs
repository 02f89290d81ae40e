using System.Runtime.Serialization;

namespace Ozeki.Camera
{
	/// <summary>
	/// Contains information about a video source. This is an element of the appropriate configuration structure (VideoSource).
	/// </summary>
	[DataContract(Name = "IPCameraVideoSource", Namespace = "Ozeki.Camera")]
	public class IPCameraVideoSource
	{
		/// <summary>
		/// Abstract rectangular 2D region for image framing.
		/// </summary>
		[DataMember]
		public Rectangle Bounds { get; private set; }

		/// <summary>
		/// Profile token of the video source that the video source configurtion is attached to
		/// </summary>
		[DataMember]
		public string ConfigurationToken { get; private set; }

		/// <summary>
		/// Friendly name of the configuration.
		/// </summary>
		[DataMember]
		public string Name { get; private set; }

		/// <summary>
		/// Reference to the physical input.
		/// </summary>
		[DataMember]
		public string SourceToken { get; private set; }

		/// <summary>
		/// Counted reference used by a profile
		/// </summary>
		[DataMember]
		public int UseCount { get; private set; }

		/// <summary>
		/// Parameterless constructor for serialization; Bounds stays null.
		/// </summary>
		public IPCameraVideoSource()
		{
		}
		
		/// <summary>
		/// Bounds is stored by reference, not copied.
		/// </summary>
		internal IPCameraVideoSource(string name, string configurationToken, string sourceToken, Rectangle bounds, int useCount)
		{
			this.UseCount = useCount;
			this.Bounds = bounds;
			this.SourceToken = sourceToken;
			this.ConfigurationToken = configurationToken;
			this.Name = name;
		}
	}
}
