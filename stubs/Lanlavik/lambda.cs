// Stand-in for the maker's framework helper Lanlavik.lambda: the name of the member an expression reads
// (the rules of 006/Right reach it through their enclosing namespace).
using System;
using System.Linq.Expressions;

namespace Lanlavik
{
    public static class lambda
    {
        /// <summary>The name of the member read by <paramref name="member"/>, e.g. "Name" for <c>() => third.ThirdDescription.Name</c>.</summary>
        public static string Name<T>(Expression<Func<T>> member)
        {
            Expression body = member.Body is UnaryExpression unary && unary.NodeType == ExpressionType.Convert ? unary.Operand : member.Body;
            return body is MemberExpression memberExpression
                ? memberExpression.Member.Name
                : throw new ArgumentException("The expression does not read a member.", nameof(member));
        }
    }
}
