/*
 * Conditional tree node holding a condition and two branches; FormulaCompiler requires a Boolean
 * condition and gives the node its branches' shared type.
 */
namespace Lanlavik.PV.Engine.Parser
{
    public class IfThenElseNode: Node
    {
        #region Constructor

        public IfThenElseNode()
        {
            NodeType = NodeType.ConditionalNode;
        }
        #endregion

        #region Properties

        public Node IfChild { get; set; }
        public Node ThenChild { get; set; }
        public Node ElseChild { get; set; }

        #endregion
    }
}
