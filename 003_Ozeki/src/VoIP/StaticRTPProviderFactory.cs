/*
 * Chooses an RTP packet provider by media type: dedicated providers for H.264, H.263+, H.263,
 * telephone events and MPEG-4, and the generic one for any other type.
 */
using Ozeki.Media;

namespace Ozeki.VoIP
{
    internal class StaticRTPProviderFactory : IPacketProviderFactory
    {
        public IRTPPacketProvider CreateRTPPacketProvider(MediaPacketType mediaPacketType)
        {
            switch (mediaPacketType)
            {
                case MediaPacketType.H264:
                    return new H264PacketProvider();
                case MediaPacketType.H263Plus:
                    return new H263PlusPacketProvider();
                case MediaPacketType.H263:
                    return new H263PacketProvider();
                case MediaPacketType.RTP_EVENT:
                    return new RTPEventPacketProvider();
                case MediaPacketType.MPEG4:
                    return new MPEG4PacketProvider();
                default:
                    return new RTPPacketProvider();
            }
        }

    /// <summary>
    /// Ignores both arguments and returns the generic provider in every case.
    /// </summary>
    public IRTPPacketProvider CreateRTPPacketProvider(int channelID, int payloadType)
        {
            return new RTPPacketProvider();
        }

    }
}
