/*
 * Base for object-view panes that fill themselves from a widget query. LoadItem clears the error,
 * calls BeforeLoadItem, runs CallLoadItem on a worker thread, and then calls AfterLoadItem.
 * CallLoadItem builds the SQL with GetQuery, opens the current connection and hands the adapted
 * reader to the subclass's DoLoadItem. Failures land in ErrorMessage and, when a designer editor
 * is attached, in its log. A flag stops a second load from starting while one runs, and PaneLoaded
 * fires after each attempt that gets past that flag.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TeldaVan.Core.Utility;
using TeldaVan.Core.Project;
using DbShell.Driver.Common.CommonDataLayer;
using DbShell.Driver.Common.Sql;
using TeldaVan.Core.GridView;
using System.Windows;
using TeldaVan.Core.Dialogs;
using TeldaVan.Core.Widgets.Editor;
using System.Diagnostics;
using DbShell.Driver.Sqlite;
using TeldaVan.Core.RecordHandler;
using System.Xml.Serialization;
using ICSharpCode.AvalonEdit.Document;
using DbShell.Driver.Common;
using System.Data.SqlClient;


#endregion

namespace TeldaVan.Core.ObjectView
{
    public abstract class PaneModelBase : ViewModelBase, IDisposable
    {
        string _errorMessage;
        public bool IsError
        {
            get { return _errorMessage != null; }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                // Both properties are raised only on a real change, because IsError is derived
                // from the message.
                if (_errorMessage == value) return;
                _errorMessage = value;
                NotifyChanged("ErrorMessage");
                NotifyChanged("IsError");
            }
        }

        public string GetQuery(string delim = ";")
        {
            // A row-select table widget on a table target ignores the widget query and lists the
            // whole table.
            if (_panedef.WidgetType == WidgetType.RowSelectTable &&
                _loadedItem.Target.IsTable)
            {
                return SqlDumper.Format(DatabaseConnection.CurrentFactory,
                                "^select * ^from %f", _loadedItem.Table);
            }

            // Falls back to a default query for the table; if that is null as well, no SQL is
            // built.
            string q = _panedef.Query??DataWidgetDefinition.CreateDefaultQuery(_loadedItem.Table);
            if (q == null) return null;
            string precmd = "";
            q = DatabaseConnection.ReplaceScriptVariables(q);
            if (_loadedItem.Target.IsTable)
            {
                // Table targets need exactly one key value, so a missing key or one with two or
                // more values yields no query.
                if (_loadedItem.PkValues == null || _loadedItem.PkValues.Length!=1) return null;
                // Declares the key as @value for the widget SQL to use. Example with delim ";":
                // "declare @value nvarchar(250);set @value=" followed by the key as SqlDumper
                // formats it, then ";".
                precmd += SqlDumper.Format(DatabaseConnection.CurrentFactory, 
                    "declare @value nvarchar(250)" + delim + 
                    "set @value=%v" + delim, 
                    _loadedItem.PkValues[0]);
            }

            if (Parameters != null)
            {
                foreach (var p in Parameters)
                {
                    // An empty mandatory parameter throws; LoadItem catches this and shows the
                    // message as the pane error.
                    if (String.IsNullOrEmpty(p.Value) && p.Definition.Mandatory)
                    {
                        throw new Exception("Value of mandatory parameter " + p.Definition.Name + " is not defined");
                    }
                    precmd += p.GetInitSql(delim);
                }
            }

            // Prefix statements and the query are joined by a newline, so with nothing to declare
            // the result is a newline followed by the query.
            return precmd + "\n" + q;
        }

        [System.Diagnostics.DebuggerStepThrough]
        public virtual async Task LoadItem()
        {
            // A call made while a load is running, for example from a property getter, returns at
            // once and does not raise PaneLoaded.
            if (_loadingItem) return;
            _loadingItem = true;
            try
            {
                ErrorMessage = null;
                BeforeLoadItem();
                // The query and DoLoadItem run off the calling thread; the code after the await
                // resumes on the awaiting context when there is one, so AfterLoadItem raises its
                // property changes there.
                await Task.Run(() => CallLoadItem());
                
                AfterLoadItem();
            }
            catch (SqlException err)
            {
                // SqlException is caught before the general case so that the editor receives the
                // whole exception, not only its text.
                ErrorMessage = err.Message;
                DispatchSqlException(err);
            }
            catch (Exception err)
            {
                ErrorMessage = err.Message;
                DispatchError(err.Message);
            }
            finally
            {
                _loadingItem = false;
            }

            // Raised after failures as well, since errors are caught above.
            if (PaneLoaded != null)
                PaneLoaded();
        }

        protected virtual void CallLoadItem()
        {
            var query = GetQuery(";");
            // A null query, for example for a table target without a single key value, means no
            // connection is opened and DoLoadItem is not called.
            if (query == null) return;
            var dataAdapter = DatabaseConnection.CurrentFactory.CreateDataAdapter();
            using (var conn = DatabaseConnection.OpenCurrentConnection())
            {
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = query;
                    using (var reader = cmd.ExecuteReader())
                    {
                        using (var adapter = dataAdapter.AdaptReader(reader))
                        {
                            DoLoadItem(adapter);
                        }
                    }
                }
            }
             
        }

        protected virtual void AfterLoadItem()
        {
           
        }
        protected virtual void BeforeLoadItem()
        {
           
        }

        protected virtual void DoLoadItem(ICdlReader reader)
        {

        }

        public event Action PaneLoaded;

        public virtual void Dispose()
        { }

        protected DataWidgetDefinition _panedef;

        public DataWidgetDefinition Definition
        {
            get { return _panedef; }
        }

        public ObjectViewTarget Target
        {
            get { return _loadedItem.Target; }
        }

        protected ObjectViewItem _loadedItem;

        public ObjectViewItem LoadedItem
        {
            get { return _loadedItem; }
        }

        public virtual bool IsInvariant
        {
            get { return false; }
        }

        public virtual void ChangedDataItem(ObjectViewItem item)
        {
            
        }

        bool _loadingItem;

        protected PaneModelBase(ObjectViewItem loadedItem, DataWidgetDefinition panedef)
        {
            _loadedItem = loadedItem;
            _panedef = panedef;
        }


        /// <summary>
        /// Detects a one-column result whose column name matches name, ignoring case, and passes
        /// the first row's value to call. Returns true on a match even when there are no rows; in
        /// that case neither call nor log runs. Example: column "Zoom", name "zoom" and value text
        /// "5" call call("5") and log "Setting default zoom=5".
        /// </summary>
        public static bool TestSetDefault(ICdlReader reader, string name, Action<string> call, Action<string> log)
        {
            if (reader.Structure.ColumnCount != 1 || 
                String.Compare(reader.Structure.Columns[0].Name, name, StringComparison.OrdinalIgnoreCase) != 0) return false;

            if (reader.Read())
            {
                var val = reader.SafeString(0);
                call(val);
                log(String.Format("Setting default {0}={1}", name, val));
            }
            return true;
        }


        /// <summary>
        /// The three Dispatch methods do nothing unless a WidgetDesignerModel is attached through
        /// LoadedInEditor.
        /// </summary>
        protected void DispatchInfo(string msg)
        {
            if (LoadedInEditor != null)
            {
                LoadedInEditor.DispatchLogInfo(msg);
            }
        }

        protected void DispatchError(string msg)
        {
            if (LoadedInEditor != null)
            {
                LoadedInEditor.DispatchLogError(msg);
            }
        }

        protected void DispatchSqlException(SqlException err)
        {
            if (LoadedInEditor != null)
            {
                LoadedInEditor.DispatchSqlException(err);
            }
        }

        /// <summary>
        /// GetQuery reads Parameters; when it is null, no parameter SQL is added. OwnerBrowser is
        /// the browser that row-selector panes push the chosen key to.
        /// </summary>
        public List<ObjectViewParameterValue> Parameters;
        public WidgetDesignerModel LoadedInEditor;
        public ObjectBrowserModel OwnerBrowser;


    }


}
