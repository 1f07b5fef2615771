/*
 * Holds either a text fragment or a parsed node; each constructor sets only one.
 */
namespace Lanlavik.PV.Engine.Parser {
	internal class CompilingNode {
		public Node Node { get; set; }
		public string Text { get; set; }

		public CompilingNode(string text) {
			this.Node = null;
			this.Text = text;
		}

		public CompilingNode(Node node) {
			this.Node = node;
		}

	}
}
