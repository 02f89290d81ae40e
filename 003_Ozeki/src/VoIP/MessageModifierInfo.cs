using Ozeki.Network;

namespace Ozeki.VoIP
{
	/// <summary>
	/// Stores message/message part and transport information of the message
	/// </summary>
	public class MessageModifierInfo
	{
        /// <summary>
        /// Message/message part
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Local IP endpoint of the transport
        /// </summary>
        public Endpoint LocalEndpoint { get; private set; }

        /// <summary>
        /// Remote IP endpoint of the transport
        /// </summary>
        public Endpoint RemoteEndpoint { get; private set; }
		
		/// <summary>
		/// MessageModifierInfo constructor
		/// </summary>
		/// <param name="content"></param>
		/// <param name="transportInfo"></param>
		public MessageModifierInfo(string content, TransportInfo transportInfo)
		{
			this.Message = content;
            // Both endpoints are worked out from transportInfo when the object is built, so later
            // changes to transportInfo are not seen here.
            this.LocalEndpoint = EndpointEx.LocalToEndpoint(transportInfo);
            this.RemoteEndpoint = EndpointEx.RemoteToEndpoint(transportInfo);
		}
	}
}
