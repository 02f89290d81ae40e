namespace Ozeki.Camera
{
    /// <summary>
    /// This enumeration provides information for specifying the audio codec used for RTP media communication.
    /// </summary>
    public enum AudioTypes
    {
        /// <summary>
        /// Undefined audio type.
        /// </summary>
        UNSUPPORTED,
        /// <summary>
        /// No audio codec is selected. Audio will be disabled.
        /// </summary> 
        NOAUDIO,
        /// <summary>
        /// Compounded RTP payload. The audio data is compressed using G.711 PCMU codec.
        /// </summary>
        PCMU,
        /// <summary>
        /// Compounded RTP payload. The audio data is compressed using G.711 PCMA codec.
        /// </summary>
        PCMA,
        /// <summary>
        /// Compounded RTP payload. The audio data is compressed using G.726 codec.
        /// </summary>
        G726,
        /// <summary>
        /// Members here take implicit values, so MPEG4_AAC is 5; adding or reordering members above
        /// it changes its numeric value and that of later members.
        /// </summary>
        MPEG4_AAC
    }
}
