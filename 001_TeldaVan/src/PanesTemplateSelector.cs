/*
 * Picks which WPF control shows a given pane's view model and returns that control's type to the
 * DataTemplateSelectorBase it overrides. GetControlType tests the item against one view-model type
 * after another with "is", and the first test that matches decides the result. Because of this,
 * order matters wherever one tested type derives from another. Only ObjectBrowserModel depends on
 * the object's state as well as its type. Any item that matches no test gets null back.
 */
using TeldaVan.Controls;
using TeldaVan.Core.ContentModels;
using TeldaVan.Core.Diagrams;
using TeldaVan.Core.DialogModels;
using TeldaVan.Core.GridView;
using TeldaVan.Core.Jobs;
using TeldaVan.Core.ListModels;
using TeldaVan.Core.LocalDb;
using TeldaVan.Core.Maps;
using TeldaVan.Core.ModelSync;
using TeldaVan.Core.ObjectView;
using TeldaVan.Core.QueryDesign;
using TeldaVan.Core.Utility;
using TeldaVan.Maps;

namespace TeldaVan
{
    public class PanesTemplateSelector : DataTemplateSelectorBase
    {
        /// <summary>
        /// The tests run from top to bottom, so a view model that is an instance of two listed
        /// types gets the control for the earlier one. A null item fails every "is" test and ends
        /// in null.
        /// </summary>
        protected override System.Type GetControlType(object item)
        {
            if (item is TablesViewModel)
            {
                return typeof(TablesControl);
            }
            if (item is ViewsViewModel)
            {
                return typeof(ViewsControl);
            }
            // Testing against a base type sends every table-data view model derived from it to the
            // same TableDataControl.
            if (item is TableDataViewModelBase)
            {
                return typeof(TableDataControl);
            }
            if (item is SqlScriptsViewModel)
            {
                return typeof(SqlScriptsControl);
            }
            if (item is FilesViewModel)
            {
                return typeof(FilesControl);
            }
            if (item is DiagramViewModel)
            {
                return typeof(Diagrams.DiagramControl);
            }
            if (item is SqlViewModel)
            {
                return typeof(SqlControl);
            }
            if (item is ModelSyncViewModel)
            {
                return typeof(ModelSyncControl);
            }
            if (item is ColumnsViewModel)
            {
                return typeof(ColumnsControl);
            }
            if (item is QuickSearchViewModel)
            {
                return typeof(QuickSearchControl);
            }
            if (item is FunctionsViewModel)
            {
                return typeof(FunctionsControl);
            }
            if (item is SqlPreviewViewModel)
            {
                return typeof(SqlPreviewControl);
            }
            if (item is MasterDetailViewModel)
            {
                return typeof(MasterDetailControl);
            }
            if (item is TreeViewModel)
            {
                return typeof(TreeControl);
            }
            if (item is DbshViewModel)
            {
                return typeof(DbshControl);
            }
            if (item is CellDataViewModel)
            {
                return typeof(CellData.CellDataControl);
            }
            if (item is FavoritesViewModel)
            {
                return typeof(FavoritesControl);
            }
            if (item is LocalStorageViewModel)
            {
                return typeof(LocalStorageControl);
            }
            if (item is ProcessesViewModel)
            {
                return typeof(ProcessesControl);
            }
            // The fully qualified name is used for this view model, while its control is referred
            // to by its simple name.
            if (item is Core.TableEditor.TableEditorViewModel)
            {
                return typeof(TableEditorControl);
            }
            if (item is IndexesOrKeysViewModel)
            {
                return typeof(IndexesOrKeysControl);
            }
            if (item is DocumentListViewModel)
            {
                return typeof(DocumentListControl);
            }
            if (item is DetachedObjectLookupModel)
            {
                return typeof(ObjectView.DetachedObjectViewControl);
            }
            if (item is JobViewModel)
            {
                return typeof(Jobs.JobDesignerControl);
            }
            if (item is MapViewModel)
            {
                return typeof(MapContentControl);
            }
            // A cast with "as" plus a null check is used here instead of "is", so SingleWidget can
            // be read from the same reference.
            var obj = item as ObjectBrowserModel;
            if (obj != null)
            {
                // A browser in single-widget mode is shown by the same presenter that
                // PaneHolderModel uses below, rather than by the full ObjectBrowserControl. For
                // example, a model with SingleWidget true gets PanePresenterControl, and one with
                // false gets ObjectBrowserControl.
                if (obj.SingleWidget)
                {
                    return typeof(ObjectView.PanePresenterControl);
                }
                return typeof(ObjectBrowserControl);
            }
            if (item is ObjectLookupModel)
            {
                return typeof(ObjectLookupControl);
            }
            if (item is WidgetDesignerModel)
            {
                return typeof(ObjectView.WidgetDesignerControl);
            }
            if (item is PaneHolderModel)
            {
                return typeof(ObjectView.PanePresenterControl);
            }
            if (item is WidgetsViewModel)
            {
                return typeof(WidgetsControl);
            }
            if (item is QueryDesignViewModel)
            {
                return typeof(QueryDesign.QueryDesignControl);
            }
            if (item is LocalDbViewModel)
            {
                return typeof(LocalDbControl);
            }
            // Reached for any type not listed above. Handling a new view model means adding a test
            // before this line, placed ahead of any broader base type it derives from.
            return null;
        }
    }
}
