using System.Runtime.Serialization;

namespace Ozeki.Camera
{
    /// <summary>
    /// Enumeration class that contains all the types of audio codecs supported by the @Ozeki.Camera namespace
    /// </summary>
    [DataContract(Name = "CameraAudioType", Namespace = "Ozeki.Camera")]
    public enum CameraAudioType
    {
        /// <summary>
        /// Unknown codec.
        /// </summary>
        [EnumMember(Value = "none")]
        None = 0,
        /// <summary>
        /// G.711 codec.
        /// </summary>
        [EnumMember(Value = "G711")]
        G711 = 10,
        /// <summary>
        /// G.726 codec.
        /// </summary>
        [EnumMember(Value = "G726")]
        G726 = 20,
    }
}
