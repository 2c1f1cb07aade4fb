/*
 * Shows the application's dialogs and message boxes in the WPF desktop UI. Each method creates a
 * window, makes the main window its owner, and either binds the caller's model as its DataContext
 * or sets window properties, then shows it. For modal dialogs, acceptance is taken as the nullable
 * ShowDialog result being exactly true. Results reach the caller in one of two ways: the bound
 * model is edited in place by the window, or the method reads window properties after the dialog
 * closes. A few windows are opened modelessly and return at once, and the message boxes differ
 * only in their buttons and icon.
 */
using TeldaVan.MainWin;
using System;
using System.Collections.Generic;
using System.Windows;
using TeldaVan.DatabaseControls;
using TeldaVan.Core.Project;
using TeldaVan.Core.GridView;
using TeldaVan.Core.Filtering;
using TeldaVan.Windows;
using TeldaVan.Core.Interfaces;
using TeldaVan.Core.Sql;
using TeldaVan.Core.DialogModels;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.ContentModels;
using TeldaVan.Core.Relations;
using TeldaVan.Core.Maps;
using TeldaVan.Maps;
using DbShell.Driver.Common.Structure;
using TeldaVan.Core.Diagrams;

namespace TeldaVan
{
    public class DialogService : IDialogService
    {

        /// <summary>
        /// Returns true only if the user accepts; the edits themselves land in the passed model
        /// through binding, so on cancel the caller should not trust the model's state.
        /// </summary>
        public bool ShowConnectionDialog(StoredConnection model)
        {
            // ShowDialog returns bool?, and comparing to true maps both false and null to false;
            // the same pattern recurs in the methods below.
            return new EditConnectionWindow() { DataContext = model, Owner = MainWindow.Instance }.ShowDialog() == true;
        }

        public void ShowChooseColumnsWindow(TableDataViewModelBase table)
        {
            var wnd = new ChooseColumnsWindow();
            wnd.Owner = MainWindow.Instance;
            // The model is created before the window and kept in a local so its layout can still
            // be read after the dialog closes.
            var model = table.Display.CreateColumnChooseModel(false);
            wnd.DataContext = model;
            // On cancel nothing is applied, so the current column layout stays as it was.
            if (wnd.ShowDialog() == true)
            {
                var layout = model.GetLayout();
                // The chosen layout goes to the main window model's singleton rather than back
                // onto the passed table object.
                Core.MainWindow.MainWindowModel.Instance.SetColumnLayout(layout);
            }
        }

        /// <summary>
        /// Returns the edited Value when the user confirms and null otherwise; an accepted dialog
        /// whose Value is null also yields null, so callers cannot tell that case from a cancel.
        /// </summary>
        public string InputBox(string message, string defValue = null)
        {
            var dialog = new Windows.InputBoxWindow();
            dialog.Owner = MainWindow.Instance;
            dialog.Message = message;
            dialog.Value = defValue;
            if (dialog.ShowDialog() == true)
            {
                return dialog.Value;
            }
            return null;
        }

        /// <summary>
        /// Works like InputBox, with Variants supplying the combo choices; the returned Value is
        /// whatever the window holds on confirm and is not checked against the variants here.
        /// </summary>
        public string InputBoxWithCombo(string message, IEnumerable<string> variants, string defValue = null)
        {
            var dialog = new Windows.InputBoxWithComboWindow();
            dialog.Owner = MainWindow.Instance;
            dialog.Message = message;
            dialog.Value = defValue;
            dialog.Variants = variants;
            if (dialog.ShowDialog() == true)
            {
                return dialog.Value;
            }
            return null;
        }

        /// <summary>
        /// The ShowDialog result is ignored, and the window's own Result is returned, so that
        /// window alone decides what a cancel produces.
        /// </summary>
        public string EditFilterBox(string defValue = null)
        {
            var dialog = new Windows.EditFilterWindow();
            dialog.Owner = MainWindow.Instance;
            dialog.Value = defValue;
            dialog.ShowDialog();
            return dialog.Result;
        }

        public bool CustomAutoFilterDialog(CustomAutoFilterModelBase model)
        {

            return new Windows.CustomAutoFilterWindow()
            {
                Owner = MainWindow.Instance,
                DataContext = model
            }.ShowDialog() == true;
        }

        /// <summary>
        /// Any answer other than Yes, including closing the box, counts as false.
        /// </summary>
        public bool Confirm(string message)
        {
            var res = MessageBox.Show(MainWindow.Instance, message, "SQL Database Studio", MessageBoxButton.YesNo, MessageBoxImage.Question);
            return res == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Yes gives true and No gives false; Cancel, or closing the box, gives null, so callers
        /// must handle all three values.
        /// </summary>
        public bool? ConfirmWithCancel(string message)
        {
            var res = MessageBox.Show(MainWindow.Instance, message, "SQL Database Studio", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            if (res == MessageBoxResult.Yes) return true;
            if (res == MessageBoxResult.No) return false;
            return null;
        }

        public void Info(string message)
        {
            MessageBox.Show(MainWindow.Instance, message, "SQL Database Studio", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public void Warn(string message)
        {
            MessageBox.Show(MainWindow.Instance, message, "SQL Database Studio", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        public void Error(string message)
        {
            MessageBox.Show(MainWindow.Instance, message, "SQL Database Studio", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// With a null connection, no label is set and no warning is shown. With a non-null
        /// connection, the label shows its friendly name, and the warning is raised only when it
        /// differs from DatabaseConnection.Current. For example, running SQL on a second open
        /// connection while another is active raises the warning.
        /// </summary>
        public bool ConfirmSql(string sql, DatabaseConnection connection)
        {
            var dlg = new ConfirmDatabaseChangesWindow();
            dlg.Owner = MainWindow.Instance;
            dlg.SqlText = sql;
            if (connection != null) dlg.ConnectionLabel = connection.Item.UserFriendlyName;
            dlg.ConnectionWarning = (connection != null && connection != DatabaseConnection.Current);
            return dlg.ShowDialog() == true;
        }

        public bool ShowChooseReferenceWindow(ChooseReferenceViewModel model)
        {
            return new ChooseReferenceWindow()
            {
                Owner = MainWindow.Instance,
                DataContext = model,
            }.ShowDialog() == true;
        }

        /// <summary>
        /// The ShowDialog result is ignored, and the window's Result is returned as set by
        /// CustomConfirmWindow, so what null or each number means is defined there.
        /// </summary>
        public int? ConfirmCustom(string message, params string[] buttons)
        {
            var dlg = new CustomConfirmWindow(message, buttons);
            dlg.Owner = MainWindow.Instance;
            dlg.ShowDialog();
            return dlg.Result;
        }


        /// <summary>
        /// Modal with no result; it blocks until the user closes the error window.
        /// </summary>
        public void ShowError(Exception err)
        {
            new ErrorWindow(err) { Owner = MainWindow.Instance }.ShowDialog();
        }

        public bool NewDialog(NewDialogModel model)
        {
            return new NewDialogWindow() { Owner = MainWindow.Instance, DataContext = model }.ShowDialog() == true;
        }

        public bool ShowOptionsDialog(OptionsModel model)
        {
            return new OptionsWindow() { Owner = MainWindow.Instance, DataContext = model }.ShowDialog() == true;
        }

        public bool ShowLicensingDialog(LicenseWindowModel model)
        {
            return new EnterLicenseWindow() { Owner = MainWindow.Instance, DataContext = model }.ShowDialog() == true;
        }


        public bool ShowReplacementMacroDialog(ShowReplaceMacroDialogModel model)
        {
            return new ShowReplaceMacroDialogWindow() { Owner = MainWindow.Instance, DataContext = model }.ShowDialog() == true;
        }

        /// <summary>
        /// Opened with Show rather than ShowDialog, so this returns immediately and the window
        /// keeps working on the model while the caller continues.
        /// </summary>
        public void ShowChooseDiagramWindows(DiagramViewModel model)
        {
            new ChooseDiagramTablesWindow() { Owner = MainWindow.Instance,DataContext = model }.Show();
        }

        public bool FavoriteDialog(FavoriteDialogViewModel model)
        {
            return new FavoritePropertiesWindow() { Owner = MainWindow.Instance, DataContext = model }.ShowDialog() == true;
        }

        public bool ShowLineNumberDialog(LineNumberDialogModel model)
        {
            return new GoToLineWindow() { Owner = MainWindow.Instance, DataContext = model }.ShowDialog() == true;
        }

        /// <summary>
        /// Modal, so the caller blocks until the process window is closed; any outcome is read from
        /// the process model, not returned.
        /// </summary>
        public void ShowProcessWindow(ProcessViewModel process)
        {
            new ShowProcessWindow() { DataContext = process, Owner = MainWindow.Instance }.ShowDialog();
        }

        public void ShowAboutWindow(AboutWindowViewModel model)
        {
            new AboutWindow() { DataContext = model, Owner = MainWindow.Instance }.ShowDialog();
        }

        /// <summary>
        /// The dialog model is built here from defname, so the caller gets only the resulting
        /// FullName on accept, or null on cancel.
        /// </summary>
        public NameWithSchema NameWithSchemaWindow(string msg, NameWithSchema defname)
        {
            var model = new NameWithSchemaDialogModel(defname) { Message = msg };
            if (new NameWithSchemaWindow() { DataContext = model, Owner = MainWindow.Instance }.ShowDialog() == true)
            {
                return model.FullName;
            }
            return null;
        }

        public bool SaveWorkspace(WorkspaceDialogModel model)
        {
            return new SaveWorkspaceWindow() { Owner = MainWindow.Instance, DataContext = model }.ShowDialog() == true;
        }

        /// <summary>
        /// Keeps a single wizard: an open instance, tracked by the static Instance property, is
        /// closed before a new modeless one is shown with the new model.
        /// </summary>
        public void LayoutWizard(LayoutWizardModel model)
        {
            if (Windows.LayoutWizardWindow.Instance != null) Windows.LayoutWizardWindow.Instance.Close();
            new Windows.LayoutWizardWindow() { Owner = MainWindow.Instance, DataContext = model }.Show();
        }

        public bool ShowMergeModelWindow(MergeModelDialogModel model)
        {
            return new MergeModelWindow() { Owner = MainWindow.Instance, DataContext = model }.ShowDialog() == true;
        }

        public bool ShowMapProviderDialog(MapProviderDialogModel model)
        {
            return new ChooseMapProviderWindow() { Owner = MainWindow.Instance, DataContext = model }.ShowDialog() == true;
        }

        public bool SwitchConnection(SwitchConnectionDialogModel model)
        {
            return new SwitchConnectionWindow() { Owner = MainWindow.Instance, DataContext = model }.ShowDialog() == true;
        }

        public bool ShowInMap(ShowInMapDialogModel model)
        {
            return new ShowInMapWindow { Owner = MainWindow.Instance, DataContext = model }.ShowDialog() == true;
        }

        /// <summary>
        /// Display is delegated to SearchDataWindow.ShowModel, so ownership and modality are
        /// decided there, not here.
        /// </summary>
        public void ShowSearchDataWindow(SearchDataDialogModel searchDataModel)
        {
            SearchDataWindow.ShowModel(searchDataModel);
        }

        public bool ShowTimeIntervalDialog(TimeIntervalEditorModel model)
        {
            return new TimeIntervalPickerWindow() { Owner = MainWindow.Instance, DataContext = model }.ShowDialog() == true;
        }

        public bool EditMultiDatabase(MultiDatabaseDialogModel model)
        {
            return new Windows.EditMultiDatabaseWindow() { Owner = MainWindow.Instance, DataContext = model }.ShowDialog() == true;
        }

        /// <summary>
        /// The cast to Window gives both operands of ?? the same type. The caption here is
        /// "TeldaVan", unlike the other message boxes in this class.
        /// </summary>
        public void InfoFindReplace(string message)
        {
            // Owned by the find/replace window instead of the main window, so the message appears
            // over the window the user is working in; once that window is closed (F3), by the main window.
            MessageBox.Show((Window)Windows.FindReplaceWindow.CurrentInstance ?? MainWindow.Instance, message, "TeldaVan", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public bool ChooseDatabase(ChooseDatabaseDialogModel model)
        {
            return new ChooseDatabaseWindow() { Owner = MainWindow.Instance, DataContext = model }.ShowDialog() == true;
        }
    }
}
