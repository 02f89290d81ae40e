/*
 * Holds the single repeated-task manager, created lazily under a lock. On construction it
 * registers itself as the default manager for OzRepeatedTask, adds a unique-name constraint and
 * makes its items persistent through the scheduler object.
 */
namespace Ozeki;

public class OzRepeatedTaskManager : OzItemManager<OzRepeatedTask>
{
    private static OzRepeatedTaskManager _instance;
    private static readonly object _sync = new object();

    public static OzRepeatedTaskManager Instance
    {
        get
        {
            if (_instance == null)
            {
                lock (_sync)
                {
                    if (_instance == null)
                    {
                        _instance = new OzRepeatedTaskManager();
                    }
                }
            }
            return _instance;
        }
    }

    private OzRepeatedTaskManager()
    {
        OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzRepeatedTask), this, true);
        AddConstraint_UniqueName();
        MakePersistent(FenreRaScheduler.Instance);
    }
}
