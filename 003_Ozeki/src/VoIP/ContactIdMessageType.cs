namespace Ozeki.VoIP
{
    /// <summary> Informs the other party which two-tone pattern should the DTMF signal generator use. It affects how long the user has to wait until the call connection established. </summary>
    public enum ContactIdMessageType
    {
        /// <summary> 18 - Preferred: This is a narrow-band message that utilizes 450 msec of tones and 450 msec of silence, and is sent on all DACTs, then retried on alternate DACTs if no acknowledge is received (optionally available on some systems).</summary>
        [OzA_NiceTypeName("Preferred")]
        Preferred = 18,
        /// <summary> 98 - Optional: This is a narrow-band message that utilizes 850 msec of tones and 150 msec of silence. It is sent only on the most recently successful DACT, and all retries are sent on that same device.</summary>
        [OzA_NiceTypeName("Optional")]
        Optional = 98
    }
}
