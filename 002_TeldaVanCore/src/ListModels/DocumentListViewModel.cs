/*
 * Tool pane listing every open document of the main window through a WPF collection view that
 * groups the documents by connection text and sorts them by connection text, then by header text.
 */
using TeldaVan.Core.ContentModels;
using TeldaVan.Core.MainWindow;
using System.ComponentModel;
using System.Windows.Data;

namespace TeldaVan.Core.ListModels
{
    public class DocumentListViewModel : ToolViewModel
    {
        public override string HeaderText
        {
            get { return "Documents"; }
        }
        public override string Image
        {
            get { return "/Images/document_small.png"; }
        }

        private ICollectionView _collectionView;
        public ICollectionView Documents
        {
            get
            {
                // The view is the default view of the source collection and is configured once, on
                // first access. Adding the sort and group descriptions on every get would stack
                // duplicates on it.
                if (_collectionView == null)
                {
                    _collectionView = CollectionViewSource.GetDefaultView(MainWindowModel.Instance.AllDocuments);
                    _collectionView.SortDescriptions.Add(new SortDescription("ConnectionText",ListSortDirection.Ascending));
                    _collectionView.SortDescriptions.Add(new SortDescription("HeaderText", ListSortDirection.Ascending));
                    _collectionView.GroupDescriptions.Add(new PropertyGroupDescription("ConnectionText"));                                        
                }
                return _collectionView;                
            }
        }
    }
}
