/*
 * Turns a formula read from a TextReader into a typed tree of Node objects by driving the GOLD
 * parser held by the Compiler. Parse pulls parser messages until the input is accepted. Each token
 * read has its text wrapped in a CompilingNode that is stored back in the token. Each reduction is
 * mapped by its rule to a new node, which is stored in the reduction's Tag; parent rules later
 * fetch it through GetChildNode, so the tree grows bottom-up. Operator and conditional nodes are
 * typed as soon as they are built, so a type mismatch stops parsing at that rule. Names of
 * variables, tables and criteria are checked against the Compiler's NodeRecognizer, and
 * CurrentNode reads the result once Parse has returned.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq.Expressions;
using GOLD;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Engine.Fertilizing;

namespace Lanlavik.PV.Engine.Parser
{
    /// <summary>
    /// The constructor only stores its arguments and Parse does the work; CurrentNode is read
    /// afterwards. The parser lives in the Compiler, so CurrentNode reflects whatever that parser
    /// last reduced.
    /// </summary>
    class FormulaCompiler
    {
        #region Fields

        /// <summary>
        /// Supplies both the GOLD parser (Parser) and the NodeRecognizer that resolves variable,
        /// table and criteria codes.
        /// </summary>
        private readonly Compiler _compiler;
        /// <summary>
        /// Formula source; it is handed to the parser in Parse and is not read by this class
        /// directly.
        /// </summary>
        private readonly TextReader _formula;

        #endregion

        #region Constructor

        /// <summary>
        /// Nothing is parsed or validated here; a null compiler fails only once Parse or
        /// CurrentNode uses it.
        /// </summary>
        public FormulaCompiler(TextReader formula, Compiler compiler)
        {
            _compiler = compiler;
            _formula = formula;
        }
       
        #endregion

        #region Parse
        /// <summary>
        /// Reads the Tag that Parse stored on the parser's current reduction. It yields null when
        /// that Tag is not a CompilingNode, which includes rules that Reduce maps to null, such as
        /// the program rule and every rule in its default case.
        /// </summary>
        public Node CurrentNode
        {
            get
            {
                var node = ((Reduction)this._compiler.Parser.CurrentReduction).Tag as CompilingNode;
                if (node != null)
                    return node.Node;
                return null;
            }
        }
    
        /// <summary>
        /// Accept ends the loop. Each error message becomes a ParseException that carries the
        /// current line and column and a parser error kind. TokenRead and Reduction feed ReadToken
        /// and Reduce. Exceptions thrown inside Reduce, such as unknown names or type mismatches,
        /// also leave this loop. A message with no case here leaves cont as it was, so the loop
        /// goes on.
        /// </summary>
        public void Parse()
        {
            bool cont = true;
            this._compiler.Parser.Open(_formula);
            do
            {
                var parseMessage = this._compiler.Parser.Parse();
                switch (parseMessage)
                {
                    case ParseMessage.Accept:
                        cont = false;
                        break;
                    // Each error case reads the position before throwing, so the exception points
                    // at where the parser stopped; NotLoadedError is reported with the grammar
                    // error kind.
                    case ParseMessage.CommentError:
                        {
                            var pos = this._compiler.Parser.CurrentPosition();
                            throw new ParseException(pos.Line, pos.Column, BusinessErrorKindsPV.Parser.Comment);
                        }

                    case ParseMessage.InternalError:
                        {
                            var pos = this._compiler.Parser.CurrentPosition();
                            throw new ParseException(pos.Line, pos.Column, BusinessErrorKindsPV.Parser.InternalParser);
                        }

                    case ParseMessage.LexicalError:
                        {
                            var pos = this._compiler.Parser.CurrentPosition();
                            throw new ParseException(pos.Line, pos.Column, BusinessErrorKindsPV.Parser.Lexical);
                        }

                    case ParseMessage.NotLoadedError:
                        {
                            var pos = this._compiler.Parser.CurrentPosition();
                            throw new ParseException(pos.Line, pos.Column, BusinessErrorKindsPV.Parser.Grammar);
                        }

                    case ParseMessage.SyntaxError:
                        {
                            var pos = this._compiler.Parser.CurrentPosition();
                            throw new ParseException(pos.Line, pos.Column, BusinessErrorKindsPV.Parser.Syntax);
                        }

                    case ParseMessage.Reduction:
                        {
                            // The node goes into Tag so that the parent reduction can fetch it
                            // later with GetChildNode; if it were not stored, the parent would see
                            // null for this child.
                            var reduction = (Reduction)this._compiler.Parser.CurrentReduction;
                            var reduceNode = this.Reduce(reduction);
                            reduction.Tag = reduceNode;
                            cont = true;
                        }

                        break;
                    case ParseMessage.TokenRead:
                        {
                            // This must happen before the token takes part in a reduction, because
                            // every Reduce helper reads identifier and number text from token.Data
                            // as a CompilingNode.
                            this.ReadToken(this._compiler.Parser.CurrentToken());
                            cont = true;
                        }

                        break;
                }
            }
            while (cont);
        }

        /// <summary>
        /// Replaces the token's raw data with a CompilingNode holding its text. For example, the
        /// number token 12.5 becomes a node whose Text is "12.5", which ReduceConstant later
        /// parses.
        /// </summary>
        private void ReadToken(Token token)
        {
            CompilingNode node = new CompilingNode(token.Data.ToString());
            token.Data = node;
        }

        /// <summary>
        /// Returns the CompilingNode built for the nonterminal at position index of the rule, or
        /// null when the rule has no such position. That null is what lets ReduceIfThenElse notice
        /// a missing else branch. The child is expected to be a reduction, since a terminal's Data
        /// holds a CompilingNode rather than a Reduction.
        /// </summary>
        private CompilingNode GetChildNode(Reduction reduction, int index)
        {
            if (reduction.Count() <= index)
                return null;
            var n = reduction[index].Data as Reduction;
            return n.Tag as CompilingNode;
        }

        /// <summary>
        /// Maps the production just reduced, identified by its table index in the grammar, to its
        /// node; the numeric RuleConstants values must match the loaded grammar table for the right
        /// case to be picked. Rules without a case return null, which leaves the reduction's Tag
        /// empty.
        /// </summary>
        private CompilingNode Reduce(Reduction reduction)
        {
            RuleConstants ruleId;

            ruleId = (RuleConstants)reduction.Parent.TableIndex();
            switch (ruleId)
            {

                #region PROGRAM
                // The top-level rule yields no node of its own.
                case RuleConstants.RULE_PROGRAM3: // <Program> ::= <VirguleExpr> Attention ne pas toucher
                    return null;
                #endregion PROGRAM

                #region FONCTIONS ARRAYS

                // VALEURDELISTE
                case RuleConstants.RULE_LISTEXP_LBRACE_RBRACE: // <ListExp> ::= '{' <ListEDeValeursArgs> '}'
                    // A ListNode here comes from the argument rules below and is returned
                    // unchanged; otherwise a single bare ValueListNode is wrapped in a new
                    // one-element ListNode.
                    if (GetChildNode(reduction, 1).Node is ListNode)
                        return GetChildNode(reduction, 1);
                    ValueListNode valueNodes = GetChildNode(reduction, 1).Node as ValueListNode;
                    ValueListNodeCollection values = new ValueListNodeCollection();
                    values.Add(valueNodes);
                    return new CompilingNode(new ListNode { ValueListNodes = values, NodeValueType = NodeValueType.ValueList });
                case RuleConstants.RULE_LISTEDEVALEURSARGS_SEMI: // <ListeDeValeurArgs> ::= <ValeurDeListe> ';' <ListeDeValeurArgs>
                    // Both sides are first read as single values, and whichever cast fails shows
                    // which side is already a ListNode.
                    ValueListNode valueNode1 = GetChildNode(reduction, 0).Node as ValueListNode;
                    ValueListNode valueNode2 = GetChildNode(reduction, 2).Node as ValueListNode;
                    if (valueNode1 == null)
                    {
                        // The left side is already a list, so the right value is appended to it
                        // and the same ListNode object is passed up.
                        ListNode listNode = GetChildNode(reduction, 0).Node as ListNode;
                        listNode.ValueListNodes.Add(valueNode2);
                        return new CompilingNode(listNode);
                    }

                    // When the right part is already a ListNode, the left value is put in front of it.
                    if (valueNode2 == null)
                    {
                        // The existing ListNode object is reused with a fresh collection, left
                        // value first. For {a;b;c}, where c was reduced to [c], b;[c] gives [b,c]
                        // and then a;[b,c] gives [a,b,c].
                        ListNode rightList = GetChildNode(reduction, 2).Node as ListNode;
                        ValueListNodeCollection merged = new ValueListNodeCollection { valueNode1 };
                        foreach (ValueListNode item in rightList.ValueListNodes)
                            merged.Add(item);
                        rightList.ValueListNodes = merged;
                        return new CompilingNode(rightList);
                    }

                    // Both sides are single values, so a new two-element list is built with the
                    // left value first: a;b gives [a,b].
                    ValueListNodeCollection values1 = new ValueListNodeCollection
                                                          {
                                                              valueNode1,
                                                              valueNode2
                                                          };

                    return new CompilingNode(new ListNode { ValueListNodes = values1, NodeValueType = NodeValueType.ValueList });
                case RuleConstants.RULE_LISTEDEVALEURSARGS: // <ListeDeValeurArgs> ::= <ValeurDeListe>
                    // A lone value becomes a one-element ListNode, so a parent rule can find a
                    // list on this side.
                    ValueListNode valueNode = GetChildNode(reduction, 0).Node as ValueListNode;
                    ValueListNodeCollection values2 = new ValueListNodeCollection();
                    values2.Add(valueNode);
                    return new CompilingNode(new ListNode { ValueListNodes = values2, NodeValueType = NodeValueType.ValueList });
                case RuleConstants.RULE_VALEURDELISTE_IDENTIFIANT: // <ValeurDeListe> ::= Identifiant
                    // The identifier text is kept as it is; unlike variables, list values are not
                    // checked by the NodeRecognizer.
                    Token valueToken = (Token)reduction[0];
                    string value = (valueToken.Data as CompilingNode).Text;
                    return new CompilingNode(new ValueListNode { Value = value, NodeValueType = NodeValueType.ValueList });


                #endregion FONCTIONS ARRAYS

                #region OPERATEUR
                 //<sialorsexp> ::= SIO ALORSS Exp 
                //					| SIO ALORSS ExpCondiif SINONN Exp 
                //					| SIO ALORSS ListExp SINONN ListExp
                case RuleConstants.RULE_SIALORSEXP_SI_ALORS_SINON: // <sialorsexp> ::= SIO ALORS ExpCondiif SINON Exp // SIO(c <= d + f) ALORS [10 ; 10 ; 20] SINON a / b
                case RuleConstants.RULE_SIALORSEXP_SI_ALORS:
                case RuleConstants.RULE_SIALORSSINONEXP_SI_ALORS_SINON: // <sialorssinonexp> ::= SIO ALORS ListExp SINON ListExp
                    // All three conditional forms share ReduceIfThenElse, which reads the
                    // condition and the two branches at fixed positions 1, 3 and 5.
                    return this.ReduceIfThenElse(reduction);

                 
			    //<OuExp> ::= Exp1 OUU Exp2
                case RuleConstants.RULE_OUEXP_OU: // Le "OU" logique.
                    // Infix operators all go through ReduceBinaryOperator, which takes the
                    // operands at positions 0 and 2, around the operator token, and types the node
                    // at once.
                    return this.ReduceBinaryOperator(reduction, BinaryOperator.Or);

                //<EtExp> ::= Exp1 ET Exp2
                case RuleConstants.RULE_ETEXP_ET: // Le "ET" logique.
                    return this.ReduceBinaryOperator(reduction, BinaryOperator.And);
		        
                //<CompExp> ::= Exp1 '>' Exp2
                case RuleConstants.RULE_COMPEXP_GT: // Comparaison plus grand que 
                    return this.ReduceBinaryOperator(reduction, BinaryOperator.Greater);

                //<CompExp> ::= Exp1 '<' Exp2
                case RuleConstants.RULE_COMPEXP_LT: // Comparaison plus petit que 
                    return this.ReduceBinaryOperator(reduction, BinaryOperator.Lower);

                //<CompExp> ::= Exp1 LTEQ Exp2
                case RuleConstants.RULE_COMPEXP_LTEQ: // Comparaison plus petit ou égal que
                    return this.ReduceBinaryOperator(reduction, BinaryOperator.LowerOrEqual);

                //<CompExp> ::= Exp1 GTEQ Exp2
                case RuleConstants.RULE_COMPEXP_GTEQ: // Comparaison plus grand ou égal que
                    return this.ReduceBinaryOperator(reduction, BinaryOperator.GreaterOrEqual);

                //<CompExp> ::= Exp1 EQ Exp2
                case RuleConstants.RULE_COMPEXP_EQ: // Comparaison égal 
                    return this.ReduceBinaryOperator(reduction, BinaryOperator.Equal);

                //<CompExp> ::= Exp1 LTGT Exp2
                case RuleConstants.RULE_COMPEXP_LTGT: // Comparaison pas égal 
                    return this.ReduceBinaryOperator(reduction, BinaryOperator.Diff);
                
                //<AddExp> ::= Exp1 '+' Exp2
                case RuleConstants.RULE_ADDEXP_PLUS: // Addition 
                    return this.ReduceBinaryOperator(reduction, BinaryOperator.Add);

                //<AthExp> ::= Exp1 '-' Exp2
                case RuleConstants.RULE_ADDEXP_MINUS: // Soustraction 
                    return this.ReduceBinaryOperator(reduction, BinaryOperator.Substract);
                
                case RuleConstants.RULE_MULTEXP_TIMES: // <MultExp> ::= Exp1 '*' Exp2
                    return this.ReduceBinaryOperator(reduction, BinaryOperator.Mult);

                case RuleConstants.RULE_MULTEXP_DIV: // <MultExp> ::= Exp1 '/' Exp2
                    return this.ReduceBinaryOperator(reduction, BinaryOperator.Div);

                case RuleConstants.RULE_UNAIREEXP_MINUS: // <UnaireExp> ::= '-' Exp
                    // Prefix operators take their operand at position 1, right after the '-' or
                    // NON token.
                    return this.ReduceUnaryLeftOperator(reduction, UnaryOperator.Minus);

                case RuleConstants.RULE_UNAIREEXP_NON: // <UnaireExp> ::= NON Exp
                    return this.ReduceUnaryLeftOperator(reduction, UnaryOperator.Not);
                                
                case RuleConstants.RULE_POWEREXP_CARET: // Puissance <PowerExp> ::= Exp1 '^' Exp2
                    return this.ReduceBinaryOperator(reduction, BinaryOperator.Power);
                #endregion OPERATEUR

                #region VALEUR
                case RuleConstants.RULE_VALUE_IDENTIFIANT: // <Value> ::= Identifiant
                    // A bare identifier is a variable reference and must be known to the
                    // NodeRecognizer.
                    return this.ReduceVariable(reduction);

                case RuleConstants.RULE_PERIODE_LBRACE_NOMBRE_DIV_NOMBRE_DIV_IDENTIFIANT_RBRACE: // <periode> ::= '{' Nombre '/' Nombre '/' Identifiant '}' 
                    // Date literal such as {15/3/x}, where x must name a variable that supplies
                    // the year.
                    return this.ReducePeriod(reduction);

                case RuleConstants.RULE_VALUE_NOMBRE: // <Value> ::= Nombre
                    // The number's text is converted to a decimal value inside ReduceConstant.
                    return this.ReduceConstant(reduction, NodeValueType.Numeric);

                case RuleConstants.RULE_VALUE_NULL: // <Value> ::= Null
                    // Null is a constant of type Null with a null value; the Equal and Diff rules
                    // in GetBinaryNodeType decide where that type is accepted.
                    return this.ReduceConstant(reduction, NodeValueType.Null);

                case RuleConstants.RULE_VALUE_VRAI: // <Value> ::= Vrai
                    // Boolean literals need no token text, so ReduceBoolean takes only the value.
                    return ReduceBoolean(true);

                case RuleConstants.RULE_VALUE_FAUX: // <Value> ::= Faux
                    return ReduceBoolean(false);


                case RuleConstants.RULE_VALUE_EXP_LPARAN_RPARAN: // <Value> ::= EXP '(' Exp ')'
                    // Function forms read their argument at position 2, after the function name
                    // and '('.
                    return this.ReduceUnaryFunction(reduction, UnaryOperator.Exp);

                case RuleConstants.RULE_VALUE_MAX_LPARAN_SEMI_RPARAN: // <Value> ::= MAX '(' Exp ';' Exp ')'
                    // For MAX ( a ; b ) the symbols are MAX, '(', a, ';', b and ')', so the
                    // operands sit at positions 2 and 4.
                    return this.ReduceBinaryFunction(reduction, BinaryOperator.Max);

                case RuleConstants.RULE_VALUE_MIN_LPARAN_SEMI_RPARAN: // <Value> ::= MIN '(' Exp ';' Exp ')'
                    return this.ReduceBinaryFunction(reduction, BinaryOperator.Min);

                case RuleConstants.RULE_VALUE_ISNULL_LPARAN_SEMI_RPARAN: // <Value> ::= ISNULL '(' Exp ';' Exp ')' -- Exp ';' Valeur Numerique
                    return this.ReduceBinaryFunction(reduction, BinaryOperator.IsNull);

                case RuleConstants.RULE_VALUE_ABS_LPARAN_RPARAN: // <Value> ::= ABS '(' Exp ')'
                    return this.ReduceUnaryFunction(reduction, UnaryOperator.Abs);

                case RuleConstants.RULE_VALUE_LPARAN_RPARAN: // <Value> ::= '(' <Exp> ')'
                    // Parentheses add no node: the inner expression's CompilingNode is passed up
                    // unchanged.
                    return this.GetChildNode(reduction, 1);
                #endregion VALEUR


//B6 EVO 273231 Ajout des mots-clés pour les tables -> paramètres accessibles dans une règle
                #region TABLE -> Parametres dans règle
                case RuleConstants.RULE_LISTARGS_IDENTIFIANT: // <ListArgs> ::= Identifiant
                    // The first criteria identifier starts a new TableNode.
                    return this.ReduceTable(reduction);

                case RuleConstants.RULE_LISTARGS_SEMI_IDENTIFIANT: // <ListArgs> := <ListArgs> ';' / Identifiant
                    // Each further criteria identifier is appended to the TableNode built so far,
                    // keeping source order.
                    return this.ReduceCriteriasTable(reduction);
                

                case RuleConstants.RULE_VALUE_IDENTIFIANT_LBRACKET_RBRACKET: // <Value> ::= Identifiant '[' <ListArgs> ']'
                    // The table name is applied last, once all its criteria are collected:
                    // T[c1;c2] adds c1, then c2, and only then names T.
                    return this.ReduceIdentifiantTable(reduction);

                #endregion TABLE -> Parametres dans règle


                default:
                    // Unlisted rules yield null, so their Tag carries no node.
                    return null;
            }
        }

        #endregion

        #region Utils

        /// <summary>
        /// Builds a BinaryNode from the two function arguments and types it with GetBinaryNodeType,
        /// which throws MatchTypeException for an unsupported pair; the reported position is that
        /// of the function name.
        /// </summary>
        private CompilingNode ReduceBinaryFunction(Reduction reduction, BinaryOperator binOperator)
        {
            var leftNode = this.GetChildNode(reduction, 2).Node;
            var rightNode = this.GetChildNode(reduction, 4).Node;
            BinaryNode binaryNode = new BinaryNode
                                        {
                                            LeftChild = leftNode,
                                            Operator = binOperator,
                                            RightChild = rightNode
                                        };
            this.GetBinaryNodeType(binaryNode, ((Token)reduction[0]).Position());
            return new CompilingNode(binaryNode);
        }

        /// <summary>
        /// Builds an infix BinaryNode and types it before returning, so an operand mismatch stops
        /// parsing at this rule, reported at the position of the rule's first symbol.
        /// </summary>
        private CompilingNode ReduceBinaryOperator(Reduction reduction, BinaryOperator binOperator)
        {
            var leftNode = this.GetChildNode(reduction, 0).Node;
            var rightNode = this.GetChildNode(reduction, 2).Node;
            BinaryNode binaryNode = new BinaryNode
            {
                LeftChild = leftNode,
                Operator = binOperator,
                RightChild = rightNode
            };

            Position position = ((Token)reduction[0]).Position();
            this.GetBinaryNodeType(binaryNode, position);
            return new CompilingNode(binaryNode);
        }

        /// <summary>
        /// Form NAME '(' Exp ')': the argument is at position 2, and GetUnaryNodeType checks its
        /// type.
        /// </summary>
        private CompilingNode ReduceUnaryFunction(Reduction reduction, UnaryOperator unaryOperator)
        {
            UnaryNode unaryNode = new UnaryNode
                                      {
                                          Operator = unaryOperator,
                                          Child = this.GetChildNode(reduction, 2).Node
                                      };
            Position position = ((Token)reduction[0]).Position();
            this.GetUnaryNodeType(unaryNode, position);
            return new CompilingNode(unaryNode);
        }

        /// <summary>
        /// Prefix form with the operand at position 1: for -x the child is x, and the type check
        /// requires x to be Numeric.
        /// </summary>
        private CompilingNode ReduceUnaryLeftOperator(Reduction reduction, UnaryOperator unaryLeftOperator)
        {
            UnaryNode unaryNode = new UnaryNode
                                      {
                                          Operator = unaryLeftOperator,
                                          Child = this.GetChildNode(reduction, 1).Node
                                      };
            Position position = ((Token)reduction[0]).Position();
            this.GetUnaryNodeType(unaryNode, position);
            return new CompilingNode(unaryNode);
        }

        /// <summary>
        /// Static because it needs no parser state; the value is stored as a Boolean constant.
        /// </summary>
        private static CompilingNode ReduceBoolean(bool value)
        {
            ConstantNode constBoolean = new ConstantNode
                                            {
                                                NodeValueType = NodeValueType.Boolean,
                                                Value = value
                                            };

            return new CompilingNode(constBoolean);
        }

        /// <summary>
        /// Only Numeric and Null are handled. For Numeric, the token text is parsed by
        /// CommonRule.ParseDecimal; any other type would leave Value null.
        /// </summary>
        private CompilingNode ReduceConstant(Reduction reduction, NodeValueType nodeValueType)
        {
            string text = (((Token)reduction[0]).Data as CompilingNode).Text;
            object value = null;
            switch (nodeValueType)
            {
                case NodeValueType.Numeric:
                    value = CommonRule.ParseDecimal(text);
                    break;
                case NodeValueType.Null:
                    value = null;
                    break;

            }

            ConstantNode constNumber = new ConstantNode
                                           {
                                               NodeValueType = nodeValueType,
                                               Value = value
                                           };
            return new CompilingNode(constNumber);
        }

        /// <summary>
        /// Reads the condition at position 1, the then branch at 3 and the else branch at 5. A rule
        /// with fewer than six symbols makes GetChildNode return null for the else branch, and
        /// MissingIfChild is then thrown at the first symbol's position. A complete node is typed
        /// by GetIfThenElseNodeType.
        /// </summary>
        private CompilingNode ReduceIfThenElse(Reduction reduction)
        {
            IfThenElseNode ifThenElseNode;
            var ifChild = this.GetChildNode(reduction, 1);
            var thenChild = this.GetChildNode(reduction, 3);
            var elseChild = this.GetChildNode(reduction, 5);
            Position position = ((Token)reduction[0]).Position();
            if (ifChild != null && thenChild != null && elseChild != null)
            {
                ifThenElseNode = new IfThenElseNode
                                         {
                                             IfChild = ifChild.Node,
                                             ThenChild = thenChild.Node,
                                             ElseChild = elseChild.Node
                                         };
                position = ((Token)reduction[0]).Position();
                this.GetIfThenElseNodeType(ifThenElseNode, position);
            }
            else
                throw new ParseException(position.Line, position.Column, BusinessErrorKindsPV.Parser.MissingIfChild);
            return new CompilingNode(ifThenElseNode);
        }

        /// <summary>
        /// Builds a VariableNode from the identifier text and asks the NodeRecognizer to resolve
        /// it; a false result raises UnknownVariableException with the identifier and its position.
        /// NodeValueType is not set here: the parent's type check reads the node as
        /// RecognizeVariableNode left it.
        /// </summary>
        private CompilingNode ReduceVariable(Reduction reduction)
        {
            CompilingNode variable = (((Token)reduction[0]).Data as CompilingNode);
            VariableNode variableNode = new VariableNode
                                            {
                                                LocalCode = variable.Text
                                            };
            if (!this._compiler.NodeRecognizer.RecognizeVariableNode(variableNode))
            {
                Position position = ((Token)reduction[0]).Position();
                throw new UnknownVariableException(position.Line, position.Column, variable.Text);
            }
            return new CompilingNode(variableNode);
        }

// B6 EVO 273231 Ajout des mots-clés pour les tables -> paramètres accessibles dans une règle
        private CompilingNode ReduceTable(Reduction reduction)
        {
            // A fresh criteria collection starts the table node; ReduceCriteriasTable appends
            // later criteria to it.
            TableNode tableNode=new TableNode {Criterias = new  CriteriaCollection() };
            Criteria criteria = new Criteria
            {
                CriteriaLocalCode = (((Token)reduction[0]).Data as CompilingNode).Text
            };
            // Each criteria code must be known to the NodeRecognizer; otherwise
            // UnknownVariableException names the unknown code.
            if (!this._compiler.NodeRecognizer.RecognizeCriteriaCode(criteria))
            {
                Position position = ((Token)reduction[0]).Position();
                throw new UnknownVariableException(position.Line, position.Column, criteria.CriteriaLocalCode);
            }

            tableNode.Criterias.Add(criteria);
            return new CompilingNode(tableNode);
        }

        private CompilingNode ReduceCriteriasTable(Reduction reduction)
        {
            // Reuses the TableNode from the left part of the list rather than copying it.
            TableNode tableNode = this.GetChildNode(reduction, 0).Node as TableNode;
            Criteria criteria = new Criteria
            {
                CriteriaLocalCode = (((Token)reduction[2]).Data as CompilingNode).Text
            };
            // The new identifier, at position 2 after ';', is checked the same way as the first
            // one.
            if (!this._compiler.NodeRecognizer.RecognizeCriteriaCode(criteria))
            {
                Position position = ((Token)reduction[0]).Position();
                throw new UnknownVariableException(position.Line, position.Column, criteria.CriteriaLocalCode);
            }
            tableNode.Criterias.Add(criteria);
            return new CompilingNode(tableNode);
        }

        private CompilingNode ReduceIdentifiantTable(Reduction reduction)
        {
            // The TableNode comes from the bracketed argument list at position 2. The identifier
            // at position 0 names the table, and the whole node is then checked with
            // RecognizeTableNode.
            TableNode tableNode = this.GetChildNode(reduction, 2).Node as TableNode;
            tableNode.LocalCode = (((Token)reduction[0]).Data as CompilingNode).Text;
            if (!this._compiler.NodeRecognizer.RecognizeTableNode(tableNode))
            {
                Position position = ((Token)reduction[0]).Position();
                throw new UnknownVariableException(position.Line, position.Column, tableNode.LocalCode);
            }
            return new CompilingNode(tableNode);
        }

        private CompilingNode ReducePeriod(Reduction reduction)
        {
            PeriodNode periodNode;
            // Texts are taken from '{' day '/' month '/' year '}' at positions 1, 3 and 5.
            string day = (((Token)reduction[1]).Data as CompilingNode).Text;
            string month = (((Token)reduction[3]).Data as CompilingNode).Text;
            CompilingNode yearNode = (((Token)reduction[5]).Data as CompilingNode);
            VariableNode variable = new VariableNode
            {
                LocalCode = yearNode.Text
            };
            // The year part is a variable, not a number, and must be known to the NodeRecognizer.
            if (!this._compiler.NodeRecognizer.RecognizeVariableNode(variable))
            {
                Position position = ((Token)reduction[5]).Position();
                throw new UnknownVariableException(position.Line, position.Column, yearNode.Text);
            }
            DateTime date;
            // Day and month are validated by parsing them, in invariant culture, together with the
            // current calendar year. {15/3/x} passes, {31/4/x} fails, and {29/2/x} passes only
            // when the current year is a leap year. A failure raises a lexical ParseException at
            // the '{'; after a success, the int.Parse calls work on the same texts.
            if (DateTime.TryParseExact(day + "/" + month + "/" + DateTime.Now.Year.ToString(CultureInfo.InvariantCulture),
                                  "d/M/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                periodNode = new PeriodNode
                                 {
                                     NodeValueType = NodeValueType.Date,
                                     Day = int.Parse(day, CultureInfo.InvariantCulture),
                                     Month = int.Parse(month, CultureInfo.InvariantCulture),
                                     Year = variable
                                 };
            else
            {
                Position position = ((Token)reduction[0]).Position();
                throw new ParseException(position.Line, position.Column, BusinessErrorKindsPV.Parser.Lexical);
            }
            return new CompilingNode(periodNode);
        }
        #endregion

        #region NodeType Method
     
        /// <summary>
        /// Sets NodeValueType from the operator and the two operand types, or throws
        /// MatchTypeException at the given position. Add accepts Numeric+Numeric giving Numeric,
        /// Date with Numeric on either side giving Date, and Alpha+Alpha giving Alpha. Mult and Div
        /// accept only Numeric, and And and Or accept only Boolean.
        /// </summary>
        private void GetBinaryNodeType(BinaryNode binaryNode, Position position)
        {
            NodeValueType left = binaryNode.LeftChild.NodeValueType;
            NodeValueType right = binaryNode.RightChild.NodeValueType;

            switch (binaryNode.Operator)
            {
                case BinaryOperator.Add:
                    switch (left)
                    {
                        case NodeValueType.Numeric:
                            switch (right)
                            {
                                case NodeValueType.Date:
                                    binaryNode.NodeValueType = NodeValueType.Date;
                                    return;
                                case NodeValueType.Numeric:
                                    binaryNode.NodeValueType = NodeValueType.Numeric;
                                    return;
                                default:
                                    throw new MatchTypeException(position.Line, position.Column);
                            }
                        case NodeValueType.Alpha:
                            switch (right)
                            {
                                case NodeValueType.Alpha:
                                    binaryNode.NodeValueType = NodeValueType.Alpha;
                                    return;
                                default:
                                    throw new MatchTypeException(position.Line, position.Column);
                            }
                        case NodeValueType.Date:
                            switch (right)
                            {
                                case NodeValueType.Numeric:
                                    binaryNode.NodeValueType = NodeValueType.Date;
                                    return;
                                default:
                                    throw new MatchTypeException(position.Line, position.Column);
                            }
                        default:
                            throw new MatchTypeException(position.Line, position.Column);
                    }
                case BinaryOperator.Substract:
                    switch (left)
                    {
                        case NodeValueType.Date:
                            switch (right)
                            {
                                case NodeValueType.Date:
                                    // Two dates subtract to a Numeric, while Date minus Numeric
                                    // stays a Date; Numeric minus Date is rejected.
                                    binaryNode.NodeValueType = NodeValueType.Numeric;
                                    return;
                                case NodeValueType.Numeric:
                                    binaryNode.NodeValueType = NodeValueType.Date;
                                    return;
                            }
                            throw new MatchTypeException(position.Line, position.Column);
                        case NodeValueType.Numeric:
                            switch (right)
                            {
                                case NodeValueType.Numeric:
                                    binaryNode.NodeValueType = NodeValueType.Numeric;
                                    return;
                            }
                            throw new MatchTypeException(position.Line, position.Column);
                    }
                    throw new MatchTypeException(position.Line, position.Column);
                case BinaryOperator.Mult:
                case BinaryOperator.Div:
                    switch (left)
                    {
                        case NodeValueType.Numeric:
                            switch (right)
                            {
                                case NodeValueType.Numeric:
                                    binaryNode.NodeValueType = NodeValueType.Numeric;
                                    return;
                                default:
                                    throw new MatchTypeException(position.Line, position.Column);
                            }
                        default:
                            throw new MatchTypeException(position.Line, position.Column);
                    }
                case BinaryOperator.And:
                case BinaryOperator.Or:
                    if (left != NodeValueType.Boolean || right != NodeValueType.Boolean)
                        throw new MatchTypeException(position.Line, position.Column);
                    binaryNode.NodeValueType = NodeValueType.Boolean;
                    return;
                case BinaryOperator.Equal:
                case BinaryOperator.Diff:
                    switch (left)
                    {
                        case NodeValueType.Boolean:
                        case NodeValueType.Date:
                        case NodeValueType.Numeric:
                        case NodeValueType.Null:
                            // Null on the right matches any of these types, but Null on the left
                            // needs Null on the right: a = Null passes for a Numeric a, while Null
                            // = a throws.
                            if (left != right && right != NodeValueType.Null)
                                throw new MatchTypeException(position.Line, position.Column);
                            break;
                        // Text and value lists compare with each other in either order, so an
                        // Alpha operand can be tested against a braced list such as {a;b}.
                        case NodeValueType.Alpha:
                            switch (right)
                            {
                                case NodeValueType.Alpha:
                                case NodeValueType.ValueList:
                                case NodeValueType.Null:
                                    break;
                                default:
                                    throw new MatchTypeException(position.Line, position.Column);
                            }
                            break;
                        case NodeValueType.ValueList:
                            switch (right)
                            {
                                case NodeValueType.ValueList:
                                case NodeValueType.Alpha:
                                case NodeValueType.Null:
                                    break;
                                default:
                                    throw new MatchTypeException(position.Line, position.Column);
                            }
                            break;
                        default:
                            throw new MatchTypeException(position.Line, position.Column);
                    }
                    // Every accepted equality or inequality yields a Boolean.
                    binaryNode.NodeValueType = NodeValueType.Boolean;
                    return;
                case BinaryOperator.Greater:
                case BinaryOperator.Lower:
                case BinaryOperator.LowerOrEqual:
                case BinaryOperator.GreaterOrEqual:
                    // Ordering needs two operands of the same type other than Boolean, so Numeric,
                    // Date, Alpha, ValueList and even Null pairs pass this check.
                    if (left != right || left == NodeValueType.Boolean)
                        throw new MatchTypeException(position.Line, position.Column);
                    binaryNode.NodeValueType = NodeValueType.Boolean;
                    return;
                case BinaryOperator.Max:
                case BinaryOperator.Min:
                    // MIN and MAX need matching types and accept only Date or Numeric; the result
                    // keeps that type.
                    if (left != right)
                        throw new MatchTypeException(position.Line, position.Column);
                    switch (left)
                    {
                        case NodeValueType.Date:
                            binaryNode.NodeValueType = NodeValueType.Date;
                            return;
                        case NodeValueType.Numeric:
                            binaryNode.NodeValueType = NodeValueType.Numeric;
                            return;
                    }
                    throw new MatchTypeException(position.Line, position.Column);
                case BinaryOperator.Power:
                    if (right != NodeValueType.Numeric)
                        throw new MatchTypeException(position.Line, position.Column);
                    if (left != NodeValueType.Numeric)
                        throw new MatchTypeException(position.Line, position.Column);
                    binaryNode.NodeValueType = NodeValueType.Numeric;
                    return;
                case BinaryOperator.IsNull:
                    // Both arguments must be Numeric, so a literal Null as either argument is
                    // rejected, because its type is Null.
                    if (right != NodeValueType.Numeric)
                        throw new MatchTypeException(position.Line, position.Column);

                    if (left != NodeValueType.Numeric)
                        throw new MatchTypeException(position.Line, position.Column);

                    binaryNode.NodeValueType = NodeValueType.Numeric;
                    return;
                default:
                    // Operators with no case here keep whatever NodeValueType the node already
                    // had.
                    return;
            }
        }

        /// <summary>
        /// Not needs a Boolean child, while Minus, Abs and Exp need a Numeric one. Each result has
        /// the same type as its child, and other operators leave NodeValueType unchanged.
        /// </summary>
        private void GetUnaryNodeType(UnaryNode unaryNode, Position position)
        {
            NodeValueType childValueType = unaryNode.Child.NodeValueType;
           UnaryOperator@operator = unaryNode.Operator;
            switch (@operator)
            {
                case UnaryOperator.Not:
                    if (childValueType != NodeValueType.Boolean)
                        throw new MatchTypeException(position.Line, position.Column);
                    unaryNode.NodeValueType = NodeValueType.Boolean;
                    return;
                case UnaryOperator.Minus:
                case UnaryOperator.Abs:
                case UnaryOperator.Exp:
                    if (childValueType != NodeValueType.Numeric)
                        throw new MatchTypeException(position.Line, position.Column);
                    unaryNode.NodeValueType = NodeValueType.Numeric;
                    return;
            }
        }

        /// <summary>
        /// The condition must be Boolean and both branches must share one type, which becomes the
        /// node's type; a Numeric then branch with a Null else branch throws.
        /// </summary>
        private void GetIfThenElseNodeType(IfThenElseNode ifThenElseNode, Position position)
        {
            if (ifThenElseNode.IfChild.NodeValueType != NodeValueType.Boolean)
                throw new MatchTypeException(position.Line, position.Column);
            if (ifThenElseNode.ThenChild.NodeValueType != ifThenElseNode.ElseChild.NodeValueType)
                throw new MatchTypeException(position.Line, position.Column);
            ifThenElseNode.NodeValueType = ifThenElseNode.ThenChild.NodeValueType;
        }




        #endregion
    }
}
