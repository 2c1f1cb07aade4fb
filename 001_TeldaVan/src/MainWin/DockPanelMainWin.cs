/*
 * Main-window dock panel that switches its dock manager to the Vs2013 theme.
 */
using Xceed.Wpf.AvalonDock.Themes;

namespace TeldaVan.MainWin
{
    public class DockPanelMainWin : TeldaVan.Controls.DockPanel
    {
        public DockPanelMainWin()
        {
            dockManager.Theme = new Vs2013Theme();
        }
    }
}
