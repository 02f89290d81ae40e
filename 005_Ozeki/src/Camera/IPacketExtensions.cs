/*
 * Derives how long a packet took from creation to transfer.
 */
using System;

namespace Ozeki.Camera
{
    internal static class IPacketExtensions
    {
        public static TimeSpan? GetConverganceTime(this IPacket packet)
        {
            // A packet not yet transferred yields null rather than a duration.
            if (!packet.Transferred.HasValue)
                return null;
            return packet.Transferred.Value - packet.Created;
        }
    }
}
