/*
 * Ordered list of list-value nodes; the second constructor adds each element of the given list in
 * turn, keeping order, into a new collection.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Parser
{
    public class ValueListNodeCollection : List<ValueListNode>
    {
        #region Constructor

        public ValueListNodeCollection()
        {
        }

        public ValueListNodeCollection(List<ValueListNode> values)
        {
            foreach (ValueListNode value in values)
            {
               Add(value);
            }
        }
        #endregion
    }
}
