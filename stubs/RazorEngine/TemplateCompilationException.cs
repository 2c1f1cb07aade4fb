// Stand-in for the RazorEngine templating library (not available): the template compilation error this program reports.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace RazorEngine.Templating
{
    public class TemplateCompilationException : Exception
    {
        public TemplateCompilationException(IEnumerable<CompilerError> errors)
            : base("Unable to compile template.")
        {
            Errors = new ReadOnlyCollection<CompilerError>(errors.ToList());
        }

        public ReadOnlyCollection<CompilerError> Errors { get; }
    }
}
