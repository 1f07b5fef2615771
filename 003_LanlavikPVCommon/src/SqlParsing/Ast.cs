using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.IC.Common.Parsing;

namespace Lanlavik.PV.Common.SqlParsing
{
    // Base class for AST nodes
    public abstract class AstNode
    {
        // Visitor pattern; used in AST transformations and manipulations
        public abstract void Accept(NodeVisitor visitor);
    }

    // Null literal
    public class LiteralNull : AstNode
    {
        public LiteralNull() { }
        public override void Accept(NodeVisitor visitor) => visitor.LiteralNull(this);
    }

    // Literal number
    public class LiteralNumber : AstNode
    {
        /// <summary>
        /// Stored as a double so a parsed non-integer literal keeps its fraction; AstToString
        /// writes it back with a decimal point so it re-reads as a number rather than an integer.
        /// </summary>
        public double Value { get; set; }

        public LiteralNumber() { }
        public LiteralNumber(double value) => Value = value;
        public override void Accept(NodeVisitor visitor) => visitor.LiteralNumber(this);
    }

    // Literal Integer
    public class LiteralInteger : AstNode
    {
        public int Value { get; set; }

        public LiteralInteger() { }
        public LiteralInteger(int value) => Value = value;
        public override void Accept(NodeVisitor visitor) => visitor.LiteralInteger(this);
    }

    // Literal text value
    public class LiteralText : AstNode
    {
        /// <summary>
        /// Holds the unescaped text; AstToString doubles each apostrophe when writing it back, so
        /// "it's" becomes 'it''s'.
        /// </summary>
        public string Value { get; set; }

        public LiteralText() { }
        public LiteralText(string value) => Value = value;
        public override void Accept(NodeVisitor visitor) => visitor.LiteralText(this);
    }

    // A field can either only be a column or have a table prefix
    public class Field : AstNode
    {
        public string Schema { get; set; }
        public string Table { get; set; }
        public string Column { get; set; }

        public Field() { }
        public Field(string schema, string table, string fieldName)
        {
            Schema = schema;
            Table = table;
            Column = fieldName;
        }
        /// <summary>
        /// Leaves Schema empty, so ToString and GetTableName give the two-part form, e.g. "t.id"
        /// and "t".
        /// </summary>
        public Field(string table, string fieldName)
        {
            Schema = string.Empty;
            Table = table;
            Column = fieldName;
        }
        public override void Accept(NodeVisitor visitor) => visitor.Field(this);
        /// <summary>
        /// Produces the qualified name used when serializing; with no table prefix this emits the
        /// bare column, e.g. "id".
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(Schema))
                return string.IsNullOrEmpty(Table) ? Column : string.Format(CultureInfo.InvariantCulture, "{0}.{1}", Table, Column);
            else
                return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Schema, Table, Column);
        }
        /// <summary>
        /// Returns the prefix a field is qualified with, in the same form FindTables records for an
        /// unaliased Table, so the two can be compared as strings, e.g. "dbo.orders" on both sides.
        /// </summary>
        public string GetTableName()
        {
            if (string.IsNullOrEmpty(Schema))
                return Table;
            else
                return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", Schema, Table);
        }
    }

    // The star means "select all columns"
    public class StarColumn : AstNode
    {
        public override void Accept(NodeVisitor visitor) => visitor.StarColumn(this);
    }

    // Unary operator; NOT, unary minus, brackets
    public class UnaryOperator : AstNode
    {
        public string Operator { get; set; }
        public AstNode Expression { get; set; }

        public UnaryOperator() { }
        public UnaryOperator(string op, AstNode expr)
        {
            Operator = op;
            Expression = expr;
        }
        public override void Accept(NodeVisitor visitor) => visitor.UnaryOperator(this);
    }

    // Binary operator; comparison, plus, minus, multiply, divide, modulo, and, or
    public class BinaryOperator : AstNode
    {
        public string Operator { get; set; }
        public AstNode Lhs { get; set; }
        public AstNode Rhs { get; set; }

        public BinaryOperator() { }
        public BinaryOperator(string op, AstNode lhs, AstNode rhs)
        {
            Operator = op;
            Lhs = lhs;
            Rhs = rhs;
        }
        public override void Accept(NodeVisitor visitor) => visitor.BinaryOperator(this);
    }

    // Pair of "When" and "Then" ast nodes
    public class CaseWhen
    {
        public AstNode When { get; set; }
        public AstNode Then { get; set; }
        public CaseWhen() { }
        public CaseWhen(AstNode when, AstNode then)
        {
            When = when;
            Then = then;
        }
    }

    // Represents a case expression; has optional condition, at least one When/Then pair, and optional else
    public class CaseNode : AstNode
    {
        public AstNode Condition { get; set; }
        public List<CaseWhen> Whens { get; set; }
        public AstNode Else { get; set; }

        public CaseNode() { }
        /// <summary>
        /// Option values are unwrapped into plain properties, so an absent condition or else is
        /// stored as null; visitors test for null to decide whether to emit or visit them.
        /// </summary>
        public CaseNode(Option<AstNode> condition, List<CaseWhen> whens, Option<AstNode> elseExpr)
        {
            Condition = condition.Value;
            Whens = whens;
            Else = elseExpr.Value;
        }
        public override void Accept(NodeVisitor visitor) => visitor.CaseNode(this);
    }

    // Partition by clause in a window function
    public class PartitionByClause
    {
        public List<AstNode> Expressions { get; set; }

        public PartitionByClause() { }
        public PartitionByClause(List<AstNode> expressions) => Expressions = expressions;
    }

    // This is something like: ROW_NUMBER() OVER (PARTITION BY x ORDER BY y)
    public class RowNumberNode : AstNode
    {
        /// <summary>
        /// May be null; visitors then skip the PARTITION BY part.
        /// </summary>
        public PartitionByClause PartitionBy { get; set; }
        /// <summary>
        /// Required; every visitor reads OrderBy.Columns without a null check and serializes the
        /// first column unconditionally, so it must hold at least one column.
        /// </summary>
        public OrderByClause OrderBy { get; set; }

        public override void Accept(NodeVisitor visitor) => visitor.RowNumber(this);
    }

    // Function call with a list of arguments
    // E.g. MIN(42, 32)
    public class FunctionCall : AstNode
    {
        public string Name { get; set; }
        /// <summary>
        /// May be empty; AstToString then writes "NAME()".
        /// </summary>
        public List<AstNode> Args { get; set; }

        public FunctionCall() { }
        public FunctionCall(string name, List<AstNode> args)
        {
            Name = name;
            Args = args;
        }
        public override void Accept(NodeVisitor visitor) => visitor.FunctionCall(this);
    }

    // Count node that has an expression as an argument
    public class CountNode : AstNode
    {
        public AstNode Expression { get; set; }
        public CountNode() { }
        public CountNode(AstNode expr) => Expression = expr;
        public override void Accept(NodeVisitor visitor) => visitor.CountNode(this);
    }

    // Explicit type cast, e.g.:
    //    CAST(foo AS integer)
    public class CastNode : AstNode
    {
        public string CastType { get; set; }
        public AstNode Expression { get; set; }

        public CastNode() { }
        public CastNode(AstNode expr, string type)
        {
            Expression = expr;
            CastType = type;
        }
        public override void Accept(NodeVisitor visitor) => visitor.CastNode(this);
    }

    // Point to a table in TSQL
    // This can either be literally stored the table called "Name", or
    // have a schema attached, such as "dbo.Name".
    public class TableName
    {
        public string Schema { get; private set; }
        public string Name { get; private set; }

        public TableName(string schema, string name)
        {
            Schema = schema;
            Name = name;
        }
        /// <summary>
        /// Kept in the same dotted form as Field.GetTableName so an unaliased table matches fields
        /// prefixed with its schema and name.
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(Schema))
                return Name;
            else
                return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", Schema, Name);
        }
    }

    // Base class for different kinds of tables
    public abstract class TableBase
    {
        public abstract void Accept(ITableVisitor visitor);
    }

    // This is pointing to a regular table, e.g. the table with a name "foo"
    public class Table : TableBase
    {
        public TableName Name { get; set; }
        public string Alias { get; set; }

        /// <summary>
        /// An absent alias is stored as an empty string, not null; AstToString and FindTables both
        /// test with IsNullOrEmpty.
        /// </summary>
        public Table(TableName name, Option<string> alias)
        {
            Name = name;
            Alias = alias.HasValue ? alias.Value : string.Empty;
        }
        public override void Accept(ITableVisitor visitor) => visitor.Table(this);
    }

    // Architectually this is also a table (of sorts); this is pointing to an implicit table which
    // is defined by the VALUES construct, e.g.:
    // SELECT foobar FROM (VALUES (13, 42, 128)) AS _t71(foobar, you, me)
    public class ValuesTable : TableBase
    {
        public TableName Alias { get; set; }
        /// <summary>
        /// Must be non-empty and, like Rows, is indexed at position zero when serialized.
        /// </summary>
        public List<string> ColumnNames { get; set; }
        /// <summary>
        /// Each row and the row list itself must be non-empty; AstToString reads element zero of
        /// both without a check.
        /// </summary>
        public List<List<AstNode>> Rows { get; set; }

        public ValuesTable(TableName alias, List<string> colNames, List<List<AstNode>> rows)
        {
            Alias = alias;
            ColumnNames = colNames;
            Rows = rows;
        }
        public override void Accept(ITableVisitor visitor) => visitor.ValuesTable(this);
    }

    // Architectually this is also a table (should it be? it is only useful in FROM clauses),
    // this is pointing to an a subquery.
    // Example:
    // SELECT foo FROM (SELECT baz AS foo FROM x) AS bar
    // This is a query which has a subquery in table position. The result is the subquery which is
    // aliased to be called "bar"
    public class SubqueryTable : TableBase
    {
        public Query Subquery { get; set; }
        /// <summary>
        /// Used both as the name written after the subquery and as the scope name matched against
        /// field prefixes in FindFields.
        /// </summary>
        public string Alias { get; set; }

        public SubqueryTable(Query subquery, string alias)
        {
            Subquery = subquery;
            Alias = alias;
        }
        public override void Accept(ITableVisitor visitor) => visitor.SubqueryTable(this);
    }

    // This is pointing to a table variable.
    // Example:
    // SELECT * FROM @my_table;
    public class VariableTable : TableBase
    {
        public string Name { get; set; }
        public string Alias { get; set; }
        
        /// <summary>
        /// As with Table, an absent alias becomes an empty string; FindTables still adds it to the
        /// scope set in that case.
        /// </summary>
        public VariableTable(string name, Option<string> alias)
        {
            Name = name;
            Alias = alias.HasValue ? alias.Value : string.Empty;
        }
        public override void Accept(ITableVisitor visitor) => visitor.VariableTable(this);
    }

    // A JOIN or LEFT JOIN in the syntax; has operator string, a table, and a constraint expression
    public class JoinClause
    {
        public string Operator { get; set; }
        public TableBase RightTable { get; set; }   // Table is the left table
        public AstNode Constraint { get; set; }     // 'ON' expression

        public JoinClause() { }
        public JoinClause(string op, TableBase right, AstNode constraint)
        {
            Operator = op;
            RightTable = right;
            Constraint = constraint;
        }       
    }

    // Pair that holds an expression and an optional alias (as in "AS")
    public class SelectColumn
    {
        public AstNode Expression { get; set; }
        public string Alias { get; set; }

        /// <summary>
        /// Without an alias the property stays null, and AstToString checks for null, not empty,
        /// before writing " AS ".
        /// </summary>
        public SelectColumn(AstNode expression, Option<string> alias)
        {
            Expression = expression;
            if (alias.HasValue)
                Alias = alias.Value;
        }
    }

    // Select clause in a query; there can be one or more columns
    public class SelectClause
    {
        public List<SelectColumn> Columns { get; set; }

        public SelectClause() { }
        public SelectClause(List<SelectColumn> columns) => Columns = columns;
    }

    // From clause in a query; has a table and zero or more joins
    public class FromClause
    {
        /// <summary>
        /// The first table; its joins are serialized and scoped in list order after it.
        /// </summary>
        public TableBase Table { get; set; }
        /// <summary>
        /// Must not be null even when there are no joins, since every visitor enumerates it
        /// directly.
        /// </summary>
        public List<JoinClause> Joins { get; set; }

        public FromClause() { }
        public FromClause(TableBase table, List<JoinClause> joins)
        {
            Table = table;
            Joins = joins;
        }
    }

    // Where clause in a query
    public class WhereClause
    {
        public AstNode Condition { get; set; }

        public WhereClause() { }
        public WhereClause(AstNode condition) => Condition = condition;
    }

    // One part of an order by row; there can be one or more of these in an order by clause
    public class OrderByColumn
    {
        public AstNode Expression { get; set; }
        public OrderWay Way { get; set; }

        public OrderByColumn() { }
        public OrderByColumn(AstNode expression, OrderWay way)
        {
            Expression = expression;
            Way = way;
        }
    }

    // Order by clause in a query; has one or more columns
    public class OrderByClause
    {
        public List<OrderByColumn> Columns { get; set; }

        public OrderByClause() { }
        public OrderByClause(List<OrderByColumn> columns) => Columns = columns;
    }

    // Top level query, has a select clause, a from clause, zero or one where clauses, and zero or one
    // order by clauses
    public class Query : AstNode
    {
        /// <summary>
        /// Select and From are required and Select must hold at least one column; Where and OrderBy
        /// may be null.
        /// </summary>
        public SelectClause Select { get; set; }
        public FromClause From { get; set; }
        public WhereClause Where { get; set; }
        public OrderByClause OrderBy { get; set; }

        public override void Accept(NodeVisitor visitor) => visitor.Query(this);
    }

    // List of expressions, separated by commas and wrapped in brackets
    public class ExpressionList : AstNode
    {
        /// <summary>
        /// Must be non-empty; AstToString writes the first element without a check.
        /// </summary>
        public List<AstNode> Expressions { get; set; }

        public ExpressionList(List<AstNode> expressions) => Expressions = expressions;

        public override void Accept(NodeVisitor visitor) => visitor.ExpressionList(this);
    }

    // Local variable
    public class LocalVariable : AstNode
    {
        public string Name { get; set; }

        public LocalVariable() { }
        public LocalVariable(string name) => Name = name;

        public override void Accept(NodeVisitor visitor) => visitor.LocalVariable(this);
    }
}
