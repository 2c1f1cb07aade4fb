/*
 * Declares the dialogs and message boxes the core view models use to ask the user something, so
 * they can do so without depending on any window code. The boolean methods report whether the user
 * confirmed. Most of them take the view model the dialog edits, so the caller reads the user's
 * choices back from that model afterwards.
 */
using System;
using DbShell.Driver.Common.Structure;
using TeldaVan.Core.Diagrams;
using TeldaVan.Core.DialogModels;
using TeldaVan.Core.Filtering;
using TeldaVan.Core.GridView;
using TeldaVan.Core.Project;
using TeldaVan.Core.Relations;

namespace TeldaVan.Core.Interfaces
{
    public interface IDialogService
    {
        void ShowError(Exception err);
        void Info(string message);
        void Error(string message);
        bool Confirm(string message);
        bool? ConfirmWithCancel(string message);
        /// <summary>
        /// The grid save shows every UPDATE statement here; false leaves the edits pending.
        /// </summary>
        bool ConfirmSql(string sql, DatabaseConnection connection);
        void InfoFindReplace(string message);
        string EditFilterBox(string defValue = null);
        bool CustomAutoFilterDialog(CustomAutoFilterModelBase model);
        bool ShowTimeIntervalDialog(TimeIntervalEditorModel model);
        bool ShowReplacementMacroDialog(ShowReplaceMacroDialogModel model);
        bool ShowMergeModelWindow(MergeModelDialogModel model);
        /// <summary>
        /// Returns the name the user entered, starting from the given default.
        /// </summary>
        NameWithSchema NameWithSchemaWindow(string msg, NameWithSchema defname);
        void ShowProcessWindow(ProcessViewModel process);
        void ShowChooseDiagramWindows(DiagramViewModel model);
        bool ShowLicensingDialog(LicenseWindowModel model);
        bool NewDialog(NewDialogModel model);
        bool ShowOptionsDialog(OptionsModel model);
        void ShowAboutWindow(AboutWindowViewModel model);
        bool ShowConnectionDialog(StoredConnection model);
        bool ChooseDatabase(ChooseDatabaseDialogModel model);
        bool EditMultiDatabase(MultiDatabaseDialogModel model);
        bool SwitchConnection(SwitchConnectionDialogModel model);
        /// <summary>
        /// Takes the whole grid model, whose columns the dialog edits.
        /// </summary>
        void ShowChooseColumnsWindow(TableDataViewModelBase table);
        void ShowSearchDataWindow(SearchDataDialogModel searchDataModel);
        bool ShowChooseReferenceWindow(ChooseReferenceViewModel model);
        bool ShowLineNumberDialog(LineNumberDialogModel model);
        bool ShowInMap(Maps.ShowInMapDialogModel model);
        bool ShowMapProviderDialog(Maps.MapProviderDialogModel model);
        bool FavoriteDialog(FavoriteDialogViewModel model);
        bool SaveWorkspace(WorkspaceDialogModel model);
        void LayoutWizard(LayoutWizardModel model);
    }
}
