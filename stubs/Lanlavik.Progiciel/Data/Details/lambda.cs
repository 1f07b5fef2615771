// Stand-in for the maker's framework helper Lanlavik.Progiciel.Data.Details.lambda: the name of the member an expression reads.
using System;
using System.Linq.Expressions;

namespace Lanlavik.Progiciel.Data.Details
{
    public static class lambda
    {
        /// <summary>The name of the member read by <paramref name="member"/>, e.g. "Name" for <c>() => third.ThirdDescription.Name</c>.</summary>
        public static string Name<T>(Expression<Func<T>> member) => Lanlavik.lambda.Name(member);
    }
}
