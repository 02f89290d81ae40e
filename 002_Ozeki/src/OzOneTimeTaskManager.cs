using Ozeki;

namespace Ozeki
{
    public class OzOneTimeTaskManager : OzItemManager<OzOneTimeTask>
    {
        private static readonly object _sync = new object();
        private static OzOneTimeTaskManager _instance;

        public static OzOneTimeTaskManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync) // prevent creating multiple instances at the same time
                    {
                        // need a variable, because once it is not null, the parrallel running part won't trying to create a new instance, but starts to execut with a null instance
                        if (_instance == null)
                            _instance = new OzOneTimeTaskManager();
                    }
                }

                return _instance;
            }
        }

        private OzOneTimeTaskManager()
            : base()
        {
            // Makes this manager the default for one-time tasks and adds unique task names, which
            // "unschedule" relies on to find a task.
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzOneTimeTask), this);

            AddConstraint_UniqueName();

            MakePersistent(FenreRaScheduler.Instance);
        }
    }
}
