using System.Collections.Generic;
using Ozeki;
using Ozeki.Ext.SmartGrid;

namespace Ozeki
{
    public class OzCalendarDayTypeManager_TaskScheduler : OzItemManager<OzCalendarDayType>
    {
        /// <summary>
        /// On first use this seeds the two day types, Holiday and Workday. Their names must stay
        /// unique.
        /// </summary>
        public override List<OzCalendarDayType> CreateDefaultEntries()
        {
            List<OzCalendarDayType> list = new List<OzCalendarDayType>();

            OzCalendarDayType days = new OzCalendarDayType();
            days.Name = "Holiday";
            days.Color = OzColor.Red;
            list.Add(days);

            OzCalendarDayType f = new OzCalendarDayType();
            f.Name = "Workday";
            f.Color = OzColor.Orange;
            list.Add(f);

            return list;
        }

        private static readonly object _sync = new object();
        private static OzCalendarDayTypeManager_TaskScheduler _instance;

        public static OzCalendarDayTypeManager_TaskScheduler Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync) // prevent creating multiple instances at the same time
                    {
                        // need a variable, because once it is not null, the parrallel running part won't trying to create a new instance, but starts to execut with a null instance
                        if (_instance == null)
                            _instance = new OzCalendarDayTypeManager_TaskScheduler();
                    }
                }

                return _instance;
            }
        }

        private OzCalendarDayTypeManager_TaskScheduler()
            : base()
        {
            // Makes this manager the default for day types and ties its storage to the scheduler
            // app.
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzCalendarDayType), this);

            AddConstraint_UniqueName();

            MakePersistent(FenreRaScheduler.Instance);
        }        
    }
}
