namespace Lanlavik.PV.Shared.Requests;

/// <summary>
/// Page and Limit together select one slice of a result set.
/// </summary>
public interface IPaginationRequest
{
    int Page { get; }
    int Limit { get; }
}
