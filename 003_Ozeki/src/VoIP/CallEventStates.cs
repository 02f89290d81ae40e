/*
 * Internal set of call event states, from initial through in-call, transfer, third-party hold and
 * PBX re-invite.
 */
namespace Ozeki.VoIP
{
    internal enum CallEventStates
    {
        Initial,
        Setup,
        InCall,
        Transferor,
        Transferee,
        TransfereeSetup,
        TransferTargetSetup,
        ThirdPartyHold,
        ThirdPartyUnhold,
        PBXReInvite
    }
}
