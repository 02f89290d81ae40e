using System;
using System.Collections.Generic;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Media negotiation, codec choice, channel settings and exchange of media data for a single
    /// call.
    /// </summary>
    public interface ICallMediaManager
    {
        /// <summary> A collection of the media types which are supported by the current call. </summary>
        IEnumerable<MediaType> SupportedMediaTypes { get; }

        /// <summary>
        /// Defines the quality of the sent video.
        /// </summary>
        /// <value>A VideoQuality enum value: Poor, Normal, Good, VeryGood, Excellent or Best.</value>
        VideoQuality SentVideoQuality { get; set; }

        /// <summary>
        /// Defines the quality of the received video.
        /// </summary>
        /// <value>A VideoQuality enum value: Poor, Normal, Good, VeryGood, Excellent or Best.</value>
        VideoQuality ReceivedVideoQuality { get; set; }

        /// <summary>
        /// Returns the list of the active MediaTypes (Audio or Video) in the current call.
        /// </summary>
        IEnumerable<MediaType> ActiveMediaTypes { get; }

        /// <summary>
        /// Raised when the negotiated media description changes.
        /// </summary>
        event EventHandler<MediaDescriptionChangeEventArgs>? MediaDescriptionChanged;
        /// <summary>
        /// Raised for each block of media data received.
        /// </summary>
        event EventHandler<MediaData>? MediaDataReceived;
        event EventHandler<MediaChannelConfig>? ChannelConfigChanged;        
        event EventHandler<VoIPEventArgs<VideoQuality>>? SentVideoQualityChanged;
        event EventHandler<VoIPEventArgs<VideoQuality>>? ReceivedVideoQualityChanged;

        /// <summary>
        /// Returns null when the payload type does not map to an audio format.
        /// </summary>
        AudioFormat? GetAudioFormat(int payloadType);
        IEnumerable<CodecDescription> GetSupportedCodecs();

        /// <summary>
        /// Sets the configuration of a channel.
        /// </summary>
        bool SetChannelConfig(CodecMediaType channelMediaType, MediaChannelConfig config);

        /// <summary>
        /// Returns a CodecDescription of the current encoder of the call. The MediaType shows which information (audio or video) is the encoder being used for.
        /// Note that, if there are two encoders, you must call this method two times to get the information of both encoders.
        /// <seealso cref="CodecInfo"/>
        /// </summary>
        CodecDescription? GetCurrentEncoder(MediaType mediaType);

        /// <summary>
        /// Sends outgoing media data into the call.
        /// </summary>
        void SendMediaData(MediaData mediaData);
        /// <summary>
        /// Sets which inbound video types are accepted from the given source.
        /// </summary>
        void SetInboundVideoTypes(string sourceID, IEnumerable<VideoType> videoType);
        void SetInboundAudioTypes(string sourceID, IEnumerable<AudioType> audioType);
        /// <summary>
        /// Returns the current configuration for the given media channel.
        /// </summary>
        MediaChannelConfig GetChannelConfig(CodecMediaType codecMediaType);
    }
}
