using System;
using Ozeki.VoIP;
using Ozeki.Media;

namespace Ozeki.Camera
{
    /// <summary>
    /// ICameraServer is used by Observing the state changes of the @Ozeki.Camera.CameraServer class or managing camera media streaming when the server is running on the embedded side.
    /// 
    /// Tip: if you design your GUI to run in the .Net Framework user interface thread, 
    /// all incoming events in the @Ozeki.Camera.ICameraServer interface will also be passed to you in that thread. 
    /// This makes interfacing with visible UI elements very easy and safe, since you won't have to worry about any concurrency issues. 
    /// </summary>
    public interface ICameraServer
    {
        /// <summary>
        /// Method that returns Boolean logic value, 
        /// that indicates if authentication is required and has been performed for the media or control streaming.
        /// </summary>
        /// <param name="client">Interface that includes the client that requested authentication.</param>
        /// <param name="method">Includes the RTSP authentication method, if the authentication information was sent in case of an RTSP client.</param>
        /// <returns>Returns true if authentication was sucessful or isn't required, and false when authentication fails.</returns>
        bool OnAuthenticationRequired(ICameraClient client, RtspMethod method);
        /// <summary>
        /// Authentication method that returns boolean logic result(<i>true</i> or <i>false</i>) 
        /// that indicates if the authentication is attempted by valid user credentials or not, 
        /// and then sets the default User Level based on those.
        /// </summary>
        /// <param name="info">Includes the user credentials</param>
        /// <param name="client">Info about the client requesting authentication.</param>
        /// <returns>Returns true if authentication was sucessful or isn't required, and false when authentication fails.</returns>
        bool OnAuthenticationRequested(BaseAuthenticationInfo info, ICameraClient client);
        /// <summary>
        /// The @Ozeki.Media.IVideoSender interface to which a video source can be connected.
        /// You can set this property to a @Ozeki.Media.IVideoSender object.
        /// </summary>
        IVideoSender VideoSender { get; set; }
        /// <summary>
        /// The @Ozeki.Media.IAudioSender interface to which a audio source can be connected.
        /// You can set this property to a @Ozeki.Media.IAudioSender object.
        /// </summary>
        IAudioSender AudioSender { get; set; }
    }
}
