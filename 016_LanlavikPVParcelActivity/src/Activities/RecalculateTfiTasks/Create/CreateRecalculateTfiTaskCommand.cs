/*
 * Carries the harvest year, farm, domain, optional data set label and requesting user for creating
 * a recalculation task, and declares a Guid result.
 */
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Create;

public sealed record CreateRecalculateTfiTaskCommand(Guid HarvestYearId, Guid FarmId, int DomainId, string? DataSetLabel, Guid UserId)
    : ICommand<Guid>;
