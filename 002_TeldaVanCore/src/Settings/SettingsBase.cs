/*
 * Keeps each settings class as one shared instance, loaded lazily from its own XML file in the
 * user's application data and written back with Save. Subclasses only declare public properties
 * with defaults, which XmlSerializer maps to and from the file.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using GalaSoft.MvvmLight.Messaging;
using TeldaVan.Core.Messages;

namespace TeldaVan.Core.Settings
{
    /// <summary>
    /// Settings kept as an XML file named after the class in the user's application data folder.
    /// </summary>
    public abstract class SettingsBase<T> where T : SettingsBase<T>, new()
    {
        static T _default;

        /// <summary>
        /// Loaded on the first read and then cached, so later changes to the file are not picked
        /// up.
        /// </summary>
        public static T Default => _default ?? (_default = Load());

        /// <summary>
        /// E.g. GeneralSettings is stored as GeneralSettings.xml in a TeldaVan folder.
        /// </summary>
        static string FileName => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TeldaVan", typeof(T).Name + ".xml");

        static T Load()
        {
            // A missing file, or one the serializer cannot read (InvalidOperationException), gives
            // a new instance with the property defaults; other IO errors still propagate.
            try
            {
                if (File.Exists(FileName))
                {
                    using (var fs = File.OpenRead(FileName))
                        return (T)new XmlSerializer(typeof(T)).Deserialize(fs);
                }
            }
            catch (InvalidOperationException)
            {
            }
            return new T();
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            using (var fs = File.Create(FileName))
                new XmlSerializer(typeof(T)).Serialize(fs, this);
            // Listeners are told only after the file has been written.
            Messenger.Default.Send(new SettingsChanged());
        }
    }

    public class GeneralSettings : SettingsBase<GeneralSettings>
    {
        public int FontSize { get; set; } = 12;
        public bool HideDocuments { get; set; }
        public string MapProvider { get; set; } = "http://localhost/tiles/{z}/{x}/{y}.png";
    }

    public class CompletionSettings : SettingsBase<CompletionSettings>
    {
        public bool DisableCompletion { get; set; }
        public bool OpenAfterDot { get; set; } = true;
        public bool OpenAfterKeyword { get; set; } = true;
        public bool OpenWhenTyping { get; set; }
        public bool CommitBySpace { get; set; }
        public string CommitCharacters { get; set; } = ".,;()";
    }
}
