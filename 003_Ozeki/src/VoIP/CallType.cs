using Ozeki.Media;


namespace Ozeki.VoIP
{
    /// <summary>
    /// Enumerates the different types of a call.
    /// </summary>
    public enum CallType
    {
        /// <summary>
        /// The numeric values stay fixed, so the kind of media exchanged in the call can be stored
        /// and compared as a number.
        /// </summary>
        Audio = 0,
        Video = 1,
        AudioVideo = 2
    }
}
