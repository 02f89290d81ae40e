using System;

namespace Ozeki.Camera
{
    /// <summary>
    /// Interface that contains information about users that can authenticate to the camera.
    /// </summary>
    public interface ICameraUser
    {
        /// <summary>
        /// Name of the user.
        /// </summary>
        string UserName { get; }
        /// <summary>
        /// Privilege level of the user.
        /// </summary>
        CameraUserLevel UserLevel { get; }
        /// <summary>
        /// String information about the user - privilege level.
        /// </summary>
        /// <returns>Returns the Priviledge level and Name in string format.</returns>
        string ToString();
    }
}
