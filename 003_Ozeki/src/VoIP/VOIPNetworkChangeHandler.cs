/*
 * Reacts when a local network address disappears. Call, dialog and user-agent containers are
 * resolved once from the dependency container. For each removed address, every active call bound
 * to it has its dialog terminated with a connection error and reports the error on the call. Each
 * client that is an ISIPUAC then has its transport told about the removed address.
 */
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
	public class VoIPNetworkChangeHandler
	{
		private NetworkChangeHandler _networkChangeHandler;
		private SIPCallContainer _callContainer;
		private UAInstanceContainer _uaInstanceContainer;
		private IDialogContainer _dialogContainer;

		public VoIPNetworkChangeHandler(DependencyContainer container)
		{
			_networkChangeHandler = container.Resolve<NetworkChangeHandler>();
			_callContainer = container.Resolve<SIPCallContainer>();
			_uaInstanceContainer = container.Resolve<UAInstanceContainer>();
			_dialogContainer = container.Resolve<IDialogContainer>();
			_networkChangeHandler.NetworkAddressChanged += NetworkChangeHandler_NetworkAddressChanged;
		}

		private void NetworkChangeHandler_NetworkAddressChanged(object sender, NetworkAddressChangedEventArgs e)
		{
			foreach (var address in e.RemovedAddresses)
			{
				foreach (var call in _callContainer.ActiveCalls.Values)
				{
					// Addresses are compared as strings, so the removed address must use the same
					// text form that IPAddress.ToString produces.
					if (call.BasicInfo.TransportInfo.LocalEndPoint.Address.ToString() != address)
					{
						continue;
					}
					var dialog = _dialogContainer.TryGetDialog(call.DialogID);
					if (dialog != null)
					{
						dialog.Terminate(DialogTerminationReason.ConnectionError);
					}
					call.OnErrorOccurred(CallError.ConnectionError, "Connection lost");
				}
				foreach (var uaInstance in _uaInstanceContainer.Clients)
				{
					if (uaInstance is ISIPUAC uac)
					{
						uac.Transport.OnNetworkAddressRemoved(address);
					}
				}
			}
		}
	}
}
