// Stand-in for the maker's DbShell driver library (not available): parsing of the grid's column filter expressions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DbShell.Driver.Common.CommonTypeSystem;
using DbShell.Driver.Common.DmlFramework;

namespace DbShell.Driver.Common.FilterParser
{
    public enum FilterLineTransformation
    {
        Expression,
        Ignore,
    }

    public class FilterParser
    {
        private const string TransformHeader = "$LINE_TRANSFORM$=";
        private static readonly string[] Relations = { "<=", ">=", "<>", "!=", "=", "<", ">" };
        private static readonly string[] DateFormats = { "yyyy-MM-dd", "yyyy-MM-dd HH:mm", "yyyy-MM-dd HH:mm:ss", "d.M.yyyy", "d.M.yyyy H:mm", "d.M.yyyy H:mm:ss", "M/d/yyyy", "M/d/yyyy H:mm:ss" };

        public enum ExpressionType
        {
            None,
            Text,
            Number,
            FunctionDate,
            Logical,
        }

        public static ExpressionType GetExpressionType(DbTypeBase type)
        {
            switch (type)
            {
                case DbTypeInt _:
                case DbTypeNumeric _: return ExpressionType.Number;
                case DbTypeDatetime _: return ExpressionType.FunctionDate;
                case DbTypeLogical _: return ExpressionType.Logical;
                case DbTypeString _: return ExpressionType.Text;
                default: return ExpressionType.None;
            }
        }

        public static FilterLineTransformation GetExpressionTransformation(string text)
        {
            if (!text.StartsWith(TransformHeader, StringComparison.Ordinal))
                return FilterLineTransformation.Expression;
            var name = text.Substring(TransformHeader.Length).Split('\n')[0].Trim();
            return Enum.TryParse(name, out FilterLineTransformation res) ? res : FilterLineTransformation.Expression;
        }

        public static DmlfConditionBase ParseFilterExpression(ExpressionType type, DmlfExpression column, string expression)
        {
            if (string.IsNullOrWhiteSpace(expression))
                return null;
            var trans = GetExpressionTransformation(expression);
            var body = trans == FilterLineTransformation.Expression ? expression : expression.Split(new[] { '\n' }, 2).ElementAtOrDefault(1) ?? "";
            var terms = trans == FilterLineTransformation.Expression ? SplitTerms(body) : body.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0).ToList();
            var res = new DmlfOrCondition();
            foreach (var term in terms)
            {
                var cond = trans == FilterLineTransformation.Expression ? ParseTerm(type, column, term.Trim()) : Relation(column, "=", ParseValue(type, term));
                if (cond == null)
                    return null;
                res.Conditions.Add(cond);
            }
            if (res.Conditions.Count == 0)
                return null;
            return res.Conditions.Count == 1 ? res.Conditions[0] : res;
        }

        private static List<string> SplitTerms(string text)
        {
            var res = new List<string>();
            int start = 0;
            bool quoted = false;
            for (int i = 0; i <= text.Length; i++)
            {
                if (i < text.Length && text[i] == '\'')
                    quoted = !quoted;
                if (i == text.Length || (!quoted && (text[i] == ',' || text[i] == '\n')))
                {
                    var term = text.Substring(start, i - start).Trim();
                    if (term.Length > 0)
                        res.Add(term);
                    start = i + 1;
                }
            }
            return res;
        }

        private static DmlfConditionBase Relation(DmlfExpression column, string relation, object value) =>
            value == null ? null : new DmlfRelationCondition { LeftExpr = column, Relation = relation == "!=" ? "<>" : relation, RightExpr = new DmlfLiteralExpression { Value = value } };

        private static DmlfConditionBase ParseTerm(ExpressionType type, DmlfExpression column, string term)
        {
            if (term.Equals("NULL", StringComparison.OrdinalIgnoreCase))
                return new DmlfIsNullCondition { Expr = column };
            if (term.Equals("NOT NULL", StringComparison.OrdinalIgnoreCase))
                return new DmlfNotCondition { Condition = new DmlfIsNullCondition { Expr = column } };
            var relation = Relations.FirstOrDefault(r => term.StartsWith(r, StringComparison.Ordinal));
            var text = relation == null ? term : term.Substring(relation.Length).Trim();
            if (text.Length > 1 && text[0] == '\'' && text[text.Length - 1] == '\'')
                return Relation(column, relation ?? "=", ParseValue(type, text.Substring(1, text.Length - 2).Replace("''", "'")));
            if (type == ExpressionType.Text && relation == null)
                return new DmlfLikeCondition { Expr = column, Pattern = text.Contains('*') || text.Contains('%') ? text.Replace('*', '%') : "%" + text + "%" };
            if (type == ExpressionType.FunctionDate && relation == null && ParseValue(type, text) is DateTime day)
            {
                var next = text.Contains(':') ? day.AddMinutes(1) : day.AddDays(1);
                var res = new DmlfAndCondition();
                res.Conditions.Add(Relation(column, ">=", day));
                res.Conditions.Add(Relation(column, "<", next));
                return res;
            }
            return Relation(column, relation ?? "=", ParseValue(type, text));
        }

        private static object ParseValue(ExpressionType type, string text)
        {
            switch (type)
            {
                case ExpressionType.Number:
                    return decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var num) ? (object)num : null;
                case ExpressionType.FunctionDate:
                    return DateTime.TryParseExact(text, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt) ? (object)dt : null;
                case ExpressionType.Logical:
                    switch (text.ToLowerInvariant())
                    {
                        case "1": case "true": case "yes": return true;
                        case "0": case "false": case "no": return false;
                        default: return null;
                    }
                default:
                    return text;
            }
        }
    }
}
