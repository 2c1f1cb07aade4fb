/*
 * Base for list tool panes over app objects of type T. Subclasses fill Collection, and
 * ViewCollection mirrors only the items that pass the current search text; the header count is
 * taken from ViewCollection. Collection changes are mirrored incrementally, while the search
 * command re-filters everything. A structure-loaded message refreshes the loading state and
 * header, and the count is shown only once the subclass's analyse phase has loaded.
 */
using TeldaVan.Core.AppObjects;
using TeldaVan.Core.ContentModels;
using TeldaVan.Core.Messages;
using TeldaVan.Core.Project;
using TeldaVan.Core.Utility;
using DbShell.Driver.Common.AbstractDb;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace TeldaVan.Core.ListModels
{
	public abstract class ListToolViewModelBase<T> : ToolViewModel where T: AppObject
	{
        public abstract string PluralText { get; }
	    public override string HeaderText
	    {
	        get
	        {
                if (IsLoading)
                    return PluralText;
                // For example, plural text "Tables" with 12 visible items gives "Tables (12)";
                // while loading, the count is left out.
                return string.Format("{0} ({1})", PluralText, ViewCollection.Count);
	        }
	    }

        public ObservableCollection<T> Collection { get;private set; }
        public ObservableCollection<T> ViewCollection { get; private set; }
        public string SearchText { get; set; }

        public ListToolViewModelBase()
        {
            Collection = new ObservableCollection<T>();
            ViewCollection = new ObservableCollection<T>();
            Collection.CollectionChanged += Collection_CollectionChanged;
            SearchCommand = new RelayCommand(p => FilterCollection(p.ToString()));
            Messenger.Default.Register<CurrentStructureLoaded>(this, HandleStructureLoaded);
        }

        private void FilterCollection(string text)
        {
            SearchText = text;
            AdjustViewCollection();
        }

        /// <summary>
        /// Failing items are removed first, iterating a copy because the loop changes
        /// ViewCollection. Newly passing items are then appended at the end, so the view order can
        /// drift from Collection's order.
        /// </summary>
        private void AdjustViewCollection()
        {
            foreach (var item in ViewCollection.ToList())
            {
                if (!Accept(item))
                    ViewCollection.Remove(item);
            }
            foreach (var item in Collection)
            {
                if (Accept(item) && !ViewCollection.Contains(item))
                    ViewCollection.Add(item);
            }
            NotifyChanged("HeaderText");
        }

        void Collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Reset are mirrored; removals, replacements and moves in Collection are
            // not reflected in ViewCollection.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (T newItem in e.NewItems)
                    {
                        if (Accept(newItem))
                            ViewCollection.Add(newItem);                        
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    ViewCollection.Clear();
                    foreach (T item in Collection)
                    {
                        if (Accept(item))
                            ViewCollection.Add(item);
                    }
                    break;
            }
            NotifyChanged("HeaderText");                        
        }

        private bool Accept(T item)
        {
            // Blank or whitespace search text accepts every item; otherwise the item itself
            // decides through QuickSearchTest.
            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                return item.QuickSearchTest(SearchText);
            }
            else
            {
                return true;
            }
        }

	    public bool IsLoading
	    {
	        get
	        {
	            // The pane counts as loading only when it names a phase, a current connection with
	            // analysis data exists, and none of the phase bits it names are among the loaded
	            // phases yet.
	            if (AnalysePhase == DatabaseAnalysePhase.None)
	                return false;
                if (DatabaseConnection.Current == null)
	                return false;
	            if (DatabaseConnection.Current.Analysed == null)
	                return false;
	            return (DatabaseConnection.Current.Analysed.LoadedPhases & AnalysePhase) == DatabaseAnalysePhase.None;	        	      
	        }
	    }

	    /// <summary>
	    /// Subclasses override this to name the analyse phases their data depends on; the default
	    /// None means the pane is never shown as loading.
	    /// </summary>
	    public virtual DatabaseAnalysePhase AnalysePhase
	    {
            get { return DatabaseAnalysePhase.None; }
	    }

        void HandleStructureLoaded(CurrentStructureLoaded obj)
        {
            NotifyChanged("IsLoading");
            NotifyChanged("HeaderText");
        }

        public ICommand SearchCommand { get; private set; }
	}
}
