/*
 * Lists the tables, views, functions, indexes, columns and a quick-search mix from the current
 * connection's loaded structure. The base class rebuilds its list from scratch each time a
 * CurrentStructureLoaded message arrives. Each subclass supplies only how app objects are made
 * from a DatabaseInfo.
 */
using System.Collections.Generic;
using System.Linq;
using DbShell.Driver.Common.AbstractDb;
using DbShell.Driver.Common.Structure;
using GalaSoft.MvvmLight.Messaging;
using TeldaVan.Core.AppObjects;
using TeldaVan.Core.Messages;
using TeldaVan.Core.Project;

namespace TeldaVan.Core.ListModels
{
    // A list tool filled from the current connection's structure each time it is loaded.
    public abstract class StructureListViewModel<T> : ListToolViewModelBase<T> where T : AppObject
    {
        protected StructureListViewModel()
        {
            Messenger.Default.Register<CurrentStructureLoaded>(this, m => Reload());
        }

        public override DatabaseAnalysePhase AnalysePhase => DatabaseAnalysePhase.Tables;

        protected abstract IEnumerable<T> CreateItems(DatabaseInfo structure);

        /// <summary>
        /// The list is always emptied first. When no structure is loaded, it stays empty rather
        /// than keeping the objects of a previous connection.
        /// </summary>
        public void Reload()
        {
            Collection.Clear();
            var structure = DatabaseConnection.CurrentStructure;
            if (structure == null) return;
            foreach (var item in CreateItems(structure)) Collection.Add(item);
        }
    }

    public class TablesViewModel : StructureListViewModel<TableAppObject>
    {
        public override string PluralText => "Tables";
        public override string Image => "/Images/tablesmall.png";
        /// <summary>
        /// Tables alone are sorted, by full name; the other lists keep the order in which the
        /// structure holds its objects.
        /// </summary>
        protected override IEnumerable<TableAppObject> CreateItems(DatabaseInfo structure) => structure.Tables.OrderBy(t => t.FullName).Select(t => new TableAppObject(t));
    }

    public class ViewsViewModel : StructureListViewModel<SqlObjectAppObject>
    {
        public override string PluralText => "Views";
        protected override IEnumerable<SqlObjectAppObject> CreateItems(DatabaseInfo structure) => structure.Views.Select(v => new SqlObjectAppObject(v, "view"));
    }

    public class FunctionsViewModel : StructureListViewModel<SqlObjectAppObject>
    {
        public override string PluralText => "Functions";
        protected override IEnumerable<SqlObjectAppObject> CreateItems(DatabaseInfo structure) => structure.Functions.Select(f => new SqlObjectAppObject(f, "function"));
    }

    public class IndexesOrKeysViewModel : StructureListViewModel<IndexAppObject>
    {
        public override string PluralText => "Indexes and keys";
        /// <summary>
        /// Indexes are gathered table by table, so they come grouped by their owning table.
        /// </summary>
        protected override IEnumerable<IndexAppObject> CreateItems(DatabaseInfo structure) => structure.Tables.SelectMany(t => t.Indexes).Select(i => new IndexAppObject(i));
    }

    public class ColumnsViewModel : StructureListViewModel<TableColumnAppObject>
    {
        public override string PluralText => "Columns";
        protected override IEnumerable<TableColumnAppObject> CreateItems(DatabaseInfo structure) => structure.Tables.SelectMany(t => t.Columns).Select(c => new TableColumnAppObject(c));
    }

    public class QuickSearchViewModel : StructureListViewModel<AppObject>
    {
        public override string PluralText => "Quick search";
        /// <summary>
        /// Every table comes first, followed by every column of every table, all as one list of
        /// AppObject.
        /// </summary>
        protected override IEnumerable<AppObject> CreateItems(DatabaseInfo structure) =>
            structure.Tables.Select(t => (AppObject)new TableAppObject(t)).Concat(structure.Tables.SelectMany(t => t.Columns).Select(c => new TableColumnAppObject(c)));
    }
}
