

/*
 * Identifies a response by CSeq and Call-ID, the same pair as ICallRequestArgs.
 */
namespace Ozeki.VoIP
{
    public interface ICallResponse
    {
        int CSeq { get; }
        string CallID { get; }        
    }
}
