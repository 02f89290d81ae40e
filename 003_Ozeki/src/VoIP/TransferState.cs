/*
 * Lists the states a transfer can report, each valued at a SIP response status code and given a
 * readable label through OzA_NiceTypeName.
 */
using Ozeki;

namespace Ozeki.VoIP
{
    public enum TransferState
    {
        [OzA_NiceTypeName("Accepted")]
        Accepted = 202,
        [OzA_NiceTypeName("Rejected")]
        Rejected = 403,
        [OzA_NiceTypeName("Trying")]
        Trying = 100,
        [OzA_NiceTypeName("Target busy")]
        Busy = 486,
        [OzA_NiceTypeName("Target not found")]
        NotFound = 404,
        [OzA_NiceTypeName("Target contacted, but transfer failed (no common codecs)")]
        Failed = 405,
        [OzA_NiceTypeName("Completed")]
        Completed = 200
    }
}
