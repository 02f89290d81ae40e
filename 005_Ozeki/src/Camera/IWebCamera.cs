using System.Collections.Generic;
using Ozeki.Media;

namespace Ozeki.Camera;

/// <summary>
/// This interface provides access to a web camera implementation from the SDK.
/// </summary>
public interface IWebCamera : ICamera
{
	#region Properties

	/// <summary>
	/// The moniker of the device.
	/// </summary>
	string Moniker { get; }

	/// <summary>
	/// The ID of the device.
	/// </summary>
	int DeviceID { get; }

	/// <summary>
	/// The name of the device.
	/// </summary>
	string DeviceName { get; }

	/// <summary>
	/// The supported video capabilites of the device.
	/// </summary>
	List<VideoCapabilities> Capabilities { get; }

	/// <summary>
	/// Gets the frame rate of the camera while it is active.
	/// </summary>
	float CurrentFrameRate { get; }

	/// <summary>
	/// Gets or sets the desired number of frames per second.
	/// </summary>
	int DesiredFrameRate { get; set; }

	#endregion Properties

	#region Methods

	/// <summary>
	/// Method for display the video property in a windows.
	/// </summary>
	void DisplayPropertiesWindow();

	#endregion Methods
}
