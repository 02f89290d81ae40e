using System.Collections.Generic;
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
        /// The date, as "yyyy.MM.dd".
        /// </summary>
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("Date", Label = "Date", TabPage = "General", GroupBox = "Day", Description = "The date as yyyy.MM.dd, e.g. 2030.12.24")]
        public string Date
        {
            get { return Day; }
            set { Day = value; }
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
