/*
 * Requests that expose a sort string, which may be null.
 */
namespace Lanlavik.PV.Shared.Requests;

public interface ISortRequest
{
    string? Sort { get; }
}
