// Stand-in for the maker's DbShell script library (not available): Excel workbooks (.xlsx) opened by name in scripts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DbShell.Common;
using DbShell.Core.Utility;
using DbShell.Driver.Common.CommonDataLayer;
using DbShell.Driver.Common.CommonTypeSystem;
using DbShell.Driver.Common.Structure;
using DbShell.Excel.ExcelModels;

namespace DbShell.Excel
{
    public class Open : RunnableBase
    {
        [XamlProperty]
        public string Name { get; set; }

        [XamlProperty]
        public string File { get; set; }

        protected override void DoRun(IShellContext context) =>
            context.SetVariable(Name, ExcelModel.OpenFile(context.ResolveFile(context.Replace(File), ResolveFileMode.All)));
    }

    public class Close : RunnableBase
    {
        [XamlProperty]
        public string Name { get; set; }

        protected override void DoRun(IShellContext context)
        {
            ((ExcelModel)context.GetVariable(Name)).Close();
            context.SetVariable(Name, null);
        }
    }

    public class Sheet : ITabularDataSource
    {
        public string Name { get; set; }
        public string SheetName { get; set; }

        public ICdlReader CreateReader(IShellContext context) => ((ExcelModel)context.GetVariable(Name)).CreateReader(SheetName);

        public override string ToString() => Name + "/" + SheetName;
    }
}

namespace DbShell.Excel.ExcelModels
{
    public class ExcelModel
    {
        private readonly OfficeOpenXml.ExcelPackage _package;

        private ExcelModel(string path)
        {
            _package = new OfficeOpenXml.ExcelPackage(new FileInfo(path));
        }

        public static ExcelModel OpenFile(string path) => new ExcelModel(path);

        public IEnumerable<string> GetSheetNames() => _package.Workbook.Worksheets.Select(s => s.Name).ToList();

        public TableInfo GetSheetStructure(string sheet)
        {
            var ws = _package.Workbook.Worksheets[sheet];
            var res = new TableInfo { FullName = new NameWithSchema(null, sheet) };
            if (ws.Dimension == null)
                return res;
            for (int col = 1; col <= ws.Dimension.End.Column; col++)
            {
                var values = Enumerable.Range(2, Math.Max(0, ws.Dimension.End.Row - 1)).Select(r => ws.Cells[r, col].Value).Where(v => v != null).ToList();
                var type = values.Count > 0 && values.All(v => v is DateTime) ? new DbTypeDatetime()
                         : values.Count > 0 && values.All(v => v is double) ? new DbTypeNumeric()
                         : values.Count > 0 && values.All(v => v is bool) ? (DbTypeBase)new DbTypeLogical() : new DbTypeString();
                res.Columns.Add(new ColumnInfo { Name = ws.Cells[1, col].Text is string t && t.Length > 0 ? t : "Column" + col, CommonType = type });
            }
            return res;
        }

        internal ICdlReader CreateReader(string sheet) => new SheetReader(_package.Workbook.Worksheets[sheet], GetSheetStructure(sheet));

        public void Close() => _package.Dispose();

        private class SheetReader : ICdlReader
        {
            private readonly OfficeOpenXml.ExcelWorksheet _sheet;
            private int _row = 1;

            public SheetReader(OfficeOpenXml.ExcelWorksheet sheet, TableInfo structure)
            {
                _sheet = sheet;
                Structure = structure;
            }

            public TableInfo Structure { get; }
            public int FieldCount => Structure.ColumnCount;
            public object this[int index] => _sheet.Cells[_row, index + 1].Value;
            public bool Read() => _sheet.Dimension != null && ++_row <= _sheet.Dimension.End.Row;

            public void Dispose()
            {
            }
        }
    }
}
