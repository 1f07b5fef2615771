using System;
using System.Collections.Generic;
using System.Linq;
namespace Lanlavik.PV.Common.SqlParsing
{
    // AST visitor that notifies a user every time a field is found
    public class FindFields : NodeVisitor, ITableVisitor
    {
        // Find fields in a given expression, pass each field to the given callback
        public static void Execute(AstNode root, Action<Field> found)
        {
            var v = new FindFields();
            v.Found = found;
            root.Accept(v);
        }
        public Action<Field> Found { get; set; }
        public override void LiteralNull(LiteralNull node) { }
        public override void LiteralText(LiteralText node) { }
        public override void LiteralInteger(LiteralInteger node) { }
        public override void LiteralNumber(LiteralNumber node) { }
        public override void Field(Field node) => Found(node);
        public override void StarColumn(StarColumn node) { }
        public override void UnaryOperator(UnaryOperator node) => node.Expression.Accept(this);
        public override void BinaryOperator(BinaryOperator node)
        {
            node.Lhs.Accept(this);
            node.Rhs.Accept(this);
        }
        public override void CaseNode(CaseNode node)
        {
            if (node.Condition != null) node.Condition.Accept(this);
            foreach (var when in node.Whens)
            {
                when.When.Accept(this);
                when.Then.Accept(this);
            }
            if (node.Else != null) node.Else.Accept(this);
        }
        public override void RowNumber(RowNumberNode node)
        {
            if (node.PartitionBy != null)
            {
                foreach (var expr in node.PartitionBy.Expressions)
                    expr.Accept(this);
            }
            foreach (var col in node.OrderBy.Columns)
                col.Expression.Accept(this);
        }
        public override void FunctionCall(FunctionCall node)
        {
            foreach (var arg in node.Args)
                arg.Accept(this);
        }
        public override void ExpressionList(ExpressionList node)
        {
            foreach (var expr in node.Expressions)
                expr.Accept(this);
        }
        public override void CastNode(CastNode node) => node.Expression.Accept(this);
        public override void CountNode(CountNode node) => node.Expression.Accept(this);

        // Different kinds of tables in the query are visited differently

        public void Table(Table tbl) { }
        public void VariableTable(VariableTable tbl) { }
        public void ValuesTable(ValuesTable tbl)
        {
            foreach (var r in tbl.Rows)
            {
                foreach (var c in r)
                    c.Accept(this);
            }
        }
        public void SubqueryTable(SubqueryTable tbl)
        {
            tbl.Subquery.Accept(this);
        }

        /// <summary>
        /// Fields are reported only when their prefix names no table in this query's own FROM and
        /// joins, so a field resolved locally is hidden from callers.
        /// </summary>
        public override void Query(Query node)
        {
            // This visitor collects all table aliases in the scope of FROM table
            var findTables = new FindTables(new HashSet<string>());
            node.From.Table.Accept(findTables);
            foreach (var join in node.From.Joins)
                join.RightTable.Accept(findTables);

            // This visitor notifies about fields ONLY IF it does not find matching a table alias
            var filterOutNonExternalFields = new FindFields();
            filterOutNonExternalFields.Found = f => { if (!findTables.Tables.Contains(f.GetTableName())) Found(f); };
            
            // Recursively process all AST nodes but only notify about "unbounded" fields
            if (node.Where != null)
                node.Where.Condition.Accept(filterOutNonExternalFields);
            foreach (var c in node.Select.Columns)
                c.Expression.Accept(filterOutNonExternalFields);
            if (node.OrderBy != null)
            {
                foreach (var c in node.OrderBy.Columns)
                    c.Expression.Accept(filterOutNonExternalFields);
            }

            // Recursively process all AST nodes and notify about every field we see
            node.From.Table.Accept(this);
            foreach (var join in node.From.Joins)
            {
                join.RightTable.Accept(this);
                if (join.Constraint != null)
                    join.Constraint.Accept(filterOutNonExternalFields);
            }
        }
        public override void LocalVariable(LocalVariable node) { }

        // Accepter used by FindFields to collect all table names we are interested in
        class FindTables : ITableVisitor
        {
            public HashSet<string> Tables { get; private set; }
            public FindTables(HashSet<string> tables) => Tables = tables;

            public void Table(Table tbl)
            {
                if (!string.IsNullOrEmpty(tbl.Alias))
                    Tables.Add(tbl.Alias);
                else
                    Tables.Add(tbl.Name.ToString());
            }
            public void ValuesTable(ValuesTable tbl) => Tables.Add(tbl.Alias.ToString());
            public void SubqueryTable(SubqueryTable tbl) => Tables.Add(tbl.Alias);
            public void VariableTable(VariableTable tbl) => Tables.Add(tbl.Alias);
        }
    }
}
