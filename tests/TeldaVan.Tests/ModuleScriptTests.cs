/*
 * Writes a module script into the modules folder and loads the core so the script registers a
 * keyword set and a SQL generator, then checks keyword completion, generator conditions and
 * generated SQL. Two further tests check keyword parsing and short-circuit conditions directly.
 * The ModuleManager registries are shared, so each instance records their sizes when created, and
 * Dispose trims them back and removes the script.
 */
using System;
using System.IO;
using System.Linq;
using DbShell.Driver.Common.Structure;
using DbShell.Driver.Sqlite;
using TeldaVan.Core.AppObjects;
using TeldaVan.Core.DbShellApi;
using TeldaVan.Core.Editors;
using TeldaVan.Core.Project;
using TeldaVan.Core.Utility;
using Xunit;

namespace TeldaVan.Tests
{
    /// <summary>
    /// Shares the xUnit "Core" collection with the other classes that touch the same singletons, so
    /// these tests never run in parallel with them.
    /// </summary>
    [Collection("Core")]
    public class ModuleScriptTests : IDisposable
    {
        static string ScriptFile => Path.Combine(ModuleManager.BaseModulesPath, "test.dbsh");
        /// <summary>
        /// True only when the folder was missing at construction, so Dispose deletes only a folder
        /// that this test made.
        /// </summary>
        readonly bool _madeFolder = !Directory.Exists(ModuleManager.BaseModulesPath);
        /// <summary>
        /// Sizes are taken when xUnit builds the instance for each test, so anything a test
        /// registers lands past these counts.
        /// </summary>
        readonly int _keywordSets = ModuleManager.Instance.KeywordSets.Count, _generators = ModuleManager.Instance.SqlGenerators.Count,
            _formats = ModuleManager.Instance.SaveTableFormats.Count;

        const string Script = @"<Module xmlns='clr-namespace:TeldaVan.Core.DbShellApi;assembly=TeldaVan.Core'>
  <KeywordSet AddonId='test.keywords' UseInCompletion='True' CompletionPriority='1'>WHERE
  SELECT
FROM</KeywordSet>
  <SqlGenerator AddonId='test.select' DisplayName='Select all'
    Condition='IsInstanceOf(&quot;TeldaVan.Core.AppObjects.TableAppObject, TeldaVan.Core&quot;)'
    Template='SELECT * FROM @Model.FullName.Name' />
</Module>";

        [Fact]
        public void ModuleScriptsRegisterKeywordsAndGenerateSqlForSuitableObjects()
        {
            Directory.CreateDirectory(ModuleManager.BaseModulesPath);
            File.WriteAllText(ScriptFile, Script);

            TeldaVanKeywordsProvider.Initialize();
            CoreLoader.Load();

            var completion = new CodeCompletionProvider(null, "SEL");
            completion.GenerateKeywords();
            var offered = completion.CompletionData.Select(c => c.Text).ToList();
            // The prefix "SEL" does not narrow the list. The module's three keywords come first in
            // sorted order, then built-in ones such as "all" and "alter", and "transaction" is
            // still offered.
            Assert.Equal(new[] { "FROM", "SELECT", "WHERE", "all", "alter" }, offered.Take(5));
            Assert.Contains("transaction", offered);

            var generator = ModuleManager.Instance.SqlGenerators.OfType<SqlGenerator>().Single(g => g.AddonId == "test.select");
            var table = new TableAppObject(new TableInfo { FullName = new NameWithSchema("dbo", "Orders") });
            var context = TeldaVanScripting.CreateShellContext();
            // The condition names the table class by its assembly-qualified name, so the table
            // matches and a column object does not.
            Assert.True(generator.SuitableFor(table, context));
            Assert.False(generator.SuitableFor(new TableColumnAppObject(new ColumnInfo { Name = "Id" }), context));

            var sql = new StringWriter();
            generator.GenerateSql(sql, table, new SqliteDatabaseFactory().CreateDumper(new StringWriter()), context);
            // The template reads only FullName.Name, so the dbo schema is left out.
            Assert.Equal("SELECT * FROM Orders", sql.ToString());
        }

        [Fact]
        public void Job42_KeywordSetTextWithLineBreaksTurnedToSpacesGivesTheSameKeywords()
        {
            // System.Xaml on .NET Framework hands the text over with each line break as one space.
            Assert.Equal(new[] { "FROM", "SELECT", "WHERE" }, new KeywordSet { Keywords = "WHERE   SELECT FROM" }.GetKeywords());
        }

        [Fact]
        public void Job43_GuardedConditionStopsAtTheDecidingSide()
        {
            var table = new TableAppObject(new TableInfo { FullName = new NameWithSchema("dbo", "Orders"), Columns = { new ColumnInfo { Name = "Id" }, new ColumnInfo { Name = "Total" } } });
            var column = new TableColumnAppObject(new ColumnInfo { Name = "Id" });
            // Worked cases: for the column under 'and', the false left side decides; for the
            // column under 'or', the true left side decides; for the two-column table under 'or',
            // the left side is false and 2 > 2 is false.
            var guarded = new SqlGenerator { Condition = "IsInstanceOf(\"TeldaVan.Core.AppObjects.TableAppObject, TeldaVan.Core\") and AppObject.Structure.Columns.Count > 1" };
            var either = new SqlGenerator { Condition = "IsInstanceOf(\"TeldaVan.Core.AppObjects.TableColumnAppObject, TeldaVan.Core\") or AppObject.Structure.Columns.Count > 2" };
            var context = TeldaVanScripting.CreateShellContext();

            Assert.True(guarded.SuitableFor(table, context));
            Assert.False(guarded.SuitableFor(column, context));
            Assert.True(either.SuitableFor(column, context));
            Assert.False(either.SuitableFor(table, context));
        }

        // The script, its folder and what it registered leave with the test.
        public void Dispose()
        {
            File.Delete(ScriptFile);
            if (_madeFolder)
                Directory.Delete(ModuleManager.BaseModulesPath);
            // Removing from the recorded count to the end drops only what this test added. For
            // example, 4 sets before and 5 after removes the one at index 4.
            ModuleManager.Instance.KeywordSets.RemoveRange(_keywordSets, ModuleManager.Instance.KeywordSets.Count - _keywordSets);
            ModuleManager.Instance.SqlGenerators.RemoveRange(_generators, ModuleManager.Instance.SqlGenerators.Count - _generators);
            ModuleManager.Instance.SaveTableFormats.RemoveRange(_formats, ModuleManager.Instance.SaveTableFormats.Count - _formats);
        }
    }
}
