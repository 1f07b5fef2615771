// Stand-in for the maker's framework helper Lanlavik.LambdaHelper: the name of the member of T an expression reads (the
// view and command properties of the modules name their member with it).
using System;
using System.Linq.Expressions;

namespace Lanlavik
{
    public static class LambdaHelper
    {
        /// <summary>The name of the member read by <paramref name="member"/>, e.g. "SettingsKind" for <c>module => module.SettingsKind</c>.</summary>
        public static string PropertyName<T>(Expression<Func<T, object>> member)
        {
            Expression body = member.Body is UnaryExpression unary && unary.NodeType == ExpressionType.Convert ? unary.Operand : member.Body;
            return body is MemberExpression memberExpression
                ? memberExpression.Member.Name
                : throw new ArgumentException("The expression does not read a member.", nameof(member));
        }
    }
}
