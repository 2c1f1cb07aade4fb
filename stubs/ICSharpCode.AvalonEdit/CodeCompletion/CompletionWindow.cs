// Stand-in for AvalonEdit's code completion popup (not available): a plain list window that inserts the chosen item's text.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    public interface ICompletionData
    {
        string Text { get; }
    }

    public class CompletionList : ListBox
    {
        public CompletionList()
        {
            ItemsSource = CompletionData;
            DisplayMemberPath = "Text";
            // Only a double-click asks for insertion here; AvalonEdit's list also inserts on Enter
            // or Tab.
            MouseDoubleClick += (s, e) => RequestInsertion(e);
        }

        public IList<ICompletionData> CompletionData { get; } = new ObservableCollection<ICompletionData>();

        public new ICompletionData SelectedItem => (ICompletionData)base.SelectedItem;

        internal event EventHandler InsertionRequested;

        public void SelectItem(string text)
        {
            base.SelectedItem = CompletionData.FirstOrDefault(d => d.Text != null && d.Text.StartsWith(text, StringComparison.OrdinalIgnoreCase));
            if (base.SelectedItem != null)
                ScrollIntoView(base.SelectedItem);
        }

        public void RequestInsertion(EventArgs e) => InsertionRequested?.Invoke(this, e);
    }

    public class CompletionWindow : Window
    {
        readonly TextArea _textArea;

        public CompletionWindow(TextArea textArea)
        {
            _textArea = textArea;
            StartOffset = textArea.CaretIndex;
            Owner = GetWindow(textArea);
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowActivated = false;
            ShowInTaskbar = false;
            Width = 250;
            Height = 200;
            Content = CompletionList;
            CompletionList.InsertionRequested += (s, e) => Insert();
            var p = textArea.PointToScreen(textArea.GetRectFromCharacterIndex(textArea.CaretIndex).BottomLeft);
            Left = p.X;
            Top = p.Y;
        }

        public CompletionList CompletionList { get; } = new CompletionList();

        public int StartOffset { get; set; }

        /// <summary>
        /// The chosen item's Text replaces the span from StartOffset to the caret; AvalonEdit
        /// instead calls the item's Complete method, which decides what to insert.
        /// </summary>
        void Insert()
        {
            var item = CompletionList.SelectedItem;
            if (item != null)
            {
                _textArea.Select(StartOffset, Math.Max(0, _textArea.CaretIndex - StartOffset));
                _textArea.SelectedText = item.Text;
                _textArea.CaretIndex = StartOffset + item.Text.Length;
            }
            Close();
        }
    }
}
