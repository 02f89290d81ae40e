// Stands in for the SDK's licensing side as the PBX code asks it. It answers that the licence is not
// activated and never activates: no key is made or accepted, so the call filter of the PBX stays in force.

namespace Ozeki.Common
{
    /// <summary>
    /// The kinds of licence of the VoIP SDK.
    /// </summary>
    public enum LicenseType
    {
        /// <summary>No licence has been activated.</summary>
        NotActivated,
        /// <summary>An activated licence.</summary>
        Activated,
    }

    /// <summary>
    /// The VoIP SDK's licence: never activated.
    /// </summary>
    public class LicenseManager
    {
        /// <summary>The licence of the SDK.</summary>
        public static LicenseManager Instance { get; } = new LicenseManager();

        private LicenseManager()
        {
        }

        /// <summary>Always <see cref="LicenseType.NotActivated"/>.</summary>
        public LicenseType LicenseType => LicenseType.NotActivated;
    }
}
