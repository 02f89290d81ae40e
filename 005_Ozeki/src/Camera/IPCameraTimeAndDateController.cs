using System;
using System.Runtime.Serialization;

namespace Ozeki.Camera
{
    /// <summary>
    /// Defines the dates and time settings of the IPCamera class's DateTimeSettings property.
    /// </summary>
    [DataContract(Name = "CameraDateTimeSetter", Namespace = "Ozeki.Camera")]
    public class CameraDateTimeSetter
    {
        /// <summary>
        /// Not a data member, so this flag is lost on serialization round trips and reads false
        /// after deserialization.
        /// </summary>
        internal bool DayLigthtSavingMode { get; set; }

        /// <summary>
        /// Represents the time of the device in normalized UTC format.
        /// </summary>
        [DataMember]
        public IPCameraTime UTCTime { get; set; }

        /// <summary>
        /// Represents the date of the device in normalized UTC format.
        /// </summary>
        [DataMember]
        public IPCameraDate UTCDate { get; set; }

        /// <summary>
        /// Time zone of the device.
        /// </summary>
        [DataMember]
        public TimeZoneInfo TimeZoneInfo { get; set; }

        /// <summary>
        /// Constructor of the class.
        /// </summary>
        public CameraDateTimeSetter() { }

        /// <summary>
        /// Constructor of the class
        /// </summary>
        /// <param name="dayLightSavingMode">Indicates if daylight saving mode is on (true) or off (false).</param>
        public CameraDateTimeSetter(bool dayLightSavingMode)
        {
            // Only this constructor creates the time and date objects; the parameterless one, and
            // deserialization, can leave UTCTime and UTCDate null.
            DayLigthtSavingMode = dayLightSavingMode;

            // New time and date objects hold zero in every field, which gives the date 0-0-0
            // rather than a real calendar day.
            UTCTime = new IPCameraTime();
            UTCDate = new IPCameraDate();
        }
    }

    /// <summary>
    /// The class contains the date related data of the camera.
    /// It is responsible for handling the year, month and day fields.
    /// </summary>
    [DataContract(Name = "IPCameraDate", Namespace = "Ozeki.Camera")]
    public class IPCameraDate
    {
        /// <summary>
        /// Field of the current year.
        /// </summary>
        [DataMember]
        public int Year { get; private set; }

        /// <summary>
        /// Field of the current month.
        /// </summary>
        [DataMember]
        public int Month { get; private set; }

        /// <summary>
        /// Field of the current day.
        /// </summary>
        [DataMember]
        public int Day { get; private set; }

        /// <summary>
        /// Constructor of the class.
        /// </summary>
        public IPCameraDate()
        {
        }

        /// <summary>
        /// Constructor of the class.
        /// </summary>
        /// <param name="year">Year</param>
        /// <param name="month">Month</param>
        /// <param name="day">Day</param>
        public IPCameraDate(int year, int month, int day)
        {
            // No range check is done, so month 13 or day 0 is stored as given; callers must
            // validate before building a date from these values.
            this.Year = year;
            this.Month = month;
            this.Day = day;
        }
    }

    /// <summary>
    /// This class is responsible for handling the time related fields: hour, minute, second 
    /// of the camera.
    /// </summary>
    [DataContract(Name = "IPCameraTime", Namespace = "Ozeki.Camera")]
    public class IPCameraTime
    {
        /// <summary>
        /// Field of the current hour.
        /// </summary>
        [DataMember]
        public int Hour { get; private set; }

        /// <summary>
        /// Field of the current minute.
        /// </summary>
        [DataMember]
        public int Minute { get; private set; }

        /// <summary>
        /// Field of the current second.
        /// </summary>
        [DataMember]
        public int Second { get; private set; }

        /// <summary>
        /// Constructor of the class.
        /// </summary>
        public IPCameraTime()
        {
        }

        /// <summary>
        /// Constructor of the class.
        /// </summary>
        /// <param name="hour">Hour</param>
        /// <param name="minute">Minute</param>
        /// <param name="second">Second</param>
        public IPCameraTime(int hour, int minute, int second)
        {
            // Hour, minute and second are stored unchecked, so 25:61:61 is accepted here.
            this.Hour = hour;
            this.Minute = minute;
            this.Second = second;
        }
    }
}
