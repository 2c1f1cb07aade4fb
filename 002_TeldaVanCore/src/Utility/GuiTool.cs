/*
 * Copies the given text to the system clipboard through WPF.
 */
using System.Windows;

namespace TeldaVan.Core.Utility
{
    public static class GuiTool
    {
        public static void CopyToClipboard(string text) => Clipboard.SetText(text);
    }
}
