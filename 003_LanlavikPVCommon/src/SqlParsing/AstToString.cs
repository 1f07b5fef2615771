/*
 * Serializes an AST back into SQL text by walking it both as a NodeVisitor and as an
 * ITableVisitor, with every visit method appending to one shared StringBuilder. Execute creates
 * the builder before calling the root's Accept. Each method then recurses through Accept, so the
 * order of the output follows the order of the traversal. Nested binary operators, CASE parts,
 * join constraints and whole queries get explicit brackets, so grouping comes from the tree rather
 * than from operator precedence. Function arguments, joins and WHEN pairs may be empty; the other
 * lists are printed by indexing element 0, so they must hold at least one entry.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Lanlavik.PV.Common.SqlParsing
{
    // AST visitor that produces a string (serializes an AST) that should parsable into an equivalent AST
    public class AstToString : NodeVisitor, ITableVisitor
    {
        /// <summary>
        /// Shared output buffer that every visit method appends to; it must be set before any
        /// Accept call, as Execute does.
        /// </summary>
        public StringBuilder Sb { get; set; }

        // Convert an AST to a string
        public static string Execute(AstNode root)
        {
            var v = new AstToString();
            v.Sb = new StringBuilder();
            // The root's Accept dispatches to the matching visit method, which fills Sb
            // recursively for the whole subtree.
            root.Accept(v);
            return v.Sb.ToString();
        }

        public override void LiteralNull(LiteralNull node) => Sb.Append("NULL");
        public override void LiteralText(LiteralText node)
        {
            // Wraps the text in single quotes and doubles each embedded apostrophe, e.g. O'Brien
            // becomes 'O''Brien', which SQL reads as one quote character.
            Sb.Append('\'');
            string str = node.Value;
            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];
                // Escape apostrophes
                if (c == '\'')
                    Sb.Append("''");
                else
                    Sb.Append(c);
            }
            Sb.Append('\'');
        }
        /// <summary>
        /// Invariant culture keeps the digits and the minus sign independent of the current locale.
        /// </summary>
        public override void LiteralInteger(LiteralInteger node) => Sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", node.Value);
        public override void LiteralNumber(LiteralNumber node)
        {
            // Invariant culture makes the decimal separator always '.', whatever the machine's
            // locale.
            string num = node.Value.ToString("G", CultureInfo.InvariantCulture);
            Sb.Append(num);
            // A whole value such as 42 formats as "42", and appending ".0" gives "42.0", so it is
            // still written as a decimal and not as an integer literal; "3.5" or "1E+20" are left
            // as they are.
            if (!num.Contains('.') && !num.Contains('E'))
                Sb.Append(".0");
        }

        /// <summary>
        /// Field.ToString yields schema.table.column, table.column or the bare column, depending on
        /// which prefixes are set.
        /// </summary>
        public override void Field(Field node) => Sb.Append(node.ToString());
        public override void StarColumn(StarColumn node) => Sb.Append('*');

        public override void UnaryOperator(UnaryOperator node)
        {
            // The operator text is written with no separating space; a binary operand is bracketed
            // so the operator covers all of it, e.g. "-" over a + b prints "-(a + b)".
            Sb.Append(node.Operator);
            if (node.Expression is BinaryOperator)
            {
                Sb.Append('(');
                node.Expression.Accept(this);
                Sb.Append(')');
            }
            else
            {
                node.Expression.Accept(this);
            }
        }
        /// <summary>
        /// Each binary child is bracketed whatever its operator, so (a + b) * c prints "(a + b) *
        /// c" and a + (b * c) prints "a + (b * c)"; the result never depends on precedence rules.
        /// </summary>
        public override void BinaryOperator(BinaryOperator node)
        {
            // Wrap into brackets if nested
            if (node.Lhs is BinaryOperator)
            {
                Sb.Append('(');
                node.Lhs.Accept(this);
                Sb.Append(')');
            }
            else
            {
                node.Lhs.Accept(this);
            }
            Sb.Append(' ');
            Sb.Append(node.Operator);
            Sb.Append(' ');
            if (node.Rhs is BinaryOperator)
            {
                Sb.Append('(');
                node.Rhs.Accept(this);
                Sb.Append(')');
            }
            else
            {
                node.Rhs.Accept(this);
            }
        }

        /// <summary>
        /// Used for every CASE part: binary operators and nested CASE expressions are bracketed so
        /// their extent is unambiguous next to the WHEN, THEN and ELSE keywords.
        /// </summary>
        private void CaseRecurse(AstNode node)
        {
            // Wrap into brackets if nested
            if (node is BinaryOperator || node is CaseNode)
            {
                Sb.Append('(');
                node.Accept(this);
                Sb.Append(')');
            }
            else
            {
                node.Accept(this);
            }
        }
        /// <summary>
        /// The trailing space after each part lets the next keyword follow directly. For example,
        /// condition x, one pair 1 and 'a', and else 'b' give "CASE x WHEN 1 THEN 'a' ELSE 'b'
        /// END"; with no condition it prints "CASE WHEN ...".
        /// </summary>
        public override void CaseNode(CaseNode node)
        {
            Sb.Append("CASE ");
            if (node.Condition != null)
            {
                CaseRecurse(node.Condition);
                Sb.Append(' ');
            }
            foreach (var when in node.Whens)
            {
                Sb.Append("WHEN ");
                CaseRecurse(when.When);
                Sb.Append(" THEN ");
                CaseRecurse(when.Then);
                Sb.Append(' ');
            }
            if (node.Else != null)
            {
                Sb.Append("ELSE ");
                CaseRecurse(node.Else);
                Sb.Append(' ');
            }
            Sb.Append("END");
        }
        public override void CountNode(CountNode node)
        {
            Sb.Append("COUNT(");
            node.Expression.Accept(this);
            Sb.Append(')');
        }
        public override void RowNumber(RowNumberNode node)
        {
            // PARTITION BY is optional, but ORDER BY is always written, so OrderBy must be
            // non-null with at least one column; a PartitionBy that is present also needs at least
            // one expression.
            Sb.Append("ROW_NUMBER() OVER (");
            if (node.PartitionBy != null)
            {
                Sb.Append("PARTITION BY ");
                node.PartitionBy.Expressions[0].Accept(this);
                for (int i = 1; i < node.PartitionBy.Expressions.Count; ++i)
                {
                    Sb.Append(", ");
                    node.PartitionBy.Expressions[i].Accept(this);
                }
                Sb.Append(' ');
            }
            Sb.Append("ORDER BY ");
            OrderByColumn(node.OrderBy.Columns[0]);
            for (int i = 1; i < node.OrderBy.Columns.Count; ++i)
            {
                Sb.Append(", ");
                OrderByColumn(node.OrderBy.Columns[i]);
            }
            Sb.Append(')');
        }
        public override void FunctionCall(FunctionCall node)
        {
            Sb.Append(node.Name);
            Sb.Append('(');
            // The count check allows an empty argument list, which prints the name followed by
            // "()".
            if (node.Args.Count > 0)
            {
                node.Args[0].Accept(this);
                for (int i = 1; i < node.Args.Count; ++i)
                {
                    Sb.Append(", ");
                    node.Args[i].Accept(this);
                }
            }
            Sb.Append(')');
        }
        public override void CastNode(CastNode node)
        {
            // CastType is written verbatim after AS, with no validation of the type name.
            Sb.Append("CAST (");
            node.Expression.Accept(this);
            Sb.Append(" AS ");
            Sb.Append(node.CastType);
            Sb.Append(')');
        }

        public void Table(Table tbl)
        {
            // An alias, when set, follows the name after one space and without AS.
            Sb.Append(tbl.Name.ToString());
            if (!string.IsNullOrEmpty(tbl.Alias))
            {
                Sb.Append(' ');
                Sb.Append(tbl.Alias);
            }
        }

        public void VariableTable(VariableTable tbl)
        {
            Sb.Append(tbl.Name);
            if (!string.IsNullOrEmpty(tbl.Alias))
            {
                Sb.Append(' ');
                Sb.Append(tbl.Alias);
            }
        }

        /// <summary>
        /// Prints one row as a bracketed, comma-separated tuple; the row must hold at least one
        /// value.
        /// </summary>
        private void ValuesTableRow(System.Collections.Generic.List<AstNode> row)
        {
            Sb.Append('(');
            row[0].Accept(this);
            for (int i = 1; i < row.Count; ++i)
            {
                Sb.Append(", ");
                row[i].Accept(this);
            }
            Sb.Append(')');
        }
        public void ValuesTable(ValuesTable tbl)
        {
            // Example: (VALUES (1, 'foo'), (2, 'bar')) AS _t(id, name)
            Sb.Append("(VALUES ");
            // Needs at least one row and one column name; the alias goes through
            // TableName.ToString, so it carries a schema prefix when Schema is set.
            ValuesTableRow(tbl.Rows[0]);
            for (int i = 1; i < tbl.Rows.Count; ++i)
            {
                Sb.Append(", ");
                ValuesTableRow(tbl.Rows[i]);
            }
            Sb.Append(") AS ");
            Sb.Append(tbl.Alias.ToString());
            Sb.Append('(');
            Sb.Append(tbl.ColumnNames[0]);
            for (int i = 1; i < tbl.ColumnNames.Count; ++i)
            {
                Sb.Append(", ");
                Sb.Append(tbl.ColumnNames[i]);
            }
            Sb.Append(')');
        }
        public void SubqueryTable(SubqueryTable tbl)
        {
            // Calling Query directly reuses its surrounding brackets, so the output is "(SELECT
            // ...) alias", with the alias written without AS.
            Query(tbl.Subquery);
            Sb.Append(' ');
            Sb.Append(tbl.Alias);
        }

        public override void Query(Query node)
        {
            // Opening bracket is related to wrapping of child nodes, which is neccessary
            // to enforce parser's left-to-right queries.
            // Example: (... FROM ... WHERE ...) as opposed to ... FROM ... WHERE
            Sb.Append('(');
            Sb.Append("SELECT ");
            SelectColumn(node.Select.Columns[0]);
            for (int i = 1; i < node.Select.Columns.Count; ++i)
            {
                Sb.Append(", ");
                SelectColumn(node.Select.Columns[i]);
            }
            Sb.Append(" FROM ");
            // The first table is dispatched through ITableVisitor, so its concrete kind decides
            // its text.
            node.From.Table.Accept(this);
            foreach (var join in node.From.Joins)
            {
                Sb.Append(' ');
                Sb.Append(join.Operator);
                Sb.Append(' ');
                join.RightTable.Accept(this);
                Sb.Append(" ON ");
                // Every join constraint is bracketed and must be non-null; Joins must be a list,
                // but it may be empty.
                Sb.Append('(');
                join.Constraint.Accept(this);
                Sb.Append(')');
            }
            // WHERE and ORDER BY are printed only when their clause objects are present.
            if (node.Where != null)
            {
                Sb.Append(" WHERE ");
                node.Where.Condition.Accept(this);
            }
            if (node.OrderBy != null)
            {
                Sb.Append(" ORDER BY ");
                OrderByColumn(node.OrderBy.Columns[0]);
                for (int i = 1; i < node.OrderBy.Columns.Count; ++i)
                {
                    Sb.Append(", ");
                    OrderByColumn(node.OrderBy.Columns[i]);
                }
            }
            Sb.Append(')');
        }

        private void SelectColumn(SelectColumn c)
        {
            c.Expression.Accept(this);
            // A null Alias means the column has none; SelectColumn's constructor leaves it null
            // when the option is empty.
            if (c.Alias != null)
            {
                Sb.Append(" AS ");
                Sb.Append(c.Alias);
            }
        }

        private void OrderByColumn(OrderByColumn c)
        {
            c.Expression.Accept(this);
            // Undefined prints no direction keyword; any enum value outside these three throws
            // NotSupportedException.
            switch (c.Way)
            {
                case OrderWay.Ascending: Sb.Append(" ASC"); break;
                case OrderWay.Descending: Sb.Append(" DESC"); break;
                case OrderWay.Undefined: break;
                default: throw new NotSupportedException();
            }
        }

        public override void ExpressionList(ExpressionList node)
        {
            // Prints e.g. "(a, b, c)"; the list must hold at least one expression.
            Sb.Append('(');
            node.Expressions[0].Accept(this);
            for (int i = 1; i < node.Expressions.Count; ++i)
            {
                Sb.Append(", ");
                node.Expressions[i].Accept(this);
            }
            Sb.Append(')');
        }

        /// <summary>
        /// Name is written as stored, with no prefix added.
        /// </summary>
        public override void LocalVariable(LocalVariable node) => Sb.Append(node.Name);
    }
}
