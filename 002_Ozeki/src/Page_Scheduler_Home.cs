/*
 * Scheduler home page: a tab control with one tab for repeated tasks and one for one-time tasks.
 * Each tab shows its manager's admin grid with export and import switched on, each kind using its
 * own file extension, .ozscrts for repeated and .ozscots for one-time tasks.
 */
using Ozeki;

namespace Ozeki
{
    /// <summary>
    /// Page listing the repeated and the one time tasks
    /// </summary>
    public class Page_Scheduler_Home : OzGPC_TabControl
    {
        public Page_Scheduler_Home()
            : base(TabPosition.RELATIVE, TabControlStyle.DEFAULT, OzContentStoreMode.SERVER)
        {
            CSS.Box.Width = "100%";

            CSSUpdate();

            AddTab(createTabPage_RepatedTasks());
            AddTab(createTabPage_OneTimeTasks());

            // Static setting, so building this page points the shared GPC log source at the
            // scheduler app's log source.
            OzGPC.LogSourceGPC = FenreRaScheduler.Instance.LogSource;
        }

        private OzGPC_TabItem createTabPage_RepatedTasks()
        {
            OzGPC_GWF<OzRepeatedTask> g = OzRepeatedTaskManager.Instance.Admin() as OzGPC_GWF<OzRepeatedTask>;

            OzGPC_GridExportImport<OzRepeatedTask> exp = new OzGPC_GridExportImport<OzRepeatedTask>(g.Grid, OzExportImportMode.EXPORT_IMPORT, ".ozscrts", default(OzExportImportTypes));

            g.Grid.Model.ExportImport = exp;
            
            return new OzGPC_TabItem("Repeated task", g);
        }

        private OzGPC_TabItem createTabPage_OneTimeTasks()
        {
            OzGPC_GWF<OzOneTimeTask> g = OzOneTimeTaskManager.Instance.Admin() as OzGPC_GWF<OzOneTimeTask>;
            
            OzGPC_GridExportImport<OzOneTimeTask> exp = new OzGPC_GridExportImport<OzOneTimeTask>(g.Grid, OzExportImportMode.EXPORT_IMPORT, ".ozscots", default(OzExportImportTypes));

            g.Grid.Model.ExportImport = exp;
            
            return new OzGPC_TabItem("One time task", g);

        }
    }
}
