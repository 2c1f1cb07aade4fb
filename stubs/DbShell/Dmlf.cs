// Stand-in for the maker's DbShell driver library (not available): the DML model of sort orders, expressions and conditions.
using System.Collections.Generic;
using DbShell.Driver.Common.AbstractDb;

namespace DbShell.Driver.Common.DmlFramework
{
    public enum DmlfSortOrderType
    {
        Asc,
        Desc,
    }

    public abstract class DmlfExpression
    {
        public abstract void GenSql(ISqlDumper dmp);
    }

    public class DmlfColumnRefExpression : DmlfExpression
    {
        public string ColumnName { get; set; }

        public override void GenSql(ISqlDumper dmp) => dmp.Put("%i", ColumnName);
    }

    public class DmlfLiteralExpression : DmlfExpression
    {
        public object Value { get; set; }

        public override void GenSql(ISqlDumper dmp) => dmp.Put("%v", Value);
    }

    public abstract class DmlfConditionBase
    {
        public virtual void GenSql(ISqlDumper dmp) => throw new System.NotSupportedException(GetType().Name + " has no SQL form");
    }

    public abstract class DmlfCompoudCondition : DmlfConditionBase
    {
        public List<DmlfConditionBase> Conditions { get; } = new List<DmlfConditionBase>();

        protected abstract string Operator { get; }
        protected abstract string EmptyCondition { get; }

        public override void GenSql(ISqlDumper dmp)
        {
            if (Conditions.Count == 0)
                dmp.Put(EmptyCondition);
            for (int i = 0; i < Conditions.Count; i++)
            {
                dmp.Put(i == 0 ? "(" : " " + Operator + " (");
                Conditions[i].GenSql(dmp);
                dmp.Put(")");
            }
        }
    }

    public class DmlfAndCondition : DmlfCompoudCondition
    {
        protected override string Operator => "^and";
        protected override string EmptyCondition => "1=1";
    }

    public class DmlfOrCondition : DmlfCompoudCondition
    {
        protected override string Operator => "^or";
        protected override string EmptyCondition => "1=0";
    }

    public class DmlfNotCondition : DmlfConditionBase
    {
        public DmlfConditionBase Condition { get; set; }

        public override void GenSql(ISqlDumper dmp)
        {
            dmp.Put("^not (");
            Condition.GenSql(dmp);
            dmp.Put(")");
        }
    }

    public class DmlfRelationCondition : DmlfConditionBase
    {
        public DmlfExpression LeftExpr { get; set; }
        public string Relation { get; set; }
        public DmlfExpression RightExpr { get; set; }

        public override void GenSql(ISqlDumper dmp)
        {
            LeftExpr.GenSql(dmp);
            dmp.Put(" %s ", Relation);
            RightExpr.GenSql(dmp);
        }
    }

    public class DmlfLikeCondition : DmlfConditionBase
    {
        public DmlfExpression Expr { get; set; }
        public string Pattern { get; set; }

        public override void GenSql(ISqlDumper dmp)
        {
            Expr.GenSql(dmp);
            dmp.Put(" ^like %v", Pattern);
        }
    }

    public class DmlfIsNullCondition : DmlfConditionBase
    {
        public DmlfExpression Expr { get; set; }

        public override void GenSql(ISqlDumper dmp)
        {
            Expr.GenSql(dmp);
            dmp.Put(" ^is ^null");
        }
    }
}

namespace DbShell.Driver.Common.DbDiff
{
    public enum DbDiffActionType
    {
        Ignore,
        Create,
        Drop,
        Alter,
    }
}
