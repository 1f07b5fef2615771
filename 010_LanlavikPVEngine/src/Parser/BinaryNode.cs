/*
 * Parse-tree node that holds an operator and its left and right operands.
 */
namespace Lanlavik.PV.Engine.Parser {
	public class BinaryNode : Node {

		public BinaryNode()
			: base()  {
			this.NodeType = NodeType.BinaryNode;
		}


		public BinaryOperator Operator { get; set; }
		public Node LeftChild { get; set; }
		public Node RightChild { get; set; }
	}
}
