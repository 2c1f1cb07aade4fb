/*
 * Parses tabular text typed into an AvalonEdit document into an in-memory table for the editor
 * view. Every change to the text, the CSV delimiter or the source mode calls ChangedData.
 * ChangedData parses a snapshot of the text on a worker task, then publishes Data, the column
 * list, a stats line and any error message. The _loading and _reloadRequested flags merge changes
 * that arrive during a parse into one later reparse. The raw text and source mode can be saved to
 * and loaded from a file through SqlScriptRepeaterData.
 */
using TeldaVan.Core.Capabilities;
using TeldaVan.Core.ContentModels;
using TeldaVan.Core.GridView;
using TeldaVan.Core.Jobs;
using TeldaVan.Core.ProjectItems;
using TeldaVan.Core.Utility;
using DbShell.Core;
using DbShell.Core.Utility;
using DbShell.Driver.Common.CommonDataLayer;
using DbShell.Driver.Common.DbSchema;
using DbShell.Driver.Common.Interface;
using DbShell.Driver.Common.Structure;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TeldaVan.Core.DialogModels
{
    /// <summary>
    /// One entry per parsed column, rebuilt by SetColumnsDataStats after every parse.
    /// </summary>
    public class TabularDataEditorColumn
    {
        public TabularDataEditorModel Parent { get; set; }
        public string Name { get; set; }
    }

    public class TabularDataEditorModel : ViewModelBase
    {
        private TabularDataEditorSourceMode _sourceMode;
        List<TabularDataEditorColumn> _columns;

        public ICSharpCode.AvalonEdit.Document.TextDocument Document { get; private set; }

        /// <summary>
        /// Null when parsing failed or the source mode is not CSV.
        /// </summary>
        public InMemoryTable Data;

        public object Parent { get; set; }

        public List<TabularDataEditorColumn> Columns
        {
            get { return _columns; }
            set
            {
                _columns = value;
                NotifyChanged("Columns");
            }
        }

        private string _csvDelimiter = ",";

        /// <summary>
        /// Setting SourceMode here already starts a parse of the empty document. The TextChanged
        /// handler is attached only afterwards.
        /// </summary>
        public TabularDataEditorModel()
        {
            this.Document = new ICSharpCode.AvalonEdit.Document.TextDocument();
            this.SourceMode = TabularDataEditorSourceMode.Csv;
            this.Document.TextChanged += Document_TextChanged;
            this.Columns = new List<TabularDataEditorColumn>();
        }

        public string CsvDelimiter
        {
            get { return _csvDelimiter; }
            set
            {
                _csvDelimiter = value;
                this.ChangedData();
            }
        }

        void Document_TextChanged(object sender, System.EventArgs e)
        {
            this.ChangedData();
        }

        bool _loading;
        bool _reloadRequested;
        string _textData;

        /// <summary>
        /// A call that arrives during a running parse only raises _reloadRequested and returns.
        /// When the parse ends, a pending request schedules one new call at ApplicationIdle, and
        /// that call reads the latest text. For example, edits B and C arriving while the parse of
        /// A runs set the flag twice but cause a single reparse, of the text that contains C.
        /// </summary>
        private async void ChangedData()
        {
            // Cleared first because a call that goes on to parse reads the current text, which
            // covers any earlier request.
            this._reloadRequested = false;

            if (this._loading)
            {
                this._reloadRequested = true;
                return;
            }

            this._loading = true;

            // The text is copied on the calling thread so the worker task reads _textData and not
            // the document.
            this._textData = this.Document.Text;

            try
            {
                InMemoryTable data = await Task.Run(() => GetData());
                this.Data = data;
                SetColumnsDataStats();
                this.ErrorText = null;
            }
            catch (System.Exception ex)
            {
                // On failure the exception message is shown, and Data and the columns are cleared.
                this.ErrorText = ex.Message;
                this.Data = null;
                SetColumnsDataStats();
            }

            this._loading = false;

            if (_reloadRequested)
            {
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new System.Action(this.ChangedData));
            }
        }


        string _errorText;
        public string ErrorText
        {
            get { return _errorText; }
            set
            {
                _errorText = value;
                this.NotifyChanged("ErrorText");
                this.NotifyChanged("IsError");
            }
        }
        /// <summary>
        /// Derived from ErrorText, whose setter also raises the change notification for IsError.
        /// </summary>
        public bool IsError
        {
            get { return this._errorText != null; }
        }

        string _dataStatsText;
        public string DataStatsText
        {
            get { return _dataStatsText; }
            set
            {
                _dataStatsText = value;
                this.NotifyChanged("DataStatsText");
            }
        }

        private void SetColumnsDataStats()
        {
            if (this.Data != null)
            {
                this.Columns = this.Data.Structure.Columns.Select(x => new TabularDataEditorColumn { Parent = this, Name = x.Name }).ToList();
                DataStatsText = $"Columns: {this.Data.Structure.ColumnCount}, Rows: {this.Data.Rows.Count}";
            }
            else
            {
                this.Columns = new List<TabularDataEditorColumn>();
                DataStatsText = "(no data)";
            }
        }

        /// <summary>
        /// Only CSV mode is parsed. Any other mode yields null, which ChangedData shows as "(no
        /// data)" with no error.
        /// </summary>
        public InMemoryTable GetData()
        {
            switch (this.SourceMode)
            {
                case TabularDataEditorSourceMode.Csv:
                    return this.GetCsvData();
            }
            return null;
        }

        private InMemoryTable GetCsvData()
        {
            var csvFile = new CsvFile();
            // The delimiter text is converted by CsvFileProperties.GetCsvDelimiter before parsing.
            csvFile.Delimiter = CsvFileProperties.GetCsvDelimiter(this.CsvDelimiter);

            using (var inreader = csvFile.CreateBufferCsvReader(new System.IO.StringReader(this._textData)))
            {
                // The reader is disposed when the using block ends, right after the table is built
                // from it.
                return new InMemoryTable(inreader.Structure, inreader);
            }
        }

        public TabularDataEditorSourceMode SourceMode
        {
            get { return _sourceMode; }
            set
            {
                _sourceMode = value;
                this.NotifyChanged("SourceMode");
                this.ChangedData();
            }
        }

        public void SaveToFile(string fileName)
        {
            var data = GetRepeaterData();
            data.SaveToFile(fileName);
        }

        /// <summary>
        /// Only the raw text and the source mode are stored; CsvDelimiter is not part of the saved
        /// data.
        /// </summary>
        public SqlScriptRepeaterData GetRepeaterData()
        {
            return new SqlScriptRepeaterData { CsvData = this.Document.Text, SourceMode = this.SourceMode };
        }

        /// <summary>
        /// SourceMode is applied before the text, and each assignment triggers ChangedData. The
        /// second call falls under the reload guard if the first parse is still running.
        /// </summary>
        public void LoadFromFile(string fileName)
        {
            var data = SqlScriptRepeaterData.LoadFromFile(fileName);
            this.SourceMode = data.SourceMode;
            this.Document.Text = data.CsvData;
        }
    }
}
