/*
 * Toolbar for the scheduler app with Home, Calendar, Days and Log buttons in three groups split by
 * separators. Calendar and Days reuse the page names that the scheduler's menu uses, so toolbar
 * and menu point to the same pages.
 */
namespace Ozeki
{
    public class OzGPC_Toolbar_TaskScheduler : OzGPC_Toolbar
    {
        public OzGPC_Toolbar_TaskScheduler(FenreRa app, OzGPC rightContent = null)
            : base(rightContent, "Default_image.png", true)
        {
            // The prefix is the slash-led app name, e.g. /Scheduler for the scheduler app, whose
            // AppName is Scheduler.
            string prefix = "/" + app.AppName;

            AddIcon("Home", new OzGPC_ToolbarButton("Home.svg", "Home"), false, false, prefix);

            AddSeparator();
            AddIcon(FenreRaScheduler.PageName_Calendar, new OzGPC_ToolbarButton("SchedulerCalendar.svg", FenreRaScheduler.PageName_Calendar), false, false, prefix);
            AddIcon(FenreRaScheduler.PageName_Day, new OzGPC_ToolbarButton("Sun_with_Glasses_top_menu.svg", FenreRaScheduler.PageName_Day), false, false, prefix);

            AddSeparator();
            AddIcon("Log", new OzGPC_ToolbarButton("Log_top_menu.svg", "Log"), false, false, prefix);
        }
    }
}
