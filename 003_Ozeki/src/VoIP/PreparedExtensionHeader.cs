namespace Ozeki.VoIP
{
    /// <summary>
    /// A class that represents an extension header that is prepared for sending.
    /// Prepared SIP extension headers entities are used in SIP message manipulation. 
    /// They are used when extension headers need to be added to SIP messages. Instances of this class are supposed to be added 
    /// to the result collection of SIPMessageManipulator.PrepareAdditionalHeaders() method.
    /// </summary>
	public sealed class PreparedExtensionHeader
	{
        /// <summary>
        /// The name and value are wrapped in an ExtensionHeader when the object is built, and
        /// callers cannot replace them later.
        /// </summary>
        internal ExtensionHeader ExtensionHeader { get; private set; }

        /// <summary>
        /// Constructor for creating a new instance of PreparedExtensionHeader.
        /// </summary>
        /// <param name="name">The name of the extension header.</param>
        /// <param name="value">The value of the extension header.</param>
		public PreparedExtensionHeader(string name, string value)
		{
            ExtensionHeader = new ExtensionHeader(name, value);
		}
	}
}
