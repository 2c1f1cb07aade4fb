/*
 * Models for the visual query designer. Adding a table to a QueryDesignSubqueryModel gives it a
 * unique alias and creates a join reference for every foreign key between it and the tables
 * already present. It then sends messages so the layout places the table and its lines. Condition
 * rows report each edit back to the model, which raises a change of Sql, and Sql is rebuilt on
 * each read from the tables, references and conditions. Identifiers are quoted with the current
 * connection's factory, so the dialect follows whichever connection is current when the text is
 * read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DbShell.Driver.Common.Sql;
using DbShell.Driver.Common.Structure;
using GalaSoft.MvvmLight.Messaging;
using TeldaVan.Core.ContentModels;
using TeldaVan.Core.Diagrams;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.Project;
using TeldaVan.Core.Utility;

namespace TeldaVan.Core.QueryDesign
{
    public class QueryDesignColumn
    {
        public QueryDesignColumn(QueryDesignTable table, string name)
        {
            Table = table;
            Name = name;
        }

        public QueryDesignTable Table { get; private set; }
        public string Name { get; private set; }
        /// <summary>
        /// Alias and column are quoted as identifiers, e.g. alias o and column Id give o.Id in the
        /// dialect's quoting.
        /// </summary>
        public string Expression => Format("%i.%i", Table.Alias, Name);

        /// <summary>
        /// Uses the current connection's factory, or the SQL Server one when no connection is open.
        /// </summary>
        internal static string Format(string format, params object[] args) => SqlDumper.Format(DatabaseConnection.CurrentFactory, format, args);
    }

    public class QueryDesignColumnRef
    {
        public QueryDesignColumn BasedOn { get; set; }
    }

    public class QueryDesignColumnPair
    {
        public QueryDesignColumnRef ColWithFilter { get; set; }
        public QueryDesignColumnRef ReferencedCol { get; set; }
    }

    public class QueryDesignComputedReference
    {
        public List<QueryDesignColumnPair> Columns { get; } = new List<QueryDesignColumnPair>();
    }

    public class QueryDesignTable
    {
        public QueryDesignTable(TableInfo table, string alias)
        {
            Structure = table;
            Alias = alias;
            // One column model per structure column, in the table's column order.
            Columns = table.Columns.Select(c => new QueryDesignColumn(this, c.Name)).ToList();
        }

        public TableInfo Structure { get; private set; }
        public NameWithSchema FullName => Structure.FullName;
        public string Alias { get; private set; }
        public double Left { get; set; }
        public double Top { get; set; }
        public List<QueryDesignColumn> Columns { get; private set; }
    }

    public class ConnectionLine
    {
        public List<Point> Points { get; } = new List<Point>();
    }

    /// <summary>
    /// A join between two tables of the query, computed from a foreign key; the layout engine
    /// gives it the points of its line.
    /// </summary>
    public class QueryDesignReference : ViewModelBase
    {
        public QueryDesignReference(QueryDesignTable table1, QueryDesignTable table2, ForeignKeyInfo fk)
        {
            Table1 = table1;
            Table2 = table2;
            // The key's column lists are parallel: the i-th column of table1 pairs with the i-th
            // referenced column of table2. First throws if a named column is missing from a
            // table's columns.
            for (int i = 0; i < fk.Columns.Count; i++)
            {
                Computed.Columns.Add(new QueryDesignColumnPair
                {
                    ColWithFilter = new QueryDesignColumnRef { BasedOn = table1.Columns.First(c => c.Name == fk.Columns[i]) },
                    ReferencedCol = new QueryDesignColumnRef { BasedOn = table2.Columns.First(c => c.Name == fk.RefColumns[i]) },
                });
            }
        }

        public QueryDesignTable Table1 { get; private set; }
        public QueryDesignTable Table2 { get; private set; }
        public QueryDesignComputedReference Computed { get; } = new QueryDesignComputedReference();
        public List<Point> Points { get; private set; }
        public List<ConnectionLine> ColumnLines { get; private set; }

        /// <summary>
        /// A two-column key gives "o.A = c.A AND o.B = c.B", with the dialect's quoting.
        /// </summary>
        public string JoinCondition => String.Join(" AND ", Computed.Columns.Select(p => p.ColWithFilter.BasedOn.Expression + " = " + p.ReferencedCol.BasedOn.Expression));

        /// <summary>
        /// Both lists are replaced and change-notified, so bound views redraw the lines.
        /// </summary>
        public void SetConnectioPoints(List<Point> points, List<ConnectionLine> columnLines)
        {
            Points = points;
            ColumnLines = columnLines;
            NotifyChanged("Points");
            NotifyChanged("ColumnLines");
        }
    }

    public class QueryDesignCondition : ViewModelBase
    {
        /// <summary>
        /// New rows start with the "=" operator.
        /// </summary>
        string _leftExpr, _operator = "=", _rightExpr1, _rightExpr2;

        public QueryDesignCondition(QueryDesignSubqueryModel model)
        {
            Model = model;
        }

        public QueryDesignSubqueryModel Model { get; private set; }
        public ICommand SetOperatorCommand => new RelayCommand(p => Operator = (string)p);

        public string LeftExpr { get { return _leftExpr; } set { _leftExpr = value; Changed("LeftExpr"); } }
        public string Operator { get { return _operator; } set { _operator = value; Changed("Operator"); } }
        public string RightExpr1 { get { return _rightExpr1; } set { _rightExpr1 = value; Changed("RightExpr1"); } }
        public string RightExpr2 { get { return _rightExpr2; } set { _rightExpr2 = value; Changed("RightExpr2"); } }

        /// <summary>
        /// Every edit also raises a change of the model's Sql, so the query text follows each
        /// keystroke.
        /// </summary>
        void Changed(string property)
        {
            NotifyChanged(property);
            Model.NotifyChangedSql();
        }

        /// <summary>
        /// Rows without a left expression are left out of WHERE. Any operator starting with "IS"
        /// takes no right side, e.g. "x IS NULL"; BETWEEN uses both right expressions, and every
        /// other operator uses only the first. Expressions are inserted as typed, without quoting.
        /// </summary>
        public string GetSql()
        {
            if (String.IsNullOrWhiteSpace(LeftExpr)) return null;
            if (Operator.StartsWith("IS")) return LeftExpr + " " + Operator;
            if (Operator == "BETWEEN") return LeftExpr + " BETWEEN " + RightExpr1 + " AND " + RightExpr2;
            return LeftExpr + " " + Operator + " " + RightExpr1;
        }
    }

    /// <summary>
    /// Tables, their joins and the condition rows of one select.
    /// </summary>
    public class QueryDesignSubqueryModel : ViewModelBase
    {
        public ObservableCollection<QueryDesignTable> Tables { get; } = new ObservableCollection<QueryDesignTable>();
        public ObservableCollection<QueryDesignReference> References { get; } = new ObservableCollection<QueryDesignReference>();
        public ObservableCollection<QueryDesignCondition> Conditions { get; } = new ObservableCollection<QueryDesignCondition>();

        public QueryDesignTable AddTable(TableInfo table)
        {
            string alias = table.FullName.Name;
            // Appends 2, 3, ... to the table name until the alias is unused: a third Orders
            // becomes Orders3 after Orders and Orders2.
            for (int i = 2; Tables.Any(t => t.Alias == alias); i++)
                alias = table.FullName.Name + i;
            var res = new QueryDesignTable(table, alias);
            // Keys are checked in both directions against each earlier table, so two keys between
            // the same pair give two references. The new table is not yet in Tables, so a key from
            // a table to itself gets no reference here.
            foreach (var other in Tables)
            {
                foreach (var fk in table.ForeignKeys.Where(x => x.RefTableName == other.FullName))
                    References.Add(new QueryDesignReference(res, other, fk));
                foreach (var fk in other.Structure.ForeignKeys.Where(x => x.RefTableName == table.FullName))
                    References.Add(new QueryDesignReference(other, res, fk));
            }
            Tables.Add(res);
            Messenger.Default.Send(new PlaceQueryDesignTablesMessage(this, new[] { res }));
            Messenger.Default.Send(new QueryDesignPlaceReferencesMessage(this));
            NotifyChangedSql();
            return res;
        }

        public void AddCondition() => Conditions.Add(new QueryDesignCondition(this));

        public void NotifyChangedSql() => NotifyChanged("Sql");

        /// <summary>
        /// The first table is the FROM; every next table joins the ones before it through its
        /// references, or is cross-joined when it has none.
        /// </summary>
        public string Sql
        {
            get
            {
                // A model with no tables gives null.
                if (Tables.Count == 0) return null;
                var sql = "SELECT *\nFROM " + TableSql(Tables[0]);
                for (int i = 1; i < Tables.Count; i++)
                {
                    var placed = Tables.Take(i).ToList();
                    // Only references to tables placed before this one count, in either direction.
                    // E.g. with Orders, Customers and Regions, where only Orders references
                    // Customers, Customers is INNER JOINed on that key and Regions is CROSS
                    // JOINed.
                    var joins = References.Where(r => (r.Table1 == Tables[i] && placed.Contains(r.Table2)) || (r.Table2 == Tables[i] && placed.Contains(r.Table1))).ToList();
                    if (joins.Count == 0)
                        sql += "\nCROSS JOIN " + TableSql(Tables[i]);
                    else
                        sql += "\nINNER JOIN " + TableSql(Tables[i]) + " ON " + String.Join(" AND ", joins.Select(r => r.JoinCondition));
                }
                // Conditions are ANDed in row order, each on its own line.
                var conds = Conditions.Select(c => c.GetSql()).Where(c => c != null).ToList();
                if (conds.Count > 0)
                    sql += "\nWHERE " + String.Join("\nAND ", conds);
                return sql;
            }
        }

        /// <summary>
        /// The full table name followed by the alias, e.g. dbo.Orders Orders2, quoted for the
        /// dialect.
        /// </summary>
        static string TableSql(QueryDesignTable table) => QueryDesignColumn.Format("%f %i", table.FullName, table.Alias);
    }

    public class QueryDesignViewModel : DocumentViewModel
    {
        public QueryDesignViewModel()
        {
            // Opens a new SQL window with the current text; the command is enabled only while at
            // least one table is present.
            OpenSqlCommand = new RelayCommand(p => MainWindowModel.Instance.NewSqlWindow(Query.Sql), p => Query.Tables.Count > 0);
            AddConditionCommand = new RelayCommand(p => Query.AddCondition());
        }

        public QueryDesignSubqueryModel Query { get; } = new QueryDesignSubqueryModel();
        public ICommand OpenSqlCommand { get; private set; }
        public ICommand AddConditionCommand { get; private set; }
        public override string HeaderText => "Query design";
    }

    public static class QueryDesignTool
    {
        /// <summary>
        /// Builds a new menu on each call: one item per table alias, with a sub-item per column
        /// that passes the quoted column expression to setter. Setting IsOpen shows it at the
        /// button; the menu is not kept afterwards.
        /// </summary>
        public static void FillTablesMenu(Button button, Action<string> setter, QueryDesignSubqueryModel model)
        {
            var menu = new ContextMenu { PlacementTarget = button };
            foreach (var table in model.Tables)
            {
                var tableItem = new MenuItem { Header = table.Alias };
                foreach (var column in table.Columns)
                {
                    var columnItem = new MenuItem { Header = column.Name };
                    columnItem.Click += (s, e) => setter(column.Expression);
                    tableItem.Items.Add(columnItem);
                }
                menu.Items.Add(tableItem);
            }
            menu.IsOpen = true;
        }
    }
}
