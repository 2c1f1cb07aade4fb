// Stand-in for the maker's DbShell script library (not available): base classes of the script commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Markup;
using DbShell.Common;
using DbShell.Core.RazorModels;

namespace DbShell.Core.Utility
{
    [AttributeUsage(AttributeTargets.Property)]
    public class XamlPropertyAttribute : Attribute
    {
    }

    public abstract class RunnableBase : IRunnable
    {
        public void Run(IShellContext context)
        {
            if (context.IsCancelled)
                throw new OperationCanceledException("Process canceled");
            DoRun(context);
        }

        protected abstract void DoRun(IShellContext context);
    }

    [ContentProperty("Commands")]
    public abstract class RunnableContainer : RunnableBase
    {
        public List<IRunnable> Commands { get; } = new List<IRunnable>();

        protected void RunContainer(IShellContext context)
        {
            foreach (var cmd in Commands)
                cmd.Run(context);
        }
    }

    [ContentProperty("Text")]
    public abstract class TextHolderBase : RunnableBase
    {
        [XamlProperty]
        public string Text { get; set; }

        [XamlProperty]
        public string File { get; set; }

        protected string LoadTextContent(object model, IShellContext context)
        {
            var template = File != null
                ? System.IO.File.ReadAllText(context.ResolveFile(context.Replace(File), ResolveFileMode.Existing))
                : Text ?? "";
            var sb = new StringBuilder();
            RazorScripting.ParseRazor(template, s => sb.Append(s), model, null, context);
            return sb.ToString();
        }
    }

    [ContentProperty("Template")]
    public abstract class TemplateHolderBase : RunnableBase
    {
        [XamlProperty]
        public string Template { get; set; }

        [XamlProperty]
        public string TemplateFile { get; set; }

        protected string LoadTemplate(IShellContext context)
        {
            if (TemplateFile == null)
                return Template ?? "";
            return File.ReadAllText(context.ResolveFile(context.Replace(TemplateFile), ResolveFileMode.Existing));
        }
    }
}
