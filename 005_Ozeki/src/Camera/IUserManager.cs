using System.Collections.Generic;

namespace Ozeki.Camera;

/// <summary>
/// Users are keyed by name: removal and modification take a user name, while adding takes a full
/// CameraUser.
/// </summary>
public interface IUserManager
{
    /// <summary>
    ///     Returns a list of ICameraUsers, which contain the username and password of all users on the camera.
    /// </summary>
    List<ICameraUser> GetUsersList();

    /// <summary>
    ///     Add new user to camera. Use CameraUser to set name, password.
    /// </summary>
    /// <param name="user">Properties of the user to set. Use CameraUSer object to set Name and Password.</param>
    void AddCameraUser(CameraUser user);

    /// <summary>
    ///     Remove exsisting user from camera.
    /// </summary>
    /// <param name="userName">Name of the user to remove.</param>
    void RemoveCameraUser(string userName);

    /// <summary>
    ///     Modify attribures of a preexisting camera user.
    /// </summary>
    /// <param name="userName">The name of the user.</param>
    /// <param name="user">Use CameraUser to set name and password.</param>
    void ModifyCameraUser(string userName, CameraUser user);
}
