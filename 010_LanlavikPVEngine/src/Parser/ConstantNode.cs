/*
 * Parse-tree node holding a literal value of any type.
 */
namespace Lanlavik.PV.Engine.Parser {
	public class ConstantNode : Node {

		public ConstantNode()
			: base()  {
			this.NodeType = NodeType.ConstantNode;
		}

		public object Value { get; set; }
	}
}
