/*
 * Shows a save-file dialog that lists every table save format known to ModuleManager and lets the
 * caller read back the chosen format and path. The constructor builds the dialog's filter from
 * that format list. It preselects the last format picked in any instance, or else the one marked
 * as default. It also prefills a file name remembered under the caller's cache key. Both
 * remembered values are static, so they are shared across instances and are updated only when
 * ShowDialog is confirmed. Callers construct the exporter, call ShowDialog, and then read Format
 * and FileName.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DbShell.Driver.Common.Utility;
using TeldaVan.Core.Project;

namespace TeldaVan.Core.Utility
{
    /// <summary>
    /// Помощник сохранения таблиц
    /// </summary>
    public class TableDataExporter
    {
        #region Fields

        /// <summary>
        /// Диалог сохранения файла
        /// </summary>
        private SaveFileDialog _dlg;

        /// <summary>
        /// Последний выбранный фильтр
        /// </summary>
        private static int _lastFilter = 0;

        /// <summary>
        /// Key under which the chosen file name is remembered; null turns remembering off.
        /// </summary>
        private string _nameCacheKey;

        /// <summary>
        /// Shared by all instances: maps a cache key to the bare file name, without its folder,
        /// last saved under it.
        /// </summary>
        private static Dictionary<string, string> _fileNames = new Dictionary<string, string>();

        #endregion

        #region  Construction

        /// <summary>
        /// Инициализирует новый экземпляр <see cref="TableDataExporter"/>
        /// </summary>
        /// <param name="defaultName">Название файла, предлагаемое для сохранения по умолчанию</param>
        public TableDataExporter(string defaultName, string nameCacheKey)
        {
            _nameCacheKey = nameCacheKey;
            string fileName = defaultName;
            if (nameCacheKey != null && _fileNames.ContainsKey(nameCacheKey))
            {
                fileName = _fileNames[nameCacheKey];
            }

            var formats = ModuleManager.Instance.SaveTableFormats;
            // Each format becomes a "Name|*.ext" pair, and the pairs are joined with "|", e.g.
            // "CSV|*.csv|Excel|*.xlsx".
            string filter = (formats.Select(f => string.Format("{0}|*.{1}", f.DisplayName, f.Extension)))
                .CreateDelimitedText("|");
            // FilterIndex is 1-based, hence the +1. If a default format is at position 2 the index
            // is 3. If no format is default, FindIndex gives -1 and the index becomes 0.
            int fi = formats.FindIndex(f => f.IsDefault) + 1;
            // A remembered index wins only while it still fits the current number of formats.
            if (_lastFilter > 0 && _lastFilter <= formats.Count)
            {
                fi = _lastFilter;
            }

            _dlg = new SaveFileDialog
            {
                Filter = filter,
                FilterIndex = fi,
                FileName = fileName
            };
        }

        #endregion

        /// <summary>
        /// Отображение диалога и сохранение выбранного шаблона, если выбор произведен
        /// </summary>
        /// <returns></returns>
        public bool ShowDialog()
        {
            var r = _dlg.ShowDialog();
            // Only a confirmed dialog with a real filter selection updates the shared state;
            // cancelling leaves it unchanged.
            if (r == true && _dlg.FilterIndex > 0)
            {
                _lastFilter = _dlg.FilterIndex;
                if (_nameCacheKey != null)
                {
                    _fileNames[_nameCacheKey] = Path.GetFileName(_dlg.FileName);
                }

                return true;
            }

            return false;
        }

     
        #region Public fields

        /// <summary>
        /// Текущий формат записи данных
        /// </summary>
        public DbShellApi.SaveTableFormat Format
        {
            get
            {
                var formats = ModuleManager.Instance.SaveTableFormats;
                // Converts the 1-based FilterIndex back to a list position. Anything out of range,
                // such as FilterIndex 0, yields null.
                int i = _dlg.FilterIndex- 1;
                if (i>=0 && i < formats.Count)
                {
                    return formats[i];    
                }

                return null;
            }
        }

        /// <summary>
        /// Выбранное имя файла
        /// </summary>
        public string FileName
        {
            get{ return _dlg.FileName; }
        }

        #endregion

    }
}
