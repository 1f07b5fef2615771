/*
 * Parses a list of SQL tokens into a tree of AstNode objects, using the combinators from
 * Lanlavik.IC.Common.Parsing. Small rules for literals, names, separators and keywords build up to
 * table sources, clauses, a whole SELECT query and a six-level operator ladder whose top is expr.
 * Each rule is a static readonly field, and the Make* functions turn the matched pieces into
 * nodes. Rules that need expr or subquery before those fields are declared reach them through
 * Parse.Ref, which makes the recursion work. TryParse is the public entry point: it parses one
 * expression from a position, then reads an optional AS alias.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lanlavik.IC.Common.Parsing;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Lanlavik.PV.Common.SqlParsing
{
    /// <summary>
    /// The grammar lives in static fields, and the runtime initializes them in textual order. A
    /// rule can refer directly only to rules declared above it, so any forward use must go through
    /// Parse.Ref with a lambda.
    /// </summary>
    public static class SqlExpressionParser
    {
        /// <summary>
        /// Adapts the SqlTokenTypes enum to the Parse library, which matches token types as ints.
        /// </summary>
        private static Parser<Token> Token(SqlTokenTypes type)
        {
            return Parse.TokenType((int)type);
        }

        /// <summary>
        /// Builds a parser that accepts a single token of any of the given types, after converting
        /// each enum value to its int.
        /// </summary>
        private static Parser<Token> Or(params SqlTokenTypes[] types)
        {
            return Parse.OrTokenTypes(types.Select(item => (int)item).ToArray());
        }

        /// <summary>
        /// Builds a parser that expects the given token types in exactly this order, such as ORDER
        /// followed by BY, and returns the matched tokens as a list.
        /// </summary>
        private static Parser<List<Token>> Seq(params SqlTokenTypes[] types)
        {
            return Parse.SeqTokenTypes(types.Select(item => (int)item).ToArray());
        }

        /// <summary>
        /// MakeNumber and MakeInteger unbox the token value as double and int. A NumberLiteral
        /// token must therefore carry a boxed double, and an IntegerLiteral token a boxed int, or
        /// the cast throws.
        /// </summary>
        private static readonly Parser<AstNode> number =
            Parse.Or(
                Parse.Select(Token(SqlTokenTypes.NumberLiteral), MakeNumber),
                Parse.Select(Token(SqlTokenTypes.IntegerLiteral), MakeInteger)
            );
        private static readonly Parser<AstNode> quotedtext =
            Parse.Select(Token(SqlTokenTypes.StringLiteral), MakeString);
        /// <summary>
        /// The NULL keyword becomes a LiteralNull node, and the token itself is discarded.
        /// </summary>
        private static readonly Parser<AstNode> literalnull =
            Parse.Select(Token(SqlTokenTypes.Null), (SelectContext ctx, Token n) => new LiteralNull());
        private static readonly Parser<AstNode> literal =
            Parse.Or(number, quotedtext, literalnull);

        /// <summary>
        /// Yields the identifier's text, which is cast from the token value, so callers get plain
        /// strings and not tokens.
        /// </summary>
        private static readonly Parser<string> identifier =
            Parse.Select(Token(SqlTokenTypes.Identifier), (SelectContext ctx, Token t) => (string)t.Value);

        /// <summary>
        /// Each punctuation parser is wrapped in Omit, so it yields Unused. That is why the
        /// selector lambdas further down take Unused parameters in those positions.
        /// </summary>
        private static readonly Parser<Unused> lpar =
            Parse.Omit(Token(SqlTokenTypes.LPar));
        private static readonly Parser<Unused> rpar =
            Parse.Omit(Token(SqlTokenTypes.RPar));
        private static readonly Parser<Unused> comma =
            Parse.Omit(Token(SqlTokenTypes.Comma));
        private static readonly Parser<Unused> dot =
            Parse.Omit(Token(SqlTokenTypes.Dot));
        /// <summary>
        /// Raw variable token, shared by localvariable for expressions and by variabletablefrom for
        /// table sources.
        /// </summary>
        private static readonly Parser<Token> variable =
            Token(SqlTokenTypes.Variable);
        private static readonly Parser<AstNode> localvariable =
            Parse.Select(variable, (SelectContext ctx, Token n) => new LocalVariable((string)n.Value));

        /// <summary>
        /// The AS keyword is required before the alias name. It is used for select columns and by
        /// TryParse after an expression.
        /// </summary>
        private static readonly Parser<string> expralias =
            Parse.Expect(
                Parse.Omit(Token(SqlTokenTypes.As)),
                identifier,
                (UserContext ctx, Unused a, string id) => id
            );

        // type ::= id [ ( SIZE [, SIZE] ) ]
        private static readonly Parser<Tuple<Token, Option<Token>>> typespecifier =
            Parse.Seq(
                lpar,
                Token(SqlTokenTypes.IntegerLiteral),
                Parse.Optional(Parse.Seq(comma, Token(SqlTokenTypes.IntegerLiteral))),
                rpar,
                (UserContext ctx, Unused lp, Token v1, Option<Token> v2, Unused rp) => Tuple.Create(v1, v2)
            );
        /// <summary>
        /// Turns a type name with an optional size part into one string through MakeType, for
        /// example "decimal" with "(10, 2)" gives "decimal (10, 2)".
        /// </summary>
        private static readonly Parser<string> type =
            Parse.Seq(
                identifier,
                Parse.Optional(typespecifier),
                MakeType
            );

        /// <summary>
        /// A bare table name. It is also the name part of a VALUES table declaration.
        /// </summary>
        private static readonly Parser<TableName> tablenamewoschema =
            Parse.Select(identifier, (SelectContext ctx, string id) => new TableName(string.Empty, id));
        /// <summary>
        /// Matches schema '.' name, for example dbo.Orders gives TableName("dbo", "Orders").
        /// </summary>
        private static readonly Parser<TableName> tablenameschema =
            Parse.NoSkip(
                Parse.Seq(
                    identifier,
                    dot,
                    identifier,
                    (UserContext ctx, string id1, Unused d, string id2) => new TableName(id1, id2)
                )
            );

        /// <summary>
        /// Three-part column reference, schema.table.column, where the dots come from the two
        /// identifier-dot pairs.
        /// </summary>
        private static readonly Parser<AstNode> fieldschema =
            Parse.Seq(
                Parse.Seq(identifier, dot),
                Parse.Seq(identifier, dot),
                identifier,
                (UserContext ctx, string schema, string tbl, string f) => new Field(schema, tbl, f)
            );

        /// <summary>
        /// Two-part column reference, table.column. A lone identifier matches neither field form,
        /// so a column needs at least a table prefix.
        /// </summary>
        private static readonly Parser<AstNode> fieldwoschema =
            Parse.Seq(
                Parse.Seq(identifier, dot),
                identifier,
                (UserContext ctx, string tbl, string f) => new Field(tbl, f)
            );

        /// <summary>
        /// The three-part form is listed before the two-part form, and the star alternative lets
        /// COUNT(*) and SELECT * produce a StarColumn. The Not(lpar) check makes a dotted name that
        /// is followed by '(' fail as a field, so fctcall, which term0 tries later, can read it as
        /// a function name.
        /// </summary>
        private static readonly Parser<AstNode> field =
            Parse.Trace(
                Parse.NoSkip(
                    Parse.And(
                        Parse.Or(
                            fieldschema,
                            fieldwoschema,
                            Parse.Select(Token(SqlTokenTypes.Multiply), (SelectContext ctx, Token v) => new StarColumn())
                        ),
                        Parse.Not(lpar)
                    )
                ),
                "field"
            );

        /// <summary>
        /// Yields the inner expression itself; the parentheses leave no node of their own, and
        /// grouping shows up only as tree shape.
        /// </summary>
        private static readonly Parser<AstNode> exprpar =
            Parse.Seq(
                lpar,
                Parse.Ref(() => expr),
                rpar
            );

        /// <summary>
        /// Comma-separated expressions in parentheses, wrapped in an ExpressionList, for example
        /// the right side of "x IN (1, 2)". exprpar is listed before it in term0, and both accept a
        /// single parenthesized expression.
        /// </summary>
        private static readonly Parser<AstNode> exprlistpar =
            Parse.Select(
                Parse.Seq(
                    lpar,
                    Parse.DelimitedBy(Parse.Ref(() => expr), comma),
                    rpar
                ),
                (SelectContext ctx, List<AstNode> p) => new ExpressionList(p)
            );

        /// <summary>
        /// Joins the schema and the name with a dot under the invariant culture, so "dbo" and "fn"
        /// give "dbo.fn".
        /// </summary>
        private static readonly Parser<string> fctnameschema =
            Parse.Seq(
                identifier, dot, identifier,
                (UserContext ctx, string v1, Unused d, string v2)
                    => string.Format(CultureInfo.InvariantCulture, "{0}.{1}", v1, v2)
            );
        private static readonly Parser<string> fctnamewoschema = identifier;
        /// <summary>
        /// The qualified form is listed first. Otherwise the plain identifier alternative could
        /// take only the schema part.
        /// </summary>
        private static readonly Parser<string> fctname =
            Parse.NoSkip(Parse.Or(fctnameschema, fctnamewoschema));

        /// <summary>
        /// Empty parentheses give an empty argument list, not a missing value, so FunctionCall
        /// always receives a list.
        /// </summary>
        private static readonly Parser<List<AstNode>> fctparams =
            Parse.Seq(
                lpar,
                Parse.Select(
                    Parse.Optional(
                        Parse.DelimitedBy(Parse.Ref(() => expr), comma)
                    ),
                    (SelectContext ctx, Option<List<AstNode>> p) => p.HasValue ? p.Value : new List<AstNode>()
                ),
                rpar
            );
        /// <summary>
        /// A function name followed by its argument list becomes a FunctionCall carrying the name
        /// string and the argument nodes.
        /// </summary>
        private static readonly Parser<AstNode> fctcall =
            Parse.Seq(
                fctname,
                fctparams,
                (UserContext ctx, string name, List<AstNode> args) => new FunctionCall(name, args)
            );

        // Cast := 'CAST' '(' expr AS type ')'
        private static readonly Parser<AstNode> cast =
            Parse.Trace(
                Parse.Expect(
                    Parse.Omit(Token(SqlTokenTypes.Cast)),
                    lpar,
                    Parse.Seq(
                        Parse.Ref(() => expr),
                        Parse.Omit(Token(SqlTokenTypes.As)),
                        type,
                        (UserContext ctx, AstNode e, Unused a, string t) => new CastNode(e, t)
                    ),
                    rpar
                ),
                "cast"
            );

        /// <summary>
        /// COUNT followed by one parenthesized expression. COUNT(*) works because the star is read
        /// as a StarColumn through field.
        /// </summary>
        private static readonly Parser<AstNode> count =
            Parse.Expect(
                Parse.Omit(Token(SqlTokenTypes.Count)),
                Parse.Seq(
                    lpar,
                    Parse.Ref(() => expr),
                    rpar,
                    (UserContext ctx, Unused l, AstNode e, Unused r) => new CountNode(e)
                )
            );

        // WHEN expr THEN expr
        private static readonly Parser<CaseWhen> whenthen =
            Parse.Expect(
                Parse.Omit(Token(SqlTokenTypes.When)), Parse.Ref(() => expr),
                Parse.Omit(Token(SqlTokenTypes.Then)), Parse.Ref(() => expr),
                MakeCaseWhen
            );
        // CASE [expr] WHEN expr THEN expr ... [ WHEN expr THEN expr ] [ ELSE expr ] END
        private static readonly Parser<AstNode> caseexpr =
            Parse.Expect(
                Parse.Omit(Token(SqlTokenTypes.Case)),
                Parse.Seq(Parse.Optional(Parse.Ref(() => expr)), Parse.Repeat(whenthen, 1), Parse.Optional(Parse.Expect(Parse.Omit(Token(SqlTokenTypes.Else)), Parse.Ref(() => expr), (UserContext ctx, Unused k, AstNode e) => e)), MakeCase),
                Parse.Omit(Token(SqlTokenTypes.End)),
                (UserContext ctx, Unused k1, CaseNode c, Unused k2) => (AstNode)c
            );

        // ORDER BY = 'ORDER' 'BY' ordercol (',' ordercol)* 
        // ordercol = expr direction
        // direction = 'ASC' | 'DESC' = none
        // PARTITION BY = 'PARTITION' 'BY' expr (',' expr)*

        private static readonly Parser<OrderWay> orderway =
            Parse.Select(
                Parse.Optional(
                    Parse.Or(
                        Parse.Select(Token(SqlTokenTypes.Asc), (SelectContext ctx, Token item) => OrderWay.Ascending),
                        Parse.Select(Token(SqlTokenTypes.Desc), (SelectContext ctx, Token item) => OrderWay.Descending)
                    )
                ),
                (SelectContext ctx, Option<OrderWay> item) => item.HasValue ? item.Value : OrderWay.Undefined
            );
        /// <summary>
        /// Each ORDER BY item is any expression, optionally followed by ASC or DESC.
        /// </summary>
        private static readonly Parser<OrderByColumn> orderbycol =
            Parse.Seq(
                Parse.Ref(() => expr),
                orderway,
                (UserContext ctx, AstNode e, OrderWay o) => new OrderByColumn(e, o)
            );
        /// <summary>
        /// ORDER and BY are matched together as one omitted sequence, then one or more
        /// comma-separated order columns follow.
        /// </summary>
        private static readonly Parser<OrderByClause> orderbyclause =
                    Parse.Expect(
                        Parse.Omit(Seq(SqlTokenTypes.Order, SqlTokenTypes.By)),
                        Parse.DelimitedBy(orderbycol, comma),
                        (UserContext ctx, Unused order, List<OrderByColumn> cols) => new OrderByClause(cols)
                    );

        /// <summary>
        /// PARTITION BY takes one or more comma-separated expressions, without any direction.
        /// </summary>
        private static readonly Parser<PartitionByClause> partitionbyclause =
            Parse.Expect(
                Parse.Omit(Seq(SqlTokenTypes.Partition, SqlTokenTypes.By)),
                Parse.DelimitedBy(Parse.Ref(() => expr), comma),
                (UserContext ctx, Unused part, List<AstNode> exprs) => new PartitionByClause(exprs)
            );

        /// <summary>
        /// The fixed prefix ROW_NUMBER ( ) OVER ( is matched and dropped as one unit. Inside the
        /// window, PARTITION BY is optional and ORDER BY is required, then the closing ')' ends it.
        /// Example: ROW_NUMBER() OVER (PARTITION BY t.a ORDER BY t.b DESC).
        /// </summary>
        private static readonly Parser<AstNode> rownumber =
            Parse.Expect(
                Parse.Omit(Seq(SqlTokenTypes.RowNumber, SqlTokenTypes.LPar, SqlTokenTypes.RPar, SqlTokenTypes.Over, SqlTokenTypes.LPar)),
                Parse.Optional(partitionbyclause),
                orderbyclause,
                Parse.Omit(rpar),
                MakeRowNumber
            );

        /// <summary>
        /// One select-list entry: an expression with an optional alias that needs AS; an alias
        /// without AS is not read here.
        /// </summary>
        private static readonly Parser<SelectColumn> selectColumn =
            Parse.Trace(
                Parse.Seq(
                    Parse.Ref(() => expr),
                    Parse.Optional(expralias),
                    (UserContext ctx, AstNode e, Option<string> alias) => new SelectColumn(e, alias)
                ),
                "selectColumn"
            );
        /// <summary>
        /// SELECT followed by one or more comma-separated columns. There is no DISTINCT or TOP
        /// handling in this rule.
        /// </summary>
        private static readonly Parser<SelectClause> selectClause =
            Parse.Trace( 
                Parse.Expect(
                    Parse.Omit(Token(SqlTokenTypes.Select)),
                    Parse.DelimitedBy(selectColumn, comma),
                    (UserContext ctx, Unused sel, List<SelectColumn> cols) => new SelectClause(cols)
                ),
                "selectClause"
            );

        /// <summary>
        /// Only two join forms are accepted, and each is turned into a canonical keyword string,
        /// "LEFT OUTER JOIN" or "INNER JOIN", which is stored on the JoinClause.
        /// </summary>
        private static readonly Parser<string> joinop =
            Parse.Trace(
                Parse.Or(
                    Parse.Select(
                        Parse.Omit(Seq(SqlTokenTypes.Left, SqlTokenTypes.Outer, SqlTokenTypes.Join)),
                        (SelectContext ctx, Unused v) => "LEFT OUTER JOIN"
                    ),
                    Parse.Select(
                        Parse.Omit(Seq(SqlTokenTypes.Inner, SqlTokenTypes.Join)),
                        (SelectContext ctx, Unused v) => "INNER JOIN"
                    )
                ),
                "joinop"
            );
        /// <summary>
        /// ON and its condition are required after every join. The keyword is dropped and only the
        /// condition expression is returned.
        /// </summary>
        private static readonly Parser<AstNode> joinconstraint =
            Parse.Trace(
                Parse.Expect(
                    Parse.Omit(Token(SqlTokenTypes.On)),
                    Parse.Ref(() => expr),
                    (UserContext ctx, Unused on, AstNode e) => e
                ),
                "joinconstraint"
            );
        /// <summary>
        /// A named table with an optional alias that takes no AS keyword. The schema-qualified form
        /// is tried before the bare name.
        /// </summary>
        private static readonly Parser<TableBase> tablefrom =
            Parse.Trace(
                Parse.Seq(
                    Parse.Or(tablenameschema, tablenamewoschema),
                    Parse.Optional(identifier),
                    (UserContext ctx, TableName name, Option<string> alias) => new Table(name, alias)
                ),
            "tablefrom");
        /// <summary>
        /// One VALUES row, a parenthesized comma-separated list of expressions. Rows are not
        /// checked against the declared column count here.
        /// </summary>
        private static readonly Parser<List<AstNode>> valuesrow =
            Parse.Seq(
                lpar,
                Parse.DelimitedBy(
                    Parse.Ref(() => expr),
                    comma
                ),
                rpar
            );
        /// <summary>
        /// Declares the name and column names of a VALUES table, such as T(a, b). The name cannot
        /// carry a schema.
        /// </summary>
        private static readonly Parser<Tuple<TableName, List<string>>> valuestabledecl =
            Parse.Seq(
                tablenamewoschema,
                lpar,
                Parse.DelimitedBy(
                    identifier,
                    comma
                ),
                rpar,
                (UserContext ctx, TableName name, Unused l, List<string> cols, Unused r) => Tuple.Create(name, cols)
            );
        // Values [(expr,...),...] AS OT[colnames]
        private static readonly Parser<TableBase> valuestablefrom =
            Parse.Trace(
                Parse.Expect(
                    Parse.Seq(
                        lpar,
                        Parse.Omit(Token(SqlTokenTypes.Values)),
                        Parse.DelimitedBy(valuesrow, comma),
                        rpar
                    ),
                    Parse.Omit(Token(SqlTokenTypes.As)),
                    valuestabledecl,
                    (UserContext ctx, List<List<AstNode>> rows, Unused a, Tuple<TableName, List<string>> tbldcl) => new ValuesTable(tbldcl.Item1, tbldcl.Item2, rows)
                ),
                "valuestablefrom"
            );
        /// <summary>
        /// A parenthesized subquery needs an alias. The node that subquery yields is the Query
        /// built by MakeQuery, which is why the cast to Query holds.
        /// </summary>
        private static readonly Parser<TableBase> subquerytablefrom =
            Parse.Trace(
                Parse.Expect(
                    Parse.Ref(() => subquery),
                    identifier,
                     (UserContext ctx, AstNode sq, string alias) => new SubqueryTable((Query)sq, alias)
                ),
                "subquerytablefrom"
            );
        /// <summary>
        /// A table variable used as a source, with an optional alias. Its name is the variable
        /// token's value.
        /// </summary>
        private static readonly Parser<TableBase> variabletablefrom =
            Parse.Seq(
                variable,
                Parse.Optional(identifier),
                (UserContext ctx, Token name, Option<string> alias) => new VariableTable((string)name.Value, alias)
            );

        /// <summary>
        /// FROM starts the clause, then exactly one table source, then zero or more joins, each of
        /// which needs a join operator, a source and an ON condition. The FROM token is passed to
        /// MakeFromClause, which ignores it.
        /// </summary>
        private static readonly Parser<FromClause> joinclause =
            Parse.Trace(
                Parse.Expect(Token(SqlTokenTypes.From),
                    Parse.Or(tablefrom, valuestablefrom, subquerytablefrom, variabletablefrom),
                    Parse.Many(
                            Parse.Seq(joinop, Parse.Or(tablefrom, valuestablefrom, subquerytablefrom, variabletablefrom), joinconstraint, MakeJoinClause)
                    ),
                    MakeFromClause
                ),
            "joinclause");
        /// <summary>
        /// WHERE followed by one expression, which is wrapped in a WhereClause.
        /// </summary>
        private static readonly Parser<WhereClause> whereclause =
            Parse.Trace(
                Parse.Expect(
                    Token(SqlTokenTypes.Where),
                    Parse.Ref(() => expr),
                    (UserContext ctx, Token where, AstNode e) => new WhereClause(e)
                ),
                "whereclause"
            );

        /// <summary>
        /// The clauses must come in this order. SELECT and FROM are required, while WHERE and ORDER
        /// BY are optional and stay unset on the Query when absent.
        /// </summary>
        private static readonly Parser<Query> query =
            Parse.Expect(
                selectClause,
                joinclause,
                Parse.Optional(whereclause),
                Parse.Optional(orderbyclause),
                MakeQuery
            );
        /// <summary>
        /// subquery is declared after query, so subquerytablefrom above can reach it only through
        /// Parse.Ref.
        /// </summary>
        private static readonly Parser<AstNode> subquery =
            Parse.Trace(
                Parse.Seq(lpar, Parse.Select(query, (SelectContext ctx, Query v) => v), rpar),
            "subquery");

        // op1 := 
        // -: unary minus
        // !: unary bit not
        // NOT: unary logical not
        private static readonly Parser<Token> op1 =
            Or(SqlTokenTypes.UnaryNot, SqlTokenTypes.Plus, SqlTokenTypes.Minus);
        /// <summary>
        /// Multiplicative operators, the tightest binary level. Multiply is the same token type
        /// that field reads as a star column.
        /// </summary>
        private static readonly Parser<Token> op2 =
            Or(SqlTokenTypes.Multiply, SqlTokenTypes.Divide, SqlTokenTypes.Modulo);
        /// <summary>
        /// Additive and bitwise operators share one level. Plus and Minus also appear in op1, where
        /// they act as the unary prefix.
        /// </summary>
        private static readonly Parser<Token> op3 =
            Or(SqlTokenTypes.Plus, SqlTokenTypes.Minus, SqlTokenTypes.BinaryAnd, SqlTokenTypes.BinaryXor, SqlTokenTypes.BinaryOr);
        /// <summary>
        /// Comparison operators, together with IN.
        /// </summary>
        private static readonly Parser<Token> op4 =
            Or(SqlTokenTypes.Equal, SqlTokenTypes.NotEqual, SqlTokenTypes.Inferior, SqlTokenTypes.InferiorEqual, SqlTokenTypes.Superior, SqlTokenTypes.SuperiorEqual, SqlTokenTypes.In);
        /// <summary>
        /// AND binds tighter than OR, because term4 is built below term5.
        /// </summary>
        private static readonly Parser<Token> op5 =
            Token(SqlTokenTypes.And);
        /// <summary>
        /// OR is the loosest level. IN shares the comparison level of op4. Its right side is usually
        /// an exprlistpar, such as "x IN (1, 2)".
        /// </summary>
        private static readonly Parser<Token> op6 =
            Or(SqlTokenTypes.Or);

        /// <summary>
        /// An optional single prefix operator, then one primary term. Subquery and exprpar both
        /// begin with '(', and subquery is listed first. Only one prefix is read here, so a stacked
        /// prefix such as "- -x" does not match this rule.
        /// </summary>
        private static readonly Parser<AstNode> term0 =
            Parse.Seq(
                Parse.Optional(op1),
                Parse.Or(
                    subquery,
                    exprpar,
                    field,
                    literal,
                    localvariable,
                    cast,
                    caseexpr,
                    count,
                    fctcall,
                    exprlistpar,
                    rownumber
                ),
                MakeUnaryOperator
            );
        /// <summary>
        /// Each level chains operands of the level below with its own operators. So in "t.a + t.b *
        /// t.c", term1 groups "t.b * t.c" first, and term2 then joins it to "t.a" with "+".
        /// </summary>
        private static readonly Parser<AstNode> term1 =
            Parse.ChainLeft(
                term0,
                op2,
                MakeBinaryOperator
            );
        /// <summary>
        /// The additive and bitwise level uses multiplicative terms as its operands.
        /// </summary>
        private static readonly Parser<AstNode> term2 =
            Parse.ChainLeft(
                term1,
                op3,
                MakeBinaryOperator
            );
        /// <summary>
        /// The comparison level; "t.a + 1 = t.b" compares the whole sum with t.b.
        /// </summary>
        private static readonly Parser<AstNode> term3 =
            Parse.ChainLeft(
                term2,
                op4,
                MakeBinaryOperator
            );
        /// <summary>
        /// The AND level; its operands are complete comparisons.
        /// </summary>
        private static readonly Parser<AstNode> term4 =
            Parse.ChainLeft(
                term3,
                op5,
                MakeBinaryOperator
            );
        /// <summary>
        /// The OR level, the loosest one. Its result is what expr returns.
        /// </summary>
        private static readonly Parser<AstNode> term5 =
            Parse.ChainLeft(
                term4,
                op6,
                MakeBinaryOperator
            );
        /// <summary>
        /// The root of every expression. Every Parse.Ref(() =&gt; expr) above resolves to this
        /// field once all the static fields are initialized.
        /// </summary>
        private static readonly Parser<AstNode> expr =
            Parse.Trace(term5, "expr");

        // Eval functions
        private static AstNode MakeNumber(SelectContext ctx, Token tok)
        {
            // Unboxes the token value as a double, so the NumberLiteral token must carry a double.
            return new LiteralNumber((double)tok.Value);
        }
        private static AstNode MakeInteger(SelectContext ctx, Token tok)
        {
            // Unboxes the token value as an int for IntegerLiteral tokens.
            return new LiteralInteger((int)tok.Value);
        }
        private static AstNode MakeString(SelectContext ctx, Token tok)
        {
            return new LiteralText((string)tok.Value);
        }
        /// <summary>
        /// The size part keeps a space before '(' and uses the invariant culture, so "varchar" with
        /// size 50 gives "varchar (50)". Item2.Value.Value goes from the Option to its Token and
        /// then to that token's integer value.
        /// </summary>
        private static string MakeType(UserContext ctx, string id, Option<Tuple<Token, Option<Token>>> specifier)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(id);

            if (specifier.HasValue)
            {
                sb.Append(" (");
                sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", (int)specifier.Value.Item1.Value);
                if (specifier.Value.Item2.HasValue)
                {
                    sb.Append(", ");
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", (int)specifier.Value.Item2.Value.Value);
                }
                sb.Append(')');
            }

            return sb.ToString();
        }
        /// <summary>
        /// Without a prefix operator, the term comes back unchanged. With one, the operator's text
        /// becomes the UnaryOperator's name.
        /// </summary>
        private static AstNode MakeUnaryOperator(UserContext ctx, Option<Token> op, AstNode node)
        {
            if (op.HasValue)
            {
                return new UnaryOperator((string)op.Value.Value, node);
            }
            return node;
        }
        /// <summary>
        /// Called by ChainLeft for each operator found, with the operator token and the two operand
        /// trees. Its text, such as "+", names the node.
        /// </summary>
        private static AstNode MakeBinaryOperator(Token op, AstNode lhs, AstNode rhs)
        {
            return new BinaryOperator((string)op.Value, lhs, rhs);
        }
        /// <summary>
        /// Gets the canonical join keyword string from joinop, the right-hand table source and the
        /// ON condition.
        /// </summary>
        private static JoinClause MakeJoinClause(UserContext ctx, string op, TableBase righttbl, AstNode joinconstraint)
        {
            return new JoinClause(op, righttbl, joinconstraint);
        }
        private static FromClause MakeFromClause(UserContext ctx, Token from, TableBase tbl, List<JoinClause> joins)
        {
            return new FromClause(tbl, joins);
        }
        /// <summary>
        /// Where and OrderBy are assigned only when present, so on a Query without those clauses
        /// they keep whatever default the Query constructor gives.
        /// </summary>
        private static Query MakeQuery(UserContext ctx, SelectClause select, FromClause from, Option<WhereClause> where, Option<OrderByClause> orderby)
        {
            Query q = new Query();
            q.Select = select;
            q.From = from;

            if (where.HasValue)
            {
                q.Where = where.Value;
            }

            if (orderby.HasValue)
            {
                q.OrderBy = orderby.Value;
            }

            return q;
        }

        private static CaseWhen MakeCaseWhen(UserContext ctx, Unused w, AstNode when, Unused t, AstNode then)
        {
            return new CaseWhen(when, then);
        }

        /// <summary>
        /// The condition is the optional operand of a simple CASE. whens holds at least one branch,
        /// because caseexpr repeats whenthen at least once.
        /// </summary>
        private static CaseNode MakeCase(UserContext ctx, Option<AstNode> condition, List<CaseWhen> whens, Option<AstNode> elseExpr)
        {
            return new CaseNode(condition, whens, elseExpr);
        }

        private static AstNode MakeRowNumber(UserContext ctx, Unused rn, Option<PartitionByClause> part, OrderByClause order, Unused rpar)
        {
            // PartitionBy is set only when PARTITION BY was written. OrderBy is always set,
            // because orderbyclause is required in rownumber.
            RowNumberNode r = new RowNumberNode();

            // Partitioning onditions are optionnal
            if (part.HasValue)
            {
                r.PartitionBy = part.Value;
            }

            r.OrderBy = order;

            return r;
        }

        /// <summary>
        /// Try parsing an expression from a list.
        /// </summary>
        /// <exception cref="ParseException">Raised when der is a parsing error.</exception>
        public static AstNode TryParse(List<Token> expression, ref int pos, out string alias)
        {
            // Default none alias
            alias = string.Empty;

            // Parse expression
            AstNode ast = null;
            // pos is moved forward by the parse. When tokens are left after the expression, they
            // may begin an AS alias. For example "t.col AS x" stops before AS, and the second
            // parse sets alias to "x". The result of the alias parse is not checked, so the caller
            // can compare pos with the token count to see whether tokens were left unread.
            if (Parse.DoParse(expr, expression, ref pos, expression.Count, ref ast) && pos != expression.Count)
            {
                // Not all was parsed try to found an oalias
                Parse.DoParse(expralias, expression, ref pos, expression.Count, ref alias);
            }

            // ast starts as null and is returned just as DoParse left it.
            return ast;
        }
        /// <summary>
        /// Try parsing an expression from a list.
        /// </summary>
        /// <exception cref="ParseException">Raised when der is a parsing error.</exception>
        public static AstNode TryParse(List<Token> expression, out string alias)
        {
            // Starts at the first token. The end position is discarded, so the caller cannot see
            // whether trailing tokens remained.
            int pos = 0;
            return TryParse(expression, ref pos, out alias);
        }
    }
}
