using System;
using Ozeki.Media;

namespace Ozeki.Camera
{
    /// <summary>
    /// Hands on the video of an IP camera: coded frames (H.264, MPEG-4) are decoded by the codec
    /// factory's decoder of their type (the SDP's fmtp sets an H.264 one up) and sent as BGR24
    /// pictures of the stream's size and frame rate; pictures, and frames of a type with no
    /// decoder, pass through as they are.
    /// </summary>
    internal class IPCameraVideoSender : IVideoSender, IVideoReceiver, IDisposable
    {
        private readonly object _sync = new object();
        private IVideoDecoder _decoder;
        private VideoType _decoderType; // the type _decoder was made for (RAW: none made yet)
        private string _fmtp;

        public event EventHandler<VideoData> DataSent;

        /// <summary>The fmtp of the camera's video (its sprop-parameter-sets set the decoder up).</summary>
        public string Fmtp
        {
            set
            {
                lock (_sync)
                {
                    if (value != _fmtp)
                    {
                        _fmtp = value;
                        _decoder?.Dispose();
                        _decoder = null;
                        _decoderType = VideoType.RAW;
                    }
                }
            }
        }

        /// <summary>
        /// Takes one frame of the camera and sends it on as a picture.
        /// </summary>
        public void OnVideoReceivedFromCamera(VideoData frame)
        {
            if (frame == null)
            {
                return;
            }
            if (frame.Format.CodecType != VideoType.RAW)
            {
                lock (_sync)
                {
                    if (_decoderType != frame.Format.CodecType)
                    {
                        _decoder?.Dispose();
                        _decoderType = frame.Format.CodecType;
                        _decoder = new CodecFactory().CreateVideoDecoder(_decoderType, _fmtp);
                    }
                    frame = _decoder == null ? frame : _decoder.Decode(frame);
                }
                if (frame == null)
                {
                    return;
                }
            }
            DataSent?.Invoke(this, frame);
        }

        public void OnDataReceived(object sender, VideoData data)
        {
            OnVideoReceivedFromCamera(data);
        }

        public void Dispose()
        {
            lock (_sync)
            {
                _decoder?.Dispose();
                _decoder = null;
                _decoderType = VideoType.RAW;
            }
        }
    }

    /// <summary>
    /// Hands on the decoded audio of an IP camera.
    /// </summary>
    internal class IPCameraAudioSender : IAudioSender
    {
        private AudioFormat _format = new AudioFormat();

        public event EventHandler<AudioData> DataSent;

        public AudioFormat GetAudioFormat()
        {
            return _format;
        }

        /// <summary>
        /// Takes one piece of the camera's audio and sends it on.
        /// </summary>
        public void AudioDataReceived(AudioData data)
        {
            if (data == null)
            {
                return;
            }
            _format = data.Format;
            DataSent?.Invoke(this, data);
        }
    }
}
