namespace Ozeki.Camera
{
    /// <summary>
    /// The white balance settings of a camera (<see cref="ICameraImaging.WhiteBalance"/>); no file
    /// reads a member of it, and no camera of this library implements the imaging interface.
    /// </summary>
    public interface ICameraWhiteBalance
    {
    }

    /// <summary>
    /// The direction a camera patrols in (<see cref="ICameraMovement.Patrol"/>); no file names a
    /// value of it, and no camera of this library implements the movement interface.
    /// </summary>
    public enum PatrolDirection
    {
    }

    /// <summary>
    /// A name and value pair with a scope.
    /// </summary>
    public interface ICustomInfo
    {
        /// <summary>The name.</summary>
        string Name { get; set; }

        /// <summary>The value.</summary>
        string Value { get; set; }

        /// <summary>The scope.</summary>
        string Scope { get; set; }
    }
}
