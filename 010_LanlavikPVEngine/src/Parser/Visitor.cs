using System;

namespace Lanlavik.PV.Engine.Parser
{
    /// <summary>
    /// Base for walking the compiled tree. VisitNode sends each node to the matching abstract
    /// method by its NodeType. Binary and unary nodes go one step further, by operator. Children
    /// are not visited automatically, so each override must call VisitNode on the children it
    /// needs.
    /// </summary>
    public abstract class Visitor
    {

        #region Abstract
        /// <summary>
        /// Define operator constant node visitor
        /// </summary>
        /// <param name="constantNode">constant node</param>
        protected abstract void VisitConstantNode(ConstantNode constantNode);

        protected abstract void VisitIfThenElseNode(IfThenElseNode ifThenElseNode);

        protected abstract void VisitPeriodNode(PeriodNode periodNode);
       

        #region Define operator Binary visitors
        /// <summary>
        /// Define operator addition visitor
        /// </summary>
        /// <param name="binaryNode">Binary operator</param>
        protected abstract void VisitOperatorAdd(BinaryNode binaryNode);
        /// <summary>
        /// Define operator minus visitor
        /// </summary>
        /// <param name="binaryNode">Binary operator</param>
        protected abstract void VisitOperatorSubstract(BinaryNode binaryNode);
        
        /// <summary>
        /// Define operator time visitor
        /// </summary>
        /// <param name="binaryNode">Binary operator</param>
        protected abstract void VisitOperatorMult(BinaryNode binaryNode);

        /// <summary>
        /// Define operator div visitor
        /// </summary>
        /// <param name="binaryNode">Binary operator</param>
        protected abstract void VisitOperatorDiv(BinaryNode binaryNode);
        /// <summary>
        /// Define operator and visitor
        /// </summary>
        /// <param name="binaryNode">Binary operator</param>
        protected abstract void VisitOperatorAnd(BinaryNode binaryNode);
        /// <summary>
        /// Define operator or visitor
        /// </summary>
        /// <param name="binaryNode">Binary operator</param>
        protected abstract void VisitOperatorOr(BinaryNode binaryNode);

         /// <summary>
        /// Define operator equal visitor
        /// </summary>
        /// <param name="binaryNode">Binary operator</param>
        protected abstract void VisitOperatorEqual(BinaryNode binaryNode);

        /// <summary>
        /// Define operator diff visitor
        /// </summary>
        /// <param name="binaryNode">Binary operator</param>
        protected abstract void VisitOperatorDiff(BinaryNode binaryNode);

        /// <summary>
        /// Define operator greater visitor
        /// </summary>
        /// <param name="binaryNode">Binary operator</param>
        protected abstract void VisitOperatorGreater(BinaryNode binaryNode);

        /// <summary>
        /// Define operator lower visitor
        /// </summary>
        /// <param name="binaryNode">Binary operator</param>
        protected abstract void VisitOperatorLower(BinaryNode binaryNode);

         /// <summary>
        /// Define operator lowerOrEqual visitor
        /// </summary>
        /// <param name="binaryNode">Binary operator</param>
        protected abstract void VisitOperatorLowerOrEqual(BinaryNode binaryNode);

         /// <summary>
        /// Define operator greaterOrEqual visitor
        /// </summary>
        /// <param name="binaryNode">Binary operator</param>
        protected abstract void VisitOperatorGreaterOrEqual(BinaryNode binaryNode);

        /// <summary>
        /// Define operator max visitor
        /// </summary>
        /// <param name="binaryNode">Binary operator</param>
        protected abstract void VisitOperatorMax(BinaryNode binaryNode);
       ///<summary>
       /// BPFEEVOLUTION#22829 : Function MIN visitor
       ///</summary>
       protected abstract void VisitOperatorMin(BinaryNode binaryNode);
        /// <summary>
        /// Define operator power visitor
        /// </summary>
        /// <param name="binaryNode">Binary operator</param>
        protected abstract void VisitOperatorPower(BinaryNode binaryNode);

        /// <summary>
        /// Define operator isnull visitor
        /// </summary>
        /// <param name="binaryNode">Binary operator</param>
        protected abstract void VisitOperatorIsnull(BinaryNode binaryNode);

        #endregion Define operator Binary visitors

        #region Define operator Unary visitors

        /// <summary>
        /// Define operator not visitor
        /// </summary>
        /// <param name="unaryNode">Unary operator</param>
        protected abstract void VisitOperatorNot(UnaryNode unaryNode);

        /// <summary>
        /// Define operator minus visitor
        /// </summary>
        /// <param name="unaryNode">Unary operator</param>
        protected abstract void VisitOperatorMinus(UnaryNode unaryNode);

        /// <summary>
        /// Define operator abs visitor
        /// </summary>
        /// <param name="unaryNode">Unary operator</param>
        protected abstract void VisitOperatorAbs(UnaryNode unaryNode);

        protected abstract void VisitOperatorExp(UnaryNode unaryNode);

        #endregion Define operator Unary visitors

        protected abstract void VisitVariableNode(VariableNode variableNode);
        
        protected abstract void VisitListNode(ListNode listNode);
        protected abstract void VisitTableNode(TableNode tableNode);
        protected abstract void VisitValueListNode(ValueListNode valueListNode);
#endregion

         /// <summary>
        /// Define visitor
        /// </summary>
        /// <param name="node">Node</param>
        protected void VisitNode(Node node)
        {
            // Dispatch uses NodeType, not the runtime class. A node whose NodeType does not match
            // its class reaches the handler as null.
            var nodeType = node.NodeType;
            switch (nodeType)
            {
                #region Case VariableNode
                case NodeType.VariableNode:
                    var variableNode = node as VariableNode;
                    this.VisitVariableNode(variableNode);
                    break;
                #endregion Case VariableNode
                #region Case BinaryNode
                case NodeType.BinaryNode:
                    var binaryNode = node as BinaryNode;
                    this.VisitBinaryNode(binaryNode);
                    break;
                #endregion Case BinaryNode
                #region Case ConstantNode
                case NodeType.ConstantNode:
                    var constantNode = node as ConstantNode;
                    this.VisitConstantNode(constantNode);
                    break;
                #endregion Case ConstantNode
                case NodeType.TableNode:
                    var tableNode = node as TableNode;
                    this.VisitTableNode(tableNode);
                    break;
                #region Case IfThenElseNode
                case NodeType.ConditionalNode:
                    var ifThenElseNode = node as IfThenElseNode;
                    this.VisitIfThenElseNode(ifThenElseNode);
                    break;
                #endregion Case IfThenElseNode
                #region Case ValueListNode
                case NodeType.ValueListNode:
                    var valueListNode = node as ValueListNode;
                    this.VisitValueListNode(valueListNode);
                    break;
                #endregion Case ValueListNode
                #region Case ListNode
                case NodeType.ListNode:
                    var listNode = node as ListNode;
                    this.VisitListNode(listNode);
                    break;
                #endregion Case ListNode
                #region Case UnaryNode
                case NodeType.UnaryNode:
                    var unaryNode = node as UnaryNode;
                    this.VisitUnaryNode(unaryNode);
                    break;
                #endregion Case UnaryNode
                #region Case PeriodNode
                case NodeType.PeriodNode:
                    var periodNode = node as PeriodNode;
                    this.VisitPeriodNode(periodNode);
                    break;
                    #endregion Case PeriodNode
            }

        }

        /// <summary>
        /// Visit a binary node
        /// </summary>
        /// <param name="binaryNode">Binary node to visit</param>
        private void VisitBinaryNode(BinaryNode binaryNode)
        {
            switch (binaryNode.Operator)
            {
                case BinaryOperator.Add:
                    this.VisitOperatorAdd(binaryNode);
                    break;
                case BinaryOperator.Substract:
                    this.VisitOperatorSubstract(binaryNode);
                    break;
                case BinaryOperator.Mult:
                    this.VisitOperatorMult(binaryNode);
                    break;
                case BinaryOperator.Div:
                    this.VisitOperatorDiv(binaryNode);
                    break;
                case BinaryOperator.And:
                    this.VisitOperatorAnd(binaryNode);
                    break;
                case BinaryOperator.Or:
                    this.VisitOperatorOr(binaryNode);
                    break;
                case BinaryOperator.Equal:
                    this.VisitOperatorEqual(binaryNode);
                    break;
                case BinaryOperator.Diff:
                    this.VisitOperatorDiff(binaryNode);
                    break;
                case BinaryOperator.Greater:
                    this.VisitOperatorGreater(binaryNode);
                    break;
                case BinaryOperator.Lower:
                    this.VisitOperatorLower(binaryNode);
                    break;
                case BinaryOperator.LowerOrEqual:
                    this.VisitOperatorLowerOrEqual(binaryNode);
                    break;
                case BinaryOperator.GreaterOrEqual:
                    this.VisitOperatorGreaterOrEqual(binaryNode);
                    break;
                case BinaryOperator.Max:
                    this.VisitOperatorMax(binaryNode);
                    break;
                case BinaryOperator.Min:
                    this.VisitOperatorMin(binaryNode);
                    break;
                case BinaryOperator.Power:
                    this.VisitOperatorPower(binaryNode);
                    break;
                case BinaryOperator.IsNull:
                    this.VisitOperatorIsnull(binaryNode);
                    break;
                // An operator without its own visit method throws here rather than being skipped.
                default:
                    throw new NotImplementedException();
            }
        }


        /// <summary>
        /// Visit un unary node
        /// </summary>
        /// <param name="unaryNode">unary node to visit</param>
        private void VisitUnaryNode(UnaryNode unaryNode)
        {
            switch (unaryNode.Operator)
            {
                case UnaryOperator.Not:
                    this.VisitOperatorNot(unaryNode);
                    break;
                case UnaryOperator.Minus:
                    this.VisitOperatorMinus(unaryNode);
                    break;
                case UnaryOperator.Abs:
                    this.VisitOperatorAbs(unaryNode);
                    break;
                case UnaryOperator.Exp:
                    this.VisitOperatorExp(unaryNode);
                    break;
                // Same rule as for binary operators: an operator with no handler throws.
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
