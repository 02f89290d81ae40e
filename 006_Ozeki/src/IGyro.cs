using System;

namespace Ozeki
{
    /// <summary>
    /// Range of gyroscope measurment
    /// </summary>
    public enum GyroRange
    {
        /// <summary>
        /// +/- 250 degree/sec
        /// </summary>
        [OzA_NiceTypeName("250")]
        TwoHundredFifty = 250,
        /// <summary>
        /// +/- 500 degree/sec
        /// </summary>
        [OzA_NiceTypeName("500")]
        FiveHundred = 500,
        /// <summary>
        /// +/- 1000 degree/sec
        /// </summary>
        [OzA_NiceTypeName("1000")]
        OneThousand = 1000,
        /// <summary>
        /// +/- 2000 degree/sec
        /// </summary>
        [OzA_NiceTypeName("2000")]
        TwoThousand = 2000,
    }
    /// <summary>
    /// Source of the IMU clock
    /// </summary>
    public enum GyroClockSource : byte
    {
        /// <summary>
        /// 0
        /// </summary>
        [OzA_NiceTypeName("0")]
        Zero = 0,
        /// <summary>
        /// 1
        /// </summary>
        [OzA_NiceTypeName("1")]
        One = 1,
        /// <summary>
        /// 2
        /// </summary>
        [OzA_NiceTypeName("2")]
        Two = 2,
        /// <summary>
        /// 3
        /// </summary>
        [OzA_NiceTypeName("3")]
        Three = 3,
        /// <summary>
        /// 4
        /// </summary>
        [OzA_NiceTypeName("4")]
        Four = 4,
        /// <summary>
        /// 5
        /// </summary>
        [OzA_NiceTypeName("5")]
        Five = 5,
        /// <summary>
        /// 6
        /// </summary>
        [OzA_NiceTypeName("6")]
        Six = 6,
        /// <summary>
        /// 7
        /// </summary>
        [OzA_NiceTypeName("7")]
        Seven = 7,
    }
}
