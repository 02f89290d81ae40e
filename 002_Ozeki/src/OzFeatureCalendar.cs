/*
 * Provides one shared calendar feature object with no dependencies. When asked to register types,
 * it gives OzCalendarDay a special-day type selector and registers OzCalendarDayEditable as a type
 * that selector offers.
 */
namespace Ozeki;

[OzA_NiceTypeName("Calendar")]
public class OzFeatureCalendar : OzFeature
{
    private static OzFeatureCalendar _instance;
    private static readonly object _sync = new object();

    protected override void DoRegisterTypes()
    {
        OzEntityDescription.Create(typeof(OzCalendarDay)).TypeSelector = typeof(OzTypeSelector_SpecialDay);
        OzTypeSelector_Reg<OzCalendarDay>.RegisterType(typeof(OzCalendarDayEditable));
    }

    public static OzFeatureCalendar Instance
    {
        get
        {
            // Double-checked locking: the unlocked read serves later calls, and the second check
            // under the lock stops two concurrent first calls from each creating an object.
            if (_instance != null)
            {
                return _instance;
            }
            lock (_sync)
            {
                if (_instance != null)
                {
                    return _instance;
                }
                _instance = new OzFeatureCalendar();
                return _instance;
            }
        }
    }

    /// <summary>
    /// Protected, so outside code must go through Instance.
    /// </summary>
    protected OzFeatureCalendar()
    {
    }

    protected override OzFeature[] DoGetDependencies()
    {
        return new OzFeature[0];
    }
}
