using System;
using System.Net;

namespace TeldaVan.Core.Utility
{
    /// <summary>
    /// Looks for a newer version only when the TELDAVAN_UPDATE_URL environment setting names a
    /// file holding the latest version number; otherwise nothing is reported.
    /// </summary>
    public static class CheckAutoUpdate
    {
        public static async void Run()
        {
            string url = Environment.GetEnvironmentVariable("TELDAVAN_UPDATE_URL");
            if (string.IsNullOrEmpty(url))
                return;
            try
            {
                string latest;
                using (var client = new WebClient())
                    latest = (await client.DownloadStringTaskAsync(url)).Trim();
                Version version;
                if (Version.TryParse(latest, out version) && version > new Version(VersionInfo.Version))
                    Injecting.Dialog.Info("A new version " + latest + " is available.");
            }
            catch (WebException)
            {
            }
        }
    }
}
