// Stand-in for the maker's DbShell driver library (not available): database factories, SQL parsing and dumping contracts.
using System;
using System.Data.Common;
using System.IO;
using System.Text;
using Antlr.Runtime;
using DbShell.Driver.Common.CommonDataLayer;
using DbShell.Driver.Common.ParserTokens;
using DbShell.Driver.Common.Sql;
using DbShell.Driver.Common.Structure;

namespace DbShell.Driver.Common.AbstractDb
{
    [Flags]
    public enum DatabaseAnalysePhase
    {
        None = 0,
        Tables = 1,
    }

    public interface IDatabaseFactory
    {
        DbConnection CreateConnection(string connectionString);
        DataReaderAdapter CreateDataAdapter();
        IParsingService CreateParsingService();
        SqlDumper CreateDumper(TextWriter writer);
        DatabaseInfo AnalyseDatabase(DbConnection connection);
    }

    public interface ISqlDumper
    {
        void Put(string format, params object[] args);
    }

    public interface IParsingService
    {
        ITokenStream GetAntlrTokenStream(TextReader reader);
    }

    public class SqlParsingService : IParsingService
    {
        public ITokenStream GetAntlrTokenStream(TextReader reader)
        {
            var stream = new CommonTokenStream(new SqlTokenSource(reader.ReadToEnd()));
            stream.Fill();
            return stream;
        }

        private class SqlTokenSource : ITokenSource
        {
            private readonly string _text;
            private int _pos, _line = 1, _lineStart;

            public SqlTokenSource(string text)
            {
                _text = text;
            }

            public string SourceName => "sql";
            public string[] TokenNames => SqlTokenType.Names;

            public IToken NextToken()
            {
                if (_pos >= _text.Length)
                    return new CommonToken(TokenTypes.EndOfFile, "") { StartIndex = _pos, StopIndex = _pos - 1, Line = _line, CharPositionInLine = _pos - _lineStart };
                int start = _pos, line = _line, col = _pos - _lineStart;
                char c = _text[_pos];
                int type;
                if (char.IsWhiteSpace(c))
                {
                    type = SqlTokenType.Whitespace;
                    while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
                        Advance();
                }
                else if (c == '-' && Peek(1) == '-')
                {
                    type = SqlTokenType.Comment;
                    while (_pos < _text.Length && _text[_pos] != '\n')
                        Advance();
                }
                else if (c == '/' && Peek(1) == '*')
                {
                    type = SqlTokenType.Comment;
                    int end = _text.IndexOf("*/", _pos + 2, StringComparison.Ordinal);
                    int stop = end < 0 ? _text.Length : end + 2;
                    while (_pos < stop)
                        Advance();
                }
                else if (c == '\'' || c == '"' || c == '[' || c == '`')
                {
                    type = c == '\'' ? SqlTokenType.String : SqlTokenType.QuotedIdent;
                    char close = c == '[' ? ']' : c;
                    Advance();
                    while (_pos < _text.Length)
                    {
                        bool isClose = _text[_pos] == close;
                        Advance();
                        if (isClose)
                        {
                            if (Peek(0) != close)
                                break;
                            Advance();
                        }
                    }
                }
                else if (char.IsDigit(c) || (c == '.' && char.IsDigit(Peek(1))))
                {
                    type = SqlTokenType.Number;
                    while (_pos < _text.Length && (char.IsLetterOrDigit(_text[_pos]) || _text[_pos] == '.'))
                        Advance();
                }
                else if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
                {
                    type = c == '@' ? SqlTokenType.Variable : SqlTokenType.Ident;
                    Advance();
                    while (_pos < _text.Length && (char.IsLetterOrDigit(_text[_pos]) || _text[_pos] == '_' || _text[_pos] == '@' || _text[_pos] == '#' || _text[_pos] == '$'))
                        Advance();
                }
                else
                {
                    type = SqlTokenType.Operator;
                    Advance();
                    if (_pos < _text.Length && "<>=!|".IndexOf(c) >= 0 && "<>=|".IndexOf(_text[_pos]) >= 0)
                        Advance();
                }
                return new CommonToken(type, _text.Substring(start, _pos - start))
                {
                    StartIndex = start,
                    StopIndex = _pos - 1,
                    Line = line,
                    CharPositionInLine = col,
                    Channel = type == SqlTokenType.Whitespace || type == SqlTokenType.Comment ? TokenChannels.Hidden : TokenChannels.Default,
                };
            }

            private char Peek(int offset) => _pos + offset < _text.Length ? _text[_pos + offset] : '\0';

            private void Advance()
            {
                if (_text[_pos++] == '\n')
                {
                    _line++;
                    _lineStart = _pos;
                }
            }
        }
    }
}

namespace DbShell.Driver.Common.ParserTokens
{
    public static class SqlTokenType
    {
        public const int Ident = 4;
        public const int QuotedIdent = 5;
        public const int String = 6;
        public const int Number = 7;
        public const int Variable = 8;
        public const int Operator = 9;
        public const int Comment = 10;
        public const int Whitespace = 11;

        internal static readonly string[] Names = { "<invalid>", "<EOR>", "<DOWN>", "<UP>", "Ident", "QuotedIdent", "String", "Number", "Variable", "Operator", "Comment", "Whitespace" };
    }
}
