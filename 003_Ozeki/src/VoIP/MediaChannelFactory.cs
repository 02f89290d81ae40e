using System;
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// How a media channel's RTP travels, as its SDP media line names it.
    /// </summary>
    public enum MediaProtocol
    {
        /// <summary>RTP over UDP (RTP/AVP).</summary>
        RTP,
        /// <summary>SRTP over UDP (RTP/SAVP).</summary>
        SRTP,
        /// <summary>RTP interleaved in a TCP connection (RTP/AVP/TCP).</summary>
        TCP_RTP,
    }

    /// <summary>
    /// Creates media channels with their RTP (and RTCP) transports.
    /// </summary>
    public interface IMediaChannelFactory
    {
        /// <summary>
        /// An audio or video channel on the local address (a free port when localPort is not
        /// positive); null when no UDP factory serves the address or no port can be had.
        /// </summary>
        MediaChannel CreateMediaChannel(string localAddress, MediaType mediaType, int localPort = -1, RtcpInfo rtcpInfo = null);
    }

    /// <summary>
    /// Creates media channels on the exclusive UDP transport factories of a container.
    /// </summary>
    public class MediaChannelFactory : IMediaChannelFactory
    {
        private readonly ITransportFactoryContainer _transportFactoryContainer;
        private readonly MediaInactivityTimeoutConfig _timeoutConfig;

        /// <summary>
        /// Creates the factory; the channels get the timeout settings (null: the defaults).
        /// </summary>
        public MediaChannelFactory(ITransportFactoryContainer transportFactoryContainer, MediaInactivityTimeoutConfig timeoutConfig)
        {
            _transportFactoryContainer = transportFactoryContainer;
            _timeoutConfig = timeoutConfig;
        }

        /// <inheritdoc/>
        public MediaChannel CreateMediaChannel(string localAddress, MediaType mediaType, int localPort = -1, RtcpInfo rtcpInfo = null)
        {
            ITransportFactory transportFactory = _transportFactoryContainer.TryGetFactory(localAddress, TransportType.Udp, TransportShareMode.Exclusive);
            if (transportFactory == null)
            {
                return null;
            }
            MediaChannel channel = mediaType == MediaType.Video
                ? new VideoMediaChannel(true, _timeoutConfig)
                : new AudioMediaChannel(true, _timeoutConfig);
            if (rtcpInfo != null)
            {
                channel.SetRtcpInfo(rtcpInfo);
            }
            if (!channel.CreateTransportLayer(transportFactory, localPort))
            {
                channel.Close();
                return null;
            }
            return channel;
        }
    }

    /// <summary>
    /// Creates media channels together with the description of their local end.
    /// </summary>
    public interface IMediaChannelInfoFactory
    {
        /// <summary>
        /// A channel on the local address (a free port when port is not positive) and its
        /// description; null when no channel can be made.
        /// </summary>
        MediaChannelInfo CreateMediaChannel(string localAddress, MediaType mediaType, MediaProtocol protocol, NatConfiguration natConfiguration, int port);
    }

    /// <summary>
    /// Creates media channels through the <see cref="IMediaChannelFactory"/> of a container (or,
    /// when none is registered, one on its <see cref="ITransportFactoryContainer"/>), described with
    /// the static public address of a manual NAT setting, else the local address.
    /// </summary>
    public class MediaChannelInfoFactory : IMediaChannelInfoFactory
    {
        private readonly DependencyContainer _container;

        /// <summary>
        /// Creates the factory.
        /// </summary>
        public MediaChannelInfoFactory(DependencyContainer container)
        {
            _container = container;
        }

        /// <inheritdoc/>
        public MediaChannelInfo CreateMediaChannel(string localAddress, MediaType mediaType, MediaProtocol protocol, NatConfiguration natConfiguration, int port)
        {
            MediaChannel channel = GetChannelFactory().CreateMediaChannel(localAddress, mediaType, port);
            if (channel == null)
            {
                return null;
            }
            string address = natConfiguration != null && natConfiguration.TraversalMethodType == NatTraversalMethod.Manual
                && !string.IsNullOrEmpty(natConfiguration.StaticPublicAddress) ? natConfiguration.StaticPublicAddress : localAddress;
            MediaChannelDescription description = MediaChannelDescription.Create(mediaType, channel.LocalPort, protocol, address);
            return new MediaChannelInfo(channel, description);
        }

        private IMediaChannelFactory GetChannelFactory()
        {
            try
            {
                return _container.Resolve<IMediaChannelFactory>();
            }
            catch (InvalidOperationException)
            {
                return new MediaChannelFactory(_container.Resolve<ITransportFactoryContainer>(), null);
            }
        }
    }
}
