/*
 * Builds a query string from the paging and sort fields of a filter.
 */
using Lanlavik.PV.Shared.Requests;
using Microsoft.AspNetCore.WebUtilities;
using System.Collections.Generic;

namespace Lanlavik.PV.Shared.Infrastructure.Extensions
{
    public static class PaginationAndSortFilterExtensions
    {
        public static string BuildUrlPaginatedAndSorted<TFilter>(this TFilter filter, string baseUrl) where TFilter : IPaginationRequest, ISortRequest
        {
            var queryParams = new Dictionary<string, string>
            {
                [nameof(filter.Page)] = filter.Page.ToString(),
                [nameof(filter.Limit)] = filter.Limit.ToString()
            };

            if (!string.IsNullOrWhiteSpace(filter.Sort))
            {
                queryParams[nameof(filter.Sort)] = filter.Sort.Trim();
            }

            // For baseUrl "farms", Page 2, Limit 20 and Sort " name ", this yields
            // "farms?Page=2&Limit=20&Sort=name", and a blank Sort is omitted. Values are
            // URL-encoded and appended with & when baseUrl already has a query.
            return QueryHelpers.AddQueryString(baseUrl, queryParams);
        }
    }
}
