/*
 * Base for runnables whose child commands are not executed when their script runs. DoRun only
 * calls MakeRegistrations, and the children run later: either repeated per item inside a Batch
 * built by CreateBatch, or once in a new ShellRunner through RunSync.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.Project;
using TeldaVan.Core.Utility;
using DbShell.Common;
using DbShell.Core;
using DbShell.Core.Runtime;
using DbShell.Core.Utility;
using System.Windows;
using System.Windows.Markup;

namespace TeldaVan.Core.DbShellApi.Utility
{
    public abstract class RunnableWrapper : RunnableContainer
    {
        protected abstract void MakeRegistrations();

        protected override void DoRun(IShellContext context)
        {
            MakeRegistrations();
        }

        protected virtual string Message { get { return "Please wait"; } }

        /// <summary>
        /// Builds one flat batch. For each item it adds SetVariable commands for every entry the
        /// callback put in the dictionary, then all the child commands. For example, two items with
        /// two variables each and three children give ten commands, with the same child instances
        /// appearing once per item.
        /// </summary>
        protected Batch CreateBatch<T>(IEnumerable<T> items, Action<T, Dictionary<string, object>> setVariables)
        {
            var batch = new Batch();
            foreach (T item in items)
            {
                var dct = new Dictionary<string, object>();
                setVariables(item, dct);
                foreach (var row in dct)
                { 
                    batch.Commands.Add(new SetVariable {Name = row.Key, Value = row.Value});
                }

                foreach (var cmd in Commands)
                {
                    batch.Commands.Add(cmd);
                }
            }

            return batch;
        }

        protected void RunSync(object[] childs)
        {
            var runner = new ShellRunner();
            var cmd = new RunnableInternalCommand(this, childs);
            // Loads the wrapper command using the project folder, then initializes the runner's
            // context before Run starts.
            runner.LoadObject(cmd, DatabaseProject.Instance.ProjectFolder);
            TeldaVanScripting.InitializeContext(runner.Context);
            runner.Run();
        }

        public class RunnableInternalCommand : RunnableBase
        {
            private RunnableWrapper _obj;
            private IEnumerable _childs;
                                                              
            public RunnableInternalCommand(RunnableWrapper obj, IEnumerable childs)
            {
                _obj = obj;
                _childs = childs;
            }


            protected override void DoRun(IShellContext context)
            {
                // Runs the wrapper's own children with this runner's context.
                _obj.RunContainer(context);
            }
        }
    }
}
