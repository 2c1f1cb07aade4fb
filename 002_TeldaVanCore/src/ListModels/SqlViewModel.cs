using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using DbShell.Common;
using DbShell.Core.Runtime;
using DbShell.Driver.Sqlite;
using GalaSoft.MvvmLight.Messaging;
using ICSharpCode.AvalonEdit.Document;
using TeldaVan.Core.ContentModels;
using TeldaVan.Core.DbShellApi;
using TeldaVan.Core.DialogModels;
using TeldaVan.Core.GridView;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.Maps;
using TeldaVan.Core.Project;
using TeldaVan.Core.ProjectItems;
using TeldaVan.Core.Utility;

namespace TeldaVan.Core.ListModels
{
    public class SqlProjectItem : ContentBasedProjectItem
    {
        public SqlProjectItem(DatabaseProject project) : base(project)
        {
        }

        public override string Extension => "sql";
    }

    public class DbshProjectItem : ContentBasedProjectItem
    {
        public DbshProjectItem(DatabaseProject project) : base(project)
        {
        }

        public override string Extension => "dbsh";
    }

    // A text document whose text is edited in Document.
    public abstract class EditorDocumentViewModel : TextFileViewModel
    {
        protected EditorDocumentViewModel()
        {
            // Every change to Document, whether typed or set from code, marks the document as
            // modified.
            Document.TextChanged += (s, e) => Modify();
        }

        public TextDocument Document { get; } = new TextDocument();
        public override string GetEditorText() => Document.Text;
        public override void ReloadProjectItemsViewModel() => MainWindowModel.Instance.FilesViewModel.Reload();

        /// <summary>
        /// Loading text into the editor must not count as an edit: setting Document.Text raises
        /// TextChanged, which calls Modify, so Unmodify has to come after it.
        /// </summary>
        public override void SetEditorText(string value)
        {
            Document.Text = value;
            Unmodify();
        }
    }

    // SQL window: Execute asks for the ${macro} values, runs the text on the current connection
    // and shows the rows of a query in Result.
    public class SqlViewModel : EditorDocumentViewModel
    {
        public SqlViewModel()
        {
            // Execute and ExecuteRepeated need a current connection; ExecuteRepeated also needs
            // repeater data. It reads the _repeaterData field rather than RepeaterData, so
            // checking whether it can run never creates the editor model.
            ExecuteCommand = new RelayCommand(x => Execute(), x => DatabaseConnection.Current != null);
            // The map dialog gets _executedSql, the text as last run with its macros replaced, not
            // the current editor text. It is enabled only while a result grid exists.
            ShowInMapCommand = new RelayCommand(x => ShowInMapDialogModel.Show(_executedSql, HeaderText, m => { Message = m; NotifyChanged("Message"); }), x => Result != null);
            ExecuteRepeatedCommand = new RelayCommand(x => ExecuteRepeated(), x => DatabaseConnection.Current != null && _repeaterData?.Data != null);
            SaveRepeaterDataCommand = new RelayCommand(x =>
            {
                var dlg = new Microsoft.Win32.SaveFileDialog { Filter = RepeaterDataFilter };
                if (dlg.ShowDialog() == true) RepeaterData.SaveToFile(dlg.FileName);
            });
            LoadRepeaterDataCommand = new RelayCommand(x =>
            {
                var dlg = new Microsoft.Win32.OpenFileDialog { Filter = RepeaterDataFilter };
                if (dlg.ShowDialog() == true) RepeaterData.LoadFromFile(dlg.FileName);
            });
        }

        const string RepeaterDataFilter = "XML files (*.xml)|*.xml";
        public ICommand SaveRepeaterDataCommand { get; }
        public ICommand LoadRepeaterDataCommand { get; }

        TabularDataEditorModel _repeaterData;
        /// <summary>
        /// Created on first use and kept for the life of the window, so the save and load commands
        /// and ExecuteRepeated all work on one editor model.
        /// </summary>
        public TabularDataEditorModel RepeaterData => _repeaterData ?? (_repeaterData = new TabularDataEditorModel());
        public ICommand ExecuteRepeatedCommand { get; }

        // Runs the script once for each row of RepeaterData; ${column} takes the row's value as a parameter.
        public void ExecuteRepeated()
        {
            // Each row supplies one parameter per column, @p0 for the first column and so on, in
            // column order.
            var data = RepeaterData.Data;
            var columns = data.Structure.Columns.Select(c => c.Name).ToList();
            // Only ${name} markers whose name is a column become parameters. With columns Id and
            // Name, "${Name}" becomes "@p1" and "${Id}" becomes "@p0". A marker naming no column
            // is left in the text unchanged.
            var sql = Regex.Replace(Document.Text, @"\$\{([^}]*)\}", m => columns.Contains(m.Groups[1].Value) ? "@p" + columns.IndexOf(m.Groups[1].Value) : m.Value);
            try
            {
                // One connection serves all rows; each row gets its own command, with every column
                // bound even when the text does not use it.
                using (var conn = DatabaseConnection.Current.Connect())
                {
                    foreach (var row in data.Rows)
                    {
                        using (var cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = sql;
                            for (int i = 0; i < columns.Count; i++)
                                TableDataViewModelBase.AddParameter(cmd, "@p" + i, row[i]);
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                // When no exception occurs, the count is the number of rows in the data. If a row
                // fails, the loop stops there and the exception message replaces the count. Rows
                // executed before the failure are not undone here.
                Message = data.Rows.Count + " repetition(s) executed";
            }
            catch (Exception ex)
            {
                Message = ex.Message;
            }
            NotifyChanged("Message");
        }

        public override string Extension => "sql";
        public override string GeneratedPrefix => "Query";
        protected override string DialogFilter => "SQL files (*.sql)|*.sql";
        protected override ContentBasedProjectItem CreateProjectItem() => new SqlProjectItem(DatabaseProject.Instance);

        public ICommand ExecuteCommand { get; }
        public ICommand RunCommand => ExecuteCommand;
        public ICommand ShowInMapCommand { get; }
        public SqliteStoragePagingModel Result { get; private set; }
        string _executedSql;
        public string Message { get; private set; }

        /// <summary>
        /// Cancelling any macro dialog abandons the run before the previous Result is closed, so
        /// the old grid and message stay as they were.
        /// </summary>
        public void Execute()
        {
            var sql = Document.Text;
            // Each distinct macro name is asked for once, and Replace then substitutes every
            // occurrence of it. The value is pasted into the text as typed, not bound as a
            // parameter.
            foreach (var macro in Regex.Matches(sql, @"\$\{([^}]*)\}").Cast<Match>().Select(m => m.Groups[1].Value).Distinct().ToList())
            {
                var model = new ShowReplaceMacroDialogModel(macro);
                if (!Injecting.Dialog.ShowReplacementMacroDialog(model)) return;
                sql = sql.Replace("${" + macro + "}", model.Value);
            }
            // The old result storage is closed before a new run. Result stays null if the run
            // fails or returns no columns.
            Result?.Close();
            Result = null;
            _executedSql = sql;
            try
            {
                using (var conn = DatabaseConnection.Current.Connect())
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    // Parameter values written after the statements of a grid's save, e.g. /* @p0 = 'a', @p1 = 2 */.
                    foreach (Match m in Regex.Matches(sql, @"/\* (?:(@\w+) = (N?'(?:[^']|'')*'|[^,\s]+),? )+\*/"))
                        for (int i = 0; i < m.Groups[1].Captures.Count; i++)
                            TableDataViewModelBase.AddParameter(cmd, m.Groups[1].Captures[i].Value, Literal(m.Groups[2].Captures[i].Value));
                    using (var reader = DatabaseConnection.CurrentFactory.CreateDataAdapter().AdaptReader(cmd.ExecuteReader()))
                    {
                        // A result set with at least one column is stored as rows. Statements that
                        // return no columns only report that the command ran.
                        if (reader.Structure != null && reader.Structure.ColumnCount > 0)
                        {
                            var storage = new SqliteStorage(reader.Structure);
                            while (reader.Read()) storage.Write(reader);
                            // All rows are written and flushed into the SQLite storage before the
                            // paging model is built over it and asked to display its first page.
                            storage.Flush();
                            Result = new SqliteStoragePagingModel(storage);
                            Result.Redisplay();
                            Message = storage.RowCount + " row(s)";
                        }
                        else Message = "Command executed";
                    }
                }
            }
            catch (Exception ex)
            {
                Message = ex.Message;
            }
            // Both properties are announced on the success and the failure path, so the view
            // always shows the latest result and message.
            NotifyChanged("Result");
            NotifyChanged("Message");
        }

        /// <summary>
        /// Turns a captured value into a parameter value. A quoted value, with or without the N
        /// prefix, loses its quotes and has doubled quotes undone. For N'it''s', the first quote is
        /// at index 1, the substring starts at 2 and is 3 characters shorter than the text, giving
        /// it''s and then it's. NULL gives null, integers give long, and any other text is parsed
        /// as a double with the invariant culture.
        /// </summary>
        static object Literal(string text)
        {
            if (text.EndsWith("'")) return text.Substring(text.IndexOf('\'') + 1, text.Length - text.IndexOf('\'') - 2).Replace("''", "'");
            if (text == "NULL") return null;
            return long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number) ? number : (object)double.Parse(text, CultureInfo.InvariantCulture);
        }
    }

    // DbShell script window; Run starts the script as a background process.
    public class DbshViewModel : EditorDocumentViewModel
    {
        public DbshViewModel()
        {
            // The script text is parsed when Run is pressed. The loaded object is cast to
            // IRunnable, and the cast throws if it is not one. The object is handed to the main
            // window, which starts it as a listed process titled with the window header.
            RunCommand = new RelayCommand(x => MainWindowModel.Instance.RunProcess((IRunnable)ShellLoader.LoadString(Document.Text), HeaderText));
        }

        public override string Extension => "dbsh";
        public override string GeneratedPrefix => "Script";
        protected override string DialogFilter => "DbShell scripts (*.dbsh)|*.dbsh";
        protected override ContentBasedProjectItem CreateProjectItem() => new DbshProjectItem(DatabaseProject.Instance);

        public ICommand RunCommand { get; }
    }

    // Shows the SQL that the modules' SQL generators make for the selected object.
    public class SqlPreviewViewModel : ToolViewModel
    {
        public SqlPreviewViewModel()
        {
            Messenger.Default.Register<SetGlobalAppObjectSelectionMessage>(this, m => Generate());
        }

        public override string HeaderText => "SQL preview";
        public TextDocument Document { get; } = new TextDocument();

        /// <summary>
        /// Only the first selected object is previewed. With no selection or no current connection
        /// factory, the method returns and the previous preview text stays.
        /// </summary>
        void Generate()
        {
            var obj = GlobalAppObjectSelection.Items.FirstOrDefault();
            if (obj == null || DatabaseConnection.CurrentFactory == null) return;
            var context = TeldaVanScripting.CreateShellContext();
            var sw = new StringWriter();
            // Each suitable generator writes a "-- name" line, then its SQL through a dumper
            // writing into the same StringWriter, then a blank line. Generators that are not
            // SqlGenerator instances are skipped.
            foreach (var generator in ModuleManager.Instance.SqlGenerators.OfType<SqlGenerator>().Where(g => g.SuitableFor(obj, context)))
            {
                sw.WriteLine("-- " + generator.DisplayName);
                generator.GenerateSql(sw, obj, DatabaseConnection.CurrentFactory.CreateDumper(sw), context);
                sw.WriteLine();
            }
            Document.Text = sw.ToString();
        }
    }
}
