/*
 * A source tablespace that reads .xlsx workbooks with one table per worksheet. AnalyseInputFile
 * opens each workbook briefly to list its sheets and their structures. During a run, the prolog
 * adds an Open command per file under the key "excel:" plus its path, each sheet source refers to
 * that same key, and the epilog adds the matching Close commands. The three key strings must stay
 * identical, or the sheets will point at a name no command opened.
 */
using DbShell.Common;
using DbShell.Core;
using DbShell.Driver.Common.Utility;
using DbShell.Excel;
using DbShell.Excel.ExcelModels;
using System.Collections.Generic;

namespace TeldaVan.Core.Jobs
{
    public class ExcelSourceTablespace : FileSourceTablespaceModel
    {
        public override string ToString()
        {
            return "MS Excel file(s)";
        }

        public ExcelSourceTablespace(DataTransferStep dataTransfer)
            : base(dataTransfer)
        {
            
        }

        public override string DialogFilter
        {
            get { return "Excel files (.xlsx)|*.xlsx"; }
        }

        public override string TypeName
        {
            get { return "ExcelFileSource"; }
        }

        public override string Summary
        {
            get
            {
                if (Files.Count == 1)
                    return "Excel file: " + Files[0].FileName;
                return Files.Count + " Excel files";
            }
        }


        /// <summary>
        /// The base prolog commands come first, and then one Open per file, so the workbooks are
        /// added before any command later appended to the batch.
        /// </summary>
        public override void GenerateDbShellProlog(Batch batch)
        {
            base.GenerateDbShellProlog(batch);
            foreach(var inFile in Files)
                batch.Commands.Add(new Open() { Name = "excel:" + inFile.FileName, File = inFile.FileName });
        }

        /// <summary>
        /// Closes every file opened in the prolog, using the same key, after the base epilog
        /// commands.
        /// </summary>
        public override void GenerateDbShellEpilog(Batch batch)
        {
            base.GenerateDbShellEpilog(batch);
            foreach (var inFile in Files)
            {
                batch.Commands.Add(new Close() { Name = "excel:" + inFile.FileName});
            }
        }

        /// <summary>
        /// Each sheet becomes its own item. For example, an item named "Book" holding sheets "A"
        /// and "B" yields "Book/A" and "Book/B". The finally block closes the workbook even when
        /// reading sheet names or structures throws.
        /// </summary>
        public override List<TablespaceItem> AnalyseInputFile(FileSourceItem item)
        {
            List<TablespaceItem> output = new List<TablespaceItem>();
            ExcelModel excelModel = ExcelModel.OpenFile(item.FileName);
            try
            {
                var names = excelModel.GetSheetNames();
                foreach (var name in names)
                {
                    output.Add(new TablespaceItem(DataTransfer)
                    {
                        Name = item.Name + "/" + name,
                        SimpleName = name,
                        Image = "/Images/filesmall.png",
                        SourceItem = item,
                        Structure = excelModel.GetSheetStructure(name)
                    });
                }
            }
            finally
            {
                excelModel.Close();
            }
            return output;
        }

        /// <summary>
        /// No file is opened here. The Sheet only names the key given by the prolog's Open command
        /// and the sheet's simple name.
        /// </summary>
        public override ITabularDataSource CreateDbShellSource(TablespaceItem item)
        {
            return new Sheet()
            {
                Name = "excel:" + item.SourceItem.FileName,
                SheetName = item.SimpleName
            };
        }


        public override string InfoText
        {
            get { return "One or more MS Excel files"; }
        }
    }
}
