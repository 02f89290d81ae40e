namespace Ozeki.VoIP
{
    /// <summary>
    /// The different properties of the call.
    /// </summary>
    public enum CallProperty
    {
        /// <summary> A custom property. </summary>
        CustomValue = 0,
        /// <summary> The ID of the caller. </summary>
        CallerID,
        /// <summary> The display name of the caller. </summary>
        CallerDisplayName,
        /// <summary> The host and the port of the caller. </summary>
        CallerHostPort,
        /// <summary> The called number. </summary>
        CalledNumber,
        /// <summary> The display name of the callee. </summary>
        CalledDisplayName,
        /// <summary> The host and the port of the callee. </summary>
        CalledHostPort
    }
}
