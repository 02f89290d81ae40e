// Stands in for the host program's licensing side. It answers as an unlicensed copy and never
// activates: no key is made or accepted, so no licence-gated action passes it.

namespace Ozeki
{
    /// <summary>
    /// The host's licensing feature: the licence state and the licence notices.
    /// </summary>
    public partial class OzFeatureLicensing
    {
        /// <summary>The licensing feature of the host.</summary>
        public static OzFeatureLicensing Instance { get; } = new OzFeatureLicensing();

        /// <summary>Raised with the text of a licence notice.</summary>
        public event EventHandler<OzEventArgs<string>> OnLicenseMessageNotification;

        /// <summary>False: the stand-in is an unlicensed copy and never activates.</summary>
        public bool IsLicensed => false;

        /// <summary>Sends a licence notice to the listeners.</summary>
        public void Notify(string text)
        {
            OnLicenseMessageNotification?.Invoke(this, new OzEventArgs<string>(text));
        }
    }

    /// <summary>
    /// The licence limit on SMS service provider connections.
    /// </summary>
    public partial class OzConstraint_SMSConnectionCount
    {
        /// <summary>The SMS connection limit of the host.</summary>
        public static OzConstraint_SMSConnectionCount Instance { get; } = new OzConstraint_SMSConnectionCount();

        /// <summary>
        /// True when the licence allows one more SMS connection; an unlicensed copy allows none.
        /// </summary>
        public bool CanInstallSMSClient()
        {
            return OzFeatureLicensing.Instance.IsLicensed;
        }
    }
}
