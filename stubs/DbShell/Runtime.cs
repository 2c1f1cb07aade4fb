// Stand-in for the maker's DbShell script library (not available): the script runtime.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xaml;
using System.Xml;
using DbShell.Common;
using DbShell.Driver.Common.Structure;

[assembly: System.Windows.Markup.XmlnsDefinition("urn:dbshell-script", "DbShell.Core")]
[assembly: System.Windows.Markup.XmlnsDefinition("urn:dbshell-script", "DbShell.Dbf")]
[assembly: System.Windows.Markup.XmlnsDefinition("urn:dbshell-script", "DbShell.Excel")]

namespace DbShell.Core.Runtime
{
    public class ShellContext : IShellContext
    {
        private readonly ShellContext _parent;
        private readonly Dictionary<string, object> _variables = new Dictionary<string, object>();
        private readonly Dictionary<string, DatabaseInfo> _dbCache = new Dictionary<string, DatabaseInfo>();
        private readonly List<KeyValuePair<ResolveFileMode, string>> _folders = new List<KeyValuePair<ResolveFileMode, string>>();
        private IConnectionProvider _connection;
        private string _outputFolder;
        private bool _cancelled;

        public ShellContext(ShellContext parent)
        {
            _parent = parent;
        }

        public event Action<string> OutputMessage;

        public void SetVariable(string name, object value) => _variables[name] = value;

        public object GetVariable(string name)
        {
            if (_variables.TryGetValue(name, out var value))
                return value;
            if (_parent != null)
                return _parent.GetVariable(name);
            throw new Exception("DBSH-00001 Variable not defined: " + name);
        }

        public object Evaluate(string expression) => new ExpressionEvaluator(this, expression).Evaluate();

        public string Replace(string text)
        {
            if (text == null)
                return null;
            return Regex.Replace(text, @"\$\{([^}]*)\}", m => Convert.ToString(Evaluate(m.Groups[1].Value), System.Globalization.CultureInfo.InvariantCulture));
        }

        private IEnumerable<KeyValuePair<ResolveFileMode, string>> Folders => _parent == null ? _folders : _folders.Concat(_parent.Folders);

        public string ResolveFile(string file, ResolveFileMode mode)
        {
            if (Path.IsPathRooted(file))
            {
                if (mode == ResolveFileMode.Existing && !File.Exists(file))
                    throw new FileNotFoundException("DBSH-00002 File not found: " + file, file);
                return file;
            }
            var folders = Folders.Where(f => mode == ResolveFileMode.Existing || mode == ResolveFileMode.All || f.Key == mode || f.Key == ResolveFileMode.All)
                                 .Select(f => f.Value).Where(f => f != null).Distinct().ToList();
            foreach (var folder in folders)
            {
                var path = Path.Combine(folder, file);
                if (File.Exists(path))
                    return path;
            }
            if (mode == ResolveFileMode.Existing)
                throw new FileNotFoundException("DBSH-00002 File not found: " + file, file);
            return Path.Combine(OutputFolder ?? folders.FirstOrDefault() ?? Directory.GetCurrentDirectory(), file);
        }

        private string OutputFolder => _outputFolder ?? _parent?.OutputFolder;

        public void PutDatabaseInfoCache(string key, DatabaseInfo db) => _dbCache[key] = db;

        public DatabaseInfo GetDatabaseInfoCache(string key) => _dbCache.TryGetValue(key, out var db) ? db : _parent?.GetDatabaseInfoCache(key);

        public void AddSearchFolder(ResolveFileMode mode, string folder) => _folders.Add(new KeyValuePair<ResolveFileMode, string>(mode, folder));

        public void SetDefaultConnection(IConnectionProvider provider) => _connection = provider;

        public IConnectionProvider DefaultConnection => _connection ?? _parent?.DefaultConnection;

        public void SetDefaultOutputFolder(string folder) => _outputFolder = folder;

        public void Info(string message)
        {
            if (OutputMessage != null)
                OutputMessage(message);
            else
                _parent?.Info(message);
        }

        public bool IsCancelled => _cancelled || (_parent != null && _parent.IsCancelled);

        internal void Cancel() => _cancelled = true;
    }

    public class ShellRunner : IDisposable
    {
        private IRunnable _root;
        private Thread _thread;

        public IShellContext Context { get; private set; }
        public Exception Error { get; private set; }

        public event Action<string> OutputMessage;
        public event Action FinishedAsync;

        public void LoadObject(IRunnable root, string folder)
        {
            _root = root;
            var ctx = new ShellContext(null);
            ctx.OutputMessage += msg => OutputMessage?.Invoke(msg);
            if (folder != null)
            {
                ctx.AddSearchFolder(ResolveFileMode.ThisFolder, folder);
                ctx.SetDefaultOutputFolder(folder);
            }
            Context = ctx;
        }

        public void Run() => _root.Run(Context);

        public void Start()
        {
            _thread = new Thread(() =>
            {
                try
                {
                    Run();
                }
                catch (Exception ex)
                {
                    Error = ex;
                }
                FinishedAsync?.Invoke();
            }) { IsBackground = true };
            _thread.Start();
        }

        public void Abort() => ((ShellContext)Context).Cancel();

        public void Dispose()
        {
            _root = null;
        }
    }

    public static class ShellLoader
    {
        public static object LoadString(string scriptText)
        {
            var scriptAssemblies = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a == typeof(ShellLoader).Assembly || (!a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == "DbShell")));
            using (var reader = new XamlXmlReader(new StringReader(scriptText), new ScriptSchemaContext(scriptAssemblies.ToList())))
                return XamlServices.Load(reader);
        }

        private class ScriptSchemaContext : XamlSchemaContext
        {
            private readonly List<System.Reflection.Assembly> _assemblies;

            public ScriptSchemaContext(List<System.Reflection.Assembly> assemblies) : base(assemblies) => _assemblies = assemblies;

            protected override XamlType GetXamlType(string xamlNamespace, string name, params XamlType[] typeArguments)
            {
                var match = Regex.Match(xamlNamespace, @"^clr-namespace:([^;]+);assembly=(.+)$");
                var type = match.Success && (typeArguments == null || typeArguments.Length == 0)
                    ? _assemblies.FirstOrDefault(a => a.GetName().Name == match.Groups[2].Value)?.GetType(match.Groups[1].Value + "." + name)
                    : null;
                return type != null ? GetXamlType(type) : base.GetXamlType(xamlNamespace, name, typeArguments);
            }
        }
    }

    public static class XamlSerializer
    {
        public static string Serialize(IRunnable obj, string connection, bool indent)
        {
            var batch = obj as Batch;
            var oldConnection = batch?.Connection;
            try
            {
                if (batch != null && connection != null)
                    batch.Connection = connection;
                var sw = new StringWriter();
                using (var xw = XmlWriter.Create(sw, new XmlWriterSettings { Indent = indent, OmitXmlDeclaration = true }))
                    XamlServices.Save(xw, obj);
                return sw.ToString();
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                if (batch != null)
                    batch.Connection = oldConnection;
            }
        }
    }
}
