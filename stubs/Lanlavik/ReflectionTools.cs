// Stand-in for the maker's framework class Lanlavik.ReflectionTools: member names read from lambda expressions.
using System;
using System.Linq.Expressions;

namespace Lanlavik
{
    public static class ReflectionTools
    {
        /// <summary>The name of the member the expression ends on (o => o.A.B gives "B").</summary>
        public static string MemberName<T, TMember>(Expression<Func<T, TMember>> expression)
        {
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));
            Expression body = expression.Body;
            while (body is UnaryExpression unary)
                body = unary.Operand;
            if (body is MemberExpression member)
                return member.Member.Name;
            throw new ArgumentException("The expression does not end on a member.", nameof(expression));
        }
    }
}
