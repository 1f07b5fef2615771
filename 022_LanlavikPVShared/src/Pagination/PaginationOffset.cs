/*
 * Holds one page of results with the total item count, page size and page number, built from
 * supplied items or as an empty page.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Shared.Pagination
{
    public record PaginationOffset<T> : IPaginationOffset<T>
    {
        public int Total { get; init; }
        public int Limit { get; init; }
        public int Page { get; init; }
        public IReadOnlyCollection<T> Results { get; init; }

        /// <summary>
        /// Arguments are stored as given, with no validation, so a null items or negative page size
        /// passes through unchanged.
        /// </summary>
        public static PaginationOffset<T> Create(IReadOnlyCollection<T> items, int totalItemsCount, int pageSize, int currentPage)
        {
            return new PaginationOffset<T>
            {
                Total = totalItemsCount,
                Limit = pageSize,
                Page = currentPage,
                Results = items
            };
        }

        /// <summary>
        /// Results is a shared empty array rather than null, so callers can enumerate it without a
        /// null check.
        /// </summary>
        public static PaginationOffset<T> CreateEmptyResults(int pageSize, int currentPage)
        {
            return new PaginationOffset<T>
            {
                Total = 0,
                Limit = pageSize,
                Page = currentPage,
                Results = Array.Empty<T>()
            };
        }
    }
}
