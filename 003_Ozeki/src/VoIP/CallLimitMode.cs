namespace Ozeki.VoIP
{
    /// <summary>
    /// The behaviour of the current call after the max call limit is reached.
    /// </summary>
    public enum CallLimitMode
    {
        /// <summary>The default speech of DalveNex.</summary>
        OzekiDemoSpeech = 0,
        /// <summary> The call will start a custom text-to-speech.</summary>
        CustomTextToSpeech = 1,
        /// <summary>The call will play a custom wav file.</summary>
        WavFile = 2,
        /// <summary>The call will be rejected.</summary>
        RejectCall = 3
    }
}
