/*
 * Static holder for a single GUID string constant.
 */
namespace Ozeki.Common;

static class CLSID
{

    public const string ClrStrongName  = "B79B0ACD-F5CD-409b-B5A5-A16244610B92";
}
