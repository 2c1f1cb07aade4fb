/*
 * Validates a typed line number against the range 1 to LineNumberCount, and re-signals IsValid on
 * every text change.
 */
using TeldaVan.Core.Utility;

namespace TeldaVan.Core.DialogModels
{
    public class LineNumberDialogModel : ViewModelBase
    {
        private string _lineNumberText;

        public int LineNumberCount { get; set; }

        public int LineNumber
        {
            // Throws on non-numeric text, so read this only when IsValid is true.
            get { return int.Parse(LineNumberText); }
            set { LineNumberText = value.ToString(); }
        }

        public string LineNumberLabel { get { return string.Format("Line number (1-{0}):",LineNumberCount);}}

        public string LineNumberText
        {
            get { return _lineNumberText; }
            set
            {
                _lineNumberText = value;
                NotifyChanged("IsValid");
            }
        }

        public bool IsValid
        {
            get
            {
                int val;
                // With LineNumberCount 120, "0", "121" and "abc" fail and "120" passes; a count of
                // 0 rejects every input.
                return int.TryParse(LineNumberText, out val) && (val>=1) && (val<=LineNumberCount);
            }
        }
    }
}
