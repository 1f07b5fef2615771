using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Domain.States;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.GetStatus;

/// <summary>
/// Where a TFI recalculation task stands (its stored state, status included).
/// </summary>
public sealed record GetRecalculateTfiTaskStatusQuery(Guid TaskId) : IQuery<RecalculateTfiTaskState>;
