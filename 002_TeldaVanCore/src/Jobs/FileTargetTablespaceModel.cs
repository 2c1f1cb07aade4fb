/*
 * Base class for tablespaces that write to files. It stores the output folder and turns output
 * names into file paths with the subclass's Extension. It also decides whether a transfer writes
 * one file or several. When a subclass allows polymorphic output and the source has several
 * inputs, the user can choose between one file with several sections and one file per table. Most
 * setters raise change notifications and mark the owning job as modified.
 */
using DbShell.Common;
using DbShell.Core;
using DbShell.Driver.Common.Utility;
using System.IO;

namespace TeldaVan.Core.Jobs
{
    public abstract class FileTargetTablespaceModel : DataTransferTablespaceModel
    {
        public abstract string Extension { get; }
        public abstract string DialogFilter { get; }

        /// <summary>
        /// Changing the folder also changes the computed SingleOutputFile, so both notifications
        /// are raised.
        /// </summary>
        [XmlElem]
        public string OutputFolder
        {
            get { return _outputFolder; }
            set
            {
                _outputFolder = value;
                NotifyChanged("OutputFolder");
                NotifyChanged("SingleOutputFile");
                DataTransfer.Job.Modify();
            }
        }

        /// <summary>
        /// The getter falls back to "data" when no single output name is set. For example, with
        /// folder "C:\out" and extension "csv" it gives "C:\out\data.csv". The setter splits a
        /// browsed path, stores the file name first and the folder second. The folder setter then
        /// raises SingleOutputFile after the new name is already in place.
        /// </summary>
        public string SingleOutputFile
        {
            get { return GetOutputFileName(DataTransfer.SingleOutputName ?? "data"); }
            set
            {
                var folder = Path.GetDirectoryName(value);
                var fname = Path.GetFileName(value);
                DataTransfer.SetBrowsedSingleOutputName(fname);
                OutputFolder = folder;
            }
        }

        public void ChangedOutput()
        {
            NotifyChanged("SingleOutputFile");
        }

        /// <summary>
        /// A source change can switch the transfer between single and multiple inputs, so every
        /// property that depends on that is refreshed.
        /// </summary>
        public override void OnChangedSource()
        {
            base.OnChangedSource();
            NotifyChanged("IsPolymorphicOutput");
            NotifyChanged("IsSingleOutput");
            NotifyChanged("SingleOutputFile");
        }

        /// <summary>
        /// In polymorphic mode, single output means the section-per-table single file. Otherwise it
        /// follows the source: one input gives one output file.
        /// </summary>
        public bool IsSingleOutput
        {
            get {
                if (IsPolymorphicOutput)
                    return !PolymorphicMultiFile;
                return DataTransfer.Source.IsSingleInput;
            }
        }

        public bool UsePolymorphicSingleFile
        {
            get { return IsPolymorphicOutput && !PolymorphicMultiFile; }
        }

        /// <summary>
        /// A change in this mode is pushed to the data transfer's target as well as to the
        /// bindings, because it switches which target class CreateTarget returns.
        /// </summary>
        public bool PolymorphicMultiFile
        {
            get { return _polymorphicMultiFile; }
            set
            {
                _polymorphicMultiFile = value;
                
                DataTransfer.NotifyChangedTarget();
                DataTransfer.Job.Modify();
                NotifyChanged("PolymorphicMultiFile");
                NotifyChanged("IsSingleOutput");
            }
        }

        


        /// <summary>
        /// Setting the folder through the property raises notifications and calls
        /// DataTransfer.Job.Modify during construction. This relies on the base constructor having
        /// already set DataTransfer and its Job.
        /// </summary>
        protected FileTargetTablespaceModel(DataTransferStep dataTransfer) : base(dataTransfer)
        {
            OutputFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
        }

        private string _outputFolder;
        private bool _polymorphicMultiFile;

        /// <summary>
        /// Any dot counts as an extension. With extension "csv", "orders" becomes "orders.csv",
        /// while "orders.txt" and "my.orders" are kept unchanged. The name is combined with the
        /// folder when one is set, and an empty name always gives "".
        /// </summary>
        public string GetOutputFileName(string outputName)
        {
            if (string.IsNullOrEmpty(outputName))
                return "";
            if (string.IsNullOrEmpty(OutputFolder))
            {
                if (outputName.Contains("."))
                    return outputName;
                return outputName + "." + Extension;
            }
            if (!outputName.Contains("."))
                return Path.Combine(OutputFolder, outputName + "." + Extension);
            return Path.Combine(OutputFolder, outputName);
        }

        /// <summary>
        /// Is this output avaiable to create polymorphic output - multiple tables to multiple files or one file
        /// </summary>
        public virtual bool IsAvailablePolymorphicOutput
        {
            get { return false; }
        }

        /// <summary>
        /// True only when the subclass allows polymorphic output and the source has more than one
        /// input. With the base default of false it is always false.
        /// </summary>
        public bool IsPolymorphicOutput
        {
            get { return IsAvailablePolymorphicOutput && !DataTransfer.Source.IsSingleInput; }
        }

        /// <summary>
        /// In polymorphic single-file mode every mapping writes a section of one shared file.
        /// Otherwise each mapping gets its own file target.
        /// </summary>
        public override DataTransferTarget CreateTarget(DataTransferMapping mapping)
        {
            if (UsePolymorphicSingleFile)
                return new FileSectionTarget(mapping, this);
            return new FileDataTransferTarget(mapping, this);
        }

        /// <summary>
        /// A mapping without an output name records an error and returns null instead of a target.
        /// Otherwise the name is resolved against the folder and extension before the per-file
        /// overload runs.
        /// </summary>
        public override ITabularDataTarget CreateDbShelTarget(DataTransferMapping map, JobErrorList errors, CopyTable copy)
        {
            if (string.IsNullOrEmpty(map.OutputName))
            {
                errors.Add(string.Format("Output name not defined for input {0}", map.InputName));
                return null;
            }
            return CreateDbShelTarget(GetOutputFileName(map.OutputName));
        }


        /// <summary>
        /// Subclasses override this to build the concrete file writer. The base returns null.
        /// </summary>
        public virtual ITabularDataTarget CreateDbShelTarget(string fileName)
        {
            return null;
        }

        public virtual object Settings
        {
            get { return null; }
        }
    }
}
