namespace TeldaVan.Core
{
    public static class VersionInfo
    {
        public static string Version => typeof(VersionInfo).Assembly.GetName().Version.ToString();
    }
}
