// Stand-in for AvalonDock's layout serializer (not available): saves the docked contents' ids as XML and restores them through the callback.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Xceed.Wpf.AvalonDock.Layout.Serialization
{
    public class LayoutSerializationCallbackEventArgs : EventArgs
    {
        public LayoutSerializationCallbackEventArgs(LayoutContent model) => Model = model;

        public LayoutContent Model { get; }

        public object Content { get; set; }
    }

    public class XmlLayoutSerializer
    {
        readonly DockingManager _manager;

        public XmlLayoutSerializer(DockingManager manager) => _manager = manager;

        public event EventHandler<LayoutSerializationCallbackEventArgs> LayoutSerializationCallback;

        public void Serialize(string path) => Save().Save(path);

        public void Serialize(TextWriter writer) => Save().Save(writer);

        public void Deserialize(string path) => Load(XDocument.Load(path));

        public void Deserialize(Stream stream) => Load(XDocument.Load(stream));

        public void Deserialize(TextReader reader) => Load(XDocument.Load(reader));

        /// <summary>
        /// Only each content's type name and ContentId are written, as a flat list. AvalonDock's
        /// serializer saves the whole layout tree, including pane sizes, positions and floating
        /// windows.
        /// </summary>
        XDocument Save()
        {
            return new XDocument(new XElement("LayoutRoot",
                _manager.Contents.Select(c => new XElement(c.GetType().Name, new XAttribute("ContentId", c.ContentId ?? "")))));
        }

        void Load(XDocument layout)
        {
            var contents = new List<LayoutContent>();
            foreach (var element in layout.Descendants().Where(e => e.Attribute("ContentId") != null))
            {
                var model = element.Name.LocalName == "LayoutAnchorable" ? new LayoutAnchorable() : (LayoutContent)new LayoutDocument();
                model.ContentId = (string)element.Attribute("ContentId");
                var args = new LayoutSerializationCallbackEventArgs(model);
                LayoutSerializationCallback?.Invoke(this, args);
                model.Content = args.Content;
                if (model.Content != null)
                    contents.Add(model);
            }
            _manager.SetContents(contents);
        }
    }
}
