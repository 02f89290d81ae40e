using System.Runtime.Serialization;

namespace Ozeki.Camera
{
	/// <summary>
	/// Contains information about an audio source. This is an element of the appropriate configuration structure (IPCameraAudioSourceConfiguration).
	/// </summary>
	[DataContract(Name = "IPCameraAudioSource", Namespace = "Ozeki.Camera")]
	public class IPCameraAudioSource
	{
		/// <summary>
		/// Number of audio channels
		/// </summary>
		[DataMember]
		public int Channels { get; private set; }

		/// <summary>
		/// Name of the audio stream
		/// </summary>
		[DataMember]
		public string Name { get; private set; }

		/// <summary>
		/// Profile token of the audio source that the audio source configuration is attached to
		/// </summary>
		[DataMember]
		public string ConfigurationToken { get; private set; }

		/// <summary>
		/// Audio signal source reference of the input, this must match the token of an Audio Source.
		/// </summary>
		[DataMember]
		public string SourceToken { get; private set; }

		/// <summary>
		/// Counted reference used by a profile
		/// </summary>
		[DataMember]
		public int UseCount { get; private set; }

		/// <summary>
		/// Parameterless constructor for serialization; all members keep their default values, so
		/// Channels is 0 here.
		/// </summary>
		public IPCameraAudioSource()
		{
		}
		
		/// <summary>
		/// Channels always starts at 1 here; SetChannels can change it later.
		/// </summary>
		internal IPCameraAudioSource(string name, string configurationToken, string sourceToken, int useCount)
		{
			this.Channels = 1;
			this.UseCount = useCount;
			this.SourceToken = sourceToken;
			this.ConfigurationToken = configurationToken;
			this.Name = name;
		}
		
		internal void SetChannels(int channels)
		{
			this.Channels = channels;
		}
	}
}
