namespace Ozeki.VoIP
{
    /// <summary> Describes the used signal mode for transmitting a DTMF event. </summary>
    public enum DtmfSignalingMode
    {
        /// <summary>
        /// Sends tones as RTP telephone events, as SIP INFO requests, or inside the audio itself;
        /// Auto leaves the choice to the call.
        /// </summary>
        RFC2833,
        SIPINFO,
        InBand,
        Auto
    }
}
