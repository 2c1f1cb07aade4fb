/*
 * Grid tests for table views and query results over SQLite sample data. Each runs in its own
 * TestProject except the cell-data test, which uses TestEnv's database. OpenTable finds a table by
 * name in the current structure, opens it and asks for its rows, so tests can index rows and cells
 * straight away. The tests cover date-interval and text filters, highlighting, the Tables tool's
 * count and column layouts. They also cover searching through GoToRowMessage, following a
 * reference, the SQL built for saving edits, confirmation before edits are dropped, sorting query
 * results and the cell-data tool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using DbShell.Driver.Common.DmlFramework;
using TeldaVan.Core.GridView;
using TeldaVan.Core.ListModels;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.Project;
using TeldaVan.Core.Relations;
using TeldaVan.Core.Utility;
using Xunit;

namespace TeldaVan.Tests
{
    [Collection("Core")]
    public class DataGridTests
    {
        /// <summary>
        /// Single() needs exactly one table with that name. Open runs before WantData, and after
        /// both, RowCount and model[i] reflect the loaded rows.
        /// </summary>
        static TableViewModel OpenTable(string name)
        {
            var model = new TableViewModel(DatabaseConnection.CurrentStructure.Tables.Single(t => t.FullName.Name == name), DatabaseConnection.Current);
            model.Open();
            model.WantData();
            return model;
        }

        [Fact]
        public async Task Job10_TheDateColumnDropDownFiltersByThePickedInterval()
        {
            using (new TestProject())
            {
                var today = DateTime.Today;
                // Turns one date D into two SQL literals joined by "', '": D as yyyy-MM-dd for
                // Day, and D at 10:00:00 for At.
                Func<DateTime, string> dayAndTime = d => d.ToString("yyyy-MM-dd") + "', '" + d.AddHours(10).ToString("yyyy-MM-dd HH:mm:ss");
                // Rows: 1 is yesterday, 2 today, 3 January 15 of next year, and 4 is all NULL.
                // Yesterday is never in 'Today' and row 3 is always in 'Next year', whatever day
                // the test runs, so each pick keeps one known row.
                await DatabaseConnection.Switch(TestProject.AddSqlite("visits", "CREATE TABLE Visits (Id INTEGER PRIMARY KEY, At DATETIME, Day DATE);"
                    + $"INSERT INTO Visits (Id, Day, At) VALUES (1, '{dayAndTime(today.AddDays(-1))}'), (2, '{dayAndTime(today)}'), (3, '{dayAndTime(new DateTime(today.Year + 1, 1, 15))}'), (4, NULL, NULL);"));
                var model = OpenTable("Visits");
                // The integer Id column gets no time-interval drop-down.
                Assert.Null(model.GetFilter(model.Display.Columns[0]).TimeInterval);
                // DisplayColumnModel (WPF column) doesn't load here; its Filter is model.GetFilter(column).
                // Day holds 'yyyy-MM-dd' text: a day's rows are those SQL gives for it.
                foreach (var filter in model.Display.Columns.Skip(1).Select(model.GetFilter))
                {
                    var dropDown = filter.TimeInterval;
                    // Labels are indexed by the PredefinedTimeInterval enum, so the enum and the
                    // label array must keep the same order.
                    Assert.Equal("This week", dropDown.PredefinedIntervals[(int)PredefinedTimeInterval.ThisWeek]);
                    foreach (var pick in new[] { Tuple.Create("Today", 2L), Tuple.Create("Next year", 3L) })
                    {
                        // A pick is applied through Opened, a new index, then Closed. Each pick
                        // replaces the previous one, since 'Next year' after 'Today' still leaves
                        // row 3.
                        dropDown.Opened();
                        dropDown.SelectedIntervalTypeIndex = Array.IndexOf(dropDown.PredefinedIntervals, pick.Item1);
                        dropDown.Closed();
                        Assert.Equal(1, model.RowCount);
                        Assert.Equal(pick.Item2, model[0].Cells[0].Value);
                    }
                    // Typing today's date into the same filter also keeps only row 2, for the
                    // DATETIME and the DATE column alike; null clears it.
                    filter.SetFilterCommand.Execute(today.ToString("yyyy-MM-dd"));
                    Assert.Equal(2L, model.Cast<CdlRowWrapper>().Single().Cells[0].Value);
                    filter.SetFilterCommand.Execute(null);
                }
                // With every filter cleared, all four rows return, the NULL row included. Row 2's
                // At comes back as a DateTime value.
                Assert.Equal(4, model.RowCount);
                Assert.Equal(today.AddHours(10), model[1].Cells[1].Value);
            }
        }

        [Fact]
        public async Task Job13_HighlightMarksTheFoundCellsAndTellsTheGrid()
        {
            using (new TestProject())
            {
                await TestProject.Connect();
                var model = OpenTable("Orders");
                // Row 1 is order 11, whose CustomerId is 1.
                var found = model[1].Cells[1];
                var raised = new List<string>();
                found.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
                Assert.Equal(1L, found.Value);

                // Only the named column is tested: order 10's CustomerId 2 and order 11's Id cell
                // stay unmarked.
                model.Highlight(new ColumnValueCondition { ColumnIndex = 1, Text = "1" });

                Assert.Contains("IsHighlighted", raised);
                Assert.True(found.IsHighlighted);
                Assert.False(model[0].Cells[1].IsHighlighted);
                Assert.False(model[1].Cells[0].IsHighlighted);
            }
        }

        [Fact]
        public async Task TablesToolCountsTheFilteredTablesOfTheLoadedStructure()
        {
            using (new TestProject())
            {
                // The tool is fetched before connecting, so the asserts show it reloads when the
                // connection switches.
                var tool = (TablesViewModel)MainWindowModel.Instance.ToolsByName["Tables"];
                await TestProject.Connect();
                Assert.False(tool.IsLoading);
                Assert.Equal("Tables (2)", tool.HeaderText);

                tool.SearchCommand.Execute("cust");
                Assert.Equal("Tables (1)", tool.HeaderText);
                // A whitespace-only search counts as no filter.
                tool.SearchCommand.Execute(" ");
                Assert.Equal("Tables (2)", tool.HeaderText);
            }
        }

        [Fact]
        public async Task ChosenColumnLayoutIsAppliedToTheGrid()
        {
            using (new TestProject())
            {
                await TestProject.Connect();
                var model = OpenTable("Orders");
                var choose = model.Display.CreateColumnChooseModel(false);
                // Hiding Total leaves Id and CustomerId active. Moving the second of them up one
                // place gives CustomerId, Id.
                choose.SetActive("Total", false);
                choose.Move(choose.ActiveColumns[1], -1);

                // The layout is passed to MainWindowModel, not to the table model, and still
                // reaches the opened grid.
                MainWindowModel.Instance.SetColumnLayout(choose.GetLayout());
                Assert.Equal(new[] { "CustomerId", "Id" }, model.Display.Columns.Select(c => c.Name).ToArray());
                choose.Reset();
                Assert.Equal(3, choose.ActiveColumns.Count);
            }
        }

        /// <summary>
        /// Rows are order 10 (customer 2, total 5.5), 11 (customer 1, total 7) and 12 (customer 2,
        /// total 9). Rows 1 and 2 each meet only one condition, yet both are found, so one holding
        /// condition is enough. From no row, next gives 1; from 1, next gives 2; from 2, previous
        /// gives 1.
        /// </summary>
        [Theory]
        [InlineData(null, true, 1)]
        [InlineData(1, true, 2)]
        [InlineData(2, false, 1)]
        public async Task SearchFindsTheNextOrPreviousRowWhereEveryConditionHolds(int? current, bool next, int expected)
        {
            using (new TestProject())
            {
                await TestProject.Connect();
                var model = OpenTable("Orders");
                model.CurrentRow = current == null ? null : model[current.Value];
                var condition = new DmlfOrCondition();
                condition.Conditions.Add(new ColumnValueCondition { ColumnIndex = 1, Text = "1" });
                condition.Conditions.Add(new ColumnValueCondition { ColumnIndex = 2, Text = "9" });
                int? found = null;
                // The result arrives as a GoToRowMessage on the default messenger, not as a return
                // value.
                Messenger.Default.Register<GoToRowMessage>(this, m => found = m.Row);
                try
                {
                    if (next) model.FindNext(condition); else model.FindPrev(condition);
                    // The test polls for both the message and IsSearching turning false before it
                    // reads found.
                    TestProject.WaitFor(() => found != null && !model.IsSearching);
                    Assert.Equal(expected, found);
                }
                finally
                {
                    // Unregistering in finally keeps this handler from catching messages sent in
                    // later tests.
                    Messenger.Default.Unregister<GoToRowMessage>(this);
                }
            }
        }

        [Fact]
        public async Task FollowingAReferenceOpensTheReferencedRow()
        {
            using (var project = new TestProject())
            {
                await TestProject.Connect();
                var orders = OpenTable("Orders");
                // For order 10, the first group offers exactly one customer row and the second
                // group is empty. Choosing that row and returning true confirms the dialog.
                project.Dialog.Answers["ShowChooseReferenceWindow"] = args =>
                {
                    var choose = (ChooseReferenceViewModel)args[0];
                    Assert.Empty(choose.Groups[1].Items);
                    choose.SelectedValue = choose.Groups[0].Items.Single();
                    return true;
                };

                // Order 10 refers to customer 2, so the new active document shows Customers
                // narrowed to Bob.
                orders.OpenReference(orders[0], false);
                var customers = (TableViewModel)MainWindowModel.Instance.ActiveDocument;
                // Tells the main window the document is closed so it is not left open for later
                // tests; the model is still read below.
                MainWindowModel.Instance.ClosedDocument(customers);
                Assert.Equal("Customers", customers.Table.FullName.Name);
                customers.WantData();
                Assert.Equal(1, customers.RowCount);
                Assert.Equal("Bob", customers[0].Row[1]);
            }
        }

        [Fact]
        public async Task Job12_EditSqlOpensStatementsThatRunWithTheirParameters()
        {
            using (var project = new TestProject())
            {
                // No key: the values read find each row, dates in the text form they are stored in.
                await DatabaseConnection.Switch(TestProject.AddSqlite("visits", "CREATE TABLE Visits (Who TEXT, Day DATE, At DATETIME);"
                    + "INSERT INTO Visits VALUES ('Ann', '2026-01-05', '2024-05-03T10:00:00'), ('Bob', '2026-01-06', '2026-01-01 10:00:00');"));
                // Both edits stay in memory. The apostrophe and comma check how the generated SQL
                // quotes values.
                var visits = OpenTable("Visits");
                visits[0].Cells[0].Value = "O'Neil, Ann";
                visits[1].Cells[0].Value = "Bobby";
                string text = null;
                // The answer captures the SQL offered for confirmation and declines, so SaveToFile
                // returns false and writes nothing.
                project.Dialog.Answers["ConfirmSql"] = args => { text = (string)args[0]; return false; };
                Assert.False(visits.SaveToFile());

                var sql = new SqlViewModel();
                // Executing the captured script in a SQL document applies both updates, so the
                // script is complete on its own.
                sql.SetEditorText(text);
                sql.Execute();
                Assert.Equal("Command executed", sql.Message);
                // Reopening reads the rows back from the database, not from the edited model.
                visits = OpenTable("Visits");
                Assert.Equal(new[] { "O'Neil, Ann", "Bobby" }, visits.Cast<CdlRowWrapper>().Select(r => r.Cells[0].Value).ToArray());

                // A date picked into the DATE column is saved by OK in the text form its rows hold.
                project.Dialog.Answers["ConfirmSql"] = args => true;
                visits[1].Cells[1].Value = new DateTime(2026, 2, 1);
                Assert.True(visits.SaveToFile());
                // A raw query skips the grid's conversions, so the check sees exactly what was
                // stored.
                using (var conn = DatabaseConnection.Current.Connect())
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT Day FROM Visits WHERE Who = 'Bobby'";
                    Assert.Equal("2026-02-01", cmd.ExecuteScalar());
                }
            }
        }

        [Fact]
        public async Task Job12_SortingOrFilteringAsksBeforeUnsavedEditsAreDropped()
        {
            using (var project = new TestProject())
            {
                await TestProject.Connect();
                var orders = OpenTable("Orders");
                // An unsaved edit: order 10's Total is set to the text "1".
                orders[0].Cells[2].Value = "1";
                // With no answer set, ConfirmWithCancel gets the recorder's default reply. The
                // sort, column layout, column filter and SQL filter changes are each withheld and
                // the edit is kept, as the asserts show.
                orders.SetSort(orders.Display.Columns[2], true);
                orders.SetColumnLayout(new List<string> { orders.AllColumns[0].UniquePath });
                var total = orders.GetFilter(orders.Display.Columns[2]);
                total.SetFilterCommand.Execute("<6");
                orders.SqlFilter = "Id > 11";
                Assert.Empty(orders.CurrentSort);
                Assert.Null(total.FilterText);
                Assert.Null(orders.SqlFilter);
                Assert.Equal(3, orders.Display.Columns.Count);
                Assert.Equal("1", orders[0].Cells[2].Value);

                // Answering false lets the change go ahead and drops the edit. The filter Id > 10
                // then leaves orders 11 and 12 with their stored totals 7 and 9.
                project.Dialog.Answers["ConfirmWithCancel"] = args => false;
                orders.SqlFilter = "Id > 10";
                Assert.False(orders.IsModified);
                Assert.Equal(new object[] { 7.0, 9.0 }, orders.Cast<CdlRowWrapper>().Select(r => r.Cells[2].Value).ToArray());
                // Five confirmations: one for each of the four withheld changes plus the accepted
                // one.
                Assert.Equal(5, project.Dialog.Calls.Count(c => c == "ConfirmWithCancel"));
            }
        }

        [Fact]
        public async Task Job17_QueryResultSortsAndFiltersLikeATable()
        {
            using (new TestProject())
            {
                await TestProject.Connect();
                var sql = new SqlViewModel();
                // Two result columns are named Id, so the test addresses columns by position.
                sql.SetEditorText("SELECT o.Id, o.Total, c.Id, c.Name FROM Orders o JOIN Customers c ON c.Id = o.CustomerId");
                sql.Execute();
                var result = sql.Result;
                result.WantData();
                Assert.Equal(new[] { "Id", "Total", "Id", "Name" }, result.Display.Columns.Select(c => c.Name).ToArray());

                // true sorts descending: totals 9, 7 and 5.5 give orders 12, 11 and 10.
                result.SetSort(result.Display.Columns[1], true);
                Assert.Equal(new object[] { 12L, 11L, 10L }, result.Cast<CdlRowWrapper>().Select(r => r.Cells[0].Value).ToArray());
                // false sorts ascending by customer Id, giving 1, 2, 2.
                result.SetSort(result.Display.Columns[2], false);
                Assert.Equal(new object[] { 1L, 2L, 2L }, result.Cast<CdlRowWrapper>().Select(r => r.Cells[2].Value).ToArray());
                result.SqlFilter = "Total < 9";
                result.GetFilter(result.Display.Columns[2]).SetFilterCommand.Execute("2");
                // Total < 9 removes order 12, and the text filter 2 on the customer Id column
                // removes order 11, so the SQL and column filters apply together.
                Assert.Equal(10L, result.Cast<CdlRowWrapper>().Single().Cells[0].Value);
                result.Close();
            }
        }

        [Fact]
        public void Job15_CellDataToolShowsTheCurrentCellWhileVisible()
        {
            // Runs in TestEnv's shared project, not a TestProject. The asserts rely on its
            // Customers table having Bob at row index 1.
            TestEnv.Init();
            var cellData = (CellDataViewModel)MainWindowModel.Instance.ToolsByName["CellData"];
            var grid = OpenTable("Customers");
            try
            {
                // The control reports its visibility; the grid's selection change (grid_SelectedCellsChanged) sets the current cell.
                cellData.ControlVisible = true;
                // CurrentRow and CurrentColumn are set first; SetSelection then makes the tool
                // read column 1 of row 1.
                grid.CurrentRow = grid[1];
                grid.CurrentColumn = 1;
                grid.SetSelection(new CdlSelectedCollection(), false);
                Assert.Equal("Bob", cellData.Text);
                // HexText gives one space-separated two-digit hex pair per byte of the text.
                Assert.Equal("42 6F 62", cellData.HexText);

                // While hidden, the tool ignores selection changes, so moving to row 2 leaves Text
                // at Bob.
                cellData.ControlVisible = false;
                grid.CurrentRow = grid[2];
                grid.SetSelection(new CdlSelectedCollection(), false);
                Assert.Equal("Bob", cellData.Text);
            }
            finally
            {
                // Reset in finally so the shared tool ends hidden and the grid is closed even when
                // an assert fails.
                cellData.ControlVisible = false;
                grid.Close();
            }
        }
    }
}
