namespace Ozeki.VoIP
{
	/// <summary>
	/// Default sdp manipulator. Does not perform any kind of manipulation
	/// </summary>
	public class NullSDPMessageManipulator : ISDPMessageManipulator
	{
        /// <summary>
        /// ModifyIncomingMessage
        /// </summary>
        /// <param name="incomingMessageInfo"></param>
        /// <returns></returns>
		public string ModifyIncomingMessage(MessageModifierInfo incomingMessageInfo)
		{
			return null;
        }

		/// <summary>
		/// ModifyOutgoingMessage
		/// </summary>
		/// <param name="outGoingMessageInfo"></param>
		/// <returns></returns>
		public string ModifyOutgoingMessage(MessageModifierInfo outGoingMessageInfo)
		{
			return null;
		}
	}
}
