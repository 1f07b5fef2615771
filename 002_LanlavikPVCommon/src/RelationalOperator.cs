/*
 * Lists six comparisons, numbered 0 to 5, and tags each with a description key and the symbol
 * written in a condition, such as "!=" for NotEqualTo.
 */
using Lanlavik.Data;

namespace Lanlavik.PV.Common
{
    /// <summary>Comparison of a value with another; the data value is the operator as written in a condition.</summary>
    public enum RelationalOperator
    {
        [EnumValueDescription("RelationalOperator.EqualTo", "=")]
        EqualTo = 0,

        /// <summary>
        /// Equal, like GreaterOrEqual below, is an alias that shares its target's number and
        /// description arguments. Parsing either name gives the same value and the same symbol.
        /// </summary>
        [EnumValueDescription("RelationalOperator.EqualTo", "=")]
        Equal = EqualTo,

        [EnumValueDescription("RelationalOperator.NotEqualTo", "!=")]
        NotEqualTo = 1,

        [EnumValueDescription("RelationalOperator.LessThan", "<")]
        LessThan = 2,

        [EnumValueDescription("RelationalOperator.LessThanOrEqual", "<=")]
        LessThanOrEqual = 3,

        [EnumValueDescription("RelationalOperator.GreaterThan", ">")]
        GreaterThan = 4,

        [EnumValueDescription("RelationalOperator.GreaterThanOrEqual", ">=")]
        GreaterThanOrEqual = 5,

        [EnumValueDescription("RelationalOperator.GreaterThanOrEqual", ">=")]
        GreaterOrEqual = GreaterThanOrEqual,
    }
}
