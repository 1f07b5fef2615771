// Stand-in for the maker's framework members of Lanlavik.Data.BusinessResult that set a violation on the member an expression names, and its global level.
using System;
using System.Linq;
using System.Linq.Expressions;
using Lanlavik.Data.Internal;

namespace Lanlavik.Data
{
    public static class BusinessResultMemberExtensions
    {
        /// <summary>
        /// Adds an error on the property named by <paramref name="member"/> (e.g. <c>() => entity.Quantity</c>),
        /// set on the entity that holds it; a member with no owning entity puts the error on the result itself.
        /// </summary>
        public static BusinessViolation AddError<T>(this BusinessResult businessResult, Expression<Func<T>> member, int errorKind, string message)
        {
            if (member.Body is MemberExpression memberExpression && memberExpression.Expression != null)
            {
                object entity = Expression.Lambda(memberExpression.Expression).Compile().DynamicInvoke();
                if (entity != null)
                    return businessResult.EntitiesRef[entity].PropertiesRef[memberExpression.Member.Name].Violations.Add(errorKind, BusinessViolationLevel.Error, message);
            }

            return businessResult.Violations.Add(errorKind, BusinessViolationLevel.Error, message);
        }

        extension(BusinessResult businessResult)
        {
            /// <summary>The most severe level of all the violations of the result; None when it has none.</summary>
            public BusinessViolationLevel GlobalLevel
            {
                get
                {
                    var levels = businessResult.AllViolations().Select(v => v.Level).ToList();
                    return levels.Count == 0 ? BusinessViolationLevel.None : levels.OrderByDescending(Severity).First();
                }
            }
        }

        /// <summary>Severity order of the levels, highest first: fatal and technical errors, blocking, errors, input to change, warnings.</summary>
        private static int Severity(BusinessViolationLevel level)
        {
            switch (level)
            {
                case BusinessViolationLevel.Fatal: return 7;
                case BusinessViolationLevel.TechnicalError: return 6;
                case BusinessViolationLevel.Blocking: return 5;
                case BusinessViolationLevel.Error:
                case BusinessViolationLevel.ERROR:
                case BusinessViolationLevel.MustCorrect: return 4;
                case BusinessViolationLevel.ModifyInput: return 3;
                case BusinessViolationLevel.Standard: return 2;
                case BusinessViolationLevel.Warning: return 1;
                default: return 0;
            }
        }
    }
}
