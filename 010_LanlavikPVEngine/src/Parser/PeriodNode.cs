/*
 * Date node made of a fixed day and month plus a year variable; FormulaCompiler validates the day
 * and month before building it.
 */
namespace Lanlavik.PV.Engine.Parser
{
    public class PeriodNode:Node
    {
        #region Constructor
        public PeriodNode()
        {
            NodeType = NodeType.PeriodNode;
        }
        #endregion

        #region Properties

        public int Day { get; set; }
        public int Month { get; set; }
        public VariableNode Year { get; set; }
        #endregion
    }
}
