using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A kind of special day (such as Holiday or Workday), shown in the calendar in its colour.
    /// Tasks refer to it by ID to include or exclude the days of this kind.
    /// </summary>
    [DataContract(Name = "OzCalendarDayType", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Day type")]
    [OzA_Icon("SchedulerCalendar.svg")]
    public class OzCalendarDayType : OzManagedItemWithName
    {
        /// <summary>
        /// The name of the day type.
        /// </summary>
        [DataMember]
        [OzA_List("Name")]
        [OzA_ComboOption]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("Name", Label = "Name", TabPage = "General", GroupBox = "Day type")]
        public override string Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }

        /// <summary>
        /// The colour the calendar marks these days with.
        /// </summary>
        [DataMember]
        [OzA_List("Color")]
        [OzA_Form("Color", Label = "Color", Type = typeof(OzGPC_ColorPicker), InitParameters = new object[] { "Color" }, TabPage = "General", GroupBox = "Day type")]
        public OzColor Color { get; set; }
    }
}
