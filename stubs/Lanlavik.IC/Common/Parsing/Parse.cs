// Stand-in for the maker's framework class Lanlavik.IC.Common.Parsing.Parse: parser combinators over strings and token lists.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lanlavik.IC.Common.Parsing
{
    public static class Parse
    {
        #region Characters (string input)

        public static Parser<char> Char(char expected) => Char(c => c == expected);

        public static Parser<char> Char(Func<char, bool> predicate)
            => new FunctionParser<char>((ParseContext context, ref int first, ref char result) =>
            {
                var ctx = (ParseContextString)context;
                first = context.SkipFrom(first);
                if (first >= ctx.Last || first >= ctx.Input.Length || !predicate(ctx.Input[first]))
                {
                    context.SetError(first, null);
                    return false;
                }
                result = ctx.Input[first++];
                return true;
            });

        public static Parser<string> Lit(string text)
            => new FunctionParser<string>((ParseContext context, ref int first, ref string result) =>
            {
                var ctx = (ParseContextString)context;
                first = context.SkipFrom(first);
                if (first + text.Length > ctx.Last || string.CompareOrdinal(ctx.Input, first, text, 0, text.Length) != 0)
                {
                    context.SetError(first, text);
                    return false;
                }
                first += text.Length;
                result = text;
                return true;
            });

        /// <summary>digits [. digits] [(e|E) [+|-] digits]; the result is the text read.</summary>
        public static Parser<string> Number { get; } = new FunctionParser<string>((ParseContext context, ref int first, ref string result) =>
        {
            var ctx = (ParseContextString)context;
            first = context.SkipFrom(first);
            string s = ctx.Input;
            int last = Math.Min(ctx.Last, s.Length);
            int i = first;
            int digits = CountDigits(s, i, last);
            if (digits == 0)
            {
                context.SetError(first, "number");
                return false;
            }
            i += digits;
            if (i < last && s[i] == '.' && CountDigits(s, i + 1, last) > 0)
                i += 1 + CountDigits(s, i + 1, last);
            if (i < last && (s[i] == 'e' || s[i] == 'E'))
            {
                int j = i + 1;
                if (j < last && (s[j] == '+' || s[j] == '-'))
                    j++;
                int exponent = CountDigits(s, j, last);
                if (exponent > 0)
                    i = j + exponent;
            }
            result = s.Substring(first, i - first);
            first = i;
            return true;
        });

        /// <summary>Blank characters (as a skipper: see DoParse).</summary>
        public static Parser<char> WhiteSpace { get; } = Char(char.IsWhiteSpace);

        /// <summary>Digits, as an unsigned integer.</summary>
        public static Parser<int> UInt { get; } = new FunctionParser<int>((ParseContext context, ref int first, ref int result) =>
        {
            var ctx = (ParseContextString)context;
            first = context.SkipFrom(first);
            int digits = CountDigits(ctx.Input, first, Math.Min(ctx.Last, ctx.Input.Length));
            if (digits == 0 || !int.TryParse(ctx.Input.Substring(first, digits), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out result))
            {
                context.SetError(first, "integer");
                return false;
            }
            first += digits;
            return true;
        });

        /// <summary>Runs the parser on the string from pos to last, skipping what skip reads before each element; on success
        /// pos moves past what was read and result is set.</summary>
        public static bool DoParse<T, TSkip>(Parser<T> parser, Parser<TSkip> skip, string input, ref int pos, int last, ref T result)
        {
            var context = new ParseContextString
            {
                Input = input,
                Last = last,
                Skipper = (ctx, position) =>
                {
                    TSkip ignored = default;
                    while (true)
                    {
                        int before = position;
                        if (!skip.Parse(ctx, ref position, ref ignored) || position == before)
                            return position;
                    }
                }
            };
            return parser.Parse(context, ref pos, ref result);
        }

        /// <summary>The parser, then nothing more to read but what is skipped.</summary>
        public static Parser<T> End<T>(Parser<T> parser)
            => new FunctionParser<T>((ParseContext context, ref int first, ref T result) =>
            {
                if (!parser.Parse(context, ref first, ref result))
                    return false;
                first = context.SkipFrom(first);
                if (first == context.Last)
                    return true;
                context.SetError(first, "end");
                return false;
            });

        private static int CountDigits(string s, int from, int last)
        {
            int i = from;
            while (i < last && s[i] >= '0' && s[i] <= '9')
                i++;
            return i - from;
        }

        #endregion

        #region Tokens (token list input)

        public static Parser<Token> TokenType(int id)
            => new FunctionParser<Token>((ParseContext context, ref int first, ref Token result) =>
            {
                var ctx = (ParseContextTokens)context;
                if (first >= ctx.Last || first >= ctx.Input.Count || ctx.Input[first].Id != id)
                {
                    context.SetError(first, null);
                    return false;
                }
                result = ctx.Input[first++];
                return true;
            });

        public static Parser<Token> OrTokenTypes(params int[] ids) => Or(ids.Select(TokenType).ToArray());

        public static Parser<List<Token>> SeqTokenTypes(params int[] ids)
        {
            Parser<Token>[] parsers = ids.Select(TokenType).ToArray();
            return new FunctionParser<List<Token>>((ParseContext context, ref int first, ref List<Token> result) =>
            {
                var tokens = new List<Token>();
                foreach (Parser<Token> parser in parsers)
                {
                    Token token = null;
                    if (!parser.Parse(context, ref first, ref token))
                        return false;
                    tokens.Add(token);
                }
                result = tokens;
                return true;
            });
        }

        /// <summary>Runs the parser on the tokens from pos to last; on success pos moves past what was read and result is set.</summary>
        public static bool DoParse<T>(Parser<T> parser, List<Token> tokens, ref int pos, int last, ref T result)
        {
            var context = new ParseContextTokens { Input = tokens, Last = last };
            return parser.Parse(context, ref pos, ref result);
        }

        #endregion

        #region Combinators

        public static Parser<T> Or<T>(this Parser<T> first, Parser<T> second) => Or(new[] { first, second });

        /// <summary>The first alternative that succeeds, tried in order from the same position.</summary>
        public static Parser<T> Or<T>(params Parser<T>[] parsers)
            => new FunctionParser<T>((ParseContext context, ref int first, ref T result) =>
            {
                foreach (Parser<T> parser in parsers)
                {
                    if (parser.Parse(context, ref first, ref result))
                        return true;
                }
                return false;
            });

        public static Parser<TResult> Select<T, TResult>(this Parser<T> parser, Func<SelectContext, T, TResult> selector)
            => new FunctionParser<TResult>((ParseContext context, ref int first, ref TResult result) =>
            {
                int start = first;
                T value = default;
                if (!parser.Parse(context, ref first, ref value))
                    return false;
                result = selector(new SelectContext(context, start, first), value);
                return true;
            });

        public static Parser<Unused> Omit<T>(Parser<T> parser) => Select(parser, (SelectContext ctx, T v) => Unused.Value);

        public static Parser<Option<T>> Optional<T>(Parser<T> parser)
            => new FunctionParser<Option<T>>((ParseContext context, ref int first, ref Option<T> result) =>
            {
                T value = default;
                result = parser.Parse(context, ref first, ref value) ? new Option<T>(value) : default;
                return true;
            });

        /// <summary>The parser, whose success the check may take back (setting Success to false) from the value read.</summary>
        public static Parser<T> OnSuccess<T>(this Parser<T> parser, Action<ParseSuccessEventArgs<T>> check)
            => new FunctionParser<T>((ParseContext context, ref int first, ref T result) =>
            {
                int start = first;
                if (!parser.Parse(context, ref first, ref result))
                    return false;
                var e = new ParseSuccessEventArgs<T>(result);
                check(e);
                if (!e.Success)
                    context.SetError(start, null);
                return e.Success;
            });

        /// <summary>Zero or more characters, as a string.</summary>
        public static Parser<string> Many(Parser<char> parser) => Select(Repeat(parser, 0), (SelectContext ctx, List<char> chars) => new string(chars.ToArray()));

        public static Parser<List<T>> Many<T>(Parser<T> parser) => Repeat(parser, 0);

        /// <summary>At least min times; stops at the first failure or when nothing more is read.</summary>
        public static Parser<List<T>> Repeat<T>(Parser<T> parser, int min)
            => new FunctionParser<List<T>>((ParseContext context, ref int first, ref List<T> result) =>
            {
                var values = new List<T>();
                int position = first;
                while (true)
                {
                    int before = position;
                    T value = default;
                    if (!parser.Parse(context, ref position, ref value) || position == before && values.Count >= min)
                        break;
                    values.Add(value);
                }
                if (values.Count < min)
                    return false;
                first = position;
                result = values;
                return true;
            });

        /// <summary>One or more, separated by the delimiter.</summary>
        public static Parser<List<T>> DelimitedBy<T, TDelimiter>(Parser<T> parser, Parser<TDelimiter> delimiter)
            => new FunctionParser<List<T>>((ParseContext context, ref int first, ref List<T> result) =>
            {
                var values = new List<T>();
                int position = first;
                T value = default;
                if (!parser.Parse(context, ref position, ref value))
                    return false;
                values.Add(value);
                while (true)
                {
                    int next = position;
                    TDelimiter separator = default;
                    if (!delimiter.Parse(context, ref next, ref separator) || !parser.Parse(context, ref next, ref value))
                        break;
                    values.Add(value);
                    position = next;
                }
                first = position;
                result = values;
                return true;
            });

        /// <summary>term (op term)*, combined from the left: a - b - c gives (a - b) - c.</summary>
        public static Parser<T> ChainLeft<T, TOperator>(Parser<T> term, Parser<TOperator> op, Func<TOperator, T, T, T> combine)
            => new FunctionParser<T>((ParseContext context, ref int first, ref T result) =>
            {
                int position = first;
                T left = default;
                if (!term.Parse(context, ref position, ref left))
                    return false;
                while (true)
                {
                    int next = position;
                    TOperator oper = default;
                    T right = default;
                    if (!op.Parse(context, ref next, ref oper) || !term.Parse(context, ref next, ref right))
                        break;
                    left = combine(oper, left, right);
                    position = next;
                }
                first = position;
                result = left;
                return true;
            });

        /// <summary>A parser read when first used, so rules can refer to rules declared after them.</summary>
        public static Parser<T> Ref<T>(Func<Parser<T>> reference)
        {
            Parser<T> target = null;
            return new FunctionParser<T>((ParseContext context, ref int first, ref T result) =>
                (target ??= reference()).Parse(context, ref first, ref result));
        }

        /// <summary>Names the rule; a failure of the rule is recorded under that name.</summary>
        public static Parser<T> Trace<T>(Parser<T> parser, string name)
            => new FunctionParser<T>((ParseContext context, ref int first, ref T result) =>
            {
                if (parser.Parse(context, ref first, ref result))
                    return true;
                context.SetError(first, name);
                return false;
            });

        /// <summary>On tokens: what the parser reads must be written without blanks between its tokens.</summary>
        public static Parser<T> NoSkip<T>(Parser<T> parser)
            => new FunctionParser<T>((ParseContext context, ref int first, ref T result) =>
            {
                int start = first;
                int position = first;
                T value = default;
                if (!parser.Parse(context, ref position, ref value))
                    return false;
                if (context is ParseContextTokens tokens)
                {
                    for (int i = start + 1; i < position; i++)
                    {
                        if (tokens.Input[i].Pos != tokens.Input[i - 1].Last)
                        {
                            context.SetError(i, null);
                            return false;
                        }
                    }
                }
                first = position;
                result = value;
                return true;
            });

        /// <summary>The first parser, then the second from where it stopped; the value is the first one's.</summary>
        public static Parser<T> And<T, T2>(Parser<T> parser, Parser<T2> next)
            => new FunctionParser<T>((ParseContext context, ref int first, ref T result) =>
            {
                int position = first;
                T value = default;
                T2 ignored = default;
                if (!parser.Parse(context, ref position, ref value) || !next.Parse(context, ref position, ref ignored))
                    return false;
                first = position;
                result = value;
                return true;
            });

        /// <summary>Succeeds, reading nothing, where the parser fails.</summary>
        public static Parser<Unused> Not<T>(Parser<T> parser)
            => new FunctionParser<Unused>((ParseContext context, ref int first, ref Unused result) =>
            {
                int position = first;
                T ignored = default;
                return !parser.Parse(context, ref position, ref ignored);
            });

        #endregion

        #region Sequences

        private delegate bool Step(ParseContext context, ref int position, object[] values, int index);

        private static Step StepOf<T>(Parser<T> parser)
            => (ParseContext context, ref int position, object[] values, int index) =>
            {
                T value = default;
                if (!parser.Parse(context, ref position, ref value))
                    return false;
                values[index] = value;
                return true;
            };

        /// <summary>Runs the steps in order; with expect, a failure after the first step is recorded as the expected element.</summary>
        private static Parser<TResult> Sequence<TResult>(bool expect, Func<UserContext, object[], TResult> build, params Step[] steps)
            => new FunctionParser<TResult>((ParseContext context, ref int first, ref TResult result) =>
            {
                int position = first;
                var values = new object[steps.Length];
                for (int i = 0; i < steps.Length; i++)
                {
                    if (!steps[i](context, ref position, values, i))
                    {
                        if (expect && i > 0)
                            context.SetError(position, "element " + (i + 1));
                        return false;
                    }
                }
                result = build(new UserContext(context, first, position), values);
                first = position;
                return true;
            });

        public static Parser<T> Seq<T>(Parser<T> parser, Parser<Unused> after)
            => Sequence(false, (c, v) => (T)v[0], StepOf(parser), StepOf(after));

        public static Parser<T> Seq<T>(Parser<Unused> before, Parser<T> parser)
            => Sequence(false, (c, v) => (T)v[1], StepOf(before), StepOf(parser));

        public static Parser<T> Seq<T>(Parser<Unused> before, Parser<T> parser, Parser<Unused> after)
            => Sequence(false, (c, v) => (T)v[1], StepOf(before), StepOf(parser), StepOf(after));

        public static Parser<T> Seq<T>(Parser<Unused> before1, Parser<Unused> before2, Parser<T> parser, Parser<Unused> after)
            => Sequence(false, (c, v) => (T)v[2], StepOf(before1), StepOf(before2), StepOf(parser), StepOf(after));

        public static Parser<TResult> Seq<T1, T2, TResult>(Parser<T1> p1, Parser<T2> p2, Func<UserContext, T1, T2, TResult> build)
            => Sequence(false, (c, v) => build(c, (T1)v[0], (T2)v[1]), StepOf(p1), StepOf(p2));

        public static Parser<TResult> Seq<T1, T2, T3, TResult>(Parser<T1> p1, Parser<T2> p2, Parser<T3> p3, Func<UserContext, T1, T2, T3, TResult> build)
            => Sequence(false, (c, v) => build(c, (T1)v[0], (T2)v[1], (T3)v[2]), StepOf(p1), StepOf(p2), StepOf(p3));

        public static Parser<TResult> Seq<T1, T2, T3, T4, TResult>(Parser<T1> p1, Parser<T2> p2, Parser<T3> p3, Parser<T4> p4, Func<UserContext, T1, T2, T3, T4, TResult> build)
            => Sequence(false, (c, v) => build(c, (T1)v[0], (T2)v[1], (T3)v[2], (T4)v[3]), StepOf(p1), StepOf(p2), StepOf(p3), StepOf(p4));

        public static Parser<T> Expect<T>(Parser<Unused> before, Parser<T> parser)
            => Sequence(true, (c, v) => (T)v[1], StepOf(before), StepOf(parser));

        public static Parser<T> Expect<T>(Parser<Unused> before, Parser<T> parser, Parser<Unused> after)
            => Sequence(true, (c, v) => (T)v[1], StepOf(before), StepOf(parser), StepOf(after));

        public static Parser<T> Expect<T>(Parser<Unused> before1, Parser<Unused> before2, Parser<T> parser, Parser<Unused> after)
            => Sequence(true, (c, v) => (T)v[2], StepOf(before1), StepOf(before2), StepOf(parser), StepOf(after));

        public static Parser<TResult> Expect<T1, T2, TResult>(Parser<T1> p1, Parser<T2> p2, Func<UserContext, T1, T2, TResult> build)
            => Sequence(true, (c, v) => build(c, (T1)v[0], (T2)v[1]), StepOf(p1), StepOf(p2));

        public static Parser<TResult> Expect<T1, T2, T3, TResult>(Parser<T1> p1, Parser<T2> p2, Parser<T3> p3, Func<UserContext, T1, T2, T3, TResult> build)
            => Sequence(true, (c, v) => build(c, (T1)v[0], (T2)v[1], (T3)v[2]), StepOf(p1), StepOf(p2), StepOf(p3));

        public static Parser<TResult> Expect<T1, T2, T3, T4, TResult>(Parser<T1> p1, Parser<T2> p2, Parser<T3> p3, Parser<T4> p4, Func<UserContext, T1, T2, T3, T4, TResult> build)
            => Sequence(true, (c, v) => build(c, (T1)v[0], (T2)v[1], (T3)v[2], (T4)v[3]), StepOf(p1), StepOf(p2), StepOf(p3), StepOf(p4));

        #endregion
    }
}
