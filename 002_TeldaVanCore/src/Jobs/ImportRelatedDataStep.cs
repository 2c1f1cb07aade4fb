/*
 * Defines a job step that copies the rows of one table picked by an optional condition from a
 * source database into a target database, together with the rows they reference through foreign
 * keys. The step object holds the settings the user edits and turns them into an ImportRelatedData
 * runnable when the job is generated. When the job runs, the runnable first copies the referenced
 * rows of each foreign key, then the chosen rows themselves. Each row is inserted with a guard on
 * the primary key, so rows already present in the target are left alone.
 */
using System;
using System.Data.Common;
using System.Linq;
using System.Xml;
using DbShell.Common;
using DbShell.Core.ConnectionProviders;
using DbShell.Core.Utility;
using DbShell.Driver.Common.AbstractDb;
using DbShell.Driver.Common.Sql;
using DbShell.Driver.Common.Structure;
using DbShell.Driver.Common.Utility;
using TeldaVan.Core.DialogModels;
using TeldaVan.Core.GridView;

namespace TeldaVan.Core.Jobs
{
    /// <summary>
    /// Copies the rows of a table chosen by a condition, and first the rows of the tables they
    /// reference, from the source database into the step's database. Rows whose primary key
    /// already exists there are skipped.
    /// </summary>
    public class ImportRelatedDataStep : JobStep
    {
        /// <summary>
        /// Any change of either database marks the owning job as modified.
        /// </summary>
        public ImportRelatedDataStep(JobViewModel job) : base(job)
        {
            SourceDatabase = new DatabaseChooserModel();
            SourceDatabase.DatabaseChanged += () => Job.Modify();
            DatabaseModel = new DatabaseChooserModel();
            DatabaseModel.DatabaseChanged += () => Job.Modify();
        }

        [XmlSubElem("SourceDatabase")]
        public DatabaseChooserModel SourceDatabase { get; private set; }

        [XmlSubElem("Database")]
        public DatabaseChooserModel DatabaseModel { get; private set; }

        [XmlElem]
        public NameWithSchema Table { get; set; }

        /// <summary>
        /// String form of Table for editing: empty or whitespace text clears the table, any other
        /// text is parsed as a schema-qualified name.
        /// </summary>
        public string TableName { get => Table?.ToString(); set => Table = String.IsNullOrWhiteSpace(value) ? null : NameWithSchema.Parse(value); }

        [XmlElem]
        public string Condition { get; set; }

        public override string TypeName => "ImportRelatedData";
        public override string GetDefaultName() => "Import related data";
        public override string StepImage => "/Images/tablesmall.png";
        /// <summary>
        /// Only the table is required; an empty condition means all rows.
        /// </summary>
        public override bool GetStepIsCorrect() => Table != null;

        /// <summary>
        /// Reports a missing table into the shared error list and gives null, so the job leaves
        /// this step out of its batch.
        /// </summary>
        public override IRunnable GenerateDbShell(JobErrorList errors)
        {
            if (Table == null)
            {
                errors.Add("Table of step " + this + " is not defined");
                return null;
            }
            return new ImportRelatedData
            {
                SourceConnection = SourceDatabase.GetDbShellConnection(),
                TargetConnection = DatabaseModel.GetDbShellConnection(),
                Table = Table,
                Condition = Condition
            };
        }

        /// <summary>
        /// The attributed properties, including both database choosers, are written by XmlTool
        /// after the base step data.
        /// </summary>
        public override void SaveToXml(XmlElement xml)
        {
            base.SaveToXml(xml);
            XmlTool.SavePropertiesCore(this, xml);
        }

        public override void LoadFromXml(XmlElement xml)
        {
            base.LoadFromXml(xml);
            XmlTool.LoadPropertiesCore(this, xml);
        }
    }

    public class ImportRelatedData : RunnableBase
    {
        public string SourceConnection { get; set; }
        public string TargetConnection { get; set; }
        public NameWithSchema Table { get; set; }
        public string Condition { get; set; }

        /// <summary>
        /// Both connection strings pass through context.Replace before use, and both connections
        /// stay open for the whole copy.
        /// </summary>
        protected override void DoRun(IShellContext context)
        {
            var source = ConnectionProvider.FromString(context.Replace(SourceConnection));
            var target = ConnectionProvider.FromString(context.Replace(TargetConnection));
            using (var src = source.Connect())
            using (var dst = target.Connect())
            {
                // The table structure, with its foreign keys, is read from the source; the target
                // is not analysed.
                var table = source.Factory.AnalyseDatabase(src).FindTable(Table);
                if (table == null)
                    throw new Exception("Table " + Table + " not found in the source database");
                // Kept as an empty string when there is no condition, and that empty value is
                // tested again below.
                string where = String.IsNullOrWhiteSpace(Condition) ? "" : " WHERE " + Condition;
                // Only directly referenced tables are copied, and only keys whose referenced table
                // was resolved; references of those tables are not followed. Parents come before
                // the chosen rows so the inserts below find them.
                foreach (var fk in table.ForeignKeys.Where(x => x.RefTable != null))
                {
                    // Pairs each key column with the referenced column at the same index; a
                    // two-column key gives "A.x=B.x AND A.y=B.y".
                    string join = String.Join(" AND ", fk.Columns.Select((c, i) => SqlDumper.Format(source.Factory, "%f.%i=%f.%i", table.FullName, c, fk.RefTableName, fk.RefColumns[i])));
                    // Selects the parent rows for which some row of the chosen table points at
                    // them; the condition goes inside the subquery, so its column names refer to
                    // the chosen table.
                    string sql = SqlDumper.Format(source.Factory, "^select * ^from %f ^where ^exists(^select * ^from %f ^where ", fk.RefTableName, table.FullName)
                        + join + (where == "" ? "" : " AND (" + Condition + ")") + ")";
                    Copy(context, target.Factory, src, dst, fk.RefTable, sql);
                }
                Copy(context, target.Factory, src, dst, table, SqlDumper.Format(source.Factory, "^select * ^from %f", table.FullName) + where);
            }
        }

        /// <summary>
        /// Runs the select on the source and inserts every row it returns into the same-named table
        /// through the given factory's dialect, then logs the number of rows actually inserted.
        /// </summary>
        static void Copy(IShellContext context, IDatabaseFactory factory, DbConnection src, DbConnection dst, TableInfo table, string select)
        {
            // The primary key columns decide whether a row already exists; with none, every row is
            // inserted.
            var pk = table.Columns.Where(c => c.PrimaryKey).Select(c => c.Name).ToList();
            int rows = 0;
            using (var cmd = src.CreateCommand())
            {
                cmd.CommandText = select;
                using (var reader = cmd.ExecuteReader())
                {
                    // Target column names come from the result set, so the select decides which
                    // columns are written.
                    var cols = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList();
                    // For columns Id and Name with key Id this builds "insert into T (Id, Name)
                    // SELECT @p0, @p1 where not exists(select * from T where Id=@p0)".
                    string insert = SqlDumper.Format(factory, "^insert ^into %f (", table.FullName)
                        + String.Join(", ", cols.Select(c => SqlDumper.Format(factory, "%i", c))) + ") SELECT "
                        + String.Join(", ", cols.Select((c, i) => "@p" + i));
                    if (pk.Count > 0)
                        insert += SqlDumper.Format(factory, " ^where ^not ^exists(^select * ^from %f ^where ", table.FullName)
                            + String.Join(" AND ", pk.Select(c => SqlDumper.Format(factory, "%i=@p", c) + cols.IndexOf(c))) + ")";
                    while (reader.Read())
                    {
                        using (var ins = dst.CreateCommand())
                        {
                            ins.CommandText = insert;
                            for (int i = 0; i < cols.Count; i++) TableDataViewModelBase.AddParameter(ins, "@p" + i, reader.GetValue(i));
                            // A row skipped by the not-exists guard affects 0 rows, so the count
                            // holds only new rows.
                            rows += ins.ExecuteNonQuery();
                        }
                    }
                }
            }
            context.Info(String.Format("Imported {0} rows into {1}", rows, table.FullName));
        }
    }
}
