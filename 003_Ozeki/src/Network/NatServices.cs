using Ozeki.Common;

namespace Ozeki.Network
{
    /// <summary>
    /// The NAT side a stack's transport factories share (see <see cref="NatTransportContainer"/>).
    /// </summary>
    public interface INatTransportFactory
    {
    }

    /// <summary>
    /// Creates the senders of NAT requests for a stack; registered with the NAT manager, nothing
    /// asks it for a sender yet (the manager sends its STUN request itself).
    /// </summary>
    public class NatRequestSenderFactory
    {
        /// <summary>
        /// Creates the factory of the stack whose dependencies the container holds.
        /// </summary>
        public NatRequestSenderFactory(DependencyContainer container)
        {
        }
    }

    /// <summary>
    /// Creates the NAT traversal methods of a stack; registered with the NAT manager, nothing asks
    /// it for a method yet (the manager follows the configured method itself).
    /// </summary>
    public class TraversalMethodFactory
    {
        /// <summary>
        /// Creates the factory of the stack whose dependencies the container holds.
        /// </summary>
        public TraversalMethodFactory(DependencyContainer container)
        {
        }
    }
}
