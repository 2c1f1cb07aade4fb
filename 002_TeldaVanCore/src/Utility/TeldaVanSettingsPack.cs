/*
 * Exposes the shared default general and completion settings through one object.
 */
using TeldaVan.Core.Settings;

namespace TeldaVan.Core.Utility
{
    public class TeldaVanSettingsPack
    {
        public GeneralSettings General => GeneralSettings.Default;
        public CompletionSettings Completion => CompletionSettings.Default;
    }
}
