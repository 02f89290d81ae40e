using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The calendar day that the type selector offers when a new day is created; its form edits
    /// the date and the day types.
    /// </summary>
    [DataContract(Name = "OzCalendarDayEditable", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Special day")]
    [OzA_FormHeader(DescriptionLabel = "Select the date and the day types it carries.")]
    public class OzCalendarDayEditable : OzCalendarDay
    {
        /// <summary>
        /// A new day defaults to today, as its date picker shows.
        /// </summary>
        public OzCalendarDayEditable()
        {
            Date = DateTime.Today;
        }

        /// <summary>
        /// The date, picked as a date; the day stores it as "yyyy.MM.dd", the form the scheduler
        /// compares with.
        /// </summary>
        [OzA_Form("Date", Label = "Date", Type = typeof(OzGPC_DateTimePicker), TabPage = "General", GroupBox = "Day", Description = "The date of the day")]
        public DateTime Date
        {
            get { return DateTime.TryParseExact(Day, "yyyy.MM.dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date) ? date : default(DateTime); }
            set { Day = value.ToString("yyyy.MM.dd", CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// The day type the date carries, chosen from the scheduler's day types.
        /// </summary>
        [OzA_Form("Day type", Label = "Day type", Type = typeof(OzGPC_ComboBoxDay), TabPage = "General", GroupBox = "Day")]
        public OzCalendarDayType Type
        {
            get { return DayType.Count == 0 ? null : OzCalendarDayTypeManager_TaskScheduler.Instance[DayType[0]]; }
            set { DayType = value == null ? new List<string>() : new List<string> { value.ID }; }
        }
    }
}
