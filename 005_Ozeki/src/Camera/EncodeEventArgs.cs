using System;

namespace Ozeki.Camera
{
    /// <summary>
    /// This class defines the IP Camera specific encoding of the stream.
    /// </summary>
    public class EncodeEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor of the class.
        /// </summary>
        /// <param name="audioEncode">Audio encoding type</param>
        /// <param name="videoEncode">Video encoding type</param>
        /// <param name="audioPayloadType">RTP audio payload type value</param>
        /// <param name="videoPayloadType">RTP video payload type value</param>
        internal EncodeEventArgs(
            AudioTypes audioEncode = AudioTypes.NOAUDIO,
            VideoTypes videoEncode = VideoTypes.NOVIDEO,
            int audioPayloadType = 0,
            int videoPayloadType = 0)
        {
            // With the defaults this describes a stream with no audio and no video and payload
            // types of zero, so a zero payload type does not by itself mean a real encoding.
            this.AudioEncodeType = audioEncode;
            this.VideoEncodeType = videoEncode;
            this.AudioPayloadType = audioPayloadType;
            this.VideoPayloadType = videoPayloadType;
        }

        /// <summary>
        /// Returns the RTP audio payload type.
        /// </summary>
        public int AudioPayloadType { get; private set; }

        /// <summary>
        /// Returns the RTP video payload type.
        /// </summary>
        public int VideoPayloadType { get; private set; }

        /// <summary>
        /// Returns the audio encoding type. For more details, check AudioTypes class.
        /// </summary>
        public AudioTypes AudioEncodeType { get; private set; }

        /// <summary>
        /// Returns the video encoding type. For more details, check VideoTypes class.
        /// </summary>
        public VideoTypes VideoEncodeType { get; private set; }
    }
}
