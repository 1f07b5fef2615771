using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ParcelActivity.Orchestrator.Fields.FieldSpecifications;

/// <summary>
/// Paging and sort of a field's specifications, read from the query string and handed on to the
/// ParcelActivity API (its GetFieldSpecificationRequest). Defaults to page 1, a limit of 50 and an
/// empty sort.
/// </summary>
public record GetFieldSpecificationsRequest(
    int Page = 1,
    int Limit = 50,
    string Sort = "") : IPaginationRequest, ISortRequest;
