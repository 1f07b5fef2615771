/*
 * Leaf node for one identifier inside a braced list, kept as raw text in Value without a
 * recognizer check.
 */
namespace Lanlavik.PV.Engine.Parser
{
  public class ValueListNode:Node
    {
      #region Constructor

      public ValueListNode()
      {
          NodeType = NodeType.ValueListNode;
      }
      #endregion

      #region Properties
      public string Value
      {
          get;
          set;
      }
      #endregion
    }
}
