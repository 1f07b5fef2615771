using System;
#if PocketPC
using OpenNETCF.Text;
#else
#endif
using Lanlavik.Data;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Engine.Parser
{
    public interface INodeRecognizer
    {
        bool RecognizeVariableNode(VariableNode variableNode);
        bool RecognizeTableNode(TableNode tableNode);
        bool RecognizeCriteriaCode(Lanlavik.PV.Engine.Fertilizing.Criteria criteria);
    }

    public enum NodeValueType
    {
        [EnumValueDescription("", "1")]
        UnKnow,
        [EnumValueDescription("", "2")]
        Alpha,
        [EnumValueDescription("", "3")]
        Boolean,
        [EnumValueDescription("", "4")]
        Date,
        [EnumValueDescription("", "5")]
        Numeric,
        [EnumValueDescription("", "6")]
        Null,
        [EnumValueDescription("", "7")]
        ValueList

    }

    internal enum SymbolConstants : int
    {
        SYMBOL_EOF                           =  0, // (EOF)
        SYMBOL_ERROR                         =  1, // (Error)
        SYMBOL_COMMENT                       =  2, // Comment
        SYMBOL_NEWLINE                       =  3, // NewLine
        SYMBOL_NOUVELLELIGNE                 =  4, // NouvelleLigne
        SYMBOL_WHITESPACE                    =  5, // WhiteSpace
        SYMBOL_TIMESDIV                      =  6,
        SYMBOL_DIVTIMES                      =  7,
        SYMBOL_DIVDIV                        =  8,
        SYMBOL_MINUS                         =  9, // '-'
        SYMBOL_LPARAN                        = 10, // '('
        SYMBOL_RPARAN                        = 11, // ')'
        SYMBOL_TIMES                         = 12, // '*'
        SYMBOL_DIV                           = 13, // '/'
        SYMBOL_SEMI                          = 14, // ';'
        SYMBOL_LBRACKET                      = 15, // '['
        SYMBOL_RBRACKET                      = 16, // ']'
        SYMBOL_CARET                         = 17, // '^'
        SYMBOL_LBRACE                        = 18, // '{'
        SYMBOL_RBRACE                        = 19, // '}'
        SYMBOL_PLUS                          = 20, // '+'
        SYMBOL_LT                            = 21, // '<'
        SYMBOL_LTEQ                          = 22, // '<='
        SYMBOL_LTGT                          = 23, // '<>'
        SYMBOL_EQ                            = 24, // '='
        SYMBOL_GT                            = 25, // '>'
        SYMBOL_GTEQ                          = 26, // '>='
        SYMBOL_ABS                           = 27, // abs_kw
        SYMBOL_ALORS                         = 28, // alors_kw
        SYMBOL_ET                            = 29, // et_kw
        SYMBOL_EXP                           = 30, // exp_kw
        SYMBOL_FAUX                          = 31, // faux_kw
        SYMBOL_IDENTIFIANT                   = 32, // identifiant
        SYMBOL_ISNULL                        = 33, // isnull_kw
        SYMBOL_MAX                           = 34, // max_kw
        SYMBOL_MIN                           = 35, // min_kw
        SYMBOL_NOMBRE                        = 36, // nombre
        SYMBOL_NON                           = 37, // non_kw
        SYMBOL_NULL                          = 38, // null_kw
        SYMBOL_OU                            = 39, // ou_kw
        SYMBOL_SI                            = 40, // si_kw
        SYMBOL_SINON                         = 41, // sinon_kw
        SYMBOL_VRAI                          = 42, // vrai_kw
        SYMBOL_ADDEXP                        = 43, // AddExp
        SYMBOL_ADDEXPOULISTE                 = 44, // AddExpOuListe
        SYMBOL_COMPEXP                       = 45, // CompExp
        SYMBOL_COMPOULIST                    = 46, // CompOuList
        SYMBOL_ETEXP                         = 47, // EtExp
        SYMBOL_EXPRESSION                    = 48, // Expression
        SYMBOL_LISTARGS                      = 49, // ListArgs
        SYMBOL_LISTEXP                       = 50, // ListExp
        SYMBOL_LISTEDEVALEURSARGS            = 51, // ListEdeValeursArgs
        SYMBOL_MULTEXP                       = 52, // MultExp
        SYMBOL_OUEXP                         = 53, // OuExp
        SYMBOL_PERIODE                       = 54, // Periode
        SYMBOL_POWEREXP                      = 55, // PowerExp
        SYMBOL_PROGRAM                       = 56, // Program
        SYMBOL_SIALORSEXP                    = 57, // SiAlorsExp
        SYMBOL_SIALORSSINONEXP               = 58, // SiAlorsSinonExp
        SYMBOL_UNAIREEXP                     = 59, // UnaireExp
        SYMBOL_VALEURDELISTE                 = 60, // ValeurDeListe
        SYMBOL_VALUE                         = 61  // Value
    }

    internal enum RuleConstants : int
    {
        RULE_PROGRAM                                                    =  0, // Program ::= Expression
        RULE_PROGRAM2                                                   =  1, // Program ::= Program Expression
        RULE_PROGRAM3                                                   =  2, // Program ::= Program ListExp
        RULE_EXPRESSION                                                 =  3, // Expression ::= SiAlorsExp
        RULE_EXPRESSION2                                                =  4, // Expression ::= OuExp
        RULE_LISTEXP_LBRACE_RBRACE                                      =  5, // ListExp ::= '{' ListEdeValeursArgs '}'
        RULE_LISTEDEVALEURSARGS                                         =  6, // ListEdeValeursArgs ::= ValeurDeListe ListArgs
        RULE_LISTEDEVALEURSARGS_SEMI                                    =  7, // ListEdeValeursArgs ::= ValeurDeListe ';' ListArgs
        RULE_VALEURDELISTE_IDENTIFIANT                                  =  8, // ValeurDeListe ::= identifiant
        RULE_SIALORSEXP_SI_ALORS_SINON                                  =  9, // SiAlorsExp ::= si_kw Expression alors_kw SiAlorsSinonExp sinon_kw ListExp
        RULE_SIALORSEXP_SI_ALORS                                        = 10, // SiAlorsExp ::= si_kw Expression alors_kw ListExp
        RULE_SIALORSSINONEXP_SI_ALORS_SINON                             = 11, // SiAlorsSinonExp ::= si_kw Expression alors_kw SiAlorsSinonExp sinon_kw ListExp
        RULE_SIALORSSINONEXP                                            = 12, // SiAlorsSinonExp ::= ListExp
        RULE_OUEXP_OU                                                   = 13, // OuExp ::= OuExp ou_kw EtExp
        RULE_OUEXP                                                      = 14, // OuExp ::= EtExp
        RULE_ETEXP_ET                                                   = 15, // EtExp ::= EtExp et_kw CompExp
        RULE_ETEXP                                                      = 16, // EtExp ::= CompExp
        RULE_COMPEXP_GT                                                 = 17, // CompExp ::= AddExpOuListe '>' CompOuList
        RULE_COMPEXP_LT                                                 = 18, // CompExp ::= AddExpOuListe '<' CompOuList
        RULE_COMPEXP_LTEQ                                               = 19, // CompExp ::= AddExpOuListe '<=' CompOuList
        RULE_COMPEXP_GTEQ                                               = 20, // CompExp ::= AddExpOuListe '>=' CompOuList
        RULE_COMPEXP_EQ                                                 = 21, // CompExp ::= AddExpOuListe '=' CompOuList
        RULE_COMPEXP_LTGT                                               = 22, // CompExp ::= AddExpOuListe '<>' CompOuList
        RULE_COMPEXP                                                    = 23, // CompExp ::= AddExpOuListe
        RULE_ADDEXPOULISTE                                              = 24, // AddExpOuListe ::= AddExp
        RULE_ADDEXPOULISTE2                                             = 25, // AddExpOuListe ::= ListExp
        RULE_COMPOULIST                                                 = 26, // CompOuList ::= ListExp
        RULE_COMPOULIST2                                                = 27, // CompOuList ::= AddExp
        RULE_ADDEXP_PLUS                                                = 28, // AddExp ::= AddExp '+' MultExp
        RULE_ADDEXP_MINUS                                               = 29, // AddExp ::= AddExp '-' MultExp
        RULE_ADDEXP                                                     = 30, // AddExp ::= MultExp
        RULE_MULTEXP_TIMES                                              = 31, // MultExp ::= MultExp '*' UnaireExp
        RULE_MULTEXP_DIV                                                = 32, // MultExp ::= MultExp '/' UnaireExp
        RULE_MULTEXP                                                    = 33, // MultExp ::= UnaireExp
        RULE_UNAIREEXP_MINUS                                            = 34, // UnaireExp ::= '-' UnaireExp
        RULE_UNAIREEXP_NON                                              = 35, // UnaireExp ::= non_kw UnaireExp
        RULE_UNAIREEXP                                                  = 36, // UnaireExp ::= PowerExp
        RULE_POWEREXP_CARET                                             = 37, // PowerExp ::= Value '^' PowerExp
        RULE_POWEREXP                                                   = 38,
        RULE_VALUE_IDENTIFIANT                                          = 39, // Value ::= identifiant
        RULE_VALUE                                                      = 40,
        RULE_VALUE_NOMBRE                                               = 41, // Value ::= nombre
        RULE_VALUE_NULL                                                 = 42, // Value ::= null_kw
        RULE_VALUE_VRAI                                                 = 43, // Value ::= vrai_kw
        RULE_VALUE_FAUX                                                 = 44, // Value ::= faux_kw
        RULE_VALUE_IDENTIFIANT_LBRACKET_RBRACKET                        = 45, // Value ::= identifiant '[' ']'
        RULE_VALUE_EXP_LPARAN_RPARAN                                    = 46, // Value ::= exp_kw '(' Expression ')'
        RULE_VALUE_MAX_LPARAN_SEMI_RPARAN                               = 47, // Value ::= max_kw '(' ListExp ';' ListExp ')'
        RULE_VALUE_MIN_LPARAN_SEMI_RPARAN                               = 48, // Value ::= min_kw '(' ListExp ';' ListExp ')'
        RULE_VALUE_ABS_LPARAN_RPARAN                                    = 49, // Value ::= abs_kw '(' Expression ')'
        RULE_VALUE_ISNULL_LPARAN_SEMI_RPARAN                            = 50, // Value ::= isnull_kw '(' ListExp ';' ListExp ')'
        RULE_VALUE_LPARAN_RPARAN                                        = 51, // Value ::= '(' Expression ')'
        RULE_PERIODE_LBRACE_NOMBRE_DIV_NOMBRE_DIV_IDENTIFIANT_RBRACE    = 52, // Periode ::= '{' nombre '/' nombre '/' identifiant '}'
        RULE_LISTARGS_IDENTIFIANT                                       = 53, // ListArgs ::= identifiant
        RULE_LISTARGS_SEMI_IDENTIFIANT                                  = 54  // ListArgs ::= ';' identifiant
    }
}
