using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A date of the calendar with the day types it carries (for example 2030.12.24 as Holiday).
    /// </summary>
    [DataContract(Name = "OzCalendarDay", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Special day")]
    [OzA_Icon("Sun_with_Glasses_top_menu.svg")]
    public class OzCalendarDay : OzManagedItem
    {
        private List<string> _dayType;

        /// <summary>
        /// The date as "yyyy.MM.dd", the form the scheduler compares with.
        /// </summary>
        [DataMember]
        [OzA_Order]
        [OzA_List("Day")]
        public string Day { get; set; }

        /// <summary>
        /// The IDs of the day types of this date.
        /// </summary>
        [DataMember]
        public List<string> DayType
        {
            get
            {
                // The serializer does not run constructors, so a loaded day may come without a list.
                if (_dayType == null)
                {
                    _dayType = new List<string>();
                }
                return _dayType;
            }
            set { _dayType = value; }
        }

        /// <summary>
        /// The manager that resolves the day-type IDs. It is not stored, so the day manager sets it
        /// on every added and loaded day.
        /// </summary>
        public OzItemManager<OzCalendarDayType> DayTypeManager { get; set; }

        public override string ToString()
        {
            return Day + " (" + string.Join(", ", DayType) + ")";
        }
    }
}
