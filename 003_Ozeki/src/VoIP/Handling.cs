/*
 * Internal three-member enum; Other, value zero, is the default.
 */
namespace Ozeki.VoIP
{
    internal enum Handling
    {
        Other,
        Optional,
        Required
    }
}
