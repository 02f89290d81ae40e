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
    }
}
