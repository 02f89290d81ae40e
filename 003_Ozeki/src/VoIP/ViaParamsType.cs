namespace Ozeki.VoIP
{
    /// <summary>
    /// A Via header may contain several parameter and every element of the enumeration represents one parameter type that 
    /// can be indicated in the header.
    /// </summary>
    public enum ViaParamsType
    {
        /// <summary>
        /// An extension parameter. This can be anything
        /// </summary>
        Extension,
        /// <summary>
        /// The Time-To-Live parameter for SIP over UDP
        /// </summary>
        Ttl,
        /// <summary>
        /// The SIP Multicast Address for SIP over UDP
        /// </summary>
        MAddr,
        /// <summary>
        /// The received parameter indicates the originator of the request for any responses or forwarded requests
        /// </summary>
        Received,
        /// <summary>
        /// The branch parameter represents a part of the transaction id within a request
        /// </summary>
        Branch
    }
}
