/*
 * Common base of all formula tree nodes: NodeType picks the Visitor branch, and NodeValueType
 * holds the type computed during compilation.
 */
namespace Lanlavik.PV.Engine.Parser
{
    #region abstract class Node
    public abstract class  Node
    {
        #region Properties

        public NodeValueType NodeValueType
        {
            get;
            set;
        }

        public NodeType NodeType
        {
            get;
            set;
        }
        #endregion
    }
    #endregion
}
