using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfis.Abstractions;
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfis.Domain;
using Lanlavik.PV.Shared.ErrorHandler;
using Microsoft.EntityFrameworkCore;

namespace Lanlavik.PV.ParcelActivity.Activities.RecalculateTfis;

/// <summary>
/// Recomputes the TFI (treatment frequency index) of every supply applied on the farm's fields during the harvest
/// year, in the domain: for each PV.ActionSupportSupplyTfi row that has a referential dose, the dose applied
/// (quantity per hectare of the worked surface) over the referential dose, times the share of the field that was
/// worked. The changes are saved by the caller's unit of work.
/// </summary>
internal sealed class RecalculateTfiService(ParcelActivityDbContext dbContext) : IRecalculateTfiService
{
    public async Task<Result> RecalculateTfiDataAsync(RecalculateTfiFilter filter, CancellationToken cancellationToken = default)
    {
        var rows = await (
            from tfi in dbContext.ActionSupportSupplyTfis
            join supply in dbContext.ActionSupportSupplies
                on new { tfi.ActionId, tfi.SupportId, tfi.SupplyId, tfi.DomainId } equals new { supply.ActionId, supply.SupportId, supply.SupplyId, supply.DomainId }
            join support in dbContext.ActionSupports
                on new { supply.SupportId, supply.ActionId, supply.DomainId } equals new { support.SupportId, support.ActionId, support.DomainId }
            join action in dbContext.Actions on support.ActionId equals action.Id
            join plot in dbContext.Plots on support.SupportId equals plot.SupportId
            where action.DomainId == filter.DomainId
                && action.HarvestYearId == filter.HarvestYearId
                && plot.FarmId == filter.FarmId
                && plot.DomainId == filter.DomainId
            select new { Tfi = tfi, supply.Quantity, support.WorkedSurface, PlotSurface = plot.Surface })
            .ToListAsync(cancellationToken);

        foreach (var row in rows)
        {
            if (row.Tfi.ReferentialDose is not > 0 || row.Quantity is null || row.WorkedSurface is not > 0)
            {
                continue;
            }

            var dosePerHectare = row.Quantity.Value / (row.WorkedSurface.Value / 10000m);
            var workedShare = row.PlotSurface > 0 ? row.WorkedSurface.Value / row.PlotSurface : 1m;
            row.Tfi.ComputedValue = Math.Round(dosePerHectare / row.Tfi.ReferentialDose.Value * workedShare, 7);
        }

        return Result.Success();
    }
}
