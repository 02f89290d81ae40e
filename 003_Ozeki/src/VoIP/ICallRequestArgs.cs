/*
 * Identifies a request by its CSeq number, its Call-ID and its method name.
 */
namespace Ozeki.VoIP
{
	public interface ICallRequestArgs
	{
		int CSeq { get; }
		string CallID { get; }
		string Method { get; }
	}
}
