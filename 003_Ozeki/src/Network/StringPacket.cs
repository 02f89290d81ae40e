/*
 * Packet carrying a text message; every read of Bytes encodes it as UTF-8 into a new array.
 */
using System.Text;

namespace Ozeki.Network
{
    public sealed class StringPacket : IPacket
    {
        private readonly string Message;

        public StringPacket(string m)
        {
            Message = m;
        }

        public byte[] Bytes
        {
            get { return Encoding.UTF8.GetBytes(Message); }
        }
    }
}
