/*
 * Base for generators that render a template for an AppObject. SuitableFor decides whether this
 * generator applies by evaluating its Condition expression in a shell context that exposes the
 * object and a type-test function.
 */
using System;
using System.Collections.Generic;
using TeldaVan.Core.AppObjects;
using DbShell.Common;
using DbShell.Core.Utility;

namespace TeldaVan.Core.DbShellApi.Utility
{
    public abstract class AppObjectGeneratorBase : TemplateHolderBase, IAddonHolder
    {
        public bool SuitableFor(AppObject obj, IShellContext context)
        {
            // Both variables stay set in the context after the call returns.
            context.SetVariable("AppObject", obj);
            context.SetVariable("IsInstanceOf", new Func<string, bool>(type =>
                                                                           {
                                                                               var tp = Type.GetType(type);
                                                                               // The type name is resolved with Type.GetType, so it
                                                                               // must be resolvable from here, usually
                                                                               // assembly-qualified; an unresolved name gives false.
                                                                               return tp != null && tp.IsInstanceOfType(obj);
                                                                           }));

            // Only a bool result of true counts; a null or non-bool result gives false.
            var val = context.Evaluate(Condition) as bool?;
            return val.GetValueOrDefault() && val != null;
        }

        public string Condition { get; set; }

        public string DisplayName { get; set; }

        public string AddonId { get; set; }
    }
}
