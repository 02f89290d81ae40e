// Stands in for the SDK's licensing side as the camera and media code ask it. It answers as an
// unlicensed trial copy and never activates: no key is made or accepted, G.729 stays off and the
// camera server takes one client.

namespace Ozeki.Common
{
    /// <summary>
    /// The states of the SDK's licence.
    /// </summary>
    public enum LicenseState
    {
        /// <summary>No licence: the trial.</summary>
        NoLicenseTrial,
        /// <summary>Licensed.</summary>
        Licensed,
    }

    /// <summary>
    /// What the licence allows.
    /// </summary>
    public class Legitimacy
    {
        /// <summary>The camera server clients allowed at once (-1: no limit).</summary>
        public int MaxIPCameraConnection { get; internal set; }

        /// <summary>True when the G.729 codec may be used.</summary>
        public bool G729Enabled { get; internal set; }
    }

    /// <summary>
    /// The SDK's licence: the trial, which never activates.
    /// </summary>
    public class LicenseManagement
    {
        /// <summary>The licence of the SDK.</summary>
        public static LicenseManagement Instance { get; } = new LicenseManagement();

        private LicenseManagement()
        {
        }

        /// <summary>Always the trial.</summary>
        public LicenseState LicenseState => LicenseState.NoLicenseTrial;

        /// <summary>What the trial allows: one camera server client, no G.729.</summary>
        public Legitimacy Legitimacy { get; } = new Legitimacy { MaxIPCameraConnection = 1, G729Enabled = false };
    }
}
