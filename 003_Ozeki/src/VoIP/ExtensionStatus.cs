namespace Ozeki.VoIP
{
    /// <summary> Describes the phone status of the extension. </summary>
    public enum ExtensionStatus
    {
        /// <summary> The extension is available to receive calls. </summary>
        Available,
        /// <summary> The extension is busy. That means, the refused to receive calls. </summary>
        Busy,
        /// <summary> The searched extension was not found. </summary>
        NotFound
    }
}
