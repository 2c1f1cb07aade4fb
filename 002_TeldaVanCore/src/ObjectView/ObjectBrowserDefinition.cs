/*
 * Holds the saved settings of an object browser: the target, the layout style, the names of its
 * row-selector and content widgets, and layout data text. Save and Load split these over two
 * files. The properties go through XmlTool into the given file, and LayoutData goes as plain text
 * into the same name plus ".data".
 */
using System.Windows;
using TeldaVan.Core.Utility;
using System.Xml.Serialization;
using TeldaVan.Core.Project;
using TeldaVan.Core.GridView;
using TeldaVan.Core.SqlEditor;
using DbShell.Driver.Common.Structure;
using TeldaVan.Core.Dialogs;
using TeldaVan.Core.DialogModels;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using TeldaVan.Core.Widgets.Editor;
using DbShell.Driver.Common.CommonDataLayer;
using System.Windows.Controls;
using DbShell.Driver.Common.Utility;
using TeldaVan.Core.Tools;
using DbShell.Driver.Common.UI;
using ICSharpCode.AvalonEdit.Rendering;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit;
using TeldaVan.Core.ContentModels;
using DbShell.Driver.Common.Interface.Parser;
using System.IO;

namespace TeldaVan.Core.ObjectView
{
    public class ObjectBrowserDefinition
    {
        [XmlSubElem]
        public ObjectViewTarget Target { get; set; }

        [XmlElem]
        public ObjectBrowserLayoutStyle LayoutStyle { get; set; }

        public string LayoutData { get; set; }

        [XmlElem]
        public string RowSelectorWidget { get; set; }

        [XmlElem]
        public string ContentWidget { get; set; }

        public ObjectBrowserDefinition()
        {
            // New definitions point at the database as a whole and use the horizontal layout.
            Target = ObjectViewTarget.FromDatabase();
            LayoutStyle = ObjectBrowserLayoutStyle.Horizontal;
        }

        public void Save(string fileName)
        {
            XmlTool.SaveProperties(this, fileName);
            File.WriteAllText(fileName + ".data", LayoutData);
        }

        public void Load(string filename)
        {
            XmlTool.LoadProperties(this, filename);
            // Reset first, so that a missing .data file leaves LayoutData null instead of the
            // previous value.
            LayoutData = null;
            if (File.Exists(filename + ".data"))
            {
                LayoutData = File.ReadAllText(filename + ".data");
            }
        }

        public ObjectBrowserDefinition Clone()
        {
            // Copies only LayoutData and a cloned Target; LayoutStyle comes back as the
            // constructor's Horizontal, and both widget names stay null.
            return new ObjectBrowserDefinition()
            {
                LayoutData = this.LayoutData,
                Target = Target.Clone()
            };
        }
    }

}
