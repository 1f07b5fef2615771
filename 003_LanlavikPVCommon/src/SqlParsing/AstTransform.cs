/*
 * Rewrites an AST in place by walking it bottom-up and letting a caller-supplied function replace
 * expression nodes. For every child slot, the transformer first recurses into the child and then
 * stores the function's result back into that slot; the root is passed last and written back
 * through the ref parameter. Because children are replaced before their parent is handed to the
 * function, the function sees each parent with its subtrees already transformed. Tables are walked
 * for the expressions they contain but are never replaced themselves, since they are not AstNode
 * instances.
 */
using System;
using System.Linq;
namespace Lanlavik.PV.Common.SqlParsing
{
    // Static methods for traversing and transforming an AST
    public static class AstTransform
    {
        // Accepter that applies a transformation to every node that's being visited
        // The last node that's being processed is the root, which will replace the current root node
        class DepthFirstPostOrderTransformer : NodeVisitor, ITableVisitor
        {
            /// <summary>
            /// Applied once to each child slot after that child's own subtree is done; its result,
            /// which may be the same node or a new one, replaces the slot.
            /// </summary>
            private readonly Func<AstNode, AstNode> _transform;

            public DepthFirstPostOrderTransformer(Func<AstNode, AstNode> trf) => _transform = trf;

            // Default no-op
            public override void LiteralNull(LiteralNull node) { }
            /// <summary>
            /// Literals have no children to recurse into; their parent still passes them to the
            /// function.
            /// </summary>
            public override void LiteralInteger(LiteralInteger node) { }
            public override void LiteralNumber(LiteralNumber node) { }
            public override void LiteralText(LiteralText node) { }

            /// <summary>
            /// For a + (b * c), the function runs on a, then b, then c, then the b * c node; the
            /// sum itself is transformed last, by whoever holds it.
            /// </summary>
            public override void BinaryOperator(BinaryOperator node)
            {
                // Process LHS
                node.Lhs.Accept(this);
                node.Lhs = _transform(node.Lhs);
                // Process RHS
                node.Rhs.Accept(this);
                node.Rhs = _transform(node.Rhs);
            }
            public override void CastNode(CastNode node)
            {
                node.Expression.Accept(this);
                node.Expression = _transform(node.Expression);
            }
            public override void CountNode(CountNode node)
            {
                node.Expression.Accept(this);
                node.Expression = _transform(node.Expression);
            }
            public override void Field(Field node) { }
            public override void CaseNode(CaseNode node)
            {
                // Process condition, if any
                if (node.Condition != null)
                {
                    node.Condition.Accept(this);
                    node.Condition = _transform(node.Condition);
                }
                // Pairs are updated through their own properties, so the Whens list keeps the same
                // CaseWhen objects.
                foreach (var when in node.Whens)
                {
                    // Process WHEN and THEN
                    when.When.Accept(this);
                    when.When = _transform(when.When);
                    when.Then.Accept(this);
                    when.Then = _transform(when.Then);
                }
                // Process else, if any
                if (node.Else != null)
                {
                    node.Else.Accept(this);
                    node.Else = _transform(node.Else);
                }
            }
            /// <summary>
            /// OrderBy is dereferenced without a check and must be non-null, unlike PartitionBy.
            /// </summary>
            public override void RowNumber(RowNumberNode node)
            {
                // Process each row number's column
                if (node.PartitionBy != null)
                {
                    for (int i = 0; i < node.PartitionBy.Expressions.Count; ++i)
                    {
                        node.PartitionBy.Expressions[i].Accept(this);
                        node.PartitionBy.Expressions[i] = _transform(node.PartitionBy.Expressions[i]);
                    }
                }
                for (int i = 0; i < node.OrderBy.Columns.Count; ++i)
                {
                    node.OrderBy.Columns[i].Expression.Accept(this);
                    node.OrderBy.Columns[i].Expression = _transform(node.OrderBy.Columns[i].Expression);
                }
            }
            public override void FunctionCall(FunctionCall node)
            {
                // Process function call's arguments
                for (int i = 0; i < node.Args.Count; ++i)
                {
                    // Writing back by index lets the function swap in a different node for an
                    // argument without rebuilding the list.
                    node.Args[i].Accept(this);
                    node.Args[i] = _transform(node.Args[i]);
                }
            }
            public override void ExpressionList(ExpressionList node)
            {
                // Process each expression in the list
                for (int i = 0; i < node.Expressions.Count; ++i)
                {
                    node.Expressions[i].Accept(this);
                    node.Expressions[i] = _transform(node.Expressions[i]);
                }
            }
            /// <summary>
            /// Named tables and variable tables hold no expressions to rewrite.
            /// </summary>
            public void Table(Table tbl) { }
            public void VariableTable(VariableTable tbl) { }
            public void ValuesTable(ValuesTable tbl)
            {
                // Process every expression in the values table
                foreach (var row in tbl.Rows)
                {
                    // Each cell of each row is transformed in place, row by row.
                    for (int i = 0; i < row.Count; ++i)
                    {
                        row[i].Accept(this);
                        row[i] = _transform(row[i]);
                    }
                }
            }
            public void SubqueryTable(SubqueryTable tbl)
            {
                // Process subquery node
                Query(tbl.Subquery);
                // Query is called directly rather than through Accept, and the function's result
                // is then cast back to Query; a function that turns a subquery into any other node
                // type makes this cast throw InvalidCastException.
                tbl.Subquery = (Query)_transform(tbl.Subquery);
            }

            public override void Query(Query node)
            {
                // Traverse select list
                for (int i = 0; i < node.Select.Columns.Count; ++i)
                {
                    node.Select.Columns[i].Expression.Accept(this);
                    node.Select.Columns[i].Expression = _transform(node.Select.Columns[i].Expression);
                }  
                // Traverse all FROM / JOIN tables
                node.From.Table.Accept(this);
                for (int i = 0; i < node.From.Joins.Count; ++i)
                {
                    // Join tables are visited for their contents but are not replaced; only the ON
                    // constraint, which must be non-null, is passed to the function.
                    node.From.Joins[i].RightTable.Accept(this);
                    node.From.Joins[i].Constraint.Accept(this);
                    node.From.Joins[i].Constraint = _transform(node.From.Joins[i].Constraint);
                }
                // Traverse WHERE, if any
                if (node.Where != null)
                {
                    node.Where.Condition.Accept(this);
                    node.Where.Condition = _transform(node.Where.Condition);
                }
                // Traverse ORDER BY, if any
                if (node.OrderBy != null)
                {
                    for (int i = 0; i < node.OrderBy.Columns.Count; ++i)
                    {
                        node.OrderBy.Columns[i].Expression.Accept(this);
                        node.OrderBy.Columns[i].Expression = _transform(node.OrderBy.Columns[i].Expression);
                    }
                }
            }

            // Default no-op
            public override void StarColumn(StarColumn node) { }
            /// <summary>
            /// Unary operands follow the same rule: recurse first, then replace.
            /// </summary>
            public override void UnaryOperator(UnaryOperator node)
            {
                node.Expression.Accept(this);
                node.Expression = _transform(node.Expression);
            }
            public override void LocalVariable(LocalVariable node) { }
        }

        // Traverse the tree (AST) in depth-first post-order fashion (from children up) and apply transformation function to each node
        public static void DepthFirstPostOrder(ref AstNode root, Func<AstNode, AstNode> trf)
        {
            // The visitor transforms everything below the root first. The root is passed to the
            // function last, and the ref lets the caller's variable receive a replacement root.
            var v = new DepthFirstPostOrderTransformer(trf);
            root.Accept(v);
            root = trf(root);
        }
    }
}
