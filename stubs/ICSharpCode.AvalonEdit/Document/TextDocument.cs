// Stand-in for AvalonEdit's text document (not available): the text and its change event.
using System;

namespace ICSharpCode.AvalonEdit.Document
{
    public class TextDocument
    {
        string _text = "";

        public string Text
        {
            get => _text;
            set
            {
                value = value ?? "";
                if (_text == value)
                    return;
                _text = value;
                TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler TextChanged;
    }
}
