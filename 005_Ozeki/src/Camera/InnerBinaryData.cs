using System.Runtime.Serialization;

namespace Ozeki.Camera
{
	/// <summary>
	/// Contains information about the backup file: MIME type and direct binary data
	/// </summary>
	[DataContract(Name = "InnerBinaryData", Namespace = "Ozeki.Camera")]
	public class InnerBinaryData
	{
		/// <summary>
		/// The HTTP MIME type of the backup file. This is the type of the information passed on the specified interface.
		/// </summary>
		[DataMember]
		public string ContentType { get; private set; }

		/// <summary>
		/// Binary stream for the backup file.
		/// </summary>
		[DataMember]
		public byte[] Data { get; private set; }

		/// <summary>
		/// Parameterless constructor for serialization; ContentType and Data stay null.
		/// </summary>
		public InnerBinaryData() { }
		
		public InnerBinaryData(string contentType, byte[] data)
		{
			this.ContentType = contentType;
			this.Data = data;
		}
	}
}
