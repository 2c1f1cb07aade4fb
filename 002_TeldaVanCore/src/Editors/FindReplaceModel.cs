/*
 * Keeps one find/replace state that searches, replaces and highlights text in whichever AvalonEdit
 * editor was last passed to SetEditor. Setting FindText re-marks every hit through the marker
 * service given with that editor. Replace changes the text only when the current selection already
 * equals FindText, and then moves on with FindNext, so a first Replace call just selects a hit.
 * All matching uses the current culture and ignores case unless MatchCase is set.
 */
using System;
using System.Windows.Input;
using ICSharpCode.AvalonEdit;
using TeldaVan.Core.Utility;

namespace TeldaVan.Core.Editors
{
    // Marks ranges of an editor's text, e.g. every hit of a search.
    public interface ITextMarkerService
    {
        void Mark(int offset, int length);
        void Clear();
    }

    // The one find/replace state shared by every text editor; it works on the editor last handed
    // to SetEditor.
    public class FindReplaceModel : ViewModelBase
    {
        TextEditor _editor;
        ITextMarkerService _markers;
        string _findText;

        public static FindReplaceModel Instance { get; } = new FindReplaceModel();

        FindReplaceModel()
        {
            // CanExecute depends on _editor, so the three commands stay disabled until SetEditor
            // has been called.
            FindNextCommand = new RelayCommand(x => FindNext(_editor), x => _editor != null);
            ReplaceCommand = new RelayCommand(x => Replace(), x => _editor != null);
            ReplaceAllCommand = new RelayCommand(x => ReplaceAll(), x => _editor != null);
        }

        public string FindText
        {
            get { return _findText; }
            set
            {
                _findText = value;
                NotifyChanged("FindText");
                HiglightSearchedText();
            }
        }

        public string ReplaceText { get; set; }
        public bool MatchCase { get; set; }
        public ICommand FindNextCommand { get; }
        public ICommand ReplaceCommand { get; }
        public ICommand ReplaceAllCommand { get; }

        StringComparison Comparison => MatchCase ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase;

        public void SetEditor(TextEditor editor, ITextMarkerService markerService)
        {
            // Markers of the previous editor are cleared before switching, so its highlights do
            // not linger once another editor takes over.
            _markers?.Clear();
            _editor = editor;
            _markers = markerService;
        }

        // Selects the next hit after the caret, wrapping round to the start of the text.
        public void FindNext(TextEditor editor)
        {
            if (editor == null || string.IsNullOrEmpty(FindText)) return;
            var text = editor.Document.Text;
            // The search starts after the current selection so that a hit that is already selected
            // is not found again; Min keeps the start within the text. Example: text "abab", find
            // "ab", selection 0..2 gives start 2 and selects 2..4.
            int start = Math.Min(editor.SelectionStart + editor.SelectionLength, text.Length);
            int index = text.IndexOf(FindText, start, Comparison);
            // With no hit after the caret, the search wraps round and starts again from offset 0.
            if (index < 0) index = text.IndexOf(FindText, 0, Comparison);
            if (index < 0)
            {
                Injecting.Dialog.InfoFindReplace("Text \"" + FindText + "\" not found");
                return;
            }
            editor.Select(index, FindText.Length);
        }

        void Replace()
        {
            // The selection must be exactly FindText under the current comparison; a null FindText
            // makes the length test false, so nothing is replaced and FindNext only runs.
            if (_editor.SelectionLength == FindText?.Length && string.Equals(_editor.Document.Text.Substring(_editor.SelectionStart, _editor.SelectionLength), FindText, Comparison))
            {
                int start = _editor.SelectionStart;
                _editor.Document.Text = _editor.Document.Text.Remove(start, FindText.Length).Insert(start, ReplaceText ?? "");
                // The caret is put after the inserted text, so the following FindNext does not
                // match inside the replacement.
                _editor.Select(start + (ReplaceText ?? "").Length, 0);
            }
            FindNext(_editor);
        }

        void ReplaceAll()
        {
            if (string.IsNullOrEmpty(FindText)) return;
            var text = _editor.Document.Text;
            int count = 0;
            // Each next search starts after the inserted replacement, so a replacement that
            // contains FindText is not replaced again. Example: "ab" with find "a" and replace
            // "aa" becomes "aab", the search resumes at 2, and count is 1.
            for (int index = text.IndexOf(FindText, Comparison); index >= 0; index = text.IndexOf(FindText, index + (ReplaceText ?? "").Length, Comparison))
            {
                text = text.Remove(index, FindText.Length).Insert(index, ReplaceText ?? "");
                count++;
            }
            // The whole document text is assigned once, after all replacements are done.
            _editor.Document.Text = text;
            Injecting.Dialog.InfoFindReplace(count + " occurrence(s) replaced");
        }

        public void HiglightSearchedText()
        {
            if (_markers == null || _editor == null) return;
            _markers.Clear();
            if (string.IsNullOrEmpty(FindText)) return;
            var text = _editor.Document.Text;
            // Hits do not overlap: in "aaa", find "aa" marks only offset 0.
            for (int index = text.IndexOf(FindText, Comparison); index >= 0; index = text.IndexOf(FindText, index + FindText.Length, Comparison))
                _markers.Mark(index, FindText.Length);
        }

        /// <summary>
        /// Clears the highlights but keeps the editor, so later searches still work on it.
        /// </summary>
        public void ClosedSearch()
        {
            _markers?.Clear();
        }
    }
}
