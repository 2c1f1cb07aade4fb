/*
 * Collects the addons that module scripts register, in one public list per kind with an Add
 * overload for each that appends to it. Modules are looked for in the Modules folder next to the
 * application, and one shared Instance holds everything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TeldaVan.Core.DbShellApi;

namespace TeldaVan.Core.Project
{
    /// <summary>
    /// Has no members; it only marks objects that can go into SqlGenerators.
    /// </summary>
    public interface ISqlGenerator
    {
    }

    /// <summary>
    /// Holds what the module scripts register when CoreLoader runs them.
    /// </summary>
    public class ModuleManager
    {
        public static string BaseModulesPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Modules");

        public static ModuleManager Instance { get; } = new ModuleManager();

        public List<SaveTableFormat> SaveTableFormats { get; } = new List<SaveTableFormat>();
        public List<Highlighter> Highlighters { get; } = new List<Highlighter>();
        public List<KeywordSet> KeywordSets { get; } = new List<KeywordSet>();
        public List<NewDialogItem> NewDialogItems { get; } = new List<NewDialogItem>();
        public List<JobGenerator> JobGenerators { get; } = new List<JobGenerator>();
        public List<ISqlGenerator> SqlGenerators { get; } = new List<ISqlGenerator>();

        /// <summary>
        /// Add appends without checking for duplicates, so running the same script twice registers
        /// its addons twice.
        /// </summary>
        public void Add(SaveTableFormat format) => SaveTableFormats.Add(format);
        public void Add(Highlighter highlighter) => Highlighters.Add(highlighter);
        public void Add(KeywordSet keywords) => KeywordSets.Add(keywords);
        public void Add(NewDialogItem item) => NewDialogItems.Add(item);
        public void Add(JobGenerator generator) => JobGenerators.Add(generator);
        public void Add(ISqlGenerator generator) => SqlGenerators.Add(generator);
    }
}
