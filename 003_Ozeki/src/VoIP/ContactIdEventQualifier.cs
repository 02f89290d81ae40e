namespace Ozeki.VoIP
{
    /// <summary> Used in <see cref="DtmfContactIdGenerator"/>. Describes the type of the message. This value is handled as hexadecimal number later in the message. </summary>
    public enum ContactIdEventQualifier
    {
        /// <summary> 1 - NF (new Event): When an event message is sent to the monitoring station for the first time, this qualifier is used. (If the event is restored, this qualifier is not used.)</summary>
        [OzA_NiceTypeName("New event")]
        NewEvent = 1,
        /// <summary> 3 - NR (new Restore): When a restore code is sent to the monitoring station for the first time, this qualifier is used. </summary>
        [OzA_NiceTypeName("New restore")]
        NewRestore = 3,
        /// <summary> 6 - SR (status Report) the alarm or event is reported for the first time, or when an alarm or event is being reported for the second or subsequent time in the body of a special message. </summary>
        [OzA_NiceTypeName("Status report")]
        StatusReport = 6
    }
}
