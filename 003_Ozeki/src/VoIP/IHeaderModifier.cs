/*
 * Rewrites a header, known by full and compact name, from a possibly null value.
 */
namespace Ozeki.VoIP
{
    public interface IHeaderModifier
    {
        string Name { get; }
        string CompactName { get; }
        string? Modify(string? originalValue);
    }
}
