/*
 * Adds SQL code completion to an AvalonEdit TextEditor. Each change to the document text starts a
 * background parse of the whole text into a SqlEditorAnalyser. Typed characters decide whether to
 * open a completion window and for what reason. ShowCompletion then builds a
 * CodeCompletionProvider over the latest analyser and asks it for context-specific items, tables,
 * columns or keywords, and shows them. A window opened by plain typing is weak: it closes when a
 * non-identifier character is typed, when the caret moves back to or before where typing began, or
 * when nothing is selected in its list.
 */
namespace TeldaVan.Behaviours
{
    using System;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Antlr.Runtime;
    using TeldaVan.Core;
    using TeldaVan.Core.Editors;
    using TeldaVan.Core.Project;
    using TeldaVan.Core.Settings;
    using ICSharpCode.AvalonEdit;
    using ICSharpCode.AvalonEdit.CodeCompletion;
    using ICSharpCode.AvalonEdit.Document;
    using ICSharpCode.AvalonEdit.Editing;
    using System.IO;
    using System.Threading.Tasks;
    using DbShell.Driver.Common.AbstractDb;

    public class CodeCompletionBehaviour
    {
        /// <summary>
        /// _lastText is the snapshot handed to the background parse; _lastAnalysedText is the last
        /// snapshot that parsed and bound successfully, which lets unchanged text skip reparsing.
        /// </summary>
        string _lastText;
        string _lastAnalysedText;
        SqlEditorAnalyser _analyser;

        TextEditor _editor;
        CompletionWindow _completionWindow;
        bool _analysing; // loading schemas 
        TextDocument _document;
        
        /// <summary>
        /// Set when a window is opened by typing a letter; _weakStart keeps the caret position from
        /// that moment.
        /// </summary>
        bool _isWeakShown;
        int? _weakStart;
        
        CodeCompletionBehaviour(TextEditor editor)
        {
            _editor = editor;
            
            editor.TextArea.TextEntering += this.textEditor_TextArea_TextEntering;
            editor.TextArea.TextEntered += this.textEditor_TextArea_TextEntered;
            editor.TextArea.SelectionChanged += TextArea_SelectionChanged;
            editor.KeyDown += this.textEditor_KeyDown;
            editor.DocumentChanged += editor_DocumentChanged;
            // Called once by hand so the document already present at attach time is hooked, not
            // only documents assigned later.
            editor_DocumentChanged(this, EventArgs.Empty);
		}

		void editor_DocumentChanged(object sender, EventArgs e)
		{
			// Unhooking the old document first stops a replaced document from still triggering
			// analysis.
			if (_document != null) {
				_document.TextChanged -= Document_TextChanged;
			}
			_document = _editor.Document;
			if (_document != null) {
				_document.TextChanged += Document_TextChanged;
			}
		}
    
        /// <summary>
        /// The returned instance can also be used to call ShowCompletion directly, for example for
        /// an explicit command.
        /// </summary>
        public static CodeCompletionBehaviour Attach(TextEditor editor) {
        	
        	return new CodeCompletionBehaviour(editor);
        }
        
        void Document_TextChanged(object sender, EventArgs e)
        {
            InvalidateCompletion();
        }
        
        async void InvalidateCompletion()
        {
            // While one parse runs, further text changes return at once; the flag is cleared in
            // finally, so a parse that throws still lets later ones start.
            if (_analysing)
                return;
            _analysing = true;

            try {
                // The text is captured here on the calling thread, and the worker reads only this
                // copy through _lastText.
                _lastText = _editor.Document.Text;
                await Task.Run(() => ap());
            } finally {
                _analysing = false;
            }
        }


        CodeCompletionProvider CreateProvider()
        {
            var model = this._analyser;
            var prov = new CodeCompletionProvider(model, _editor.TextArea);
            return prov;
        }
        
        public enum CompletionReason
        {
            ExplicitCommand,
            SpaceAfterKeyword,
            Typing,
            DotPressed
        }
        
        void textEditor_TextArea_TextEntered(object sender, TextCompositionEventArgs e)
        {
            // '.' and ' ' ask for completion straight away; '@' is treated as a space after a
            // keyword, so it shows a list only when a specific context such as '@@' matches.
            if (e.Text == ".") {
				ShowCompletion(CompletionReason.DotPressed);
                return;
            }
            
            if (e.Text == " ") {
				ShowCompletion(CompletionReason.SpaceAfterKeyword);
                return;
            }

            if (e.Text == "@") {
				ShowCompletion(CompletionReason.SpaceAfterKeyword);
                return;
            }

			// Any other character closes a weak window that has no selected item in its list.
			bool close = false;
			if (_completionWindow != null && _completionWindow.CompletionList != null) {
				if (_completionWindow.CompletionList.SelectedItem == null && _isWeakShown) {
					close = true;
				}
			}
			if (close) {
				_completionWindow.Close();
			}
        }
        
		void TextArea_SelectionChanged(object sender, EventArgs e)
		{
			if (_isWeakShown && _weakStart != null && _editor != null) { 
				int pc = _editor.SelectionStart;
				// Moving the caret to or before the place where typing opened the window, for
				// example by backspacing past the first letter, closes it.
				if (pc <= _weakStart.Value) {
					if (_completionWindow != null) {
						_completionWindow.Close();
					}
				}
			}
		}

		public void ShowCompletion(CompletionReason reason)
		{
			// Three gates come first: the licence feature, the global switch, then a setting for
			// the reason; ExplicitCommand has no setting of its own.
			if (!TeldaVan.Core.Project.Licensing.HasFeature("code_completion")) {
				return;
			}
			
            CompletionSettings set = TeldaVan.Core.Settings.CompletionSettings.Default;
            if (set.DisableCompletion)
                return;
                
            switch (reason) {
            	case CompletionReason.DotPressed:
					if (!set.OpenAfterDot)
						return;
					break;
				case CompletionReason.SpaceAfterKeyword:
					if (!set.OpenAfterKeyword)
						return;
					break;
				case CompletionReason.Typing:
					if (!set.OpenWhenTyping)
						return;
					break;
            }
            
            var prov = CreateProvider();
            if (prov == null)
                return;

			bool specific = false;
			
			bool empty = true; // true if the context doesn't have any completations
			// The keyword checks run in order, and the first match decides the specific list. Only
			// the from/update branch clears empty, so a space after those keywords shows only
			// tables, while a space after join also adds keywords.
			if (prov.IsKeywordContext("join")) {
				prov.GenerateCompletionJoins();
				specific = true;
			} else if (prov.IsKeywordContext("from") || prov.IsKeywordContext("update")) {
				prov.GenerateTables();
				specific = true;
				empty = false;
			} else if (prov.IsKeywordContext("by")) {
				prov.GenerateColums(true);
				specific = true;
			} else if (prov.IsKeywordContext("set")) {
				prov.GenerateColums(false);
				specific = true;
			} else if (prov.IsKeywordContext("on")) {
				prov.GenerateCompletionJoinCondition();
				specific = true;
			} else if (prov.IsKeywordContext("execute") || prov.IsKeywordContext("exec")) {
				prov.GenerateCompletionProcedures();
				specific = true;
			} else if (prov.IsBeforeCursor("@@")) {
				prov.GenerateSystemVariables();
				specific = true;
			} else if (prov.IsBeforeCursorAndIdent("@")) {
				return;
			}
			
			// A space or '@' opens the window only in one of the specific contexts above.
			if (reason == CompletionReason.SpaceAfterKeyword && !specific) {
				return;
			}	
			
			// Typing does not open a list where a new name is being written (after create table,
			// add column and the like), or inside strings, line comments and numbers.
			if (reason == CompletionReason.Typing) { 
				if (prov.IsAfterKeywordContext("create", "table")) {
					return;
				}
				if (prov.IsAfterKeywordContext("create", "index")) {
					return;
				}
				if (prov.IsAfterKeywordContext("create", "view")) {
					return;
				}
				if (prov.IsAfterKeywordContext("create", "procedure")) {
					return;
				}
				if (prov.IsAfterKeywordContext("create", "function")) {
					return;
				}
				if (prov.IsAfterKeywordContext("add", "column")) {
					return;
				}
				if (prov.IsAfterKeywordContext("add", "constraint")) {
					return;
				}

				if (prov.IsInString()) {
					return;
				}

				if (prov.IsInLineComment()) {
					return;
				}
				
				if (prov.IsInNumber()) {
					return;
				}
			}
			
			bool dotcontext = prov.IsDotContext();
			
			// Without a specific context, table or column items are generated; keywords are added
			// too unless the caret follows a dot.
			if (!specific) {
				prov.GenerateTableOrColumnData();
			}
			
			if (!dotcontext) {
            	if (empty || reason != CompletionReason.SpaceAfterKeyword) {
					prov.GenerateKeywords();
            	}            
			}
			
			if (prov.CompletionData.Count == 0)
				return;
			
			_completionWindow = new CompletionWindow(_editor.TextArea);

			var data = _completionWindow.CompletionList.CompletionData;
			foreach (var item in prov.CompletionData) {
				data.Add(item);
			}
			
			if (prov.PartialName != null) {
				// The start offset moves back by the length of the partial name; for example, a
				// caret at 20 after 'cus' gives 17, so the typed prefix filters the list and is
				// replaced on insertion.
				_completionWindow.StartOffset = _editor.CaretOffset - prov.PartialName.Length;
                _completionWindow.CompletionList.SelectItem(prov.PartialName);
			}

			_completionWindow.Show();
			// Closing clears the window and the weak state, which lets the next typed letter open
			// a new window.
			_completionWindow.Closed += (param0, param1) =>
			{
				_completionWindow = null;
				_isWeakShown = false;
				_weakStart = null;
			};
		}
		
		/// <summary>
		/// A space commits only when CommitBySpace is set; other characters commit when they are
		/// listed in CommitCharacters, and a null list commits none.
		/// </summary>
		bool CommitAfter(char ch)
		{
			CompletionSettings set = TeldaVan.Core.Settings.CompletionSettings.Default;
			if (ch == ' ') {
				return set.CommitBySpace;
			}
			
			if (set.CommitCharacters != null && set.CommitCharacters.Contains(ch)) {
				return true;
			}

			return false;
		}
        
        void textEditor_TextArea_TextEntering(object sender, TextCompositionEventArgs e)
        {
        	// This runs before the character is inserted. A selected item that is not weak is
        	// inserted when the character commits and its Insert text starts with the partial
        	// name, ignoring case.
        	if (e.Text.Length > 0 && _completionWindow != null) {
        		var item = (CompletionData)_completionWindow.CompletionList.SelectedItem;
        		 if (item != null && !item.WeakCompletion && CommitAfter(e.Text[0])) {
				    var provider = CreateProvider();
                    string partialName = provider.FindPartiallyWrittenName();
                    if (!string.IsNullOrEmpty(partialName) && item.Insert.StartsWith(partialName, StringComparison.InvariantCultureIgnoreCase))
                    	_completionWindow.CompletionList.RequestInsertion(e);
        		}
            }

			// A letter typed with no window open opens a weak window, and the caret position is
			// stored first so that SelectionChanged can close it later.
			if (e.Text.Length > 0 && char.IsLetter(e.Text[0]) && _completionWindow == null) {
				_weakStart = _editor.SelectionStart;
				_isWeakShown = true;
				
				ShowCompletion(CompletionReason.Typing);
			}
			
			// A character that cannot continue an identifier (not a letter, digit or '_') closes a
			// weak window.
			if (e.Text.Length > 0 && _completionWindow != null && !char.IsLetterOrDigit(e.Text[0]) && e.Text[0] != '_' && _isWeakShown) {
				_completionWindow.Close();
            }
        }
        
        void textEditor_KeyDown(object sender, KeyEventArgs e)
        {
        }

		public bool CompletationEnabled {
			get {
				// This becomes true after the first successful parse; _analyser is assigned
				// nowhere else, so it stays set.
				return !(this._analyser == null);
			}
		}
        
        

		void AnalyseLastText()
		{			
			// The work is skipped when the text equals the last successfully analysed text.
			if (_lastAnalysedText == _lastText)
				return;
			string parsedText = _lastText;
			
			// The token stream and the analyser both come from DatabaseConnection.CurrentFactory.
			IParsingService svc = DatabaseConnection.CurrentFactory.CreateParsingService();
			var tokenStream = svc.GetAntlrTokenStream(new StringReader(parsedText));
			
			var analyser = new SqlEditorAnalyser(tokenStream, DatabaseConnection.CurrentFactory);
			
			if (tokenStream == null)
				return;

			// A parse or bind failure returns early and keeps the previous analyser and its text,
			// so completion goes on using the last good result.
			if (!analyser.ParseInput())
				return;
			if (!analyser.BindToModel())
				return;
				
			// now update
			this._lastAnalysedText = parsedText;
			this._analyser = analyser;
		}

        /// <summary>
        /// Body of the background task started by InvalidateCompletion.
        /// </summary>
        void ap()
        {
			AnalyseLastText();
        }
    }
}
