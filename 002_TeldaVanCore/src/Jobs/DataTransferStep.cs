/*
 * Describes a job step that copies tabular data from file inputs into a chosen target. SetSource
 * and SetTarget pick a tablespace model by TypeName from new instances. Each time the source is
 * analysed, the step rebuilds one mapping per source item, and the target builds one transfer
 * target per mapping. GenerateDbShell builds a batch: the source prolog, then one CopyTable for
 * each mapping the target can write, then the epilog. The XML form stores step properties, each
 * tablespace's type and properties, and the source file names. Loading restores the target before
 * the source, so analysing the source files rebuilds mappings and targets against it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using DbShell.Common;
using DbShell.Core;
using DbShell.Driver.Common.Structure;
using DbShell.Driver.Common.Utility;
using TeldaVan.Core.Utility;

namespace TeldaVan.Core.Jobs
{
    public class FileSourceItem
    {
        public FileSourceItem(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }
        /// <summary>
        /// The file name without its directory.
        /// </summary>
        public string Name => Path.GetFileName(FileName);
    }

    public class TablespaceItem
    {
        public TablespaceItem(DataTransferStep dataTransfer)
        {
            DataTransfer = dataTransfer;
        }

        public DataTransferStep DataTransfer { get; private set; }
        public string Name { get; set; }
        public string SimpleName { get; set; }
        public string Image { get; set; }
        public FileSourceItem SourceItem { get; set; }
        public TableInfo Structure { get; set; }
    }

    public class DataTransferMapping
    {
        public TablespaceItem Input { get; set; }
        public string InputName { get; set; }
        public string OutputName { get; set; }
    }

    public class DataTransferTarget
    {
        public DataTransferTarget(DataTransferMapping mapping)
        {
            Mapping = mapping;
        }

        public DataTransferMapping Mapping { get; private set; }
    }

    public class FileDataTransferTarget : DataTransferTarget
    {
        public FileDataTransferTarget(DataTransferMapping mapping, FileTargetTablespaceModel target) : base(mapping)
        {
        }
    }

    public class FileSectionTarget : DataTransferTarget
    {
        public FileSectionTarget(DataTransferMapping mapping, FileTargetTablespaceModel target) : base(mapping)
        {
        }
    }

    public abstract class DataTransferTablespaceModel : ViewModelBase
    {
        protected DataTransferTablespaceModel(DataTransferStep dataTransfer)
        {
            DataTransfer = dataTransfer;
        }

        public DataTransferStep DataTransfer { get; private set; }
        public abstract string TypeName { get; }
        public abstract string InfoText { get; }

        public virtual void OnChangedSource()
        {
        }

        public virtual DataTransferTarget CreateTarget(DataTransferMapping mapping) => new DataTransferTarget(mapping);

        /// <summary>
        /// Null means GenerateDbShell leaves that mapping out of the batch.
        /// </summary>
        public virtual ITabularDataTarget CreateDbShelTarget(DataTransferMapping map, JobErrorList errors, CopyTable copy) => null;
    }

    /// <summary>
    /// Source of file inputs: each file is analysed into one or more input tables.
    /// </summary>
    public abstract class FileSourceTablespaceModel : DataTransferTablespaceModel
    {
        protected FileSourceTablespaceModel(DataTransferStep dataTransfer) : base(dataTransfer)
        {
        }

        /// <summary>
        /// Files are the chosen paths; Items are the input tables found in them by the last
        /// analysis.
        /// </summary>
        public List<FileSourceItem> Files { get; } = new List<FileSourceItem>();
        public List<TablespaceItem> Items { get; private set; } = new List<TablespaceItem>();
        public string AnalyseError { get; private set; }
        public abstract string DialogFilter { get; }
        public abstract string Summary { get; }
        public virtual object Settings => null;
        /// <summary>
        /// True for zero or one input table.
        /// </summary>
        public bool IsSingleInput => Items.Count <= 1;
        protected virtual IEnumerable<FileSourceItem> InputFiles => Files;

        public void AddFiles(IEnumerable<string> fileNames)
        {
            // Adding files analyses every file again, not only the new ones.
            Files.AddRange(fileNames.Select(f => new FileSourceItem(f)));
            NotifyChangedTablespace(true);
            DataTransfer.Job.Modify();
        }

        public void NotifyChangedTablespace(bool analyse)
        {
            if (analyse)
            {
                AnalyseError = null;
                var items = new List<TablespaceItem>();
                // Files are analysed one by one; a failing file adds no items and its message
                // replaces AnalyseError, so only the last failure is shown while the other files
                // still count.
                foreach (var file in InputFiles)
                {
                    try
                    {
                        items.AddRange(AnalyseInputFile(file));
                    }
                    catch (Exception err)
                    {
                        AnalyseError = err.Message;
                    }
                }
                Items = items;
            }
            NotifyChanged("Items");
            NotifyChanged("Summary");
            NotifyChanged("AnalyseError");
            // The step rebuilds its mappings even when no new analysis was asked for.
            DataTransfer.OnChangedSource();
        }

        public virtual List<TablespaceItem> AnalyseInputFile(FileSourceItem item)
        {
            // By default one item per file, e.g. data/orders.csv gives Name orders.csv and
            // SimpleName orders, the default output name.
            return new List<TablespaceItem>
            {
                new TablespaceItem(DataTransfer) { Name = item.Name, SimpleName = Path.GetFileNameWithoutExtension(item.FileName), Image = "/Images/filesmall.png", SourceItem = item }
            };
        }

        public virtual ITabularDataSource CreateDbShellSource(TablespaceItem item) => CreateDbShellSource(item.SourceItem.FileName);

        public virtual ITabularDataSource CreateDbShellSource(string fileName) => null;

        public virtual void GenerateDbShellProlog(Batch batch)
        {
        }

        public virtual void GenerateDbShellEpilog(Batch batch)
        {
        }
    }

    /// <summary>
    /// Copies every input of the source tablespace into the target tablespace, one CopyTable per
    /// mapping; a single output takes the browsed name, or "data".
    /// </summary>
    public class DataTransferStep : JobStep
    {
        public DataTransferStep(JobViewModel job) : base(job)
        {
        }

        public FileSourceTablespaceModel Source { get; private set; }
        public DataTransferTablespaceModel Target { get; private set; }
        public List<DataTransferMapping> Mappings { get; private set; } = new List<DataTransferMapping>();
        public List<DataTransferTarget> Targets { get; private set; } = new List<DataTransferTarget>();

        [XmlElem]
        public string SingleOutputName { get; private set; }

        public override string TypeName => "DataTransfer";
        public override string GetDefaultName() => "Data transfer";
        public override string StepImage => "/Images/filesmall.png";
        /// <summary>
        /// A step is complete only with a source, a target and at least one mapping.
        /// </summary>
        public override bool GetStepIsCorrect() => Source != null && Target != null && Mappings.Count > 0;

        /// <summary>
        /// New instances on every call, so choosing a source type discards the settings of the
        /// previous one.
        /// </summary>
        public List<FileSourceTablespaceModel> CreateSources() => new List<FileSourceTablespaceModel>
        {
            new CsvFileSourceTablespace(this), new DbfFileSourceTablespace(this), new ExcelSourceTablespace(this), new LocalDbSourceTablespace(this)
        };

        public List<DataTransferTablespaceModel> CreateTargets() => new List<DataTransferTablespaceModel>
        {
            new CsvFileTargetTablespace(this), new DbfFileTargetTablespace(this), new TableTargetTablespace(this), new LocalDbTargetTablespace(this)
        };

        public void SetSource(string typeName)
        {
            // First throws when no source has that type name.
            Source = CreateSources().First(x => x.TypeName == typeName);
            NotifyChanged("Source");
            Source.NotifyChangedTablespace(true);
            Job.Modify();
        }

        public void SetTarget(string typeName)
        {
            Target = CreateTargets().First(x => x.TypeName == typeName);
            NotifyChanged("Target");
            // The new target is told about the current source before it builds a target for each
            // mapping.
            Target.OnChangedSource();
            NotifyChangedTarget();
            Job.Modify();
        }

        public void OnChangedSource()
        {
            if (Source == null) return;
            // Mappings are rebuilt from scratch, so every output name starts again as the item's
            // SimpleName.
            Mappings = Source.Items.Select(i => new DataTransferMapping { Input = i, InputName = i.Name, OutputName = i.SimpleName }).ToList();
            NotifyChanged("Mappings");
            if (Target != null)
            {
                Target.OnChangedSource();
                NotifyChangedTarget();
            }
        }

        public void SetBrowsedSingleOutputName(string fileName)
        {
            SingleOutputName = fileName;
            Job.Modify();
        }

        public void NotifyChangedTarget()
        {
            if (Target == null) return;
            // One target per mapping, in mapping order.
            Targets = Mappings.Select(m => Target.CreateTarget(m)).ToList();
            NotifyChanged("Targets");
        }

        public override IRunnable GenerateDbShell(JobErrorList errors)
        {
            if (Source == null) errors.Add("Source of step " + this + " is not defined");
            if (Target == null) errors.Add("Target of step " + this + " is not defined");
            // Both missing parts are reported before giving up.
            if (Source == null || Target == null) return null;
            if (Mappings.Count == 0)
            {
                errors.Add("Step " + this + " has no input");
                return null;
            }
            var fileTarget = Target as FileTargetTablespaceModel;
            var batch = new Batch();
            Source.GenerateDbShellProlog(batch);
            foreach (var map in Mappings)
            {
                var outMap = map;
                // A single-output file target gets the same output name for every mapping: the
                // browsed name, or "data" when none was browsed.
                if (fileTarget != null && fileTarget.IsSingleOutput)
                    outMap = new DataTransferMapping { Input = map.Input, InputName = map.InputName, OutputName = SingleOutputName ?? "data" };
                var copy = new CopyTable { Source = Source.CreateDbShellSource(map.Input) };
                // The copy is passed along so the target can configure it; a null target leaves
                // this mapping out.
                copy.Target = Target.CreateDbShelTarget(outMap, errors, copy);
                if (copy.Target != null)
                    batch.Commands.Add(copy);
            }
            Source.GenerateDbShellEpilog(batch);
            return batch;
        }

        public override void SaveToXml(XmlElement xml)
        {
            base.SaveToXml(xml);
            XmlTool.SavePropertiesCore(this, xml);
            if (Source != null)
            {
                // Source files go into child File elements, which LoadFromXml reads back.
                var src = SaveTablespace(xml, "Source", Source);
                foreach (var file in Source.Files)
                    XmlTool.AddChild(src, "File").InnerText = file.FileName;
            }
            if (Target != null)
                SaveTablespace(xml, "Target", Target);
        }

        static XmlElement SaveTablespace(XmlElement xml, string name, DataTransferTablespaceModel tablespace)
        {
            var res = XmlTool.AddChild(xml, name);
            // The Type attribute selects the model LoadFromXml creates before its properties are
            // loaded.
            res.SetAttribute("Type", tablespace.TypeName);
            XmlTool.SavePropertiesCore(tablespace, res);
            return res;
        }

        public override void LoadFromXml(XmlElement xml)
        {
            base.LoadFromXml(xml);
            XmlTool.LoadPropertiesCore(this, xml);
            var tgt = XmlTool.FindElement(xml, "Target");
            if (tgt != null)
            {
                // The target is created first, so the source analysis below can rebuild mappings
                // and targets for it.
                Target = CreateTargets().First(x => x.TypeName == tgt.GetAttribute("Type"));
                XmlTool.LoadPropertiesCore(Target, tgt);
            }
            var src = XmlTool.FindElement(xml, "Source");
            if (src != null)
            {
                Source = CreateSources().First(x => x.TypeName == src.GetAttribute("Type"));
                XmlTool.LoadPropertiesCore(Source, src);
                Source.Files.AddRange(src.SelectNodes("File").Cast<XmlElement>().Select(x => new FileSourceItem(x.InnerText)));
                // Files are added before one analysis, which rebuilds the mappings.
                Source.NotifyChangedTablespace(true);
            }
        }
    }
}
