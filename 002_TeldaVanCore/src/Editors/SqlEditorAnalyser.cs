/*
 * Copies the texts of all tokens in an ANTLR token stream into Tokens (ParseInput) and then scans
 * them for table names after FROM, JOIN, UPDATE and INTO (BindToModel). Each name is resolved
 * against Structure, and the results fill Tables and Aliases. ParseInput must run first, because
 * BindToModel reads only Tokens. Structure is taken from DatabaseConnection.CurrentStructure when
 * the analyser is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Antlr.Runtime;
using DbShell.Driver.Common.AbstractDb;
using DbShell.Driver.Common.Structure;
using TeldaVan.Core.Project;

namespace TeldaVan.Core.Editors
{
    // Finds the tables a SQL text names after FROM, JOIN, UPDATE and INTO, with their aliases,
    // in the current database structure.
    public class SqlEditorAnalyser
    {
        /// <summary>
        /// Keywords that can follow a table name; a token found here is not taken as that table's
        /// alias.
        /// </summary>
        static readonly HashSet<string> NotAliases = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "where", "join", "inner", "left", "right", "full", "outer", "cross", "on", "group", "order", "set", "having", "union", "values", "select", "from" };

        readonly ITokenStream _tokenStream;

        public SqlEditorAnalyser(ITokenStream tokenStream, IDatabaseFactory factory)
        {
            _tokenStream = tokenStream;
        }

        public DatabaseInfo Structure { get; set; } = DatabaseConnection.CurrentStructure;
        public List<string> Tokens { get; } = new List<string>();
        public Dictionary<string, TableInfo> Aliases { get; } = new Dictionary<string, TableInfo>(StringComparer.OrdinalIgnoreCase);
        public List<TableInfo> Tables { get; } = new List<TableInfo>();

        public bool ParseInput()
        {
            if (_tokenStream == null) return false;
            // Seek(0) rewinds the stream, so a stream that was already consumed is read again from
            // its start.
            _tokenStream.Seek(0);
            for (var token = _tokenStream.LT(1); token != null && token.Type != CharStreamConstants.EndOfFile; token = _tokenStream.LT(1))
            {
                Tokens.Add(token.Text);
                _tokenStream.Consume();
            }
            return true;
        }

        public bool BindToModel()
        {
            var structure = Structure;
            if (structure == null) return false;
            // The loop stops one short of the end because a keyword needs a following token for
            // the name.
            for (int i = 0; i < Tokens.Count - 1; i++)
            {
                if (!new[] { "from", "join", "update", "into" }.Contains(Tokens[i].ToLowerInvariant())) continue;
                int pos = i + 1;
                var name = Clean(Tokens[pos]);
                // Dotted parts are joined. Example: from [dbo] . [Orders] o gives name
                // "dbo.Orders", leaves pos on [Orders], and later maps alias "o".
                while (pos + 2 < Tokens.Count && Tokens[pos + 1] == ".")
                {
                    pos += 2;
                    name += "." + Clean(Tokens[pos]);
                }
                var table = FindTable(structure.Tables, name);
                // A name that is not in the structure is skipped together with any alias after it.
                if (table == null) continue;
                Tables.Add(table);
                // The bare last part of the name is also an alias, so "Orders" resolves without an
                // explicit alias; a later table with the same key overwrites the earlier one.
                Aliases[name.Split('.').Last()] = table;
                if (pos + 1 < Tokens.Count && Tokens[pos + 1].Equals("as", StringComparison.OrdinalIgnoreCase)) pos++;
                // An alias must start with a letter and must not be one of the NotAliases
                // keywords.
                if (pos + 1 < Tokens.Count && char.IsLetter(Tokens[pos + 1][0]) && !NotAliases.Contains(Tokens[pos + 1]))
                    Aliases[Clean(Tokens[pos + 1])] = table;
            }
            return true;
        }

        /// <summary>
        /// Strips [], " and ` quoting so that quoted and unquoted names compare equal.
        /// </summary>
        public static string Clean(string name) => name.Replace("[", "").Replace("]", "").Replace("\"", "").Replace("`", "");

        /// <summary>
        /// An exact full-name match wins; otherwise the first table whose name ends with "." plus
        /// name is used, so "Orders" finds "dbo.Orders".
        /// </summary>
        public static TableInfo FindTable(IEnumerable<TableInfo> tables, string name) =>
            tables.FirstOrDefault(t => Clean(t.FullName.ToString()).Equals(name, StringComparison.OrdinalIgnoreCase))
            ?? tables.FirstOrDefault(t => Clean(t.FullName.ToString()).EndsWith("." + name, StringComparison.OrdinalIgnoreCase));
    }
}
