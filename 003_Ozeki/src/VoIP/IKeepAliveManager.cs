/*
 * Sets the keep-alive mode and interval, each with a bool result, and closes.
 */
namespace Ozeki.VoIP
{	
	public interface IKeepAliveManager
	{
		bool SetKeepAliveMode(KeepAliveMode mode);		
		bool SetKeepAliveInterval(int value);		
		void Close();
	}
}
