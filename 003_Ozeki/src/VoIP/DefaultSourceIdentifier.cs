using Ozeki.Network;

namespace Ozeki.VoIP
{
	/// <summary>
	/// Default implementation of the source identification process.
	/// </summary>
    public class DefaultSourceIdentifier : ISourceIdentifier
    {
		/// <summary>
		/// Matches an incoming request to this instance: the remote endpoint must match, then
		/// either the Contact or a username and host match, unless an rinstance parameter rules it
		/// out.
		/// </summary>
		public bool Identify(SIPUAInstanceInfo instanceInfo, SIPRequestInfo info)
		{
			// remote endpoints differ
			if (!instanceInfo.Transport.RemoteEndPoint.Equals(info.TransportInfo.RemoteEndPoint))
			{
				return false;
			}
			
			// contact matches the request uri
			var compareContact = InternalSIPAddressEx.ContactCompare(instanceInfo.Contact, info.RequestURI);
			if (compareContact)
			{
				return true;
			}

			// rinstance parameter exists but it is not the same
			if (info.RequestURI.GetParam("rinstance") != null)
			{
				return false;
			}

			// username
			if (instanceInfo.Contact.UserName != info.RequestURI.UserName)
			{
				return false;
			}
			// host
			if (instanceInfo.Contact.Host != info.RequestURI.Host)
			{
				return false;
			}

			return true;

		}
    }



}
