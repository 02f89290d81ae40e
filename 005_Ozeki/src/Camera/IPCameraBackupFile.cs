using System.Runtime.Serialization;

namespace Ozeki.Camera
{
	/// <summary>
	/// Represents a single element of the backup file. Contains the name of the file and the file data.
	/// </summary>
	[DataContract(Name = "IPCameraBackupFile", Namespace = "Ozeki.Camera")]
	public class IPCameraBackupFile
	{
		/// <summary>
		/// Name of the backup file
		/// </summary>
		[DataMember]
		public string Name { get; private set; }

		/// <summary>
		/// Binary data, contains the file data and the HTTP MIME type of the data
		/// </summary>
		[DataMember]
		public InnerBinaryData Data { get; private set; }

		/// <summary>
		/// Parameterless constructor for serialization; Name and Data stay null.
		/// </summary>
		public IPCameraBackupFile() { }
		
		public IPCameraBackupFile(string name, InnerBinaryData data)
		{
			this.Data = data;
			this.Name = name;
		}
	}
}
