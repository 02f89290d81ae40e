/*
 * Four byte-backed range settings whose numeric values equal their display names: 2, 4, 8 and 16.
 */
using System.IO.Ports;
using System.Xml.Serialization;



namespace Ozeki
{
    public enum GyroAccelRange : byte
    {
        [OzA_NiceTypeName("2")]
        Two = 2,
        [OzA_NiceTypeName("4")]
        Four = 4,
        [OzA_NiceTypeName("8")]
        Eight = 8,
        [OzA_NiceTypeName("16")]
        Sixteen = 16,
    }
}
