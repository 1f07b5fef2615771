/*
 * Builds the phyto (plant-protection) view of an activity from action supports and action
 * supplies, adding phyto referential data, treatment kind, target, unit and per-plot worked-field
 * details. The public entry either takes the phyto ids directly or derives them through the
 * generic supply service's per-category grouping. It then loads phytos, treatment kinds, targets
 * and units through cached adapters and builds one PhytoActivity per loaded phyto. Per-plot
 * details come from a separate pass over action supports, which computes a dose for each supply on
 * each plot. The class keeps no state of its own beyond the injected services and one constant
 * category.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.DTOEntities;
using Lanlavik.PV.ParcelActivity.Activities.Enums;
using Lanlavik.PV.ParcelActivity.Adapters;

namespace Lanlavik.PV.ParcelActivity.Activities.Services.Supplies;

/// <summary>
/// Service responsible for providing contextual information about <see cref="PhytoActivity"/> (e.g. referentials, units, treatment kinds, targets)
/// </summary>
/// <param name="activitySupplyService"> Service providing generic supply methods </param>
/// <param name="phytoAdapter"> <inheritdoc cref="IPhytoAdapter"/> </param>
/// <param name="unitAdapter"><inheritdoc cref="IUnitAdapter"/></param>
/// <param name="treatmentKindAdapter"><inheritdoc cref="ITreatmentKindAdapter"/></param>
/// <param name="targetAdapter"><inheritdoc cref="ITargetAdapter"/></param>
internal sealed class ActivityPhytoService(IActivitySupplyService activitySupplyService,
                                           IPhytoAdapter phytoAdapter,
                                           IUnitAdapter unitAdapter,
                                           ITreatmentKindAdapter treatmentKindAdapter,
                                           ITargetAdapter targetAdapter)
    : IActivityPhytoService
{
    #region Private fields

    /// <summary>
    /// Used as the lookup key into the grouped supply ids and, cast to int, as the SupplyCategory
    /// stored on each built PhytoActivity, so both places always agree.
    /// </summary>
    private const SupplyCategories PhytoCategory = SupplyCategories.Phyto;


    #endregion

    #region IActivityPhytoService methods

    /// <summary>
    /// Overload that finds the phyto ids itself before delegating to the overload that takes
    /// explicit ids.
    /// </summary>
    public async Task<IReadOnlyCollection<PhytoActivity>> ToActivityPhytosAsync(IEnumerable<ActionSupportDTO> actionSupports,
                                                                                IEnumerable<ActionSupplyDTO> actionSupplies,
                                                                                Guid userId,
                                                                                CancellationToken cancellationToken = default)
    {
        // When the grouping has no Phyto entry, an empty collection is returned at once, so none
        // of the adapters are called.
        if(!(await activitySupplyService.GetSupplyIdsGroupedByCategoryIdAsync(actionSupports, actionSupplies, cancellationToken))
                                        .TryGetValue(PhytoCategory, out var phytoIds))
        { return []; }

        // The set passed on is the Phyto group of the dictionary returned by the supply service.
        return await ToActivityPhytosAsync(actionSupports, actionSupplies, phytoIds, userId, cancellationToken);
    }

    /// <summary>
    /// Each lookup is awaited in turn. The unit lookup has to follow the phyto lookup because its
    /// unit ids come from the loaded phyto data. The result holds one entry per phyto the adapter
    /// returns, not per requested id. Missing treatment kind, target or unit entries leave those
    /// properties null, and a phyto with no worked fields gets an empty list.
    /// </summary>
    public async Task<IReadOnlyCollection<PhytoActivity>> ToActivityPhytosAsync(IEnumerable<ActionSupportDTO> actionSupports,
                                                                                IEnumerable<ActionSupplyDTO> actionSupplies,
                                                                                IReadOnlySet<Guid> phytoIds,
                                                                                Guid userId,
                                                                                CancellationToken cancellationToken = default)
    {
        // Get Phyto data
        var phytoData = await phytoAdapter.GetPhytosCachedAsync(phytoIds, userId, cancellationToken: cancellationToken);

        // Get Treatment Kind data
        var treatmentKindByPhytoId = await GetTreatmentKindByPhytoIdAsync(actionSupplies, phytoIds, userId, cancellationToken);

        // Get Targets data
        var targetByPhytoId = await GetTargetByPhytoIdAsync(actionSupplies, phytoIds, userId, cancellationToken);

        // Get SupplyActivityUnit data
        var supplyActivityUnitByUnitId = await activitySupplyService.GetSupplyActivityUnitsAsync(phytoData.Select(a => a.UnitId).ToHashSet(),
                                                                                                 cancellationToken: cancellationToken);

        //Get all actionSupports linked to plot of all actionSupplies linked to phyto to get workedField data
        var workedFieldsDetailBySupplyId = await GetWorkedFieldsByPhytoIdAsync(actionSupports, phytoIds, cancellationToken);

        // Build PhytoActivity data
        var phytos = phytoData.Select(phyto => new PhytoActivity
                              {
                                  Id = phyto.Id,
                                  Name = phyto.Name,
                                  SupplyCode = phyto.SupplyCode,
                                  SingleIdCode = phyto.SingleIdCode,
                                  SupplyCategory = (int)PhytoCategory,
                                  ReferentialId = phyto.ReferentialId,
                                  ReferentialName = phyto.ReferentialName,
                                  FamilyName = phyto.FamilyName,
                                  TreatmentKind = treatmentKindByPhytoId.GetValueOrDefault(phyto.Id),
                                  Target = targetByPhytoId.GetValueOrDefault(phyto.Id),
                                  Unit = supplyActivityUnitByUnitId.GetValueOrDefault(phyto.UnitId),
                                  WorkedFieldDetails = workedFieldsDetailBySupplyId.GetValueOrDefault(phyto.Id, []),
                              });

        // Enumerating the lazy projection here runs it exactly once, and the caller receives a
        // read-only wrapper over the finished list.
        List<PhytoActivity> phytoActivities = [];
        phytoActivities.AddRange(phytos);
        return phytoActivities.AsReadOnly();
    }

    /// <summary>
    /// Unlike the cached call used above, this uses the adapter's plain GetPhytosAsync and keys the
    /// results by Id. ToDictionary throws if the adapter returns two phytos with the same Id.
    /// </summary>
    public async Task<IReadOnlyDictionary<Guid, Adapters.Entities.Phyto>> GetPhytosAsync(IReadOnlySet<Guid> phytoIds,
                                                                                         CancellationToken cancellationToken = default)
        => (await phytoAdapter.GetPhytosAsync(phytoIds, cancellationToken)).ToDictionary(os => os.Id);

    #endregion

    #region Private methods

    /// <summary>
    /// Keeps action supports that carry at least one of the given phyto ids and have a Support with
    /// at least one plot. A null Support makes the count comparison null, which counts as false.
    /// One detail task starts per (support, plot) pair and all of them run concurrently under
    /// Task.WhenAll. Every supply of a kept support is expanded, not only phyto ones, so the result
    /// can also hold non-phyto keys. Callers only look it up by phyto id. A null WorkedSurface is
    /// passed as 0, which makes every dose 0.
    /// </summary>
    private async Task<ReadOnlyDictionary<Guid, List<WorkedFieldPhytoDetail>>> GetWorkedFieldsByPhytoIdAsync(IEnumerable<ActionSupportDTO> actionSupports,
                                                                                                              IReadOnlySet<Guid> phytoIds,
                                                                                                              CancellationToken cancellationToken = default)
        => (await Task.WhenAll(actionSupports.Where(actionSupport => actionSupport.ActionSupportSupplies
                                                                                  .Any(actionSupportSupply
                                                                                           => phytoIds.Contains(actionSupportSupply.SupplyId))
                                                   && (actionSupport.Support?.Plots.Count > 0)
                                            )
                                            .SelectMany(actionSupport => actionSupport.Support.Plots,
                                                        (actionSupport, plot)
                                                            => GetWorkedFieldPhytoDetailsAsync(plot,
                                                                                               actionSupport.ActionSupportSupplies,
                                                                                               actionSupport.WorkedSurface ?? 0,
                                                                                               cancellationToken)
                                                       )
                                            .ToArray()
                                           ))
                      .SelectMany(wf => wf)
                      .GroupBy(wf => wf.SupplyId)
                      .ToDictionary(g => g.Key, g => g.ToList()).AsReadOnly();

    /// <summary>
    /// Get worked field phyto details data
    /// </summary>
    /// <param name="plot"> the plot </param>
    /// <param name="actionSupportSupplies"> list of <see cref="ActionSupportSupplyDTO"/> </param>
    /// <param name="workedSurface"> total surface worked in action </param>
    /// <param name="cancellationToken"> an optional parameter </param>
    /// <returns> a list of all <see cref="WorkedFieldPhytoDetail"/> based on selected plot </returns>
    private async Task<WorkedFieldPhytoDetail[]> GetWorkedFieldPhytoDetailsAsync(PlotDTO plot,
                                                                                 IEnumerable<ActionSupportSupplyDTO> actionSupportSupplies,
                                                                                 decimal workedSurface,
                                                                                 CancellationToken cancellationToken = default)
    {
        // The unit is resolved from the plot's own surface unit, so plots of one support with
        // different units get different conversion ratios.
        Adapters.Entities.Unit? plotSurfaceUnit
            = await unitAdapter.GetUnitCachedAsync(plot.SurfaceUnitId,
                                                   cancellationToken: cancellationToken);
        // If the unit is not found or has no ratio, the conversion becomes 0, and every dose on
        // this plot is then 0.
        var plotSurfaceUnitConversion = plotSurfaceUnit?.ReferenceUnitRatio ?? 0;

        // One detail per supply of the support, all tied to this plot. Dose = quantity × ratio ÷
        // worked surface. For example, quantity 10, ratio 1 and worked surface 2 give a dose of 5.
        // A null quantity counts as 0. A zero worked surface gives 0 instead of dividing. The IFT
        // fields stay null when the supply has no TFI data.
        return actionSupportSupplies.Select(actionSupportSupply => new WorkedFieldPhytoDetail
                                    {
                                        FieldId = plot.Id,
                                        Quantity = actionSupportSupply.Quantity,
                                        Dose = (workedSurface != 0
                                                    ? (((actionSupportSupply.Quantity ?? 0)
                                                        * plotSurfaceUnitConversion
                                                       ) / workedSurface
                                                      )
                                                    : 0
                                               ),
                                        SupportId = plot.SupportId,
                                        SupplyId = actionSupportSupply.SupplyId,
                                        IFTValue = actionSupportSupply.ActionSupportSupplyTfi?.ComputedValue,
                                        IFTSegment = actionSupportSupply.ActionSupportSupplyTfi?.SegmentCode,
                                        IFTStatusId = actionSupportSupply.ActionSupportSupplyTfi?.TfiComputedStateId,
                                    }
                    )
                    .ToArray();
    }

    /// <summary>
    /// Get <see cref="PhytoActivityTarget"/> by phyto id
    /// </summary>
    /// <param name="actionSupplies"> page actionSupplies </param>
    /// <param name="phytoIds"> phyto id to filter </param>
    /// <param name="userId"> user id </param>
    /// <param name="cancellationToken"> an optional parameter </param>
    /// <returns> a dictionnary containing <see cref="PhytoActivityTarget"/> by phyto id </returns>
    private async Task<ReadOnlyDictionary<Guid, PhytoActivityTarget>>
        GetTargetByPhytoIdAsync(IEnumerable<ActionSupplyDTO> actionSupplies,
                                IReadOnlySet<Guid> phytoIds,
                                Guid userId,
                                CancellationToken cancellationToken)
    {
        // Only action supplies for the requested phytos that carry a target id are kept. One phyto
        // can appear several times here if several action supplies reference it.
        var supplyTargetIds = actionSupplies.Where(actionSupply => phytoIds.Contains(actionSupply.SupplyId)
                                                                && actionSupply.TargetId.HasValue
                                         )
                                            .Select(actionSupply => (actionSupply.SupplyId, TargetId: actionSupply.TargetId.Value))
                                            .ToArray();


        // Duplicate target ids are collapsed so each target is requested from the adapter only
        // once.
        var targetIds = supplyTargetIds.Select(st => st.TargetId)
                                       .ToHashSet();
        // The cached adapter call receives the user id along with the distinct target ids.
        var targets = await targetAdapter.GetTargetsCachedAsync(targetIds, userId, cancellationToken: cancellationToken);

        // The inner join drops pairs whose target the adapter did not return, so that phyto has no
        // entry and later gets a null Target. When a phyto maps to several targets, First keeps
        // the one from the earliest matching action supply. Join preserves the outer sequence's
        // order, which is what makes First pick that one.
        return supplyTargetIds.Join(targets,
                                    st => st.TargetId,
                                    t => t.Id,
                                    (st, t) => (st.SupplyId, Target: new PhytoActivityTarget
                                                    {
                                                        Id = t.Id,
                                                        Name = t.Name,
                                                        EDICode = t.Code,
                                                    }
                                               )
                                   )
                              .GroupBy(x => x.SupplyId)
                              .ToDictionary(g => g.Key, g => g.Select(x => x.Target)
                                                              .First()
                                           )
                              .AsReadOnly();
    }

    /// <summary>
    /// Get <see cref="PhytoActivityTreatmentKind"/> by phyto id
    /// </summary>
    /// <param name="actionSupplies"> page actionSupplies </param>
    /// <param name="phytoIds"> phyto id to filter </param>
    /// <param name="userId"> user id </param>
    /// <param name="cancellationToken"> an optional parameter </param>
    /// <returns> a dictionnary containing <see cref="PhytoActivityTreatmentKind"/> by phyto id </returns>
    private async Task<ReadOnlyDictionary<Guid, PhytoActivityTreatmentKind>> GetTreatmentKindByPhytoIdAsync(
        IEnumerable<ActionSupplyDTO> actionSupplies,
        IReadOnlySet<Guid> phytoIds,
        Guid userId,
        CancellationToken cancellationToken)
    {
        // Same filtering as for targets: only the requested phytos that carry a treatment kind id
        // are kept, one tuple per matching action supply.
        var supplyTreatmentKindIds = actionSupplies.Where(actionSupply => phytoIds.Contains(actionSupply.SupplyId)
                                                                       && actionSupply.TreatmentKindId.HasValue
                                               )
                                                   .Select(actionSupply => (actionSupply.SupplyId, TreatmentKindId: actionSupply.TreatmentKindId.Value))
                                                   .ToArray();

        // Here targetIds holds treatment kind ids, de-duplicated before the adapter call.
        var targetIds = supplyTreatmentKindIds.Select(stk => stk.TreatmentKindId)
                                              .ToHashSet();
        // Kinds are fetched through the cached adapter for the given user, so only kinds it
        // returns can appear in the result.
        var treatmentKinds = await treatmentKindAdapter.GetTreatmentKindsCachedAsync(targetIds, userId, cancellationToken: cancellationToken);

        // Treatment kinds the adapter did not return are dropped by the join. If a phyto has
        // several kinds, the one from its first matching action supply wins through First,
        // following the outer order that Join preserves.
        return supplyTreatmentKindIds.Join(treatmentKinds,
                                           stk => stk.TreatmentKindId,
                                           tk => tk.Id,
                                           (stk, tk) => (stk.SupplyId, TreatmentKind: new PhytoActivityTreatmentKind
                                                            {
                                                                Id = tk.Id,
                                                                Name = tk.Name,
                                                                Code = tk.Code,
                                                            }
                                                        )
                                          )
                                     .GroupBy(x => x.SupplyId)
                                     .ToDictionary(g => g.Key, g => g.Select(x => x.TreatmentKind)
                                                                     .First()
                                                  )
                                     .AsReadOnly();
    }


    #endregion
}
