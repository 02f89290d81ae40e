/*
 * Holds the ONVIF versions a device reports and whether it supports firmware upgrade and system
 * backup; values are set only through the two internal constructors.
 */
namespace Ozeki.Camera
{
    internal class DeviceCapabilities
    {
        public string[] SupportedOnvifVersions { get; private set; }

        public bool IsFirmwareUpgradeSupported { get; private set; }

        public bool IsSystemBackupSupported { get; private set; }

        internal DeviceCapabilities()
        {
            // The default gives an empty array, not null, and reports both features as
            // unsupported.
            this.SupportedOnvifVersions = new string[] { };
            this.IsFirmwareUpgradeSupported = false;
            this.IsSystemBackupSupported = false;
        }

        internal DeviceCapabilities(string[] supportedVersions, bool isFirmwareUpgradeSupported, bool isSystemBackupSupported)
        {
            // The array reference is stored as given, so a null or later caller changes pass
            // straight through.
            this.SupportedOnvifVersions = supportedVersions;
            this.IsFirmwareUpgradeSupported = isFirmwareUpgradeSupported;
            this.IsSystemBackupSupported = isSystemBackupSupported;
        }
    }
}
