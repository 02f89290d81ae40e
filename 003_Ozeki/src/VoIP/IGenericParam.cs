/*
 * A named parameter whose value is optional and may be null.
 */
namespace Ozeki.VoIP
{
    public interface IGenericParam
    {
        string Name { get; }
        string? Value { get; }
    }
}
