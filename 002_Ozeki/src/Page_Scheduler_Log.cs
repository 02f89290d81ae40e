/*
 * Log page with a single viewer, at full width, showing the scheduler's own log source that
 * setupLogging creates.
 */
using Ozeki;

namespace Ozeki
{
    public class Page_Scheduler_Log : OzGPC_List
    {
        public Page_Scheduler_Log()
            : base()
        {
            CSS.Box.Width = "100%";

            CSSUpdate();

            OzGPC_Logviewer logview = new OzGPC_Logviewer(FenreRaScheduler.Instance.SchedulerLogSource, 500) ;

            Add(logview, "auto", "100%");
        }
    }
}
