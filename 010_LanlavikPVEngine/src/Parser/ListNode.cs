/*
 * Tree node for a braced list of identifiers; FormulaCompiler fills ValueListNodes in source
 * order.
 */
namespace Lanlavik.PV.Engine.Parser
{
  public class ListNode:Node
    {
      #region Constructor

      public ListNode()
      {
          NodeType = NodeType.ListNode;
      }
      #endregion

      #region Properties
      public ValueListNodeCollection  ValueListNodes { get; set; }
      #endregion
    }
}
