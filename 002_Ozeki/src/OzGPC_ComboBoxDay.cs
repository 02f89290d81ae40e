/*
 * Lists the scheduler's calendar day types, Holiday and Workday by default, as combo box choices.
 */
using Ozeki;
using Ozeki.Ext.SmartGrid;

namespace Ozeki
{
    public class OzGPC_ComboBoxDay : OzGPC_ComboBox4ItemManager<OzCalendarDayType>
    {
        public OzGPC_ComboBoxDay()
            : base(OzCalendarDayTypeManager_TaskScheduler.Instance, "Day", "- Not defined -", null)
        {
        }
    }
}
