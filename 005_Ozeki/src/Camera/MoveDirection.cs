namespace Ozeki.Camera;

/// <summary>
/// The direction of a camera movement.
/// </summary>
public enum MoveDirection
{
	Right = 0,
	Left = 1,
	Up = 2,
	Down = 3,
	LeftUp = 4,
	RightUp = 5,
	LeftDown = 6,
	RightDown = 7,
	In = 8,
	Out = 9,
	/// <summary>
	/// None is 10, not 0, so a default MoveDirection value is Right.
	/// </summary>
	None = 10
}
