// Stand-in for AvalonEdit's text area (not available): a plain TextBox raising the text-entry events this program listens to.
using System.Windows.Controls;
using System.Windows.Input;

namespace ICSharpCode.AvalonEdit.Editing
{
    public class TextArea : TextBox
    {
        public TextArea()
        {
            AcceptsReturn = true;
            AcceptsTab = true;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            PreviewTextInput += (s, e) => TextEntering?.Invoke(this, e);
            AddHandler(TextInputEvent, new TextCompositionEventHandler((s, e) => TextEntered?.Invoke(this, e)), true);
        }

        public event TextCompositionEventHandler TextEntering;

        public event TextCompositionEventHandler TextEntered;
    }
}
