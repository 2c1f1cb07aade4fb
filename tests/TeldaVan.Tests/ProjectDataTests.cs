/*
 * Covers project-level data: new-dialog items registered from a script run and created in the
 * project folder, the local storage list, favorites made from workspaces and edited through a
 * scripted dialog, workspace options and documents saved and reloaded, and favorites filtered by
 * connection and workspace. Most tests run inside a TestProject and call UpdateProject after
 * writing items, so later reads see what was saved.
 */
using System.IO;
using System.Linq;
using System.Xml;
using DbShell.Core;
using TeldaVan.Core.AppObjects;
using TeldaVan.Core.DbShellApi;
using DbShell.Core.Runtime;
using TeldaVan.Core.DialogModels;
using TeldaVan.Core.ListModels;
using TeldaVan.Core.LocalDb;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.Project;
using TeldaVan.Core.ProjectItems;
using TeldaVan.Core.Utility;
using Xunit;

namespace TeldaVan.Tests
{
    /// <summary>
    /// Runs in the Core collection, one after another with the other classes that change the same
    /// singletons.
    /// </summary>
    [Collection("Core")]
    public class ProjectDataTests
    {
        [Fact]
        public void NewDialogItemRunsItsCommandsInTheProjectFolder()
        {
            using (new TestProject())
            {
                var folder = DatabaseProject.Instance.ProjectFolder;
                File.WriteAllText(Path.Combine(folder, "in.csv"), "Name\nAnn\n");
                // The item carries a CopyTable command from in.csv to out.csv, and running it
                // through ShellRunner with the temp folder as base registers it with the module
                // manager.
                var entry = new NewDialogItem { AddonId = "test.newcopy", Name = "Copy of list" };
                entry.Commands.Add(new CopyTable { Source = new CsvFile { Name = "in.csv" }, Target = new CsvFile { Name = "out.csv" } });
                using (var runner = new ShellRunner())
                {
                    runner.LoadObject(entry, Path.GetTempPath());
                    TeldaVanScripting.InitializeContext(runner.Context);
                    runner.Run();
                }

                // Last picks the newest registration with this id if there are several. Create
                // then runs the copy in the project folder, where out.csv is read.
                ModuleManager.Instance.NewDialogItems.Last(x => x.AddonId == "test.newcopy").Create();
                Assert.Equal(new[] { "Name", "Ann" }, File.ReadAllLines(Path.Combine(folder, "out.csv")));
            }
        }

        [Fact]
        public void LocalStorageListsTheTablesOfTheLocalDatabase()
        {
            TestEnv.Init();
            using (var conn = LocalDbViewModel.Connect())
            using (var cmd = conn.CreateCommand())
            {
                // IF NOT EXISTS keeps the statement from failing when the table is already there.
                cmd.CommandText = "CREATE TABLE IF NOT EXISTS Saved (Id INTEGER)";
                cmd.ExecuteNonQuery();
            }
            var storage = MainWindowModel.Instance.LocalStorageViewModel;
            ((LocalDbViewModel)MainWindowModel.Instance.ToolsByName["LocalDb"]).RefreshCommand.Execute(null);

            // The match is by suffix, so a display name with something before the table name still
            // counts.
            Assert.Contains(storage.Collection, t => t.DisplayName.EndsWith("Saved"));
            // The header text shows the count of the same collection.
            Assert.Equal(string.Format("Local storage ({0})", storage.Collection.Count), storage.HeaderText);
        }

        [Fact]
        public void WorkspaceCanBeAddedToFavoritesAndEditedInTheFavoriteDialog()
        {
            using (var project = new TestProject())
            {
                MainWindowModel.Instance.CurrentWorkspaceName = "Daily";
                new WorkspaceDialogModel().Save();
                // Saves the workspace first, then a fresh dialog adds it to favorites, which puts
                // it in the Workspaces group.
                new WorkspaceDialogModel().AddToFavoriteCommand.Execute(null);
                Assert.Equal(new[] { "Workspaces" }, MainWindowModel.Instance.FavoritesViewModel.GroupsByName.Keys);

                // The scripted answer checks the offered workspaces, moves the favorite to group
                // Mine, limits it to Daily.wspace and returns true to accept.
                project.Dialog.Answers["FavoriteDialog"] = args =>
                {
                    var model = (FavoriteDialogViewModel)args[0];
                    Assert.Equal(new[] { "Daily" }, model.AvailableWorkspaces.Select(x => x.Text));
                    model.GroupName = "Mine";
                    model.AllWorkspaces = false;
                    model.Workspaces = new[] { "Daily.wspace" }.ToList();
                    return true;
                };
                FavoriteItemViewModel.ShowDialog(DatabaseProject.Instance.GetItems<FavoriteProjectItem>().Single(), true);
                // Reloads the project items, so the checks below see what the dialog stored.
                DatabaseProject.Instance.UpdateProject();
                var saved = DatabaseProject.Instance.GetItems<FavoriteProjectItem>().Single();
                Assert.Equal("Daily", saved.DisplayName);
                Assert.Equal(new[] { "Daily.wspace" }, saved.Workspaces);
                Assert.Equal(new[] { "Mine" }, MainWindowModel.Instance.FavoritesViewModel.GroupsByName.Keys);
            }
        }

        /// <summary>
        /// Each row pairs the temporary flag with the CloseAllDocuments value expected back: a kept
        /// workspace returns true as set, and a temporary one returns false.
        /// </summary>
        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void SavedWorkspaceOptionsComeBackWhenTheNameIsChosen(bool temporary, bool closeAllStored)
        {
            using (new TestProject())
            {
                MainWindowModel.Instance.CurrentWorkspaceName = null;
                var model = new WorkspaceDialogModel { WorkspaceName = "Evening", CloseAllDocuments = true, SaveToolLayout = false, TemporaryWorkspace = temporary };
                model.Save();
                // A temporary workspace does not become the current one.
                Assert.Equal(temporary ? null : "Evening", MainWindowModel.Instance.CurrentWorkspaceName);

                DatabaseProject.Instance.UpdateProject();
                var reopened = new WorkspaceDialogModel();
                Assert.Equal(new[] { "Evening" }, reopened.AvailableWorkspaces);
                // Choosing the name in a new dialog brings the stored options back into it.
                reopened.WorkspaceName = "Evening";
                Assert.Equal(closeAllStored, reopened.CloseAllDocuments);
                Assert.Equal(temporary, reopened.TemporaryWorkspace);
            }
        }

        [Fact]
        public void Job34_WorkspaceSavedTwiceKeepsItsDocuments()
        {
            using (new TestProject())
            {
                var main = MainWindowModel.Instance;
                main.CurrentWorkspaceName = null;
                var files = new[] { "a.sql", "b.sql" }.Select(x => Path.Combine(DatabaseProject.Instance.ProjectFolder, x)).ToList();
                // Each file is written and then opened as a document, and the two newest documents
                // are kept so finally can close them.
                files.ForEach(x => { File.WriteAllText(x, "SELECT 1"); main.OpenFile(x); });
                var added = main.AllDocuments.Skip(main.AllDocuments.Count - 2).ToList();
                try
                {
                    var dialog = new WorkspaceDialogModel { WorkspaceName = "Morning" };
                    // "1" ticks every open document for the workspace.
                    dialog.CheckAllDocumentsCommand.Execute("1");
                    dialog.Save();
                    // Saved again under another connection, from the documents that the reopened dialog ticks.
                    DatabaseConnection.Switch(TestProject.AddSqlite("other")).Wait();
                    DatabaseProject.Instance.UpdateProject();
                    // A fresh dialog for the current workspace is saved a second time.
                    new WorkspaceDialogModel().Save();

                    var kept = new XmlDocument();
                    kept.Load(Path.Combine(DatabaseProject.Instance.ProjectFolder, "Morning.wspace.documents"));
                    // Only the two test files are compared, in order, and other listed documents
                    // are ignored, so both files must survive the second save.
                    Assert.Equal(files, kept.SelectNodes("/Documents/Document/FileName").Cast<XmlElement>().Select(x => x.InnerText).Where(files.Contains));
                }
                finally
                {
                    // Closing the added documents and clearing the workspace name keeps them out
                    // of later tests.
                    added.ForEach(main.ClosedDocument);
                    main.CurrentWorkspaceName = null;
                }
            }
        }

        [Fact]
        public void Job33_FilteredFavoritesFollowTheConnectionAndWorkspace()
        {
            using (new TestProject())
            {
                var north = TestProject.AddSqlite("north");
                var south = TestProject.AddSqlite("south");
                var project = DatabaseProject.Instance;
                // Orders is limited to the north connection, and Report is limited to the Daily
                // workspace.
                project.AddProjectItem(new FavoriteProjectItem(project) { DisplayName = "Orders", GroupName = "North", ObjectKey = "x", Connections = new[] { north.Name }.ToList() });
                project.AddProjectItem(new FavoriteProjectItem(project) { DisplayName = "Report", GroupName = "Daily", ObjectKey = "y", Workspaces = new[] { "Daily.wspace" }.ToList() });
                project.UpdateProject();
                var favorites = MainWindowModel.Instance.FavoritesViewModel;
                // This is a static switch, so it is reset in finally to let other tests see
                // unfiltered favorites.
                FavoriteProjectItem.IsFilteringFavorites = true;
                try
                {
                    new WorkspaceDialogModel { WorkspaceName = "Daily" }.Save();
                    MainWindowModel.Instance.CurrentWorkspaceName = "Other";
                    DatabaseConnection.Switch(north).Wait();
                    // With workspace Other on connection north, only the North group is listed,
                    // and on south neither favorite applies.
                    Assert.Equal(new[] { "North" }, favorites.Select(x => x.DisplayName));

                    DatabaseConnection.Switch(south).Wait();
                    Assert.Empty(favorites);

                    project.UpdateProject();
                    // Opening Daily through its default action brings its group into the list.
                    new WorkspaceAppObject(WorkspaceProjectItem.GetWorkspaces().Single(x => x.DisplayName == "Daily")).DefaultAction();
                    Assert.Equal(new[] { "Daily" }, favorites.Select(x => x.DisplayName));
                }
                finally
                {
                    FavoriteProjectItem.IsFilteringFavorites = false;
                    MainWindowModel.Instance.CurrentWorkspaceName = null;
                }
            }
        }
    }
}
