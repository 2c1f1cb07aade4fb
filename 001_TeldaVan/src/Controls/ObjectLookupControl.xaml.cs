/*
 * Builds the browser drop-down of an object lookup control and opens the chosen browser for the
 * loaded object. The menu lists a plain new-browser entry followed by each saved browser
 * definition for the object's target. A click opens either a new browser window or the selected
 * definition, using the same target and primary key values.
 */
using TeldaVan.Controls;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.ObjectView;
using TeldaVan.Core.Project;
using TeldaVan.Core.ProjectItems;
using TeldaVan.Core.Utility;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TeldaVan.Controls
{
    /// <summary>
    /// Interaction logic for ObjectLookupControl.xaml
    /// </summary>
    public partial class ObjectLookupControl : UserControl
    {
        public ObjectLookupControl()
        {
            InitializeComponent();
        }
        private void btnOpenBrowser_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            ObjectLookupModel model = (ObjectLookupModel)DataContext;

            // Only the "New Browser" item has no Tag.
            if (item.Tag == null)
            {
                MainWindowModel.Instance.NewBrowserWindow(model.LoadedItem.Target, model.LoadedItem.PkValues);
                return;
            }

            // Tag holds the definition's FullPath, which is passed to OpenContentFile together
            // with a fresh browser model.
            ObjectBrowserModel newModel = new ObjectBrowserModel(model.LoadedItem.Target, model.LoadedItem.PkValues);
            MainWindowModel.Instance.OpenContentFile(newModel, item.Tag.ToString());
        }

        private void btnDropDownOpen(object sender, RoutedEventArgs e)
        {
            // Without the object_browser feature, the menu is neither rebuilt nor shown.
            if (!Licensing.CheckFeature("object_browser"))
                return;

            ContextMenu menu = (ContextMenu)Resources["mnuOpenBrowser"];
            // Clears items left from the last opening. If no model or loaded item exists, the menu
            // stays empty and closed.
            menu.Items.Clear();


            ObjectLookupModel model = DataContext as ObjectLookupModel;
            if (model == null)
                return;
            if (model.LoadedItem == null)
                return;
            MenuItem item = new MenuItem()
            {
                Header = "New Browser"
            };
            item.Click += new RoutedEventHandler(btnOpenBrowser_Click);
            menu.Items.Add(item);

            List<ObjectBrowserProjectItem> browsers = ObjectBrowserProjectItem.GetBrowsersFor(model.LoadedItem.Target);
            foreach (var brw in browsers)
            {
                var itm = new MenuItem()
                {
                    Header = brw.Name
                };
                itm.Click += new RoutedEventHandler(btnOpenBrowser_Click);
                itm.Tag = brw.FullPath;
                menu.Items.Add(itm);
            }

            menu.PlacementTarget = btnBrowser;
            menu.IsOpen = true;
        }
    }
}
