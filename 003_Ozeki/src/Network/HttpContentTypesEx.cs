/*
 * Maps ContentTypes values to and from MIME type strings; unknown values become an empty string
 * one way and Plain the other.
 */
namespace Ozeki.Network;

public static class HttpContentTypesEx
{
	public static string AsString(this ContentTypes type)
	{
		switch (type)
		{
		default:
			return "";
		case ContentTypes.XML:
			return "application/xml";
		case ContentTypes.WWWFormUrlencoded:
			return "application/x-www-form-urlencoded";
		case ContentTypes.Plain:
			return "text/plain";
		}
	}

	public static ContentTypes FromString(string content)
	{
		// Matching is exact and case-sensitive; any other string, including null, falls to the
		// discard arm and yields Plain.
		return content switch
		{
			"application/xml" => ContentTypes.XML, 
			"application/x-www-form-urlencoded" => ContentTypes.WWWFormUrlencoded, 
			"text/plain" => ContentTypes.Plain, 
			_ => ContentTypes.Plain, 
		};
	}
}
