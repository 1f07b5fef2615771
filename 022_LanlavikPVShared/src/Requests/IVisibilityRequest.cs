/*
 * Requests that expose a VisibilityFilter, which, unlike the sort string, is not declared
 * nullable.
 */
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.Shared.Requests;

public interface IVisibilityRequest
{
    VisibilityFilter Visibility { get; }
}
