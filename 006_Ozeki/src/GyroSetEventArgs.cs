/*
 * Carries the acceleration range, gyroscope range and clock source chosen for the sensor, as
 * read-only properties that only the constructor sets.
 */
using System;
using Ozeki;
namespace Ozeki
{
    public class GyroSetEventArgs : EventArgs
    {
        public GyroAccelRange AccelRange { get; private set; }
        public GyroRange GyroRange { get; private set; }
        public GyroClockSource ClockSource { get; private set; }

        public GyroSetEventArgs(GyroAccelRange accRange, GyroRange gyroRange, GyroClockSource clockSource)
        {
            AccelRange = accRange;
            GyroRange = gyroRange;
            ClockSource = clockSource;
        }
    }
}
