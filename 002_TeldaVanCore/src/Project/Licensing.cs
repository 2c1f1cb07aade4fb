using TeldaVan.Core.Utility;

namespace TeldaVan.Core.Project
{
    public class LicenseInfo
    {
        public string ProductTitle => "TeldaVan - unlicensed (trial)";
    }

    public class LicenseWindowModel
    {
        public string LicenseKey { get; set; }
        public bool TrialEnabled { get; set; }
    }

    /// <summary>
    /// This build has no licence key material, so no entered key is accepted and every licensed
    /// feature stays off; an empty key only continues in trial mode.
    /// </summary>
    public static class Licensing
    {
        public static LicenseInfo CurrentInfo { get; } = new LicenseInfo();

        public static void AfterStartCheck()
        {
            Injecting.Dialog.ShowLicensingDialog(new LicenseWindowModel { TrialEnabled = true });
        }

        public static bool EnteredLicense(string licenseKey) => false;

        public static bool HasFeature(string feature) => false;

        public static bool CheckFeature(string feature)
        {
            Injecting.Dialog.Info("This feature requires a license");
            return false;
        }
    }
}
