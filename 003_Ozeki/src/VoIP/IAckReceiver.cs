using System.Net.Sockets;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Acknowledge sender entity.    
    /// </summary>
    /// <remarks>
    /// Used internally by the <see cref="IAckManager"/> implementations.
    /// </remarks>
    public interface IAckReceiver
    {
        /// <summary> Informs the <see cref="IAckManager"/> about the received acknowledgment. </summary>
        /// <remarks> Used internally by the <see cref="IAckManager"/> implementations. </remarks>
        void OnAckReceived(AckArgs args);
    }
}
