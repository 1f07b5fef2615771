/*
 * Carries paging and sort input for field specification queries, defaulting to page 1, limit 50
 * and an empty sort.
 */
using Lanlavik.PV.ParcelActivity.Fields.Entities;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ParcelActivity.Fields.Requests;

public record GetFieldSpecificationRequest(
    int Page = 1,
    int Limit = 50,
    [SortField(typeof(FieldSpecification))]
    string Sort = "") : IPaginationRequest, ISortRequest;
