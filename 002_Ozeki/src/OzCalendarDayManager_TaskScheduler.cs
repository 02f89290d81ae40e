using System.Collections.Generic;
using Ozeki;
using Ozeki.Ext.SmartGrid;

namespace Ozeki
{
    public class OzCalendarDayManager_TaskScheduler : OzItemManager<OzCalendarDay>
    {
        private static readonly object _sync = new object();
        private static OzCalendarDayManager_TaskScheduler _instance;

        public static OzCalendarDayManager_TaskScheduler Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync) // prevent creating multiple instances at the same time
                    {
                        // need a variable, because once it is not null, the parrallel running part won't trying to create a new instance, but starts to execut with a null instance
                        if (_instance == null)
                            _instance = new OzCalendarDayManager_TaskScheduler();
                    }
                }

                return _instance;
            }
        }

        private OzCalendarDayManager_TaskScheduler()
            : base()
        {
            // Makes this manager the default for calendar days, so generic calendar code works
            // with scheduler days.
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzCalendarDay), this);

            AddConstraint_UniqueDate();

            // Persistence belongs to the scheduler app, so accessing this manager also creates the
            // app singleton.
            MakePersistent(FenreRaScheduler.Instance);
        }

        /// <summary>
        /// Adds constraint preventing the registering two days with the same date
        /// </summary> 
        public void AddConstraint_UniqueDate()
        {
            OzConstraint_RejectDuplicates<OzCalendarDay> c = new OzConstraint_RejectDuplicates<OzCalendarDay>((OzCalendarDay x) => x.Day);

            base.AddConstraint(c);
        }

        /// <summary>
        /// Loaded days get no day-type manager from storage, so it is attached again here before
        /// the base handles them.
        /// </summary>
        public override void CallOnItemsLoaded(IEnumerable<OzCalendarDay> items)
        {
            foreach (OzCalendarDay umod in items)
            {
                umod.DayTypeManager = OzCalendarDayTypeManager_TaskScheduler.Instance;
            }

            base.CallOnItemsLoaded(items);
        }

        protected override void CallOnItemAdded(OzCalendarDay item)
        {
            // Days added later are linked to the scheduler's day types too.
            item.DayTypeManager = OzCalendarDayTypeManager_TaskScheduler.Instance;

            base.CallOnItemAdded(item);
        }
    }
   
}
