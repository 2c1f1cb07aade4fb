/*
 * Builds completion candidates for the SQL editor from the text before the caret. The constructor
 * splits that text into the partly typed word at its end and everything before it, and the context
 * tests look at those two parts. Each Generate method appends names taken from the database
 * structure, from the analyser's tables and aliases, or from the modules' keyword sets. Add drops
 * duplicate texts, so calling several generators in turn yields each candidate once, in the order
 * first added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DbShell.Driver.Common.Structure;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Editing;
using TeldaVan.Core.Project;

namespace TeldaVan.Core.Editors
{
    // Reads the SQL context before the caret and fills CompletionData from the current structure,
    // the tables the analyser bound and the modules' keyword sets.
    public class CodeCompletionProvider
    {
        readonly SqlEditorAnalyser _analyser;
        readonly string _before, _beforePartial;

        // The editor's TextArea comes in as object, so that the class loads without WPF.
        public CodeCompletionProvider(SqlEditorAnalyser analyser, object textArea)
            : this(analyser, TextBeforeCaret((TextArea)textArea))
        {
        }

        /// <summary>
        /// Clamps the caret index to the text length.
        /// </summary>
        static string TextBeforeCaret(TextArea textArea) => textArea.Text.Substring(0, Math.Min(textArea.CaretIndex, textArea.Text.Length));

        public CodeCompletionProvider(SqlEditorAnalyser analyser, string textBeforeCaret)
        {
            _analyser = analyser;
            _before = textBeforeCaret;
            PartialName = FindPartiallyWrittenName();
            // For "select * from dbo.Cu", PartialName is "Cu" and _beforePartial is "select * from
            // dbo.".
            _beforePartial = _before.Substring(0, _before.Length - (PartialName?.Length ?? 0));
        }

        public List<CompletionData> CompletionData { get; } = new List<CompletionData>();
        public string PartialName { get; }

        public string FindPartiallyWrittenName()
        {
            // Word characters plus @ and #, so @id and #t count as names; an empty match gives
            // null.
            var name = Regex.Match(_before, @"[\w@#]*$").Value;
            return name == "" ? null : name;
        }

        /// <summary>
        /// Uses the analyser's structure first, then the current connection's; empty when neither
        /// exists.
        /// </summary>
        IEnumerable<TableInfo> AllTables => (_analyser?.Structure ?? DatabaseConnection.CurrentStructure)?.Tables ?? Enumerable.Empty<TableInfo>();
        IEnumerable<TableInfo> UsedTables => _analyser?.Tables.Distinct() ?? Enumerable.Empty<TableInfo>();

        /// <summary>
        /// True when the keyword stands alone, followed by whitespace, just before the partial
        /// word: "select * FROM  " matches "from", while "xfrom " does not. Case-insensitive.
        /// </summary>
        public bool IsKeywordContext(string keyword) => Regex.IsMatch(_beforePartial, @"(^|\W)" + Regex.Escape(keyword) + @"\s+$", RegexOptions.IgnoreCase);

        public bool IsAfterKeywordContext(string keyword1, string keyword2) =>
            Regex.IsMatch(_beforePartial, @"(^|\W)" + Regex.Escape(keyword1) + @"\s+" + Regex.Escape(keyword2) + @"\s+$", RegexOptions.IgnoreCase);

        public bool IsBeforeCursor(string text) => _before.EndsWith(text);

        public bool IsBeforeCursorAndIdent(string text) => Regex.IsMatch(_before, Regex.Escape(text) + @"\w*$");

        /// <summary>
        /// An odd number of single quotes means an open literal; doubled quotes inside a literal
        /// keep the parity unchanged.
        /// </summary>
        public bool IsInString() => _before.Count(c => c == '\'') % 2 == 1;

        /// <summary>
        /// Only the current line, after the last newline, is checked.
        /// </summary>
        public bool IsInLineComment() => _before.Substring(_before.LastIndexOf('\n') + 1).Contains("--");

        /// <summary>
        /// A partial word that starts with a digit counts as a number.
        /// </summary>
        public bool IsInNumber() => PartialName != null && char.IsDigit(PartialName[0]);

        public bool IsDotContext() => _beforePartial.EndsWith(".");

        void Add(string text, bool weak = false)
        {
            // The duplicate check compares texts, so the first add wins, including its weak flag.
            if (!CompletionData.Any(x => x.Text == text)) CompletionData.Add(new CompletionData(text, weak));
        }

        public void GenerateTables()
        {
            foreach (var table in AllTables) Add(table.FullName.ToString());
        }

        public void GenerateCompletionJoins()
        {
            // Offers the tables referenced by the used tables' foreign keys and the tables that
            // reference them, then all tables, each name only once.
            foreach (var table in UsedTables)
                foreach (var related in table.ForeignKeys.Select(x => x.RefTable).Concat(table.GetReferences().Select(x => x.OwnerTable)))
                    Add(related.FullName.ToString());
            GenerateTables();
        }

        public void GenerateColums(bool qualified)
        {
            foreach (var alias in _analyser?.Aliases ?? new Dictionary<string, TableInfo>())
                foreach (var column in alias.Value.Columns)
                    Add(qualified && _analyser.Aliases.Count > 1 ? alias.Key + "." + column.Name : column.Name);
        }

        public void GenerateCompletionJoinCondition()
        {
            if (_analyser == null) return;
            var aliases = _analyser.Aliases.ToList();
            foreach (var a in aliases)
                foreach (var b in aliases.Where(x => x.Value != a.Value))
                    foreach (var column in a.Value.Columns.Where(c => b.Value.Columns.Any(d => d.Name.Equals(c.Name, StringComparison.OrdinalIgnoreCase))))
                        Add(a.Key + "." + column.Name + " = " + b.Key + "." + column.Name);
        }

        public void GenerateCompletionProcedures()
        {
            foreach (var procedure in (_analyser?.Structure ?? DatabaseConnection.CurrentStructure)?.Functions.Where(f => f.IsProcedure) ?? Enumerable.Empty<SqlObjectInfo>())
                Add(procedure.FullName.ToString());
        }

        public void GenerateSystemVariables()
        {
            foreach (var keyword in ModuleManager.Instance.KeywordSets.Where(x => x.IsSystemVariable).SelectMany(x => x.GetKeywords()))
                Add(keyword);
        }

        public void GenerateTableOrColumnData()
        {
            if (IsDotContext())
            {
                // Takes the identifier just before the dot, which may contain brackets and quotes,
                // and cleans it with SqlEditorAnalyser.Clean.
                var owner = SqlEditorAnalyser.Clean(Regex.Match(_beforePartial, @"([\w\[\]""]+)\.$").Groups[1].Value);
                TableInfo table = null;
                // An alias is tried before a table name.
                if (_analyser == null || !_analyser.Aliases.TryGetValue(owner, out table))
                    table = SqlEditorAnalyser.FindTable(AllTables, owner);
                if (table != null)
                    foreach (var column in table.Columns) Add(column.Name);
                else
                    foreach (var t in AllTables.Where(t => SqlEditorAnalyser.Clean(t.FullName.ToString()).StartsWith(owner + ".", StringComparison.OrdinalIgnoreCase)))
                        Add(SqlEditorAnalyser.Clean(t.FullName.ToString()).Substring(owner.Length + 1));
                return;
            }
            GenerateColums(true);
            GenerateTables();
        }

        public void GenerateKeywords()
        {
            // Sets with higher CompletionPriority come first. All keywords are weak, and a keyword
            // equal to an earlier candidate is dropped.
            foreach (var keyword in ModuleManager.Instance.KeywordSets.Where(x => x.UseInCompletion && !x.IsSystemVariable).OrderByDescending(x => x.CompletionPriority).SelectMany(x => x.GetKeywords()))
                Add(keyword, true);
        }
    }

    public class CompletionData : ICompletionData
    {
        public CompletionData(string text, bool weak)
        {
            Text = text;
            WeakCompletion = weak;
        }

        public string Text { get; }
        /// <summary>
        /// Inserts exactly the displayed text.
        /// </summary>
        public string Insert => Text;
        public bool WeakCompletion { get; }
    }
}
