namespace Lanlavik.PV.Shared.Requests;

/// <summary>
/// Page and Limit together select one slice of a result set.
/// </summary>
public interface IPaginationRequest
{
    /// <summary>The first page; also the page read when none is asked.</summary>
    const int MinimumPageValue = 1;

    /// <summary>The limit read when none is asked (as GetBoundedPagination).</summary>
    const int DefaultLimit = 50;

    int Page { get; }
    int Limit { get; }
}
