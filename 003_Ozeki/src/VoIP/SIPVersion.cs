namespace Ozeki.VoIP
{
    /// <summary>
    /// Represents version information for a SIP message.
    /// Example of version format - SIP/2.0
    /// </summary>
    internal class SIPVersion : ISIPMessagePart
    {
        /// <summary>
        /// Version information field of a message. Example of version field: "2" in case of a message with sip version of 2.0.
        /// </summary>
        public int Version { get; private set; }
        /// <summary>
        /// Version information field of a message. Example of version field: "0" in case of a message with sip version of 2.0.
        /// </summary>
        public int SubVersion { get; private set; }
        
        /// <summary>
        /// SIPVersion contructor.
        /// </summary>
        /// <param name="v"></param>
        /// <param name="sv"></param>
        public SIPVersion(int v, int sv)
        {
            this.Version = v;
            this.SubVersion = sv;
        }
        /// <summary>
        /// Returns version header formatted as version header for SIP messages. 
        /// </summary>
        /// <returns>SIP formatted version string.</returns>
        public string SIPStringPart()
        {
            // Example: Version 2 and SubVersion 0 give "SIP/2.0".
            return "SIP/" + this.Version.ToString() + "." + this.SubVersion.ToString();
        }
        /// <summary>Returns singleton instance of SIPVersion object.</summary>
		public static SIPVersion Singleton()
		{
			return Single;
        }                
        private static readonly SIPVersion Single = new SIPVersion(2, 0);
    }
}
