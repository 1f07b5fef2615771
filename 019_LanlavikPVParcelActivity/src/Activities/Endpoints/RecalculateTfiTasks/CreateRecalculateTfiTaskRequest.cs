namespace Lanlavik.PV.ParcelActivity.Activities.Endpoints.RecalculateTfiTasks;

/// <summary>
/// The farm and harvest year whose TFIs are to be recalculated.
/// </summary>
internal sealed record CreateRecalculateTfiTaskRequest(Guid HarvestYearId, Guid FarmId);
