using System;
using System.Linq;

namespace Ozeki.Camera
{
    /// <summary>
    /// This class stores the stream's attribute data which comes 
    /// from the stream player.
    /// </summary>
    public class StreamAttributeEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor of the class.
        /// </summary>
        /// <param name="streamName">Represents the name of the stream which is currently played</param>
        /// <param name="resolution">The resolution of the video.</param>
        /// <param name="frameRate">Frame rate of the video.</param>
        public StreamAttributeEventArgs(string streamName, OzResolution resolution, int frameRate)
        {
            // Values are stored as given; a frame rate of zero or a negative value is not rejected
            // here.
            this.StreamName = streamName;
            this.VideoResolution = resolution;
            this.FrameRate = frameRate;
        }

        /// <summary>
        /// Property to retrieve the name of the played stream.
        /// </summary>
        public string StreamName { get; private set; }

        /// <summary>
        /// Property to retrieve the resolution of the received video.
        /// </summary>
        public OzResolution VideoResolution { get; private set; }

        /// <summary>
        /// Property to retrieve the frame rate of the received video.
        /// </summary>
        public int FrameRate { get; private set; }
    }
}
