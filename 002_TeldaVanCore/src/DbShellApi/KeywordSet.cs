/*
 * Holds a whitespace-separated keyword list from XAML content, plus flags for highlighting,
 * completion and dialect use, and registers itself with ModuleManager when run. GetKeywords parses
 * the list once and caches it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Markup;
using TeldaVan.Core.DbShellApi.Utility;
using TeldaVan.Core.Project;
using DbShell.Common;
using DbShell.Core.Utility;

namespace TeldaVan.Core.DbShellApi
{
    [ContentProperty("Keywords")]
    public class KeywordSet : RunnableBase, IAddonHolder
    {
        private List<string> _keywords;

        protected override void DoRun(IShellContext context)
        {
            ModuleManager.Instance.Add(this);
        }

        public List<string> GetKeywords()
        {
            // The list is parsed only on the first call; later changes to Keywords are not seen
            // because the cached list is reused.
            if (_keywords == null)
            {
                _keywords = new List<string>();
                if (!String.IsNullOrEmpty(Keywords))
                {
                    // Split() with no arguments splits on any whitespace and yields empty entries
                    // for repeated separators, which the check below drops; for example "b a  c"
                    // ends up as a, b, c after sorting.
                    foreach (var key in Keywords.Split())
                    {
                        var kw = key.Trim();
                        if (!String.IsNullOrEmpty(kw))
                            _keywords.Add(kw);
                    }
                }
            }

            // Sorts on every call and returns the cached instance itself, so changes a caller
            // makes to it persist into later calls.
            _keywords.Sort();

            return _keywords;
        }

        [XamlProperty]
        public string Keywords { get; set; }

        [XamlProperty]
        public string Color { get; set; }

        [XamlProperty]
        public bool UseInHighlighting { get; set; }

        [XamlProperty]
        public bool UseInCompletion { get; set; }

        [XamlProperty]
        public double CompletionPriority { get; set; }

        [XamlProperty]
        public bool UseInDialect { get; set; }

        [XamlProperty]
        public bool IsSystemVariable { get; set; }

        [XamlProperty]
        public string AddonId { get; set; }
    }
}
