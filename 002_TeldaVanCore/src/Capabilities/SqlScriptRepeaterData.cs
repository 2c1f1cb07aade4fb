/*
 * XmlSerializer round-trips the CSV text and its source mode through a file; Csv is the only
 * source mode.
 */
using System.IO;
using System.Xml.Serialization;

namespace TeldaVan.Core.Capabilities
{
    public enum TabularDataEditorSourceMode
    {
        Csv
    }

    // The pasted data of a repeated script, saved as XML.
    public class SqlScriptRepeaterData
    {
        public string CsvData { get; set; }
        public TabularDataEditorSourceMode SourceMode { get; set; }

        public void SaveToFile(string fileName)
        {
            // File.Create overwrites any existing file of that name.
            using (var fs = File.Create(fileName))
                new XmlSerializer(typeof(SqlScriptRepeaterData)).Serialize(fs, this);
        }

        public static SqlScriptRepeaterData LoadFromFile(string fileName)
        {
            // Throws if the file is missing or its XML does not match this type.
            using (var fs = File.OpenRead(fileName))
                return (SqlScriptRepeaterData)new XmlSerializer(typeof(SqlScriptRepeaterData)).Deserialize(fs);
        }
    }
}
