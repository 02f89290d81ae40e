using Ozeki.Core;
using Ozeki;

namespace Ozeki
{
    /// <summary>
    /// Host page for defining scheduling related specific settings
    /// </summary>
    public class Page_Scheduler_Calendar : Page_Calendar
    {
        /// <summary>
        /// Calendar page bound to the scheduler's own day types and days.
        /// </summary>
        public Page_Scheduler_Calendar()
            : base(OzCalendarDayTypeManager_TaskScheduler.Instance, OzCalendarDayManager_TaskScheduler.Instance, 0)
        {
        }
    }
}
