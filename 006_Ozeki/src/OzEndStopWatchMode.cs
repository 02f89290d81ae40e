using Ozeki;

namespace Ozeki
{
    /// <summary>
    /// There can be 3 end stop watch modes.
    /// 1. Not monitored.
    /// 2. If the endstop is triggered, both Ozeki and the controller notices. Ozeki reports that the endstop is triggered, and the controller stops the motor.
    /// 3. If the endstop is triggered, only Ozeki notices, and reports on it. The controller doesn't stop the motor automatically, it's Ozeki's responsibility.
    /// </summary>
    public enum OzEndStopWatchMode
    {
        /// <summary>
        /// Does not monitor.
        /// </summary>
        [OzA_NiceTypeName("Not monitored")]
        NotMonitored = 0,
        /// <summary>
        /// Monitors and can stop the actuators.
        /// </summary>
        [OzA_NiceTypeName("Report and stop")]
        ReportAndStop = 1,
        /// <summary>
        /// Monitors, but only reports.
        /// </summary>
        [OzA_NiceTypeName("Report only")]
        ReportOnly = 2,
    }
}
