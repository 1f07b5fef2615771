namespace Lanlavik.PV.Common
{
    public partial class QueryBuilderHelper
    {
        /// <summary>
        /// The operands a join names: a column join is written one indent level in, as the builders' other joins are.
        /// </summary>
        public static class OperandType
        {
            public const int Column = 1;
        }
    }
}
