using System.Windows;
using System.Windows.Controls;
using log4net;

namespace TeldaVan.Core.Utility
{
    public enum MenuBuilderCreateItemType {
        MenuItem,
        Ribbon
    }

    /// <summary>
    /// Group weights are positive while command weights are negative, so commands order before
    /// groups when sorted by weight.
    /// </summary>
    public static class MenuWeights
    {
        public const int GenerateGroup = 1;
        public const int BrowserGroup = 2;

        public const int  OpenData =	-10;
        public const int Edit1 = -9;
        public const int ExportData = -8;

    }
}
