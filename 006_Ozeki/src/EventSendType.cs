/*
 * Three named edge choices for when an event is sent: on any change, on a falling value, or on a
 * rising value.
 */
using System.Xml.Serialization;


namespace Ozeki
{
    public enum EventSendType
    {
        [OzA_NiceTypeName("CHANGE")]
        CHANGE,
        [OzA_NiceTypeName("FALLING")]
        FALLING,
        [OzA_NiceTypeName("RISING")]
        RISING,
    }
}
