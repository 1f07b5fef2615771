/*
 * Walks a parsed SQL syntax tree and reports each local variable and variable table it reaches
 * through caller-supplied callbacks. Execute builds a visitor holding the two callbacks and hands
 * it to the root node, whose Accept dispatches back to the matching method here. Those methods
 * recurse into child expressions, tables and subqueries, while literals, fields and plain tables
 * end the descent. Callbacks fire in traversal order, once per occurrence, with no de-duplication.
 */
using System;

namespace Lanlavik.PV.Common.SqlParsing
{
    /// <summary>
    /// Identifies all of the LocalVariable and VariableTable nodes used in a SQL Query
    /// </summary>
    public class FindVariables : NodeVisitor, ITableVisitor
    {
        /// <summary>
        /// Either callback may be null; the matching nodes are then still walked but not reported.
        /// </summary>
        public static void Execute(AstNode root, Action<LocalVariable> localVariableFound, Action<VariableTable> variableTableFound)
        {
            FindVariables visitor = new FindVariables();
            visitor.LocalVariableFound = localVariableFound;
            visitor.VariableTableFound = variableTableFound;
            root.Accept(visitor);
        }

        public Action<LocalVariable> LocalVariableFound { get; set; }
        public Action<VariableTable> VariableTableFound { get; set; }

        /// <summary>
        /// Literals, fields and star columns have no children that can hold a variable, so the walk
        /// stops here.
        /// </summary>
        public override void LiteralNull(LiteralNull node)
        {
        }
        public override void LiteralText(LiteralText node)
        {
        }
        public override void LiteralInteger(LiteralInteger node)
        {
        }
        public override void LiteralNumber(LiteralNumber node)
        {
        }
        public override void Field(Field node)
        {
        }
        public override void StarColumn(StarColumn node)
        {
        }
        public override void UnaryOperator(UnaryOperator node)
        {
            node.Expression.Accept(this);
        }
        public override void BinaryOperator(BinaryOperator node)
        {
            node.Lhs.Accept(this);
            node.Rhs.Accept(this);
        }
        /// <summary>
        /// Condition and Else are optional and skipped when null; each WHEN is visited before its
        /// THEN, in list order.
        /// </summary>
        public override void CaseNode(CaseNode node)
        {
            if (node.Condition != null)
                node.Condition.Accept(this);

            foreach (var when in node.Whens)
            {
                when.When.Accept(this);
                when.Then.Accept(this);
            }

            if (node.Else != null)
                node.Else.Accept(this);
        }
        public override void CountNode(CountNode node)
        {
            node.Expression.Accept(this);
        }
        /// <summary>
        /// PartitionBy may be absent, but OrderBy is read without a check, so the node must carry
        /// one.
        /// </summary>
        public override void RowNumber(RowNumberNode node)
        {
            if (node.PartitionBy != null)
                foreach (var expr in node.PartitionBy.Expressions)
                    expr.Accept(this);
            foreach (var expr in node.OrderBy.Columns)
                expr.Expression.Accept(this);
        }
        public override void FunctionCall(FunctionCall node)
        {
            foreach (var expr in node.Args)
                expr.Accept(this);
        }
        public override void ExpressionList(ExpressionList node)
        {
            foreach (var expr in node.Expressions)
                expr.Accept(this);
        }
        public override void CastNode(CastNode node)
        {
            node.Expression.Accept(this);
        }

        /// <summary>
        /// Plain named tables hold no expressions, so nothing is reported.
        /// </summary>
        public void Table(Table tbl)
        {
        }
        /// <summary>
        /// The table node itself goes to the callback, and no children are visited.
        /// </summary>
        public void VariableTable(VariableTable tbl)
        {
            if (VariableTableFound != null)
                VariableTableFound(tbl);
        }
        /// <summary>
        /// Every cell of every row is walked, so variables inside VALUES lists are found.
        /// </summary>
        public void ValuesTable(ValuesTable tbl)
        {
            foreach (var row in tbl.Rows)
                foreach (var expr in row)
                    expr.Accept(this);
        }
        /// <summary>
        /// Recursing into the subquery reports variables in nested queries along with the outer
        /// ones.
        /// </summary>
        public void SubqueryTable(SubqueryTable tbl)
        {
            tbl.Subquery.Accept(this);
        }
        /// <summary>
        /// Reporting order is select columns, the FROM table, each join's right table then its
        /// constraint, then WHERE, then ORDER BY. Select and From are read without checks, while
        /// Where and OrderBy may be null.
        /// </summary>
        public override void Query(Query node)
        {
            foreach (var col in node.Select.Columns)
                col.Expression.Accept(this);

            node.From.Table.Accept(this);

            foreach (var join in node.From.Joins)
            {
                join.RightTable.Accept(this);
                join.Constraint.Accept(this);
            }

            if (node.Where != null)
                node.Where.Condition.Accept(this);

            if (node.OrderBy != null)
                foreach (var expr in node.OrderBy.Columns)
                    expr.Expression.Accept(this);
        }

        public override void LocalVariable(LocalVariable node)
        {
            if (LocalVariableFound != null)
                LocalVariableFound(node);
        }
    }
}
