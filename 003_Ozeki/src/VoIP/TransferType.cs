namespace Ozeki.VoIP
{
    /// <summary>
    /// Specifes the type of the transfer operation. This property must be set for each Transfer class 
    /// object before calling the CallAgentObject BlindTransfer and AttendedTransfer functions.
    /// </summary>
    public enum TransferType
    {
        /// <summary>
        /// No transfer initiated.
        /// </summary>
        NoTransfer,
        /// <summary>
        /// Blind transfer.
        /// </summary>
        BlindTransfer,
        /// <summary>
        /// Attended transfer.
        /// </summary>
        AttendedTransfer
    }
}
