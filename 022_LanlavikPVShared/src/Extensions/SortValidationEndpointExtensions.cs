using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Requests;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Lanlavik.PV.Shared.Extensions;

public static class SortValidationEndpointExtensions
{
    /// <summary>
    /// Refuses with a 400 problem answer a call whose sort (of its <see cref="ISortRequest"/>
    /// argument, else the "sort" query value) names anything but public properties of
    /// <typeparamref name="TSorted"/> (see <see cref="SortFieldAttribute.IsValidSort"/>).
    /// </summary>
    public static RouteHandlerBuilder WithSortValidation<TSorted>(this RouteHandlerBuilder builder)
        => builder.AddEndpointFilter(async (context, next) =>
        {
            var sort = context.Arguments.OfType<ISortRequest>().FirstOrDefault()?.Sort
                ?? context.HttpContext.Request.Query["sort"].FirstOrDefault();

            if (!SortFieldAttribute.IsValidSort(typeof(TSorted), sort))
            {
                return new List<Error> { Error.Validation("Sort", $"The sort '{sort}' is not valid: sort only on the fields of {typeof(TSorted).Name}, each with asc or desc.") }
                    .ToProblemResult();
            }

            return await next(context);
        });
}
