// Stand-in for the GOLD parser engine's class GOLD.Parser, with the members the formula compiler of part 010 calls.
// It reads a grammar table of numbered rules ("N Head ::= symbols", one a line) in place of a compiled .egt,
// reads the formula language of that table (keywords, numbers, identifiers, operators, // and /* */ comments)
// and parses it top-down, reporting each token read and each reduction the way the GOLD engine does:
// one message per call of Parse(), rules of a single nonterminal trimmed when TrimReductions is set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace GOLD
{
    public class Parser
    {
        private static readonly string[] Keywords =
        {
            "abs", "alors", "et", "exp", "faux", "isnull", "max", "min", "non", "null", "ou", "si", "sinon", "vrai"
        };

        private static readonly string[] Operators = { "<=", ">=", "<>", "-", "(", ")", "*", "/", ";", "[", "]", "^", "{", "}", "+", "<", "=", ">" };

        private readonly List<Production> _productions = new List<Production>();
        private readonly Queue<KeyValuePair<ParseMessage, object>> _messages = new Queue<KeyValuePair<ParseMessage, object>>();
        private string _text = string.Empty;
        private int _offset;
        private int _line;
        private int _column;
        private Token _lookahead;
        private Token _lookahead2;
        private Position _currentPosition = new Position(1, 1);
        private Token _currentToken;
        private object _currentReduction;

        public bool TrimReductions { get; set; }

        /// <summary>The reduction of the last Reduction message; at Accept, the reduction of the whole text.</summary>
        public object CurrentReduction
        {
            get => _currentReduction;
            set => _currentReduction = value;
        }

        public Position CurrentPosition() => _currentPosition;

        public Token CurrentToken() => _currentToken;

        /// <summary>Reads the grammar table: one rule a line, "index Head ::= symbol symbol ...", '#' starting a comment line.</summary>
        public bool LoadTables(BinaryReader reader)
        {
            // Unlike the GOLD engine, which loads compiled binary .egt tables, this stub reads
            // text rules from the reader's underlying stream. It throws InvalidDataException on a
            // malformed line.
            _productions.Clear();
            using (var text = new StreamReader(reader.BaseStream, Encoding.UTF8, true, 1024, leaveOpen: true))
            {
                string line;
                while ((line = text.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                        continue;
                    string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length < 3 || parts[2] != "::=")
                        throw new InvalidDataException("Bad grammar table line: " + line);
                    _productions.Add(new Production(short.Parse(parts[0], CultureInfo.InvariantCulture), parts[1], parts.Skip(3).ToArray()));
                }
            }
            return _productions.Count > 0;
        }

        public bool Open(TextReader reader)
        {
            _text = reader.ReadToEnd();
            _offset = 0;
            _line = 1;
            _column = 1;
            _lookahead = _lookahead2 = null;
            _currentToken = null;
            _currentReduction = null;
            _currentPosition = new Position(1, 1);
            _messages.Clear();
            // The GOLD engine reads tokens and reduces step by step as Parse() is called. This
            // stub parses the whole text here, so Parse() only replays the queued messages, and
            // any error is already known when Open returns.
            Run();
            return true;
        }

        public ParseMessage Parse()
        {
            if (_messages.Count == 0)
                return ParseMessage.InternalError;
            KeyValuePair<ParseMessage, object> message = _messages.Count == 1 ? _messages.Peek() : _messages.Dequeue();
            switch (message.Key)
            {
                case ParseMessage.TokenRead:
                    _currentToken = (Token)message.Value;
                    _currentPosition = _currentToken.Position();
                    break;
                case ParseMessage.Reduction:
                case ParseMessage.Accept:
                    _currentReduction = message.Value;
                    break;
                default:
                    _currentPosition = (Position)message.Value;
                    break;
            }
            return message.Key;
        }

        #region Parsing by the rules of the table

        private sealed class ParseError : Exception
        {
            public ParseError(ParseMessage message, Position position)
            {
                Message = message;
                Position = position;
            }

            public new ParseMessage Message { get; }

            public Position Position { get; }
        }

        /// <summary>Parses the whole text and queues the messages Parse() hands out, ending with Accept or an error.</summary>
        private void Run()
        {
            if (_productions.Count == 0)
            {
                _messages.Enqueue(new KeyValuePair<ParseMessage, object>(ParseMessage.NotLoadedError, _currentPosition));
                return;
            }
            try
            {
                Token program = Reduce("Program", Expression());
                while (Peek().Symbol != "EOF")
                    program = Reduce("Program", program, Expression());
                _messages.Enqueue(new KeyValuePair<ParseMessage, object>(ParseMessage.Accept, program.Data));
            }
            catch (ParseError e)
            {
                _messages.Enqueue(new KeyValuePair<ParseMessage, object>(e.Message, e.Position));
            }
        }

        // Expression ::= SiAlorsExp | OuExp
        private Token Expression() => Reduce("Expression", Peek().Symbol == "si_kw" ? SiAlorsExp() : OuExp());

        // SiAlorsExp ::= si_kw Expression alors_kw SiAlorsSinonExp [sinon_kw Expression]
        private Token SiAlorsExp()
        {
            Token si = Read();
            Token condition = Expression();
            Token alors = Expect("alors_kw");
            Token then = SiAlorsSinonExp();
            if (Peek().Symbol != "sinon_kw")
                return Reduce("SiAlorsExp", si, condition, alors, then);
            Token sinon = Read();
            return Reduce("SiAlorsExp", si, condition, alors, then, sinon, Expression());
        }

        // SiAlorsSinonExp ::= si_kw Expression alors_kw SiAlorsSinonExp sinon_kw Expression | OuExp
        private Token SiAlorsSinonExp()
        {
            if (Peek().Symbol != "si_kw")
                return Reduce("SiAlorsSinonExp", OuExp());
            Token si = Read();
            Token condition = Expression();
            Token alors = Expect("alors_kw");
            Token then = SiAlorsSinonExp();
            Token sinon = Expect("sinon_kw");
            return Reduce("SiAlorsSinonExp", si, condition, alors, then, sinon, Expression());
        }

        private Token OuExp() => LeftAssociative("OuExp", EtExp, "ou_kw");

        private Token EtExp() => LeftAssociative("EtExp", CompExp, "et_kw");

        // CompExp ::= AddExpOuListe [op CompOuList]
        private Token CompExp()
        {
            Token left = Reduce("AddExpOuListe", ListAhead() ? ListExp() : AddExp());
            switch (Peek().Symbol)
            {
                case "'>'":
                case "'<'":
                case "'<='":
                case "'>='":
                case "'='":
                case "'<>'":
                    Token op = Read();
                    Token right = Reduce("CompOuList", ListAhead() ? ListExp() : AddExp());
                    return Reduce("CompExp", left, op, right);
                default:
                    return Reduce("CompExp", left);
            }
        }

        private Token AddExp() => LeftAssociative("AddExp", MultExp, "'+'", "'-'");

        private Token MultExp() => LeftAssociative("MultExp", UnaireExp, "'*'", "'/'");

        // UnaireExp ::= '-' UnaireExp | non_kw UnaireExp | PowerExp
        private Token UnaireExp()
        {
            string symbol = Peek().Symbol;
            if (symbol == "'-'" || symbol == "non_kw")
            {
                Token op = Read();
                return Reduce("UnaireExp", op, UnaireExp());
            }
            return Reduce("UnaireExp", PowerExp());
        }

        // PowerExp ::= Value '^' PowerExp | Value
        private Token PowerExp()
        {
            Token value = Value();
            if (Peek().Symbol != "'^'")
                return Reduce("PowerExp", value);
            Token caret = Read();
            return Reduce("PowerExp", value, caret, PowerExp());
        }

        private Token Value()
        {
            Token first = Peek();
            switch (first.Symbol)
            {
                case "identifiant":
                    Read();
                    if (Peek().Symbol != "'['")
                        return Reduce("Value", first);
                    Token lbracket = Read();
                    Token args = ListArgs();
                    return Reduce("Value", first, lbracket, args, Expect("']'"));
                case "nombre":
                case "null_kw":
                case "vrai_kw":
                case "faux_kw":
                    return Reduce("Value", Read());
                case "exp_kw":
                case "abs_kw":
                    {
                        Token function = Read();
                        Token lparan = Expect("'('");
                        Token argument = Expression();
                        return Reduce("Value", function, lparan, argument, Expect("')'"));
                    }
                case "max_kw":
                case "min_kw":
                case "isnull_kw":
                    {
                        Token function = Read();
                        Token lparan = Expect("'('");
                        Token left = Expression();
                        Token semi = Expect("';'");
                        Token right = Expression();
                        return Reduce("Value", function, lparan, left, semi, right, Expect("')'"));
                    }
                case "'('":
                    {
                        Token lparan = Read();
                        Token inner = Expression();
                        return Reduce("Value", lparan, inner, Expect("')'"));
                    }
                case "'{'":
                    return Reduce("Value", Periode());
                default:
                    throw new ParseError(ParseMessage.SyntaxError, first.Position());
            }
        }

        // Periode ::= '{' nombre '/' nombre '/' identifiant '}'
        private Token Periode()
        {
            Token lbrace = Read();
            Token day = Expect("nombre");
            Token div1 = Expect("'/'");
            Token month = Expect("nombre");
            Token div2 = Expect("'/'");
            Token year = Expect("identifiant");
            return Reduce("Periode", lbrace, day, div1, month, div2, year, Expect("'}'"));
        }

        /// <summary>A '{' followed by an identifier opens a list of values; followed by a number, a period.</summary>
        private bool ListAhead() => Peek().Symbol == "'{'" && Peek2().Symbol == "identifiant";

        // ListExp ::= '{' ListEdeValeursArgs '}'
        private Token ListExp()
        {
            Token lbrace = Read();
            Token values = LeftAssociative("ListEdeValeursArgs", () => Reduce("ValeurDeListe", Expect("identifiant")), "';'");
            return Reduce("ListExp", lbrace, values, Expect("'}'"));
        }

        // ListArgs ::= identifiant | ListArgs ';' identifiant
        private Token ListArgs() => LeftAssociative("ListArgs", () => Expect("identifiant"), "';'");

        /// <summary>Head ::= Operand | Head op Operand, for each of the operators given.</summary>
        private Token LeftAssociative(string head, Func<Token> operand, params string[] operators)
        {
            Token left = Reduce(head, operand());
            while (operators.Contains(Peek().Symbol))
            {
                Token op = Read();
                left = Reduce(head, left, op, operand());
            }
            return left;
        }

        /// <summary>
        /// Reduces the tokens by the table's rule of that head and those symbols. A rule of one nonterminal
        /// is trimmed when TrimReductions is set: its child stands for it under the head's name.
        /// </summary>
        private Token Reduce(string head, params Token[] tokens)
        {
            // The GOLD engine chooses rules through its LALR tables. Here recursive descent stands
            // in for them, and a rule is found by matching the head and handle against the loaded
            // rules.
            Production production = _productions.FirstOrDefault(p => p.Head == head
                && p.Handle.Count == tokens.Length
                && p.Handle.Select((s, i) => s == tokens[i].Symbol).All(b => b));
            if (production == null)
                throw new ParseError(ParseMessage.SyntaxError, tokens[0].Position());
            if (TrimReductions && tokens.Length == 1 && !IsTerminal(production.Handle[0]))
                return new Token(head, tokens[0].Data, tokens[0].Position());
            var reduction = new Reduction(production, tokens.ToList());
            _messages.Enqueue(new KeyValuePair<ParseMessage, object>(ParseMessage.Reduction, reduction));
            return new Token(head, reduction, tokens[0].Position());
        }

        private static bool IsTerminal(string symbol)
            => symbol.StartsWith("'", StringComparison.Ordinal) || symbol.EndsWith("_kw", StringComparison.Ordinal)
               || symbol == "identifiant" || symbol == "nombre";

        #endregion

        #region Reading the tokens

        private Token Expect(string symbol)
        {
            Token token = Peek();
            if (token.Symbol != symbol)
                throw new ParseError(ParseMessage.SyntaxError, token.Position());
            return Read();
        }

        private Token Read()
        {
            Token token = Peek();
            _lookahead = _lookahead2;
            _lookahead2 = null;
            return token;
        }

        private Token Peek() => _lookahead ??= Lex();

        private Token Peek2()
        {
            Peek();
            return _lookahead2 ??= Lex();
        }

        /// <summary>Reads the next token, skipping white space and comments; queues its TokenRead message.</summary>
        private Token Lex()
        {
            // The GOLD engine scans tokens with the DFA stored in its tables. This lexer is fixed
            // to the formula language, whatever table was loaded.
            SkipBlanksAndComments();
            var position = new Position(_line, _column);
            if (_offset >= _text.Length)
                return new Token("EOF", string.Empty, position);

            char c = _text[_offset];
            string symbol;
            int length;
            if (char.IsDigit(c))
            {
                length = 1;
                while (_offset + length < _text.Length && char.IsDigit(_text[_offset + length]))
                    length++;
                if (_offset + length + 1 < _text.Length && (_text[_offset + length] == '.' || _text[_offset + length] == ',')
                    && char.IsDigit(_text[_offset + length + 1]))
                {
                    length++;
                    while (_offset + length < _text.Length && char.IsDigit(_text[_offset + length]))
                        length++;
                }
                symbol = "nombre";
            }
            else if (char.IsLetter(c) || c == '_')
            {
                length = 1;
                while (_offset + length < _text.Length && (char.IsLetterOrDigit(_text[_offset + length]) || _text[_offset + length] == '_'))
                    length++;
                string word = _text.Substring(_offset, length).ToLowerInvariant();
                symbol = Keywords.Contains(word) ? word + "_kw" : "identifiant";
            }
            else
            {
                string op = Operators.FirstOrDefault(o => string.CompareOrdinal(_text, _offset, o, 0, o.Length) == 0);
                if (op == null)
                    throw new ParseError(ParseMessage.LexicalError, position);
                length = op.Length;
                symbol = "'" + op + "'";
            }

            var token = new Token(symbol, _text.Substring(_offset, length), position);
            Advance(length);
            _messages.Enqueue(new KeyValuePair<ParseMessage, object>(ParseMessage.TokenRead, token));
            return token;
        }

        private void SkipBlanksAndComments()
        {
            while (_offset < _text.Length)
            {
                if (char.IsWhiteSpace(_text[_offset]))
                    Advance(1);
                else if (string.CompareOrdinal(_text, _offset, "//", 0, 2) == 0)
                {
                    while (_offset < _text.Length && _text[_offset] != '\n')
                        Advance(1);
                }
                else if (string.CompareOrdinal(_text, _offset, "/*", 0, 2) == 0)
                {
                    var start = new Position(_line, _column);
                    int end = _text.IndexOf("*/", _offset + 2, StringComparison.Ordinal);
                    if (end < 0)
                        throw new ParseError(ParseMessage.CommentError, start);
                    Advance(end + 2 - _offset);
                }
                else
                    return;
            }
        }

        private void Advance(int length)
        {
            for (int i = 0; i < length; i++, _offset++)
            {
                if (_text[_offset] == '\n')
                {
                    _line++;
                    _column = 1;
                }
                else
                    _column++;
            }
        }

        #endregion
    }
}
