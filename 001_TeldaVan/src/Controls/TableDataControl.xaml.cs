/*
 * Presents the rows of the TableDataViewModelBase found in DataContext in a WPF DataGrid whose
 * template columns are built from the model's Display columns, and passes the grid's state
 * (current row and column, selection, edits, paste, copy) back to that model. A DataContext change
 * runs LoadData, which rebuilds the DisplayColumnModel list, the grid columns and their header
 * panels, then asks the model for data; a change of frozen state rebuilds only the grid columns
 * through CreateColumns. Grid column positions are translated to model column indices by
 * GetOriginalDisplayIndex through _originalColumnMap, and the cell, paste, copy, edit and
 * selection paths use that translation. Messenger messages are registered in the constructor, and
 * each handler that compares the message's Model ignores messages meant for another model. Rows
 * with a live container are kept in a set so the model can ask whether a page is on screen.
 */
using TeldaVan.Behaviours;
using TeldaVan.Core.ContentModels;
using TeldaVan.Core.GridView;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.Messages;
using TeldaVan.Core.Utility;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace TeldaVan.Controls
{
    /// <summary>
    /// Interaction logic for TableDataControl.xaml
    /// </summary>
    public partial class TableDataControl : UserControl
    {
        /// <summary>
        /// Header panels, one per grid column, in the order the columns were added;
        /// gridHeader_Click and grid_ScrollChanged index this list by grid column position, so it
        /// is cleared and refilled together with grid.Columns.
        /// </summary>
        private List<StackPanel> _headers = new List<StackPanel>();
        /// <summary>
        /// One DisplayColumnModel per Display column, in Display order; the index into this list is
        /// the column index the model and the row cells use.
        /// </summary>
        private List<DisplayColumnModel> _colModels = new List<DisplayColumnModel>();
        /// <summary>
        /// Maps a grid column position (the order of Model.DisplayColumns when the columns were
        /// built) to the matching index in _colModels; positions missing from the map pass through
        /// GetOriginalDisplayIndex unchanged.
        /// </summary>
        Dictionary<int, int> _originalColumnMap = new Dictionary<int, int>();
        /// <summary>
        /// Model the control is hooked to; kept apart from DataContext so that, after DataContext
        /// has already changed, the previous model can still be unhooked and closed.
        /// </summary>
        private TableDataViewModelBase _bindedModel;
        /// <summary>
        /// True between an accepted BeginningEdit and CellEditEnding; grid_KeyUp uses it to turn Up
        /// and Down into commit-and-move.
        /// </summary>
        private bool _isInEditingMode;
        /// <summary>
        /// Wrappers whose DataGridRow container currently exists; filled by LoadingRow, emptied by
        /// UnloadingRow and by LoadData.
        /// </summary>
        private HashSet<CdlRowWrapper> _loadedRows = new HashSet<CdlRowWrapper>();
        /// <summary>
        /// Row last flagged IsCurrent, kept so the flag can be cleared on it when another row
        /// becomes current.
        /// </summary>
        private CdlRowWrapper _lastCurrentRow;
        /// <summary>
        /// Typed text carried from grid_TextInput_1 to grid_PreparingCellForEdit; it is set just
        /// before the BeginEdit call and reset to null right after it.
        /// </summary>
        private string _setEditingText;

        public TableDataControl()
        {
            // The local filter menu is added to Resources before the XAML is loaded by
            // InitializeComponent.
            WpfTools.CreateLocalFilterMenu(this.Resources);
            this.InitializeComponent();
            // Messenger.Default delivers each message to every registered recipient of that type,
            // so handlers compare the message's Model with this control's model before acting.
            Messenger.Default.Register<GoToRowMessage>(this, HandleGoToRow);
            Messenger.Default.Register<ResetFilterIconsMessage>(this, ResetFilterIcons);
            Messenger.Default.Register<GetCurrentCellMessage>(this, GetCurrentCell);
            Messenger.Default.Register<FocusSqlFilterMessage>(this, HandleFocusSqlFilter);
            Messenger.Default.Register<ColumnVisibilityBatchFinished>(this, HandleColumnVisibilityBatchFinished);
            Messenger.Default.Register<DeterminePageVisibilityMessage>(this, HandleDeterminePageVisibility);
            Messenger.Default.Register<ClosedSearchMessage>(this, HandleClosedSearchMessage);
            // Copy and Paste are bound on the grid itself, so these commands reach this control
            // when they are routed from the grid or an element inside it.
            grid.CommandBindings.Add(
                new CommandBinding(
                    ApplicationCommands.Paste,
                    OnExecutedPaste,
                    OnCanExecutePaste));
            grid.CommandBindings.Add(
                new CommandBinding(
                    ApplicationCommands.Copy,
                    OnExecutedCopy,
                    OnCanExecuteCopy));
            DataGridNavigateBehaviour.RegisterForGrid(grid);
        }

        /// <summary>
        /// Writes back into the message whether any of the given rows currently has a loaded row
        /// container, which tells the sender whether that page is on screen; messages for another
        /// model are left unchanged.
        /// </summary>
        private void HandleDeterminePageVisibility(DeterminePageVisibilityMessage obj)
        {
            if (obj.Model != Model)
            {
                return;
            }

            obj.IsPageVisible = obj.Rows.Any(x => _loadedRows.Contains(x));
        }

        /// <summary>
        /// Transposes the grid's layout: the grid gets a 90° rotation followed by a horizontal
        /// mirror, and column headers, row headers and cells each get a -90° rotation with a
        /// vertical flip as a counter-transform so their content is not shown turned or mirrored.
        /// </summary>
        private void SetRotation()
        {
            var rotate = new TransformGroup();
            rotate.Children.Add(new RotateTransform(90));
            rotate.Children.Add(new MatrixTransform(-1, 0, 0, 1, 0, 0));

            grid.LayoutTransform = rotate;

            var rotorig = new TransformGroup();
            rotorig.Children.Add(new RotateTransform(-90));
            rotorig.Children.Add(new ScaleTransform(1, -1));
            var datagridColumnHeaderStyle = new Style
                {
                    TargetType = typeof(DataGridColumnHeader)
                };
            var setRotorig = new Setter()
                {Property = FrameworkElement.LayoutTransformProperty, Value = rotorig};

            grid.ColumnHeaderStyle = datagridColumnHeaderStyle;
            grid.ColumnHeaderStyle.Setters.Add(setRotorig);

            var datagridRowHeaderStyle = new Style
                {
                    TargetType = typeof(DataGridRowHeader)
                };
            var setRotorig2 = new Setter()
                {Property = FrameworkElement.LayoutTransformProperty, Value = rotorig};

            grid.RowHeaderStyle = datagridRowHeaderStyle;
            grid.RowHeaderStyle.Setters.Add(setRotorig2);

            var style = new Style
                {TargetType = typeof(DataGridCell)};

            var setter = new Setter()
                {Property = FrameworkElement.LayoutTransformProperty, Value = rotorig};

            grid.CellStyle = style;
            grid.CellStyle.Setters.Add(setter);
        }

        /// <summary>
        /// Focus is queued at ApplicationIdle priority, so it runs only after the dispatcher has
        /// finished higher-priority work such as layout.
        /// </summary>
        private void HandleFocusSqlFilter(FocusSqlFilterMessage obj)
        {
            if (obj.Model != _bindedModel) return;
            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(DoFocusSqlFilter));
        }

        private void DoFocusSqlFilter()
        {
            cbxSqlFilter.Focus();
        }

        /// <summary>
        /// When true, attaching a model does not move focus to the grid, and the value is passed on
        /// to the model's SetSelection.
        /// </summary>
        public bool SupressDocumentBehaviour { get; set; }

        /// <summary>
        /// Shows or collapses the status element; reads back true only while it is Visible.
        /// </summary>
        public bool ShowStatusBar
        {
            set { status.Visibility = value ? System.Windows.Visibility.Visible : Visibility.Collapsed; }
            get { return status.Visibility == Visibility.Visible; }
        }

        /// <summary>
        /// With no model the CanExecute flag stays at its default false, so Copy is disabled;
        /// otherwise it is enabled whenever the model's selection is not empty.
        /// </summary>
        private void OnCanExecuteCopy(object sender, CanExecuteRoutedEventArgs e)
        {
            if (_bindedModel == null)
                return;


            e.CanExecute = !_bindedModel.Selection.Empty;
        }

        private void OnExecutedCopy(object sender, ExecutedRoutedEventArgs e)
        {
            if (_bindedModel == null)
                return;
            _bindedModel.CopySelection(false);
        }

        /// <summary>
        /// Fills the message with the current row wrapper and the model column index of the current
        /// cell; it is left untouched when it is for another model or the grid has no complete
        /// current cell.
        /// </summary>
        private void GetCurrentCell(GetCurrentCellMessage message)
        {
            if (message.Model != _bindedModel) return;
            if (grid.CurrentCell.Item == null ||
                grid.CurrentCell.Column == null) return;
            message.Row = grid.CurrentCell.Item as CdlRowWrapper;
            message.Column = GetOriginalDisplayIndex(grid.CurrentCell.Column.DisplayIndex);
        }

        /// <summary>
        /// Paste is always reported as available; OnExecutedPaste does nothing when there is no
        /// model, no clipboard data or no current cell.
        /// </summary>
        private void OnCanExecutePaste(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OnExecutedPaste(object sender, ExecutedRoutedEventArgs e)
        {
            DataGridClipboardData dt = DataGridClipboardData.GetFromClipboard();
            if (_bindedModel != null && dt != null && grid.CurrentColumn != null && grid.CurrentItem != null)
            {
                // Pasting starts at the current row and at the model index of the current column,
                // not at its on-screen position.
                _bindedModel.PerformPaste(dt, grid.CurrentItem as CdlRowWrapper,
                                          GetOriginalDisplayIndex(grid.CurrentColumn.DisplayIndex));
            }
        }

        /// <summary>
        /// Makes the row at position message.Row in grid.Items current, keeping the current column
        /// or falling back to the first grid column, and moves the IsCurrent flag from the previous
        /// row to the new current item.
        /// </summary>
        private void HandleGoToRow(GoToRowMessage message)
        {
            if (message.Model != _bindedModel) return;
            DataGridColumn col = grid.Columns[0];
            if (grid.CurrentColumn != null)
                col = grid.CurrentColumn;
            var trRow = grid.Items[message.Row];
            // The row is scrolled into view before it becomes the current cell.
            grid.ScrollIntoView(trRow);

            trRow = grid.Items[message.Row];

            DataGridCellInfo info = new DataGridCellInfo(trRow, col);
            grid.CurrentCell = info;

            if (_lastCurrentRow != null)
                _lastCurrentRow.IsCurrent = false;
            _lastCurrentRow = (CdlRowWrapper)grid.CurrentItem;
            if (_lastCurrentRow != null)
                _lastCurrentRow.IsCurrent = true;
        }

        /// <summary>
        /// After a search closes, makes the last current row current again, scrolls it and its
        /// column into view and moves keyboard focus into that row; nothing happens if no row has
        /// been current yet.
        /// </summary>
        private void HandleClosedSearchMessage(ClosedSearchMessage message)
        {
            if (message.Model != _bindedModel) return;
            if (_lastCurrentRow == null) return;

            DataGridColumn col = grid.Columns[0];
            if (grid.CurrentColumn != null)
                col = grid.CurrentColumn;

            // The wrapper's RowIndex is used as its position in grid.Items.
            var trRow = grid.Items[_lastCurrentRow.RowIndex];
            DataGridCellInfo info = new DataGridCellInfo(trRow, col);
            grid.CurrentCell = info;
            // A row scrolled out of view has no container until it is brought back into view.
            grid.ScrollIntoView(trRow, col);
            // UpdateLayout applies the scroll at once, so ContainerFromItem below can find the
            // row's generated container.
            grid.UpdateLayout();

            var row = (DataGridRow) grid.ItemContainerGenerator.ContainerFromItem(
                grid.Items[_lastCurrentRow.RowIndex]);
            // Focus moves to the next focusable element after the row itself, taking keyboard
            // focus into the grid at that row.
            row.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        /// <summary>
        /// Reacts only to DataContext changes: the previous model is unhooked and closed first,
        /// then LoadData picks up the new DataContext, which is then hooked, opened and given its
        /// selection mode.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property.Name == "DataContext")
            {
                if (_bindedModel != null)
                {
                    _bindedModel.PropertyChanged -= _bindedModel_PropertyChanged;
                    _bindedModel.Close();
                }

                LoadData();

                if (_bindedModel != null)
                {
                    _bindedModel.PropertyChanged += _bindedModel_PropertyChanged;
                    _bindedModel.Open();

                    // The grid takes focus only for an active model and only when document
                    // behaviour is not suppressed; the request is queued at ApplicationIdle so it
                    // runs after higher-priority dispatcher work.
                    if (_bindedModel.IsActive && !SupressDocumentBehaviour)
                    {
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                            {
                                this.grid.Focus();
                            }));
                    }

                    grid.SelectionMode = _bindedModel.AllowMultiSelect ? DataGridSelectionMode.Extended : DataGridSelectionMode.Single;
                }
            }
        }

        /// <summary>
        /// CurrentSort refreshes the sort arrows, Display rebuilds the whole control through
        /// LoadData, and IsActive queues a focus request when the model became active.
        /// </summary>
        void _bindedModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentSort")
                this.SyncSortIcons();
            if (e.PropertyName == "Display")
                LoadData();
            if (e.PropertyName == "IsActive")
            {
                if (_bindedModel != null && _bindedModel.IsActive)
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                        {
                            // Checked again when the queued action runs, because the active
                            // document can change while the request waits.
                            if (MainWindowModel.Instance.ActiveDocument == _bindedModel)
                                this.grid.Focus();
                        }));
                }
            }
        }

        /// <summary>
        /// Asks each header's column model to refresh its filter icons; panels whose DataContext is
        /// not a DisplayColumnModel are skipped.
        /// </summary>
        private void ResetFilterIcons(ResetFilterIconsMessage obj)
        {
            if (obj.Model != this._bindedModel)
                return;

            foreach (StackPanel stack in _headers)
            {
                var colmodel = stack.DataContext as DisplayColumnModel;
                if (colmodel == null) continue;
                colmodel.ChangeFilterIcons();
            }
        }

        /// <summary>
        /// Width callback handed to each column model: unlimited columns get no cap, others get
        /// max(300, ActualWidth / min(column count, 3)). Example: a 1200-wide control with 5
        /// columns gives max(300, 1200 / 3) = 400; with 1 column it gives 1200; a 600-wide control
        /// with 4 columns gives max(300, 200) = 300.
        /// </summary>
        private void SetLimitedWidth(DisplayColumnModel colmodel)
        {
            if (!_colModels.Contains(colmodel)) return;
            var nr = _colModels.IndexOf(colmodel);
            // The column model's position in _colModels is used directly as the grid column index.
            var col = grid.Columns[nr];
            col.MaxWidth = colmodel.ColumnIsUnlimitedWidth ? double.PositiveInfinity : Math.Max(300, this.ActualWidth / Math.Min(grid.Columns.Count, 3));
        }

        /// <summary>
        /// Builds one template column and its header panel for a column model: date-time columns
        /// get their own display and editor templates, hidden columns start collapsed, sorting is
        /// enabled, and the column model keeps a reference to the new grid column in RealColumn.
        /// </summary>
        private void CreateDataGridColumn(DisplayColumnModel colModel, out DataGridTemplateColumn tplColumn,
                                          out StackPanel headerContent)
        {
            // A new header panel is loaded from the "header" template for every column and bound
            // to its column model.
            headerContent = (StackPanel)((DataTemplate)Resources["header"]).LoadContent();
            headerContent.DataContext = colModel;
            // The display template comes from application resources, the editor template from this
            // control's resources.
            var dataTemplate = (DataTemplate) Application.Current.Resources["cell"]; 
            var dataEditorTemplate = (DataTemplate) this.Resources["cellEditor"];
            if (colModel.Column.CommonType is DbShell.Driver.Common.CommonTypeSystem.DbTypeDatetime)
            {
                dataTemplate = (DataTemplate) Application.Current.Resources["cellDateTime"];
                dataEditorTemplate = (DataTemplate) this.Resources["cellDateEditor"];
            }

            // MaxWidth uses the same cap as SetLimitedWidth, but divides by the Display column
            // count (1 when there is no model or Display), because grid.Columns is still being
            // filled at this point.
            tplColumn = new DataGridTemplateColumn
            {
                Header = headerContent,
                CellTemplate = dataTemplate,
                CellEditingTemplate = dataEditorTemplate,
                MaxWidth = colModel.ColumnIsUnlimitedWidth ? double.PositiveInfinity : Math.Max(300, this.ActualWidth / Math.Min((this.Model != null && this.Model.Display != null ? this.Model.Display.Columns.Count : 1), 3))
            };
            if (!colModel.IsColumnVisible)
            {
                tplColumn.Visibility = Visibility.Collapsed;
            }
            tplColumn.CanUserSort = true;
            // The sort member path is the column's ResultIndex as text; grid_Sorting cancels the
            // grid's own sorting in any case.
            tplColumn.SortMemberPath = colModel.Column.ResultIndex.ToString();
            colModel.RealColumn = tplColumn;
        }

        /// <summary>
        /// Rebuilds everything for the current DataContext: clears columns, headers, the frozen
        /// count and the loaded-row set, creates one DisplayColumnModel per Display column,
        /// publishes the list as Model.DisplayColumns, creates the grid columns and asks the model
        /// for data. ItemsSource is assigned even when there is no model, which sets it to null.
        /// </summary>
        private void LoadData()
        {
            _bindedModel = this.Model;
            _headers.Clear();
            // Old column models lose their width callback, so they no longer call back into this
            // control.
            _colModels.ForEach(x => x.SetLimitedWidth = null);
            _colModels.Clear();
            // The frozen count is reset together with the columns; CreateColumns sets it again.
            this.grid.FrozenColumnCount = 0;
            this.grid.Columns.Clear();
            _loadedRows.Clear();

            if (this.Model != null)
            {
                var display = this.Model.Display;
                if (display != null)
                {
                    foreach (var column in display.Columns)
                    {
                        var colModel = new DisplayColumnModel(column, Model);
                       
                        colModel.ColumnVisibilityChanged += colModel_ColumnVisibilityChanged;
                        colModel.ColumnFrozenChanged += colModel_ColumnFrozenChanged;
                        colModel.SetLimitedWidth = SetLimitedWidth;
                        _colModels.Add(colModel);
                        // Hidden and frozen state saved by the column manager is applied while
                        // each column model is created, matched by the column's UniquePath.
                        if (Model.HiddenColumnsInColumnManager.Contains(colModel.Column.UniquePath))
                            colModel.HideOnCreate();
                        if (Model.FrozenColumns.Contains(colModel.Column.UniquePath))
                            colModel.FreezeOnCreate();
                    }
                }

                // The grid's column order follows the list read back from Model.DisplayColumns;
                // _originalColumnMap records each entry's index in _colModels so the two orders
                // may differ.
                Model.DisplayColumns = _colModels;

                CreateColumns();
                // Data is requested only after the grid columns exist.
                Model.WantData();

            }

            grid.ItemsSource = this.Model;
            this.SyncSortIcons();
        }

        /// <summary>
        /// Adds one grid column and one header per entry of Model.DisplayColumns and records grid
        /// position to _colModels index. Example: with _colModels A, B, C and DisplayColumns
        /// listing C, A, B, the map becomes 0→2, 1→0, 2→1. DataGrid freezes the first
        /// FrozenColumnCount columns, so the count of frozen entries only matches their columns
        /// when those entries come first.
        /// </summary>
        private void CreateColumns()
        {
            if (Model == null)
                return;
            var i = 0;

            _originalColumnMap.Clear();
            var count = 0;
            foreach (DisplayColumnModel colModel in Model.DisplayColumns)
            {
                _originalColumnMap[count] = _colModels.IndexOf(colModel);
                if (colModel.IsFrozenColumn)
                    i++;

                DataGridTemplateColumn tplColumn;
                StackPanel headerContent;
                this.CreateDataGridColumn(colModel, out tplColumn, out headerContent);

                _headers.Add(headerContent);
                grid.Columns.Add(tplColumn);
                count++;
            }

            grid.FrozenColumnCount = i;
        }

        /// <summary>
        /// Any change of frozen state rebuilds all grid columns and header panels from
        /// Model.DisplayColumns; _colModels and the column models themselves are kept.
        /// </summary>
        void colModel_ColumnFrozenChanged(DisplayColumnModel model, bool value)
        {
            UpdateFrozenColumns();
        }

        private void UpdateFrozenColumns()
        {
            grid.Columns.Clear();
            _headers.Clear();
            CreateColumns();
        }

        /// <summary>
        /// Ends a batch of visibility changes, during which colModel_ColumnVisibilityChanged does
        /// nothing, by applying each column model's IsColumnVisible to its grid column in one pass.
        /// </summary>
        private void HandleColumnVisibilityBatchFinished(ColumnVisibilityBatchFinished obj)
        {
            if (obj.Model != this.Model) return;
            foreach (DisplayColumnModel model in _colModels)
            {
                ((DataGridTemplateColumn) model.RealColumn).Visibility = model.IsColumnVisible
                                                                             ? Visibility.Visible
                                                                             : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Applies one column's visibility change; when that column is among the selected entries
        /// of the column list, the same value is set on every selected entry, so toggling one of
        /// several selected columns toggles them all. Ignored while the model is batching
        /// visibility changes.
        /// </summary>
        void colModel_ColumnVisibilityChanged(DisplayColumnModel model, bool value)
        {
            if (Model.BatchChangingColumnVisibility)
                return;
            if (this.lbxColumns.SelectedItems.Contains(model))
            {
                foreach (DisplayColumnModel item in this.lbxColumns.SelectedItems)
                {
                    item.IsColumnVisible = value;
                    ((DataGridTemplateColumn) item.RealColumn).Visibility = value
                                                                                ? Visibility.Visible
                                                                                : Visibility.Collapsed;
                }
            }
            else
                ((DataGridTemplateColumn)model.RealColumn).Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Clears every grid column's sort arrow, then sets arrows from Model.CurrentSort. In
        /// data-browse mode only the first sort entry is shown, at the grid column index the model
        /// reports, and a negative index shows none; otherwise each sort entry marks every Display
        /// column whose Select expression equals the sort expression.
        /// </summary>
        private void SyncSortIcons()
        {
            foreach (var col in this.grid.Columns)
                col.SortDirection = null;

            if (this.Model == null || this.Model.Display == null)
                return;

            if (this.Model.Display.Select == null) //means data browse
            {
                if (this.Model.CurrentSort != null && this.Model.CurrentSort.Count >= 1)
                {
                    var currentSortIndex = this.Model.GetCurrentSortIndex();
                    if (currentSortIndex >= 0)
                        grid.Columns[currentSortIndex].SortDirection = this.Model.CurrentSort[0].OrderType == DbShell.Driver.Common.DmlFramework.DmlfSortOrderType.Desc
                                                   ? ListSortDirection.Descending
                                                   : ListSortDirection.Ascending;

                   
                
                }
            }
            else
            {
                foreach (var sort in this.Model.CurrentSort)
                {
                    for (int i = 0; i < this.Model.Display.Columns.Count; i++)
                    {
                        //search the column to apply the ascending or descending sort mode
                        if (this.Model.Display.Columns[i].ResultIndex.HasValue && this.Model.Display.Select.Columns[this.Model.Display.Columns[i].ResultIndex.Value].Expr ==
                            sort.Expr)
                        {
                           // The Display column index i is used directly as the grid column index.
                           grid.Columns[i].SortDirection = sort.OrderType == DbShell.Driver.Common.DmlFramework.DmlfSortOrderType.Desc
                                                   ? ListSortDirection.Descending
                                                   : ListSortDirection.Ascending;
                        }
                    }
                }
            }
             
        }

        /// <summary>
        /// Null when DataContext is not a TableDataViewModelBase; read afresh on each access, so
        /// during a DataContext change it already returns the new model while _bindedModel still
        /// holds the old one.
        /// </summary>
        private TableDataViewModelBase Model
        {
            get { return this.DataContext as TableDataViewModelBase; }
        }

        /// <summary>
        /// A right-button release on a header opens the same column menu as a click.
        /// </summary>
        private void gridHeader_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Right)
                gridHeader_Click(sender, e);
        }

        /// <summary>
        /// Converts a grid column position to the _colModels and Display column index; positions
        /// without a map entry are returned unchanged.
        /// </summary>
        public int GetOriginalDisplayIndex(int displayIndex)
        {
            if (_originalColumnMap.ContainsKey(displayIndex))
                return _originalColumnMap[displayIndex];
            return displayIndex;
        }

        /// <summary>
        /// Opens the "menuColumn" context menu below the header panel stored at the clicked
        /// header's DisplayIndex.
        /// </summary>
        private void gridHeader_Click(object sender, RoutedEventArgs e)
        {
            DataGridColumnHeader head = sender as DataGridColumnHeader;
            if (head != null && this.Model != null)
            {
                var contextMenu = (ContextMenu)this.Resources["menuColumn"];
                contextMenu.PlacementTarget = this._headers[head.DisplayIndex];
                contextMenu.Placement = PlacementMode.Bottom;
                contextMenu.IsOpen = true;
            }
        }

        private void grid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // The rows keep the model's order (column menu, CurrentSort): the grid's own sort
            // would reorder them by a path CdlRowWrapper lacks. Its cleared arrows are put back.
            e.Handled = true;
            // Sort arrows are taken from the model again after the grid's own sort is cancelled.
            SyncSortIcons();
        }

        /// <summary>
        /// Clears the menu's placement target, refreshes the sort arrows, lets the model apply any
        /// filter changes made in the menu, and detaches the focus handlers that ContextMenu_Opened
        /// attached.
        /// </summary>
        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            var contextMenu = (ContextMenu)this.Resources["menuColumn"];
            contextMenu.PlacementTarget = null;

            SyncSortIcons();
            this.Model.UpdateIfChangedFilters();

            // task 4625, free the menu items
            var menu = sender as ContextMenu;
            foreach (FrameworkElement item in menu.Items)
            {
                if (item is MenuItem)
                {
                    var menuItem = item as MenuItem;
                    menuItem.PreviewGotKeyboardFocus -= menuItem_PreviewGotKeyboardFocus;
                }
            }
        }

        /// <summary>
        /// Moves IsCurrent to the grid's current item when it changed, then reports to the model
        /// the current row, the model index of the current column and a new selection wrapper over
        /// the grid.
        /// </summary>
        private void grid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if ((CdlRowWrapper)grid.CurrentItem != _lastCurrentRow)
            {
                if (_lastCurrentRow != null)
                    _lastCurrentRow.IsCurrent = false;
                _lastCurrentRow = (CdlRowWrapper)grid.CurrentItem;
                if (_lastCurrentRow != null)
                    _lastCurrentRow.IsCurrent = true;
            }
            TableDataViewModelBase model = this.Model;
            if (model == null)
            {
                return;
            }
            model.CurrentRow = _lastCurrentRow;
            if (this.grid.CurrentColumn != null)
            {
                model.CurrentColumn = GetOriginalDisplayIndex(this.grid.CurrentColumn.DisplayIndex);   
            }
            // The selection wrapper receives GetOriginalDisplayIndex so it can translate grid
            // positions to model column indices.
            model.SetSelection(new CdlSelectedCollection(this.grid,GetOriginalDisplayIndex), SupressDocumentBehaviour);
        }

        /// <summary>
        /// Marking the preview event handled stops keyboard focus from moving onto the column
        /// menu's items.
        /// </summary>
        private void menuItem_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Attaches the focus handler to every MenuItem each time the menu opens;
        /// ContextMenu_Closed removes it again, keeping one subscription per item while the menu is
        /// open.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            var menu = sender as ContextMenu;
            foreach (FrameworkElement item in menu.Items)
            {
                if (item is MenuItem)
                {
                    var menuItem = item as MenuItem;
                    menuItem.PreviewGotKeyboardFocus += menuItem_PreviewGotKeyboardFocus;
                }
            }
        }

        private void grid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            _isInEditingMode = false;
        }

        /// <summary>
        /// Cancels the edit when the model or the Display column behind the edited grid column is
        /// read-only; otherwise marks editing mode.
        /// </summary>
        private void grid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            TableDataViewModelBase model = this.Model;
            if (model == null)
            {
                return;
            }
            // The grid column position is mapped to the Display column index before its read-only
            // flag is checked.
            var display = model.Display.Columns[GetOriginalDisplayIndex(e.Column.DisplayIndex)];
            if (model.IsReadOnly || display.IsReadOnly)
            {
                e.Cancel = true;
                return;
            }
            _isInEditingMode = true;
        }

        /// <summary>
        /// While editing, Up or Down commits the edit and then raises a synthetic KeyDown for the
        /// same key on the grid, so the grid's own key navigation moves to the neighbouring row.
        /// </summary>
        private void grid_KeyUp(object sender, KeyEventArgs e)
        {
            if (_isInEditingMode)
            {
                if (e.Key == Key.Up || e.Key == Key.Down)
                {
                    this.grid.CommitEdit();
                    this.grid.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(this.grid), 0, e.Key) { RoutedEvent = Keyboard.KeyDownEvent });
                }
            }
        }

        /// <summary>
        /// Depth-first search under obj that returns the first descendant of type TChildItem in
        /// child order, or null; obj itself is not tested.
        /// </summary>
        private static TChildItem FindVisualChild<TChildItem>(DependencyObject obj) 
            where TChildItem : DependencyObject
        {
            if (obj == null)
            {
                return null;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is TChildItem)
                {
                    return (TChildItem)child;
                }
                else
                {
                    var childOfChild = FindVisualChild<TChildItem>(child);
                    if (childOfChild != null)
                    {
                        return childOfChild;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Focuses the editor's TextBox; when editing was started by typing, the typed text
        /// replaces the content with the caret after it, otherwise the whole text is selected so
        /// that typing overwrites it. Example: typing "7" on a cell gives the editor text "7" with
        /// SelectionStart 1.
        /// </summary>
        private void grid_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            var c = e.EditingElement as ContentPresenter;
            var txt = FindVisualChild<TextBox>(c);
            if (txt != null)
            {
                txt.Focus();
                if (_setEditingText != null)
                {
                    txt.Text = _setEditingText;
                    //set cursor at the end
                    txt.SelectionStart = _setEditingText.Length;
                }
                else
                {
                    txt.SelectAll();
                }
            }
        }

        /// <summary>
        /// Typing on the grid starts editing and seeds the editor with the typed text; the text is
        /// kept in _setEditingText only for the BeginEdit call, so the preparing-cell handler must
        /// run during that call to see it.
        /// </summary>
        private void grid_TextInput_1(object sender, TextCompositionEventArgs e)
        {
            _setEditingText = e.Text;
            this.grid.BeginEdit();
            _setEditingText = null;
        }

        /// <summary>
        /// Row callback used when a wrapper reports changed cells: arg is the DataGridRow stored in
        /// CellsChangedActionArg, and its cells are redrawn through the grid-to-model column
        /// mapping.
        /// </summary>
        private void CellsChanged(object arg)
        {
            DataGridRow row = (DataGridRow) arg;
            WpfTools.InvalidateRowData(row, GetOriginalDisplayIndex);

        }

        /// <summary>
        /// Detaches a wrapper from its container: the callback and the stored DataGridRow are
        /// cleared so the wrapper no longer updates a container that may be reused for another row,
        /// and it leaves the loaded set.
        /// </summary>
        private void grid_UnloadingRow(object sender, DataGridRowEventArgs e)
        {
            var row = e.Row.DataContext as CdlRowWrapper;
            if (row == null)
                return;
            row.CellsChangedAction = null;
            row.CellsChangedActionArg = null;
            _loadedRows.Remove(row);
        }

        /// <summary>
        /// Registers the wrapper as loaded, points its cell-change callback at this container and
        /// draws the row's data at once.
        /// </summary>
        private void grid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            var row = e.Row.DataContext as CdlRowWrapper;
            if (row == null)
                return;
            _loadedRows.Add(row);
            row.CellsChangedAction = CellsChanged;
            row.CellsChangedActionArg = e.Row;
            WpfTools.InvalidateRowData(e.Row, GetOriginalDisplayIndex);
        }

        /// <summary>
        /// Binds each cell to its own entry of the wrapper's Cells, chosen by the model index of
        /// the cell's column rather than its grid position; cells whose row item is not a
        /// CdlRowWrapper keep the inherited context.
        /// </summary>
        private void MyCell_Loaded(object sender, RoutedEventArgs e)
        {
            var dataGridCell = (DataGridCell)sender;
            var dataGridRow = WpfTools.GetVisualParent<DataGridRow>(dataGridCell);
            var rowWrap = dataGridRow.Item as CdlRowWrapper;
            if (rowWrap != null)
            {
                var index = GetOriginalDisplayIndex(dataGridCell.Column.DisplayIndex);
                dataGridCell.DataContext = rowWrap.Cells[index];
            }
        }

        /// <summary>
        /// Raised with the original sender and arguments whenever the grid, or an element inside
        /// it, gets focus.
        /// </summary>
        public event EventHandler GridFocused;

        private void grid_GotFocus(object sender, RoutedEventArgs e)
        {
            if (this.GridFocused != null)
            {
                this.GridFocused(sender, e);
            }
        }

        /// <summary>
        /// Enter in the date editor commits the edit and is marked handled.
        /// </summary>
        private void dateEditor_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                this.grid.CommitEdit();
            }
        }

        /// <summary>
        /// F1 in a column filter box opens help on column filters.
        /// </summary>
        private void tbxFilter_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
                HelpSystem.OpenHelp(HelpTopic.ColumnFilter);
        }

        /// <summary>
        /// On a horizontal scroll larger than a tiny threshold, replaces every header panel that is
        /// not currently visible with a newly loaded one bound to the mapped column model and puts
        /// it on the grid column at the same position.
        /// </summary>
        private void grid_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (Math.Abs(e.HorizontalChange) > .001)
            {

                var items = new List<int>();
                foreach (StackPanel stack in this._headers)
                {
                    if (!stack.IsVisible)
                    {
                        // Each header panel is a separate object, so IndexOf returns this panel's
                        // own position.
                        var idx = this._headers.IndexOf(stack);
                        items.Add(idx); 
                    }
                }

                foreach (var item in items)
                {

                    var header = (StackPanel)((DataTemplate)this.Resources["header"]).LoadContent();
                    ((StackPanel)header).DataContext = this._colModels[GetOriginalDisplayIndex(item)];
                    this._headers[item] = ((StackPanel)header);
                    ((DataGrid)this.grid).Columns[item].Header = header;
                } 
            }
        }

        private void mnuOpening(object sender, ContextMenuEventArgs e)
        {
            ContextMenuActionDispatcher.ContextMenuOpening();
        }

        private void mnuClosing(object sender, ContextMenuEventArgs e)
        {
            ContextMenuActionDispatcher.ContextMenuClosing();
        }

        /// <summary>
        /// Enter pushes the typed filter text to its binding source; Escape clears the text, pushes
        /// the empty value and returns focus to the grid.
        /// </summary>
        private void cbxSqlFilter_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var binding = this.cbxSqlFilter.GetBindingExpression(ComboBox.TextProperty);
                binding.UpdateSource();
            }
            if (e.Key == Key.Escape)
            {
                this.cbxSqlFilter.Text = "";
                var binding = this.cbxSqlFilter.GetBindingExpression(ComboBox.TextProperty);
                binding.UpdateSource();

                grid.Focus();
            }
        }

        /// <summary>
        /// Double-clicking a single selected entry in the column list scrolls its grid column into
        /// view on the current row; any exception from the scroll is ignored.
        /// </summary>
        private void lbxColumnsDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.lbxColumns.SelectedItems.Count == 1)
            {
                var column = (DisplayColumnModel)this.lbxColumns.SelectedItems[0];
                try
                {
                    this.grid.ScrollIntoView(this.grid.CurrentItem, column.RealColumn);
                }
                catch { }
            }
        }

        /// <summary>
        /// The SelectAll command toggles the column manager's visibility rather than selecting
        /// anything.
        /// </summary>
        private void SelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.Model != null)
            {
                this.Model.ToggleColumnManagerVisibility();
            }
        }
    }
}
