// Stand-in for the maker's DbShell script library (not available): only the members this program uses.
using System;
using System.Data.Common;
using DbShell.Driver.Common.AbstractDb;
using DbShell.Driver.Common.CommonDataLayer;
using DbShell.Driver.Common.Structure;

namespace DbShell.Common
{
    public interface IRunnable
    {
        void Run(IShellContext context);
    }

    public enum ResolveFileMode
    {
        All,
        ThisContext,
        ThisFolder,
        Existing,
    }

    public interface IShellContext
    {
        void SetVariable(string name, object value);
        object GetVariable(string name);
        object Evaluate(string expression);
        string Replace(string text);
        string ResolveFile(string file, ResolveFileMode mode);
        void PutDatabaseInfoCache(string key, DatabaseInfo db);
        DatabaseInfo GetDatabaseInfoCache(string key);
        void AddSearchFolder(ResolveFileMode mode, string folder);
        void SetDefaultConnection(IConnectionProvider provider);
        IConnectionProvider DefaultConnection { get; }
        void SetDefaultOutputFolder(string folder);
        void Info(string message);
        bool IsCancelled { get; }
    }

    public interface IConnectionProvider
    {
        IDatabaseFactory Factory { get; }
        DbConnection Connect();
    }

    public interface ITabularDataSource
    {
        ICdlReader CreateReader(IShellContext context);
    }

    public interface ITabularDataTarget
    {
        ICdlWriter CreateWriter(TableInfo rowFormat, IShellContext context);
    }

    public interface IRazorTemplate
    {
        ISqlDumper Sql { set; }
    }
}

