/*
 * Declares one abstract visit method per concrete AstNode type; each node's Accept calls the
 * matching method with itself, so a subclass gets type-specific handling without casts.
 */
namespace Lanlavik.PV.Common.SqlParsing
{
    // Base class for visitors of expression and query nodes
    public abstract class NodeVisitor
    {
        public abstract void LiteralNull(LiteralNull node);
        public abstract void LiteralText(LiteralText node);
        public abstract void LiteralInteger(LiteralInteger node);
        public abstract void LiteralNumber(LiteralNumber node);
        public abstract void Field(Field node);
        public abstract void StarColumn(StarColumn node);
        public abstract void UnaryOperator(UnaryOperator node);
        public abstract void BinaryOperator(BinaryOperator node);
        public abstract void CaseNode(CaseNode node);
        public abstract void CountNode(CountNode node);
        public abstract void RowNumber(RowNumberNode node);
        public abstract void FunctionCall(FunctionCall node);
        public abstract void CastNode(CastNode node);
        /// <summary>
        /// Query is an AstNode too, so queries are visited like expressions; table kinds go through
        /// ITableVisitor instead.
        /// </summary>
        public abstract void Query(Query node);
        public abstract void ExpressionList(ExpressionList node);
        public abstract void LocalVariable(LocalVariable node);
    }
}
