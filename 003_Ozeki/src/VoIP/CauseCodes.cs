/*
 * Every member has an explicit number, and the numbers are not consecutive: they jump from 3 to 17
 * and leave other gaps. Because of this, each member must keep its explicit value. Casting an
 * unlisted integer still gives a CauseCodes value, but one that matches no named member.
 */
namespace Ozeki.VoIP
{
    /// <summary>
    /// ISDN Disconnect/Release cause values.
    /// </summary>
    public enum CauseCodes
    {
        /// <summary>
        /// Zero is default(CauseCodes), so an unset field reads as Unknown.
        /// </summary>
        Unknown = 0,
        Unallocated = 1,
        NoRouteToNetwork = 2,
        NoRouteToDestination = 3,
        UserBusy = 17,
        NoUserResponding = 18,
        NoAnswerFromTheUser = 19,
        SubscriberAbsent = 20,
        CallRejected = 21,
        NumberChanged = 22,
        RedirectionToNewDestination = 23,
        NonSelectedUserClearing = 26,
        DestinationOutOfOrder = 27,
        AddressIncomplete = 28,
        FacilityRejected = 29,
        NormalUnspecified = 31,
        NoCircuitAvailable = 34,
        NetworkOutOfOrder = 38,
        TemporaryFailure = 41,
        SwitchingEquipmentCongestion = 42,
        ResourceUnavailable = 47,
        IncomingCallsBarredWithinCUG = 55,
        BearerCapabilityNotAuthorized = 57,
        BearerCapabilityNotAvailable = 58,
        BearerCapabilityNotImplemented = 65,
        OnlyRestrictedDigitalAvailable = 70,
        ServiceNotImplemented = 79,
        UserNotMemberOfCUG = 87,
        IncompatibleDestination = 88,
        RecoveryOfTimerExpiry = 102,
        ProtocolError = 111,
        /// <summary>
        /// 127 is the largest value, so every member fits in a byte.
        /// </summary>
        InterWorkingUnspecified = 127
    }
}
