/*
 * Public call states, each tagged with a display name through OzA_NiceTypeName. Every value is set
 * explicitly and is a multiple of ten, from Created at 0 to Forwarded at 170.
 */
namespace Ozeki.VoIP
{
    /// <summary>
    /// The state of a call.
    /// </summary>
    public enum CallState
    {
        /// <summary>
        /// The values rise in declaration order, so a numeric comparison of two states follows this
        /// order; inserting a member without an explicit value would break that.
        /// </summary>
        [OzA_NiceTypeName("Created")]
        Created = 0,
        [OzA_NiceTypeName("Setup")]
        Setup = 10,
        [OzA_NiceTypeName("Error")]
        Error = 20,
        [OzA_NiceTypeName("Ringing")]
        Ringing = 30,
        [OzA_NiceTypeName("Queued")]
        Queued = 40,
        [OzA_NiceTypeName("Ringing with early media")]
        RingingWithEarlyMedia = 50,
        [OzA_NiceTypeName("Forwarding")]
        Forwarding = 60,
        [OzA_NiceTypeName("Answered")]
        Answered = 70,
        [OzA_NiceTypeName("Local held")]
        LocalHeld = 80,
        [OzA_NiceTypeName("Remote held")]
        RemoteHeld = 90,
        [OzA_NiceTypeName("Inactive held")]
        InactiveHeld = 100, //in both direction
        [OzA_NiceTypeName("Transferring")]
        Transferring = 110,
        [OzA_NiceTypeName("In call")]
        InCall = 120,
        [OzA_NiceTypeName("Completed")]
        Completed = 130,
        [OzA_NiceTypeName("Rejected")]
        Rejected = 140,
        [OzA_NiceTypeName("Cancelled")]
        Cancelled = 150,
        [OzA_NiceTypeName("Busy")]
        Busy = 160,
        [OzA_NiceTypeName("Forwarded")]
        Forwarded = 170
    }
}
