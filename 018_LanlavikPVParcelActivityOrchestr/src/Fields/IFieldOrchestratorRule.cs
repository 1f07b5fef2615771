/*
 * Answers a yes-or-no ApiBusinessResult for a given HTTP method.
 */
using Lanlavik.PV.Shared;

namespace Lanlavik.PV.ParcelActivity.Orchestrator.Fields;

public interface IFieldOrchestratorRule
{
    public Task<ApiBusinessResult<bool>> CallHasRightAsync(HttpMethod method);
}
