/*
 * Holds the filter of one grid column, either filter-language text or a date interval, and never
 * both, because setting FilterText drops the interval. The commands take the text from the command
 * parameter, the edit box, the custom filter dialog or the time interval dialog. Changes go to the
 * owning model through UpdateIfChangedFilters, and GetSqlCondition turns the active filter into
 * parameterised SQL. MarkLoaded and RestoreLoaded keep a snapshot of both parts, so a rejected
 * change can be undone.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Input;
using DbShell.Driver.Common.AbstractDb;
using DbShell.Driver.Common.DmlFramework;
using TeldaVan.Core.DialogModels;
using TeldaVan.Core.GridView;
using TeldaVan.Core.Sql;
using TeldaVan.Core.Utility;
using static DbShell.Driver.Common.FilterParser.FilterParser;

namespace TeldaVan.Core.Filtering
{
    // The filter of one grid column: an expression in the filter language, or a date interval.
    public class ColumnFilterModel : ViewModelBase
    {
        readonly TableDataViewModelBase _model;
        string _filterText, _loadedText;
        Tuple<DateTime, DateTime> _interval, _loadedInterval;

        public ColumnFilterModel(TableDataViewModelBase model, DisplayColumn column)
        {
            _model = model;
            Column = column;
            // Only columns whose type maps to ExpressionType.FunctionDate get a stored interval
            // editor.
            if (FilterExpressionType == ExpressionType.FunctionDate) TimeInterval = new TimeIntervalEditorModel(this);
            // A parameter that is not a string is applied as null, which clears the text filter.
            SetFilterCommand = new RelayCommand(x => Apply(x as string));
            EditFilterCommand = new RelayCommand(x => Apply(Injecting.Dialog.EditFilterBox(FilterText)));
            CustomFilterCommand = new RelayCommand(x =>
            {
                var custom = new CustomAutoFilterModelBase();
                if (Injecting.Dialog.CustomAutoFilterDialog(custom)) Apply(custom.GetFilterText());
            });
            TimeIntervalCommand = new RelayCommand(x =>
            {
                // For columns without a stored editor, a new interval model is made for each
                // opening of the dialog.
                var interval = TimeInterval ?? new TimeIntervalEditorModel(this);
                if (Injecting.Dialog.ShowTimeIntervalDialog(interval)) interval.Closed();
            });
        }

        public DisplayColumn Column { get; }
        public ExpressionType FilterExpressionType => GetExpressionType(Column.CommonType);
        public ICommand SetFilterCommand { get; }
        public ICommand EditFilterCommand { get; }
        public ICommand CustomFilterCommand { get; }
        public ICommand TimeIntervalCommand { get; }
        // The header drop-down of a date column; null for other columns.
        public TimeIntervalEditorModel TimeInterval { get; }

        public string FilterText
        {
            get { return _filterText; }
            set
            {
                _filterText = value;
                // A text filter replaces any interval; SetInterval therefore sets FilterText
                // before it stores the interval.
                _interval = null;
                NotifyChanged("FilterText");
            }
        }

        /// <summary>
        /// Combines text and interval into one string for change detection; it is empty when
        /// neither is set, and Tuple renders an interval as "(from, to)".
        /// </summary>
        public string Key => FilterText + _interval;

        void Apply(string text)
        {
            FilterText = text;
            _model.UpdateIfChangedFilters();
        }

        public void SetInterval(DateTime from, DateTime to)
        {
            FilterText = null;
            _interval = Tuple.Create(from, to);
            _model.UpdateIfChangedFilters();
        }

        // The filter the grid's rows were last read with; a change cancelled in the save question returns to it.
        internal void MarkLoaded()
        {
            _loadedText = _filterText;
            _loadedInterval = _interval;
        }

        internal void RestoreLoaded()
        {
            // This goes through the FilterText setter, which clears _interval, so the interval has
            // to be restored afterwards; nothing is re-queried here.
            FilterText = _loadedText;
            _interval = _loadedInterval;
        }

        DmlfConditionBase GetCondition()
        {
            var column = new DmlfColumnRefExpression { ColumnName = Column.UniquePath };
            // Without an interval, the text is parsed by the filter language for the column's
            // expression type.
            if (_interval == null) return ParseFilterExpression(FilterExpressionType, column, FilterText);
            var res = new DmlfAndCondition();
            // Both interval bounds are inclusive: from <= value <= to.
            res.Conditions.Add(new DmlfRelationCondition { LeftExpr = column, Relation = ">=", RightExpr = new DmlfLiteralExpression { Value = _interval.Item1 } });
            res.Conditions.Add(new DmlfRelationCondition { LeftExpr = column, Relation = "<=", RightExpr = new DmlfLiteralExpression { Value = _interval.Item2 } });
            return res;
        }

        // SQL of the filter in the factory's dialect with its values as parameters of cmd; null
        // when there is no filter.
        public string GetSqlCondition(IDatabaseFactory factory, IDbCommand cmd)
        {
            // A null factory gives null without building the condition.
            var cond = factory == null ? null : GetCondition();
            if (cond == null) return null;
            var dumper = new ParameterSqlDumper(factory, cmd) { ValueForm = Column.StoredForm };
            cond.GenSql(dumper);
            // The condition is wrapped in parentheses so that it can be combined with other
            // conditions.
            return "(" + dumper.Sql + ")";
        }
    }

    // A filter picked in the custom filter dialog: a relation and a value.
    public class CustomAutoFilterModelBase
    {
        public List<string> Relations { get; } = new List<string> { "=", "<>", "<", "<=", ">", ">=" };
        public string Relation { get; set; } = "=";
        public string Value { get; set; }

        /// <summary>
        /// Quotes the value and doubles inner quotes. Example: relation "=" and value O'Brien give
        /// ='O''Brien'; a null value gives =''.
        /// </summary>
        public string GetFilterText() => Relation + "'" + (Value ?? "").Replace("'", "''") + "'";
    }
}
