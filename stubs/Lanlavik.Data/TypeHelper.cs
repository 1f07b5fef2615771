// Stand-in for the maker's framework class Lanlavik.Data.TypeHelper: names of the members of a type, read from expressions
// (a column read under the name of the entity's property).
using System;
using System.Linq.Expressions;

namespace Lanlavik.Data
{
    public static class TypeHelper
    {
        /// <summary>The name of the member the expression reads (p => p.Name gives "Name"), through a conversion of its
        /// value if any.</summary>
        public static string GetMemberName<T, TMember>(Expression<Func<T, TMember>> expression)
        {
            ArgumentNullException.ThrowIfNull(expression);
            Expression body = expression.Body;
            while (body is UnaryExpression unary && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
            {
                body = unary.Operand;
            }

            if (body is MemberExpression member)
            {
                return member.Member.Name;
            }

            throw new ArgumentException("The expression reads no member of the type.", nameof(expression));
        }
    }
}
