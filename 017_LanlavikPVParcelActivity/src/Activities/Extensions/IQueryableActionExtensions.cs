/*
 * Adds EF Core Include chains to an action query according to the flags set in an
 * ActivityLoadingLevel, so callers load only the related data they ask for. The flags are first
 * folded into booleans, and then each boolean adds its own Include paths. Including the same
 * navigation more than once, such as ActionSupports, is merged by EF Core rather than joined
 * twice. The query is returned without being executed.
 */
using System.Linq.Expressions;

using Microsoft.EntityFrameworkCore;

using Lanlavik.PV.ParcelActivity.Activities.Enums;
using Lanlavik.PV.ParcelActivity.Activities.Models;


namespace Lanlavik.PV.ParcelActivity.Activities.Extensions;

/// <summary>
/// Extensions methods for <see cref="IQueryable{TEntity}"/> of <see cref="ActionEntity"/>
/// </summary>
internal static class IQueryableActionExtensions
{
    /// <summary>
    /// Included entities related to loading level
    /// </summary>
    /// <param name="query">query to include related entities</param>
    /// <param name="loadingLevel">wanted loading level</param>
    /// <returns>includeded query</returns>
    public static IQueryable<ActionEntity> IncludeByLoadingLevel(this IQueryable<ActionEntity> query, ActivityLoadingLevel loadingLevel = ActivityLoadingLevel.All)
    {
        // Enum.HasFlag is true only when every bit of All is present, so with the default argument
        // every load flag below is true and every branch applies.
        var loadAll = loadingLevel.HasFlag(ActivityLoadingLevel.All);
        var loadSupport = loadAll || loadingLevel.HasFlag(ActivityLoadingLevel.Support);
        // Every supply-related flag, including the batch-number and TFI flags, implies loadSupply
        // because their paths hang under ActionSupplies or ActionSupportSupplies. For example,
        // passing only SupportSupplyTfi sets both loadSupply and loadSupplyTfi, so the supply
        // branch and the TFI branch both add includes.
        var loadSupply = loadAll || loadingLevel.HasFlag(ActivityLoadingLevel.Supply) || loadingLevel.HasFlag(ActivityLoadingLevel.SupportSupply) || loadingLevel.HasFlag(ActivityLoadingLevel.SupportSupplySuppliBatchNumber) ||
            loadingLevel.HasFlag(ActivityLoadingLevel.SupplySupplyBatchNumber) || loadingLevel.HasFlag(ActivityLoadingLevel.SupportSupplyTfi);
        var loadSupplyTfi = loadAll || loadingLevel.HasFlag(ActivityLoadingLevel.SupportSupplyTfi);
        var loadHarvest = loadAll || loadingLevel.HasFlag(ActivityLoadingLevel.Harvest);
        var loadSupportEquipment = loadAll || loadingLevel.HasFlag(ActivityLoadingLevel.SupportEquipment);
        var loadSupportThird = loadAll || loadingLevel.HasFlag(ActivityLoadingLevel.SupportThird);
        if (loadAll || loadSupport)
            query = query
                .Include(a => a.ActionWeather).ThenInclude(aw => aw.WeatherKind)
                .Include(a => a.ActionSupports).ThenInclude(asup => asup.GrowthStage);
        // Each support-side flag reaches its data through ActionSupports, so the Support and its
        // Plots are loaded whenever any of those flags is requested.
        if(loadAll || loadSupport || loadSupply || loadHarvest || loadSupportEquipment || loadSupportThird)
            query = query
                .Include(a => a.ActionSupports).ThenInclude(asup => asup.Support).ThenInclude(s => s.Plots);
        if (loadAll || loadSupply)
            query = query
                .Include(a => a.ActionSupplies)
                .Include(a => a.ActionSupports).ThenInclude(asup => asup.ActionSupportSupplies);
        // Batch numbers follow either the SupplySupplyBatchNumber or the
        // SupportSupplySuppliBatchNumber flag here.
        if (loadAll || loadingLevel.HasFlag(ActivityLoadingLevel.SupplySupplyBatchNumber) || loadingLevel.HasFlag(ActivityLoadingLevel.SupportSupplySuppliBatchNumber))
            query = query
                .Include(a => a.ActionSupplies).ThenInclude(asu => asu.ActionSupplySupplyBatchNumbers);
        // loadSupplyTfi already folds in loadAll, so this branch needs no separate check.
        if (loadSupplyTfi)
            query = query
                .Include(a => a.ActionSupports).ThenInclude(asup => asup.ActionSupportSupplies).ThenInclude(assu => assu.ActionSupportSupplyTfi);
        if (loadAll || loadHarvest)
            query = query
                .Include(a => a.ActionSupports).ThenInclude(asup => asup.ActionSupportHarvests).ThenInclude(ash => ash.ActionSupportHarvestMovements);
        if (loadAll || loadSupportEquipment)
            query = query
                .Include(a => a.ActionSupports).ThenInclude(asup => asup.ActionSupportEquipments);
        if (loadAll || loadSupportThird)
            query = query
                .Include(a => a.ActionSupports).ThenInclude(asup => asup.ActionSupportThirds);
        // No query reaches the database here; the includes take effect when the caller enumerates
        // or materialises the result.
        return query;
    }
}
