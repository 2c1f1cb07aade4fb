/*
 * Models behind the application's smaller dialogs. Most hold values that the dialog binds and the
 * caller reads afterwards, while a few act at once by sending a layout message or creating a new
 * item. OptionsModel works on copies of the settings that Save writes back. DatabaseChooserModel
 * stores only a connection name and resolves it against the project's connections whenever it is
 * read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using DbShell.Driver.Common.DmlFramework;
using DbShell.Driver.Common.Structure;
using DbShell.Driver.Common.Utility;
using GalaSoft.MvvmLight.Messaging;
using TeldaVan.Core.ContentModels;
using TeldaVan.Core.DbShellApi;
using TeldaVan.Core.GridView;
using TeldaVan.Core.Messages;
using TeldaVan.Core.ModelSync;
using TeldaVan.Core.Project;
using TeldaVan.Core.ProjectItems;
using TeldaVan.Core.Settings;
using TeldaVan.Core.TreeModel;
using TeldaVan.Core.Utility;

namespace TeldaVan.Core.DialogModels
{
    public class LayoutWizardModel
    {
        public void ActivateClassic() => Messenger.Default.Send(new LoadWorkspaceLayout { PredefinedLayoutName = "TeldaVan.Data.Classic.layout" });

        public void ActivateModern() => Messenger.Default.Send(new LoadWorkspaceLayout { PredefinedLayoutName = "TeldaVan.Data.Modern.layout" });
    }

    public class AboutWindowViewModel
    {
        public string Version => VersionInfo.Version;
    }

    public class CloseAboutBoxMessage
    {
    }

    public class NameWithSchemaDialogModel
    {
        public NameWithSchemaDialogModel(NameWithSchema defaultName)
        {
            // A null default name leaves Text null.
            Text = defaultName?.ToString();
        }

        public string Message { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// Parsed on every read, so it always follows the latest edit to Text.
        /// </summary>
        public NameWithSchema FullName => NameWithSchema.Parse(Text);
    }

    // One search condition: the column's text contains Value.
    public class SearchDataConditionModel : ViewModelBase
    {
        readonly SearchDataDialogModel _owner;

        public SearchDataConditionModel(SearchDataDialogModel owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Shares the owner's column list, so every condition offers the same columns.
        /// </summary>
        public List<DisplayColumnModel> Columns => _owner.Columns;
        public DisplayColumnModel Column { get; set; }
        public string Value { get; set; }

        public string ColumnPath
        {
            set
            {
                // Write-only: the path is looked up in the owner, and the view is told that Column
                // changed.
                Column = _owner.FindColumn(value);
                NotifyChanged("Column");
            }
        }

        public DmlfConditionBase GetCondition()
        {
            // Returns null when the column has no result index or the value is empty.
            if (Column?.Column.ResultIndex == null || string.IsNullOrEmpty(Value)) return null;
            return new ColumnValueCondition { ColumnIndex = Column.Column.ResultIndex.Value, Text = Value };
        }
    }

    // A project connection picked by name, kept in the owner's XML.
    public class DatabaseChooserModel : ViewModelBase
    {
        /// <summary>
        /// Only the name is stored; Connection resolves it on each read.
        /// </summary>
        string _connectionName;
        /// <summary>
        /// An item passed in directly, kept for when it differs from the project item of the same
        /// name.
        /// </summary>
        DatabaseProjectItem _given;

        public event Action DatabaseChanged;

        public bool IsChooseDatabase { get; set; }

        /// <summary>
        /// Empty when no project is open.
        /// </summary>
        public IEnumerable<DatabaseProjectItem> Connections => DatabaseProject.Instance?.GetItems<DatabaseProjectItem>() ?? Enumerable.Empty<DatabaseProjectItem>();

        [XmlElem]
        public string ConnectionName
        {
            get { return _connectionName; }
            set
            {
                _connectionName = value;
                // Notifies a change of Connection, which is derived from the name, and then raises
                // DatabaseChanged.
                NotifyChanged("Connection");
                DatabaseChanged?.Invoke();
            }
        }

        public DatabaseProjectItem Connection
        {
            get
            {
                var item = Connections.FirstOrDefault(x => x.Name == ConnectionName);
                // The given item wins when its name matches and its connection string differs from
                // the project item's, which includes having no project item with that name.
                // Otherwise the project item is returned, or null.
                return _given != null && _given.Name == ConnectionName && _given.FullConnectionString != item?.FullConnectionString ? _given : item;
            }
            // _given is set before the name, so the change notification and DatabaseChanged
            // already see it.
            set { _given = value; ConnectionName = value?.Name; }
        }

        public void SetConnection(DatabaseProjectItem connection) => Connection = connection;

        public string GetDbShellConnection() => Connection == null ? null : "sqlserver://" + Connection.FullConnectionString;
    }

    public class ProcessesViewModel : ToolViewModel
    {
        public override string HeaderText => "Processes";
        public ObservableCollection<ProcessViewModel> Processes { get; } = new ObservableCollection<ProcessViewModel>();
    }

    public class NewDialogModel
    {
        public NewDialogModel()
        {
            // Preselects the item marked default, else the first item, else null when there are no
            // items.
            SelectedItem = Items.FirstOrDefault(x => x.IsDefault) ?? Items.FirstOrDefault();
        }

        public List<NewDialogItem> Items => ModuleManager.Instance.NewDialogItems;
        public NewDialogItem SelectedItem { get; set; }

        /// <summary>
        /// Does nothing when no item is selected.
        /// </summary>
        public void Create() => SelectedItem?.Create();
    }

    // Copies of the settings, written back by Save when the dialog is confirmed.
    public class OptionsModel
    {
        public int FontSize { get; set; } = GeneralSettings.Default.FontSize;
        public CompletionSettings Completion { get; } = new CompletionSettings
        {
            DisableCompletion = CompletionSettings.Default.DisableCompletion,
            OpenAfterDot = CompletionSettings.Default.OpenAfterDot,
            OpenAfterKeyword = CompletionSettings.Default.OpenAfterKeyword,
            OpenWhenTyping = CompletionSettings.Default.OpenWhenTyping,
            CommitBySpace = CompletionSettings.Default.CommitBySpace,
            CommitCharacters = CompletionSettings.Default.CommitCharacters,
        };

        /// <summary>
        /// Writes each copied completion field back to the shared defaults and saves both settings
        /// objects. Closing without Save leaves the settings unchanged.
        /// </summary>
        public void Save()
        {
            var completion = CompletionSettings.Default;
            completion.DisableCompletion = Completion.DisableCompletion;
            completion.OpenAfterDot = Completion.OpenAfterDot;
            completion.OpenAfterKeyword = Completion.OpenAfterKeyword;
            completion.OpenWhenTyping = Completion.OpenWhenTyping;
            completion.CommitBySpace = Completion.CommitBySpace;
            completion.CommitCharacters = Completion.CommitCharacters;
            completion.Save();
            GeneralSettings.Default.FontSize = FontSize;
            GeneralSettings.Default.Save();
        }
    }

    // Asks for the value of one ${macro} of a script.
    public class ShowReplaceMacroDialogModel
    {
        public ShowReplaceMacroDialogModel(string macro)
        {
            Macro = macro;
        }

        public string Macro { get; }
        /// <summary>
        /// For a macro "table" the prompt reads "Value of table".
        /// </summary>
        public string Message => "Value of " + Macro;
        public string Value { get; set; }
    }

    public class MergeModelDialogModel
    {
        public MergeModelDialogModel(IEnumerable<ModelSyncDiffItem> items)
        {
            // Copies the items into a list, so the sequence is enumerated only once, here.
            Items = items.ToList();
        }

        public List<ModelSyncDiffItem> Items { get; }
    }

    public class MultiDatabaseDialogModel : SelectConnectionModel
    {
        public MultiDatabaseDialogModel() : base(TreeMode.CheckDatabases)
        {
        }
    }

    public class ChooseDatabaseDialogModel : SelectConnectionModel
    {
        public ChooseDatabaseDialogModel() : base(TreeMode.CheckDatabases)
        {
        }

        /// <summary>
        /// The first selected database, or null when none is selected.
        /// </summary>
        public DatabaseProjectItem Database => SelectedDatabases.FirstOrDefault();
    }
}
