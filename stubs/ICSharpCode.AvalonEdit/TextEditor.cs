// Stand-in for the AvalonEdit text editor (not available): only the members this program uses, editing through a plain TextBox.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : ContentControl
    {
        public static readonly DependencyProperty DocumentProperty = DependencyProperty.Register("Document", typeof(TextDocument), typeof(TextEditor),
            new PropertyMetadata((d, e) => ((TextEditor)d).OnDocumentChanged((TextDocument)e.OldValue)));

        public TextEditor()
        {
            Content = TextArea;
            TextArea.TextChanged += (s, e) =>
            {
                if (Document != null && Document.Text != TextArea.Text)
                    Document.Text = TextArea.Text;
            };
            Document = new TextDocument();
        }

        public TextArea TextArea { get; } = new TextArea();

        public TextDocument Document
        {
            get => (TextDocument)GetValue(DocumentProperty);
            set => SetValue(DocumentProperty, value);
        }

        public event EventHandler DocumentChanged;

        public int SelectionStart => TextArea.SelectionStart;

        public int SelectionLength => TextArea.SelectionLength;

        public int CaretOffset => TextArea.CaretIndex;

        /// <summary>
        /// Both properties are only stored: the plain TextBox neither colours text by this
        /// definition nor shows line numbers, unlike AvalonEdit's editor.
        /// </summary>
        public IHighlightingDefinition SyntaxHighlighting { get; set; }

        public bool ShowLineNumbers { get; set; }

        public void Select(int start, int length) => TextArea.Select(start, length);

        void OnDocumentChanged(TextDocument old)
        {
            if (old != null)
                old.TextChanged -= Document_TextChanged;
            if (Document != null)
                Document.TextChanged += Document_TextChanged;
            Document_TextChanged(this, EventArgs.Empty);
            DocumentChanged?.Invoke(this, EventArgs.Empty);
        }

        void Document_TextChanged(object sender, EventArgs e)
        {
            string text = Document?.Text ?? "";
            if (TextArea.Text != text)
                TextArea.Text = text;
        }
    }
}
