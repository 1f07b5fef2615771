/*
 * Tree node applying one UnaryOperator, such as negation, logical not, absolute value or
 * exponential, to a single child whose type FormulaCompiler checks.
 */
namespace Lanlavik.PV.Engine.Parser
{
    public class UnaryNode:Node
    {
        #region Constructor

        public UnaryNode()
        {
            NodeType = NodeType.UnaryNode;
        }
        #endregion

        #region Properties
        public UnaryOperator Operator
        {
            get;
            set;
        }

        public Node Child
        {
            get;
            set;
        }

        #endregion
    }
}
