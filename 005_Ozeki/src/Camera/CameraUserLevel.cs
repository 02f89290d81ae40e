using System.Runtime.Serialization;

namespace Ozeki.Camera
{
    /// <summary>
    /// Enumeration class that contains the available user privilage levels recognized by the camera.
    /// </summary>
    public enum CameraUserLevel
    {
        /// <summary>
        /// User can only use the video service. 
        /// </summary>
        [EnumMember(Value = "Anonymous")]
        Anonymous = 0,
        /// <summary>
        /// User can use both the video and audio streama.
        /// </summary>
        [EnumMember(Value = "User")]
        User = 10,
        /// <summary>
        /// User have access to all camera functions, including playback, archiving and networking.
        /// </summary>
        [EnumMember(Value = "Extended")]
        Extended = 20,
        /// <summary>
        /// User also has access to factory default and firmware upgrade options.
        /// </summary>
        [EnumMember(Value = "Administrator")]
        Administrator = 30,
        /// <summary>
        /// User also has access to relay outputs.
        /// </summary>
        [EnumMember(Value = "Operator")]
        Operator = 40,
    }
}
