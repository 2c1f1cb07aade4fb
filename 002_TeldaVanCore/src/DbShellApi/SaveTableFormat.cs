/*
 * Defines an export format (display name, extension, default flag) whose child commands perform
 * the actual save. It registers itself when its script runs; SaveData later builds a batch that
 * sets the data and file variables for each item before running those children, then hands the
 * batch to the main window as a titled process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldaVan.Core.DbShellApi.Utility;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.Project;
using DbShell.Common;
using DbShell.Core.Utility;

namespace TeldaVan.Core.DbShellApi
{
    public class SaveTableFormat : RunnableWrapper, IAddonHolder
    {
        [XamlProperty]
        public string DisplayName { get; set; }

        [XamlProperty]
        public string Extension { get; set; }

        [XamlProperty]
        public bool IsDefault { get; set; }

        [XamlProperty]
        public string AddonId { get; set; }

        protected override void MakeRegistrations()
        {
            ModuleManager.Instance.Add(this);
        }

        /// <summary>
        /// Replaces the base class's "Please wait" text.
        /// </summary>
        protected override string Message
        {
            get { return "Saving data"; }
        }

        public class SaveItem
        {
            public string FileName;
            public ITabularDataSource Data;
        }

        public override string ToString()
        {
            return DisplayName;
        }

        public void SaveData(ITabularDataSource data, string file)
        {
            SaveData(new[] {new SaveItem {Data = data, FileName = file}});
        }

        public void SaveData(IEnumerable<SaveItem> items)
        {
            // Reuses the array when one is passed in, so the items are not enumerated a second
            // time.
            var arr = (items as SaveItem[]) ?? items.ToArray();
            var getter = CreateBatch(arr, (item, dct) =>
                                              {
                                                  dct["data"] = item.Data;
                                                  dct["file"] = item.FileName;
                                              });
            // One item gives, for example, "Export to orders.csv", using only the file name; three
            // items give "Export 3 files", and an empty list gives "Export 0 files".
            string title = arr.Length == 1 ? String.Format("Export to {0}", System.IO.Path.GetFileName(arr[0].FileName)) :
                String.Format("Export {0} files", arr.Length);

            MainWindowModel.Instance.RunProcess(getter, title);
        }
    }
}
