/*
 * Splits a SQL-like string into a list of tokens, each holding a SqlTokenTypes value as its
 * integer Id plus its start and end offsets. Tokenize skips whitespace, then at each position
 * tries the identifier, variable, operator, number and quoted-text recognisers in that order. The
 * first recogniser that matches advances the shared position and supplies the token. Most
 * recognisers are hand-written character tests, while quoted text and numbers use the parsers from
 * Lanlavik.IC.Common.Parsing. Keywords are recognised only in upper case, and any character that
 * no recogniser accepts makes the whole call throw.
 */
using Lanlavik.IC.Common.Parsing;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static Lanlavik.IC.Common.Parsing.Parse;

namespace Lanlavik.PV.Common.SqlParsing
{
    public static class Tokenizer
    {
        /// <summary>
        /// Processes the <paramref name="input"/> provided and break it down into <see cref="Token"/> that will be returned.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static List<Token> Tokenize(string input)
        {
            // 'first' is the current offset and 'last' the exclusive end; leading whitespace is
            // skipped, so an empty or all-blank input returns an empty list.
            var first = 0;
            var last = input.Length;
            Skip(input, ref first, last);

            List<Token> tokens = new List<Token>();
            while (first != input.Length)
            {
                Token newToken;
                // Order matters: a leading letter is always taken by Identifier, and '-' or '.'
                // are taken as operators before Number sees them, so '-5' yields Minus and then an
                // integer 5.
                if (Identifier(input, ref first, last, out newToken) ||
                    Variable(input, ref first, last, out newToken) ||
                    Operator(input, ref first, last, out newToken) ||
                    Number(input, ref first, last, out newToken) ||
                    QuotedText(input, ref first, last, out newToken))
                {
                    tokens.Add(newToken);
                }
                else
                {
                    // No recogniser matched, as with '!', a lone '@' or a non-ASCII letter outside
                    // quotes; the exception carries no position.
                    throw new InvalidOperationException();
                }
                Skip(input, ref first, last);
            }
            return tokens;
        }

        /// <summary>
        /// The body of a quoted string is any run of non-quote characters, with a doubled quote
        /// read as one quote, so 'it''s' yields it's.
        /// </summary>
        private static readonly Parser<string> text =
            Many(Char(c => c != '\'')
                .Or(Lit("''").Select((c, s) => '\'')));
        /// <summary>
        /// The opening and closing quotes are omitted from the token's value.
        /// </summary>
        private static readonly Parser<Token> quotedtext =
            Expect(Omit(Char('\'')), text, Omit(Char('\'')))
                .Select(MakeStringToken);
        private static bool QuotedText(string input, ref int first, int last, out Token res)
        {
            // A cheap first-character check before a parse context is built.
            if (input[first] != '\'')
            {
                res = null;
                return false;
            }

            int newFirst = first;
            res = null;
            ParseContextString context = new ParseContextString() {
                Input = input,
                Last = last
            };

            if (!quotedtext.Parse(context, ref newFirst, ref res))
            {
                res = null;
                return false;
            }
            // The position advances only on success, so a failed parse leaves 'first' untouched.
            first = newFirst;
            return true;
        }

        private static bool Number(string input, ref int first, int last, out Token res)
        {
            int newFirst = first;
            ParseContextString context = new ParseContextString() { 
                Input = input,
                Last = last
            };
            // The shared numeric parser decides how far the literal reaches; MakeNumberToken then
            // converts the matched slice.
            bool result = Lanlavik.IC.Common.Parsing.Parse.Number.Parse(
                context,
                ref newFirst);

            if (!result)
            {
                res = null;
                return false;
            }

            var n = input.Substring(first, newFirst - first);
            res = MakeNumberToken(new SelectContext(null, first, newFirst), n);

            first = newFirst;
            return true;
        }

        private static bool Identifier(string input, ref int first, int last, out Token res)
        {
            int i = first;
            char c = input[i];
            // Only ASCII letters and underscore may start a name, and digits may follow, so '_a1
            // b' gives '_a1'.
            if (!((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || c == '_'))
            {
                res = null;
                return false;
            }

            ++i;
            while (i != last)
            {
                c = input[i];
                if (!((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '_'))
                {
                    break;
                }
                ++i;
            }

            // The end offset i is exclusive: 'FROM' starting at 5 gives Pos 5 and Last 9.
            res = MakeIdentifierToken(new SelectContext(null, first, i), input.Substring(first, i - first));
            first = i;
            return true;
        }

        private static bool Variable(string input, ref int first, int last, out Token res)
        {
            int newPos = first;

            if (input[newPos] != '@')
            {
                res = null;
                return false;
            }
            newPos++;

            Token dummy;
            // Identifier checks the name after '@' but its token is discarded; the variable token
            // keeps the '@', so '@id' has the value '@id' and '@FROM' stays a Variable, not a
            // keyword.
            if (!Identifier(input, ref newPos, last, out dummy))
            {
                res = null;
                return false;
            }

            res = MakeToken(SqlTokenTypes.Variable, input.Substring(first, newPos - first), new SelectContext(null, first, newPos));
            first = newPos;
            return true;
        }

        private static bool Operator(string input, ref int first, int last, out Token res)
        {
            SqlTokenTypes type;
            char c = input[first];
            // '<' and '>' may start a two-character operator, which is tried only when at least
            // two characters remain.
            if (c == '<' || c == '>')
            {
                if (last - first >= 2)
                {
                    var op = input.Substring(first, 2);
                    // Only '<>', '<=' and '>=' match; any other pair, such as '>>', falls through,
                    // and the first character alone becomes Superior.
                    type = GetOperatorTokenType(op);
                    if (type != SqlTokenTypes.Undefined)
                    {
                        res = MakeToken(type, op, new SelectContext(null, first, first + 2));
                        first = first + 2;
                        return true;
                    }
                }
            }
            type = GetOperatorTokenType(c);
            if (type == SqlTokenTypes.Undefined)
            {
                res = null;
                return false;
            }
            res = MakeToken(type, input.Substring(first, 1), new SelectContext(null, first, first + 1));
            first = first + 1;
            return true;
        }

        /// <summary>
        /// Uses char.IsWhiteSpace, so tabs and line breaks separate tokens just as spaces do.
        /// </summary>
        private static void Skip(string input, ref int first, int last)
        {
            while (first != last && char.IsWhiteSpace(input[first]))
                first++;
        }

        private static Token MakeNumberToken(SelectContext ctx, string num)
        {
            // Any dot or exponent letter makes a double, so '1e3' gives NumberLiteral 1000.0;
            // otherwise the text becomes an int, so '42' gives IntegerLiteral 42. The invariant
            // culture keeps '.' as the decimal point, and an integer outside int range, such as
            // '3000000000', makes int.Parse throw OverflowException.
            if (num.Any(c => c == '.' || c == 'e' || c == 'E'))
            {
                return MakeToken(
                    SqlTokenTypes.NumberLiteral,
                    double.Parse(num, NumberStyles.Float, CultureInfo.InvariantCulture),
                    ctx);
            }
            return MakeToken(
                    SqlTokenTypes.IntegerLiteral,
                    int.Parse(num, NumberStyles.Integer, CultureInfo.InvariantCulture),
                    ctx);
        }

        private static Token MakeStringToken(SelectContext c, string v)
        {
            return MakeToken(SqlTokenTypes.StringLiteral, v, c);
        }

        private static Token MakeIdentifierToken(SelectContext c, string v)
        {
            // Keywords match case-sensitively, so 'select' is a plain Identifier.
            switch (v)
            {
                case "SELECT": return MakeToken(SqlTokenTypes.Select, v, c);
                case "FROM": return MakeToken(SqlTokenTypes.From, v, c);
                case "WHERE": return MakeToken(SqlTokenTypes.Where, v, c);
                case "INNER": return MakeToken(SqlTokenTypes.Inner, v, c);
                case "LEFT": return MakeToken(SqlTokenTypes.Left, v, c);
                case "OUTER": return MakeToken(SqlTokenTypes.Outer, v, c);
                case "JOIN": return MakeToken(SqlTokenTypes.Join, v, c);
                case "ON": return MakeToken(SqlTokenTypes.On, v, c);
                case "AS": return MakeToken(SqlTokenTypes.As, v, c);
                case "CAST": return MakeToken(SqlTokenTypes.Cast, v, c);
                case "CASE": return MakeToken(SqlTokenTypes.Case, v, c);
                case "WHEN": return MakeToken(SqlTokenTypes.When, v, c);
                case "THEN": return MakeToken(SqlTokenTypes.Then, v, c);
                case "ELSE": return MakeToken(SqlTokenTypes.Else, v, c);
                case "END": return MakeToken(SqlTokenTypes.End, v, c);
                case "NULL": return MakeToken(SqlTokenTypes.Null, v, c);
                case "VALUES": return MakeToken(SqlTokenTypes.Values, v, c);
                case "ORDER": return MakeToken(SqlTokenTypes.Order, v, c);
                case "BY": return MakeToken(SqlTokenTypes.By, v, c);
                case "PARTITION": return MakeToken(SqlTokenTypes.Partition, v, c);
                case "OVER": return MakeToken(SqlTokenTypes.Over, v, c);
                case "ASC": return MakeToken(SqlTokenTypes.Asc, v, c);
                case "DESC": return MakeToken(SqlTokenTypes.Desc, v, c);
                case "ROW_NUMBER": return MakeToken(SqlTokenTypes.RowNumber, v, c);
                case "AND": return MakeToken(SqlTokenTypes.And, v, c);
                case "OR": return MakeToken(SqlTokenTypes.Or, v, c);
                case "IN": return MakeToken(SqlTokenTypes.In, v, c);
                case "COUNT": return MakeToken(SqlTokenTypes.Count, v, c);
                default: return MakeToken(SqlTokenTypes.Identifier, v, c);
            }
        }

        /// <summary>
        /// Undefined tells Operator that the character is not a known operator.
        /// </summary>
        private static SqlTokenTypes GetOperatorTokenType(char v)
        {
            switch (v)
            {
                case '(': return SqlTokenTypes.LPar;
                case ')': return SqlTokenTypes.RPar;
                case '+': return SqlTokenTypes.Plus;
                case '-': return SqlTokenTypes.Minus;
                case '*': return SqlTokenTypes.Multiply;
                case '%': return SqlTokenTypes.Modulo;
                case '/': return SqlTokenTypes.Divide;
                case ',': return SqlTokenTypes.Comma;
                case '.': return SqlTokenTypes.Dot;
                case '~': return SqlTokenTypes.UnaryNot;
                case '&': return SqlTokenTypes.BinaryAnd;
                case '|': return SqlTokenTypes.BinaryOr;
                case '^': return SqlTokenTypes.BinaryXor;
                case '=': return SqlTokenTypes.Equal;
                case '<': return SqlTokenTypes.Inferior;
                case '>': return SqlTokenTypes.Superior;
                default: return SqlTokenTypes.Undefined;
            }
        }

        private static SqlTokenTypes GetOperatorTokenType(string v)
        {
            // One-character strings reuse the char mapping.
            if (v.Length == 1)
            {
                return GetOperatorTokenType(v[0]);
            }
            switch (v)
            {
                case "<>": return SqlTokenTypes.NotEqual;
                case "<=": return SqlTokenTypes.InferiorEqual;
                case ">=": return SqlTokenTypes.SuperiorEqual;
                default: return SqlTokenTypes.Undefined;
            }
        }

        /// <summary>
        /// Id stores the enum as an int, and Pos and Last are the start and exclusive end offsets
        /// taken from the context.
        /// </summary>
        private static Token MakeToken(SqlTokenTypes type, object value, SelectContext ctx)
        {
            return new Token() {
                Id = (int)type,
                Pos = ctx.First,
                Last = ctx.Last,
                Value = value
            };
        }
    }
}
