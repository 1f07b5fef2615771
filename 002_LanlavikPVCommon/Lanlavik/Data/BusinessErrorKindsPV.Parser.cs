namespace Lanlavik.Data
{
    public static partial class BusinessErrorKindsPV
    {
        /// <summary>Errors of the formula compiler of the fertilizing engine (part 010, Parser).</summary>
        public static class Parser
        {
            /// <summary>A comment of the formula is not closed.</summary>
            public const int Comment = 30001;

            /// <summary>The parser met a state it cannot handle.</summary>
            public const int InternalParser = 30002;

            /// <summary>A character or a period ({d/m/year}) that the formula language does not know.</summary>
            public const int Lexical = 30003;

            /// <summary>The grammar tables are not loaded.</summary>
            public const int Grammar = 30004;

            /// <summary>The formula does not follow the grammar.</summary>
            public const int Syntax = 30005;

            /// <summary>The operands of an operator do not have the types it takes.</summary>
            public const int MatchType = 30006;

            /// <summary>An operator lacks one of its operands.</summary>
            public const int MissingChild = 30007;

            /// <summary>A SI lacks its condition, its ALORS or its SINON branch.</summary>
            public const int MissingIfChild = 30008;

            /// <summary>A variable, table or criterion the engine does not know.</summary>
            public const int UnknownVariable = 30009;
        }
    }
}
