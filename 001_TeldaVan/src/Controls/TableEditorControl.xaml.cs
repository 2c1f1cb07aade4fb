/*
 * Code-behind for a table editor view whose data context is expected to be a TableEditorViewModel.
 * The constructor fills the combo columns' choice lists and subscribes to GoToAddedRowMessage, so
 * adding a row moves focus to the end of the matching grid. Typing into the data type or length
 * cell stores the typed text and starts editing. The editing combo box then takes focus when it
 * loads, and its focus handler puts the stored text into its text box. The list box handlers pass
 * key column selections and add or remove commands to Model.SelectedKey.
 */
using TeldaVan.Core.TableEditor;
using TeldaVan.Core.Utility;
using DbShell.Driver.Common;
using DbShell.Driver.Common.Structure;
using GalaSoft.MvvmLight.Messaging;
using ICSharpCode.AvalonEdit.Document;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;



namespace TeldaVan.Controls
{
    /// <summary>
    /// Interaction logic for TableEditorControl.xaml
    /// </summary>
    public partial class TableEditorControl : UserControl
    {
        public TableEditorControl()
        {
            InitializeComponent();

            // The handler compares collections by reference, so only messages carrying this
            // editor's own Columns or ForeignKeys instance move focus.
            Messenger.Default.Register<GoToAddedRowMessage>(this, HandleGoToLastRow);

            // The list is built once, at construction, from the structure loaded at that moment,
            // so tables added later won't appear.
            colRefTable.ItemsSource = TeldaVan.Core.Project.DatabaseConnection.CurrentStructure.Tables.Select(t => t.FullName.ToString()).ToList();
            colOnDelete.ItemsSource = GetFkActions();
            colOnUpdate.ItemsSource = GetFkActions();
            colObjectType.ItemsSource = TableEditorViewModel.GetObjectTypes();
        }

        /// <summary>
        /// Returns a new list on each call, so the delete and update columns don't share one
        /// instance.
        /// </summary>
        List<object> GetFkActions()
        {
            return new List<object>()
            {
                ForeignKeyAction.NoAction,
                ForeignKeyAction.SetNull,
                ForeignKeyAction.SetDefault,
                ForeignKeyAction.Cascade
            };
        }

        /// <summary>
        /// Null when DataContext is not a TableEditorViewModel; HandleGoToLastRow and
        /// tabSql_Selected allow for that.
        /// </summary>
        public TableEditorViewModel Model { get { return DataContext as TableEditorViewModel; } }


        void HandleGoToLastRow(GoToAddedRowMessage obj)
        {
            if(Model==null)
                return;

            if (obj.ItemsSource == Model.Columns)
            {
                gridColumns.MoveFocus(new TraversalRequest(FocusNavigationDirection.Last));
                TeldaVan.Core.Utility.WpfTools.DispatchFocus(gridColumns);
            }

            if (obj.ItemsSource == Model.ForeignKeys)
            {
                gridFks.MoveFocus(new TraversalRequest(FocusNavigationDirection.Last));
                TeldaVan.Core.Utility.WpfTools.DispatchFocus(gridFks);
            }
        }

        /// <summary>
        /// Text typed before a combo box cell entered edit mode; set by grid_textInput and consumed
        /// once by cbxGotFoxus.
        /// </summary>
        string _pressText;

        private void cbxGotFoxus(object sender, RoutedEventArgs e)
        {
            if (_pressText != null)
            {
                var cbx = sender as ComboBox;
                var txt = cbx.GetVisualChild<TextBox>();
                txt.Text = _pressText;
                // The caret goes after the typed text so further typing appends to it.
                txt.SelectionStart = _pressText.Length;
                // Applied once, so a combo opened later without typing keeps its value.
                _pressText = null;
            }
        }

        private void cbxLoaded(object sender, RoutedEventArgs e)
        {
            var cbx = sender as ComboBox;
            cbx.Focus();
        }


        private void grid_textInput(object sender, TextCompositionEventArgs e)
        {
            // Only these two columns record the typed text; other columns don't take part in the
            // handoff.
            if (gridColumns.CurrentColumn == colDataType || gridColumns.CurrentColumn == colLength)
            {
                _pressText = e.Text;
                gridColumns.BeginEdit();
            }
        }

        private void tabSql_Selected(object sender, RoutedEventArgs e)
        {
            Model?.ShowSql();
        }

        private void lbxColumns_Selection_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Model.SelectedKey == null)
                return;
            // Items are stored as their ToString text, replacing the previous selection.
            Model.SelectedKey.SelectedColumns = lbxColumns.SelectedItems.Cast<object>().Select(x => x.ToString()).ToList();
        }

        private void lbxColumns_DblClick(object sender, MouseButtonEventArgs e)
        {
            if (Model.SelectedKey == null)
                return;
            Model.SelectedKey.AddColumnCommand.Execute(null);
        }

        private void lbxKeyColumns_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Model.SelectedKey == null)
                return;
            Model.SelectedKey.SelectedKeyColumns = lbxKeyColumns.SelectedItems.Cast<IndexOrKeyColumnEditor>().Select(x => x).ToList();
        }

        private void lbxKeyColumns_DblClick(object sender, MouseButtonEventArgs e)
        {
            if (Model.SelectedKey == null)
                return;
            Model.SelectedKey.RemoveColumnCommand.Execute(null);
        }

        /// <summary>
        /// Columns are matched by header text, so renaming a header in XAML stops its rule from
        /// applying. Computed columns allow editing only their Name, and Length and Scale follow
        /// the row's enable flags.
        /// </summary>
        private void grid_beginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            ColumnInfoEditor colInfo = (ColumnInfoEditor)e.Row.Item;
            if (colInfo.IsComputed && e.Column.Header.ToString() != "Name")
            {
                e.Cancel = true;
            }

            if (e.Column.Header.ToString() == "Length" && !colInfo.IsLengthEnabled)
            {
                e.Cancel = true;
            }

            if (e.Column.Header.ToString() == "Scale" && !colInfo.IsScaleEnabled)
            {
                e.Cancel = true;
            }
        }
    }
}
