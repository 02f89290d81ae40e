/*
 * Maps an incoming base call to the IExtension chosen for it.
 */
namespace Ozeki.VoIP
{	
	public interface ICallFilter
	{
		IExtension FilterCall(IBaseCall call);
	}
}
