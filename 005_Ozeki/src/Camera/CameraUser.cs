/*
 * Data-contract user profile with a name, a password and an access level, serialized under the
 * Ozeki.Camera namespace.
 */
using System.Runtime.Serialization;

namespace Ozeki.Camera
{
    /// <summary>
    /// Represents an authenticated user, used to create a user profile.
    /// </summary>
    [DataContract(Name = "CameraUser", Namespace = "Ozeki.Camera")]
    public class CameraUser : ICameraUser
    {
        public CameraUser() { }

        public CameraUser(CameraUserLevel userLevel)
        {
            this.UserLevel = userLevel;
        }

        [DataMember]
        public string UserName { get; set; }
        
        [DataMember]
        public string Password { get; set; }
        
        /// <summary>
        /// The setter is internal, so outside code sets the level only through the constructor or
        /// by deserialization.
        /// </summary>
        [DataMember]
        public CameraUserLevel UserLevel { get; internal set; }

        public override string ToString()
        {
            // A user named admin yields "admin - " followed by the level's enum name.
            return string.Format("{0} - {1}", UserName, UserLevel.ToString());
        }
    }
}
