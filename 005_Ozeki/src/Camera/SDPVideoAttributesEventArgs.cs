using Ozeki.Camera;
using System;

namespace Ozeki.Camera
{
    /// <summary>
    /// Event arguments containing video format information from SDP
    /// </summary>
	public class SDPVideoAttributesEventArgs : EventArgs
	{
		/// <summary>
		/// The frame rate is a whole number as reported by the SDP.
		/// </summary>
		internal SDPVideoAttributesEventArgs(OzResolution videoResolution, int frameRate)
        {
            this.VideoResolution = videoResolution;
            this.FrameRate = frameRate;
        }

        /// <summary>
        /// Gets the video resolution of the client's video stream.
        /// </summary>
        public OzResolution VideoResolution { get; private set; }
        /// <summary>
        /// Gets video frame rate of a client's video stream.
        /// </summary>
        public int FrameRate { get; private set; }
	}
}
