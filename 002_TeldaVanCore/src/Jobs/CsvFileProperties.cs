/*
 * Holds the CSV format options that are edited and persisted for CSV source and target
 * tablespaces, and copies them onto a DbShell CsvFile. The options are kept as strings, so the UI
 * can show friendly values such as "(TAB)" and encoding web names. FillCsvFileProps turns them
 * into the characters and Encoding object a CsvFile needs. Each setter reports its own property
 * name, which lets the owning tablespaces react to any edit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TeldaVan.Core.Utility;
using DbShell.Core;
using DbShell.Core.Utility;
using DbShell.Driver.Common.Utility;

namespace TeldaVan.Core.Jobs
{
    public class CsvFileProperties : ViewModelBase
    {

        /// <summary>
        /// Defaults give a comma-delimited, UTF-8 file with double-quote quoting, backslash escape,
        /// '#' comments and a header row, with every value quoted.
        /// </summary>
        public CsvFileProperties()
        {
            Delimiter = ",";
            Quote = "\"";
            Encoding = "utf-8";
            Escape = "\\";
            Comment = "#";
            HasHeaders = true;
            TrimSpaces = false;
            QuotingMode = CsvQuotingMode.FullAlways;
        }


        [XmlElem]
        public string Delimiter
        {
            get { return _delimiter; }
            set
            {
                _delimiter = value;
                NotifyChanged("Delimiter");
            }
        }

        [XmlElem]
        public string Quote
        {
            get { return _quote; }
            set
            {
                _quote = value;
                NotifyChanged("Quote");
            }
        }

        [XmlElem]
        public string Encoding
        {
            get { return _encoding; }
            set
            {
                _encoding = value;
                NotifyChanged("Encoding");
            }
        }

        [XmlElem]
        public string Escape
        {
            get { return _escape; }
            set
            {
                _escape = value;
                NotifyChanged("Escape");
            }
        }

        [XmlElem]
        public string Comment
        {
            get { return _comment; }
            set
            {
                _comment = value;
                NotifyChanged("Comment");
            }
        }

        [XmlElem]
        public bool HasHeaders
        {
            get { return _hasHeaders; }
            set
            {
                _hasHeaders = value;
                NotifyChanged("HasHeaders");
            }
        }

        [XmlElem]
        public bool TrimSpaces
        {
            get { return _trimSpaces; }
            set
            {
                _trimSpaces = value;
                NotifyChanged("TrimSpaces");
            }
        }

        [XmlElem]
        public CsvQuotingMode QuotingMode
        {
            get { return _quotingMode; }
            set
            {
                _quotingMode = value;
                NotifyChanged("QuotingMode");
            }
        }

        private string _delimiter;
        private string _quote;
        private string _encoding;
        private string _escape;
        private string _comment;
        private bool _hasHeaders;
        private bool _trimSpaces;
        private CsvQuotingMode _quotingMode;

        /// <summary>
        /// Offers the web names that the Encoding property may hold, so that EncodingFromWebName
        /// can turn the chosen one back into an Encoding.
        /// </summary>
        public List<String> Encodings
        {
            get { return EncodingTypeConverter.WebNames; }
        }

        /// <summary>
        /// Only the first character of Comment, Escape and Quote is used, and an empty string
        /// becomes '\0' through FirstOrDefault. The file's Name is not set here, so callers set it
        /// before or after this call.
        /// </summary>
        public void FillCsvFileProps(CsvFile file)
        {
            file.Comment = Comment.FirstOrDefault();
            file.Delimiter = GetCsvDelimiter(Delimiter);
            file.Encoding = EncodingTypeConverter.EncodingFromWebName(Encoding);
            file.Escape = Escape.FirstOrDefault();
            file.HasHeaders = HasHeaders;
            file.Quote = Quote.FirstOrDefault();
            file.QuotingMode = QuotingMode;
            file.TrimSpaces = TrimSpaces;
        }

        /// <summary>
        /// Maps the two named delimiters to their characters and otherwise takes the first
        /// character. For example "(TAB)" gives '\t', ";" gives ';', "ab" gives 'a' and "" gives
        /// '\0'.
        /// </summary>
        public static char GetCsvDelimiter(string delimiterName)
        {
            switch(delimiterName)
            {
                case "(SPACE)": return ' ';
                case "(TAB)": return '\t';
            }
            return delimiterName.FirstOrDefault();
        }
    }
}
