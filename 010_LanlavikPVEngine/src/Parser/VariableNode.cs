/*
 * Tree node for a named variable; FormulaCompiler sets LocalCode from the formula text, and the
 * NodeRecognizer then resolves it.
 */
namespace Lanlavik.PV.Engine.Parser
{
    public class VariableNode : Node
    {
        #region Constructor

        public VariableNode()
        {
            NodeType = NodeType.VariableNode;
        }
        #endregion

        #region Properties

        public string Code
        {
            get;
            set;
        }

        public string LocalCode
        {
            get;
            set;
        }

        #endregion
    }
}
