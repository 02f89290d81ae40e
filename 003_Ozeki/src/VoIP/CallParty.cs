namespace Ozeki.VoIP
{
    /// <summary>
    /// The caller or the callee of a call.
    /// </summary>
    public enum CallParty
    {
        /// <summary> The caller of the call. </summary>
        Caller,
        /// <summary> The callee of the call. </summary>
        Callee,
        /// <summary> Both the caller and the callee of the call. </summary>
        All,
    }
}
