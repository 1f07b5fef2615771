/*
 * Ordered list of variable nodes; the copying constructor adds each node of the given list in
 * turn, so later changes to that list itself don't alter this collection.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Parser
{
    #region class VariableNodeCollection
    public class VariableNodeCollection : List<VariableNode>
    {
        #region Constructor

        public VariableNodeCollection()
        {
        }

        public VariableNodeCollection(List<VariableNode> variableNodes)
        {
            foreach (VariableNode value in variableNodes)
            {
                Add(value);
            }
        }
        #endregion
    }
    #endregion
}
