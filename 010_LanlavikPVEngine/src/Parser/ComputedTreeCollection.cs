/*
 * List of computed trees, with a constructor that adds each tree reference from an existing list
 * in order.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Parser {
	public class ComputedTreeCollection : List<ComputedTree> {
		public ComputedTreeCollection() : base() { }

		public ComputedTreeCollection(List<ComputedTree> computedTrees)
			: base() {
			foreach (ComputedTree ct in computedTrees) {
				this.Add(ct);
			}
		}
	}
}
