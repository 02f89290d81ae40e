/*
 * Parses a string body of one named content type into a possibly null T.
 */
namespace Ozeki.VoIP
{
    public interface IContentParser<T>
    {   
        string ContentType { get; }
        T? Parse(string content);
    }
}
