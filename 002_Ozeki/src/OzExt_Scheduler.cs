/*
 * Registers the calendar feature with the feature manager, then sets the scheduler app's desktop
 * flag and start-menu subfolder before passing it to InstallIfNotInstalled.
 */
namespace Ozeki;

public class OzExt_Scheduler : OzLoader
{
    public override void CreateTypes(object context)
    {
    }

    public override void CreateFeatures(object context)
    {
        OzFeatureManager.Instance.Add(OzFeatureCalendar.Instance);
    }

    public override void CreateApps(object context)
    {
        FenreRaScheduler.Instance.CanInstallOnDesktop = false;
        FenreRaScheduler.Instance.StartmenuSubfolder = "Administrative Tools";
        FenreRaMan_Installed.Instance.InstallIfNotInstalled(FenreRaScheduler.Instance);
    }
}
