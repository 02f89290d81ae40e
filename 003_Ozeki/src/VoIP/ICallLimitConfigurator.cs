namespace Ozeki.VoIP
{
    /// <summary>
    /// Defines the properties for configuring the behavior of call limiting with <see cref="SessionManager"/>. 
    /// </summary>
    public interface ICallLimitConfigurator
    {
        /// <summary> Defines the behavior when the call number limit is reached. <seealso cref="CallLimitMode"/> </summary>
        CallLimitMode MaxCallLimitMode { get; set; }

        /// <summary> Defines the speech when the call number limit is reached. </summary>
        string CustomSpeechText { get; set; }

        /// <summary> Defines the wav file when the call number limit is reached. </summary>
        string CustomWavFilePath { get; set; }
    }
}
