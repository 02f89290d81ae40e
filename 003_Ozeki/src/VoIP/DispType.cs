/*
 * Internal five-member enum; Extension, value zero, is the default.
 */
namespace Ozeki.VoIP
{
    internal enum DispType
    {
        Extension,
        Render, 
        Session,
        Icon, 
        Alert
    }
}
