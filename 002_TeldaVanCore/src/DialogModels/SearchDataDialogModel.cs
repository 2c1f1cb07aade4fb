/*
 * Holds the state of a data search dialog over a table view: a list of per-column conditions, an
 * AND/OR switch and the columns that can be searched. Each search command merges the conditions
 * into one compound condition through GetCondition. It then passes that condition to the table
 * model to highlight rows or to step to the next or previous match. A running search can be
 * stopped. Each condition model is created with this dialog as its owner.
 */
using System.Linq;
using System.Windows.Input;
using TeldaVan.Core.GridView;
using TeldaVan.Core.Utility;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using DbShell.Driver.Common.DmlFramework;

namespace TeldaVan.Core.DialogModels
{
    public class SearchDataDialogModel: ViewModelBase
    {
        /// <summary>
        /// This one flag backs both IsAndCondition and IsOrCondition. False means conditions are
        /// joined with AND, which is the default.
        /// </summary>
        bool _isOr = false;

        public TableDataViewModelBase TableModel { get; private set; }
        public ObservableCollection<SearchDataConditionModel> Conditions { get; private set; }
        public List<DisplayColumnModel> Columns { get; private set; }

        public SearchDataDialogModel(TableDataViewModelBase model, string predefinedColumn = null)
        {
            this.TableModel = model;
            this.Conditions = new ObservableCollection<SearchDataConditionModel>();

            // Columns is filled once here from the table's display columns, so FindColumn does not
            // see later changes to DisplayColumns. A null DisplayColumns leaves it empty.
            this.Columns = new List<DisplayColumnModel>();
            if (model.DisplayColumns != null)
                this.Columns.AddRange(model.DisplayColumns);

            // A predefined column starts the dialog with one condition already bound to that
            // column path.
            if (predefinedColumn != null)
            {
                var item = new SearchDataConditionModel(this);
                Conditions.Add(item);
                item.ColumnPath = predefinedColumn;
            }

            this.AddConditionCommand = new RelayCommand((x) =>
            {
                this.AddCondition();
            });

            this.HighlightCommand = new RelayCommand((x) =>
            {
                this.TableModel.Highlight(this.GetCondition());
            });

            this.UnhighlightCommand = new RelayCommand((x) =>
            {
                this.TableModel.Highlight(null);
            });

            // The find commands' predicates return true only while the table is not searching, and
            // the stop command's only while it is. Each predicate reads TableModel.IsSearching
            // every time it is queried.
            this.FindNextCommand = new RelayCommand((x) =>
            {
                this.TableModel.FindNext(this.GetCondition());
            }, delegate { return !this.TableModel.IsSearching; });

            this.FindPrevCommand = new RelayCommand((x) =>
            {
                this.TableModel.FindPrev(this.GetCondition());
            }, delegate { return !this.TableModel.IsSearching; });

            this.StopSearchCommand = new RelayCommand((x) =>
            {
                this.TableModel.StopSearch();
            }, delegate { return this.TableModel.IsSearching; });
        }

        public ICommand AddConditionCommand { get; private set; }
        public ICommand HighlightCommand { get; private set; }
        public ICommand UnhighlightCommand { get; private set; }
        public ICommand FindNextCommand { get; private set; }
        public ICommand FindPrevCommand { get; private set; }
        public ICommand StopSearchCommand { get; private set; }

        /// <summary>
        /// Builds an AND or OR node and adds the condition from each row, skipping rows whose
        /// GetCondition returns null. For example, three rows where one returns null give a
        /// compound with two children. With no rows the compound is returned empty.
        /// </summary>
        private DmlfConditionBase GetCondition()
        {
            DmlfCompoudCondition ret;
            if (this.IsAndCondition)
                ret = new DmlfAndCondition();
            else
                ret = new DmlfOrCondition();

            ret.Conditions.AddRange(this.Conditions.Select(x => x.GetCondition()).Where(x => x != null));

            return ret;
        }

        /// <summary>
        /// IsAndCondition and IsOrCondition are two views of _isOr, so both setters raise both
        /// change notifications to keep the two bindings in step.
        /// </summary>
        public bool IsAndCondition
        {
            get { return !_isOr; }
            set
            {
                _isOr = !value;
                this.NotifyChanged("IsAndCondition");
                this.NotifyChanged("IsOrCondition");
            }
        }

        public bool IsOrCondition
        {
            get { return _isOr; }
            set
            {
                _isOr = value;
                this.NotifyChanged("IsAndCondition");
                this.NotifyChanged("IsOrCondition");
            }
        }

        private void AddCondition()
        {
            Conditions.Add(new SearchDataConditionModel(this));
        }

        /// <summary>
        /// Matches on the column's unique path. A null or unknown path returns null, and with
        /// duplicate paths the first match wins.
        /// </summary>
        public DisplayColumnModel FindColumn(string upath)
        {
            if (upath != null)
                return Columns.FirstOrDefault(x => x.Column.UniquePath == upath);
            return null;
        }
    }
}
