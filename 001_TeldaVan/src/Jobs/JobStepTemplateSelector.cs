/*
 * Chooses which control type shows each kind of job step. The type tests run in order and the
 * first match wins; any other item, null included, gets EmptyControl.
 */
using TeldaVan.Controls;
using TeldaVan.Core.Jobs;
using TeldaVan.Core.Utility;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using System;
using System.Windows;
using System.Windows.Controls;

namespace TeldaVan.Jobs
{
    public class JobStepTemplateSelector : DataTemplateSelectorBase
    {
        /// <summary>
        /// Null fails every `is` test, so it falls through to EmptyControl.
        /// </summary>
        protected override Type GetControlType(object item)
        {
            if (item is SqlScriptStep)
            {
                return typeof(SqlScriptStepControl);
            }
            else if (item is DbShellStep)
            {
                return typeof(DbShellStepControl);
            }
            else if (item is DataTransferStep)
            {
                return typeof(DataTransferStepControl);
            }
            else if (item is ImportRelatedDataStep)
            {
                return typeof(ImportRelatedDataStepControl);
            }
            return typeof(EmptyControl);            
        }
    }
}
