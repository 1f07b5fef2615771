using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Parcels.Plot.InputSpecification;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace Lanlavik.PV.Core.Parcels.Plot;

/// <summary>
/// Représente le module de saisie des parcelles.
/// </summary>
public partial class InputPlotModule : PVModule<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView>, IEnvironmentInfo,
                                       IActionModal<InputPlotModule, Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView>
{
    /// <summary>
    /// Met à jour la date de semis d'une parcelle mergée.
    /// Cette méthode redéfinit la date semis de la parcelle mergée
    /// en calculant la date de semis minimale des parcelles verrouillées.
    /// Si aucune parcelle n'est verrouillée, on calcule la date de semis minimale
    /// de l'ensemble des parcelles à merger.
    /// Si la date de semis à été verrouillée pour une parcelle alors la date de semis de la parcelle mergée
    /// sera aussi verrouillée.
    /// </summary>
    /// <param name="mergePlot">Parcelle mergée.</param>
    /// <param name="plotViews">Parcelles à merger.</param>
    private static void UpdateMergedSowingDate(PlotView mergePlot, IEnumerable<PlotView> plotViews)
    {
        // A lock kind other than None that is not SowingDateLocked counts as locked here but is
        // then left out of the Min below. If no plot has exactly SowingDateLocked, the merged
        // sowing date becomes null, because Min over nullable values returns null for an empty or
        // all-null sequence.
        if (plotViews.Any(plotView => plotView.PlotCrop.IsSowingDateLocked != (short)SowingDateLockedKind.None))
        {
            mergePlot.PlotCrop.SowingDate = plotViews
                                            .Where(plotView =>
                                                       plotView.PlotCrop.IsSowingDateLocked ==
                                                       (short)SowingDateLockedKind.SowingDateLocked)
                                            .Select(plotView => plotView.PlotCrop.SowingDate).Min();
        }
        else
        {
            mergePlot.PlotCrop.SowingDate = plotViews.Where(plotView => plotView.PlotCrop.SowingDate != null)
                                                     .Select(plotView => plotView.PlotCrop.SowingDate).Min();
        }

        // The lock is set whenever any plot has a non-None lock. This holds even if the Min above
        // found no SowingDateLocked plot and left the date null.
        if (plotViews.Any(plotView => plotView.PlotCrop.IsSowingDateLocked != (short)SowingDateLockedKind.None))
        {
            mergePlot.PlotCrop.IsSowingDateLocked = (short)SowingDateLockedKind.SowingDateLocked;
        }
        else
        {
            mergePlot.PlotCrop.IsSowingDateLocked = (short)SowingDateLockedKind.None;
        }
    }

    /// <summary>
    /// Met à jour la date de récolte et la date de destruction d'une parcelle mergée.
    /// Cette méthode redéfinit la date de récolte ainsi que la date de destruction de la parcelle mergée en fonction
    /// de leur état de verrouillage (<see cref="PlotCropView.IsHarvestingDateLocked"/>) et de leur valeur respective.
    /// Si la date de récolte à été verrouillée pour une parcelle alors la date de récolte de la parcelle mergée
    /// sera aussi verrouillée.
    /// </summary>
    /// <param name="mergePlot">La parcelle mergée.</param>
    /// <param name="plotViews">Les parcelles à merger.</param>
    /// <remarks>Si la date de semis de la parcelle mergée est supérieure à sa date de récolte,
    /// on supprime la valeur de sa date de récolte mergée et par conséquent sa date de destruction mergée.
    /// </remarks>
    private static void UpdateMergedHarvestingDate(PlotView mergePlot, IEnumerable<PlotView> plotViews)
    {
        // Harvest dates and their locks are merged only for cultivation plots. Other kinds keep
        // their values.
        if (mergePlot.PlotCrop.PVPlotKind == PVPlotKinds.Cultivation)
        {
            if (plotViews.Any(plotView => plotView.PlotCrop.IsHarvestingDateLocked != (short)HarvestingDateLockedKind.None))
            {
                mergePlot.PlotCrop.HarvestingDate = plotViews
                                                    .Where(plotView =>
                                                               plotView.PlotCrop.IsHarvestingDateLocked ==
                                                               (short)HarvestingDateLockedKind.HarvestingDateLocked)
                                                    .Select(plotView => plotView.PlotCrop.HarvestingDate).Max();
            }
            else
            {
                mergePlot.PlotCrop.HarvestingDate = plotViews
                                                    .Where(plotView => plotView.PlotCrop.HarvestingDate != null)
                                                    .Select(plotView => plotView.PlotCrop.HarvestingDate).Max();
            }

            // Resolves a merged sowing date that falls after the merged harvest date. For example,
            // sowing on 10 May from one plot and harvest on 1 May from another cannot both be
            // kept.
            if (mergePlot.PlotCrop.SowingDate != null && mergePlot.PlotCrop.HarvestingDate != null &&
                DateHelper.IsGreaterThan(mergePlot.PlotCrop.SowingDate, mergePlot.PlotCrop.HarvestingDate))
            {
                // This reads the merged plot's harvest lock as it was before this merge step.
                // UpdateMergedHarvestingDateLock only runs afterwards, at the end of this block.
                // If the harvest date is unlocked, it gives way first. Otherwise an unlocked
                // sowing date gives way. If both are locked, both dates and both locks are
                // cleared.
                if (mergePlot.PlotCrop.IsHarvestingDateLocked == (short)HarvestingDateLockedKind.None)
                {
                    mergePlot.PlotCrop.HarvestingDate = null;
                }
                else if (mergePlot.PlotCrop.IsSowingDateLocked == (short)SowingDateLockedKind.None)
                {
                    mergePlot.PlotCrop.SowingDate = null;
                }
                else
                {
                    mergePlot.PlotCrop.IsSowingDateLocked = (short)SowingDateLockedKind.None;
                    mergePlot.PlotCrop.IsHarvestingDateLocked = (short)HarvestingDateLockedKind.None;
                
                    mergePlot.PlotCrop.SowingDate = null;
                    mergePlot.PlotCrop.HarvestingDate = null;
                }
            }

            // The harvest lock is recomputed only after the sowing/harvest conflict is settled.
            // This overwrites any lock reset made in the else branch just above: if any source
            // plot had a harvest lock, the merged harvest lock is set again even though the date
            // was cleared.
            UpdateMergedHarvestingDateLock(mergePlot, plotViews);
        }
    }

    /// <summary>
    /// Met à jour le verrouillage de la date de récolte de la parcelle mergée.
    /// </summary>
    /// <remarks>
    /// S'il elle est verrouillée pour au moins une des parcelles à merger alors elle sera
    /// verrouillée pour la parcelle mergée.
    /// <para>
    /// Cette méthode redéfinit l'état de verrouillage de la date de récolte de la parcelle mergée.
    /// S'il elle est verrouillée pour au moins une des parcelles à merger alors elle sera
    /// verrouillée pour la parcelle mergée.
    /// </para>
    /// </remarks>
    /// <param name="mergePlot">La parcelle mergée.</param>
    /// <param name="plotViews">Les parcelles à merger.</param>
    private static void UpdateMergedHarvestingDateLock(PlotView mergePlot, IEnumerable<PlotView> plotViews)
    {
        if (plotViews.Any(plotView => plotView.PlotCrop.IsHarvestingDateLocked != (short)HarvestingDateLockedKind.None))
        {
            mergePlot.PlotCrop.IsHarvestingDateLocked = (short)HarvestingDateLockedKind.HarvestingDateLocked;
        }
        else
        {
            mergePlot.PlotCrop.IsHarvestingDateLocked = (short)HarvestingDateLockedKind.None;
        }
    }

    /// <summary>
    /// Met à jour la date de destruction d'une parcelle mergée.
    /// Pour les parcelles pérennes ou de certains types, cette méthode redéfinit la date de destruction de la parcelle mergée
    /// en prenant la date de destruction max de l'ensemble des parcelles à merger.
    /// Si la date de récolte est supérieure à la date de destruction, la date de destruction est supprimée.
    /// </summary>
    /// <param name="mergePlot">La parcelle mergée.</param>
    /// <param name="plotViews">Les parcelles à merger.</param>
    private static void UpdateMergedDestructionDate(PlotView mergePlot, IEnumerable<PlotView> plotViews)
    {
        // Only MessOut, Gold and perennial crops take the latest destruction date from the merged
        // plots. Other kinds keep their current destruction date, which is still subject to the
        // check below.
        if (mergePlot.PlotCrop.PVPlotKind == PVPlotKinds.MessOut || mergePlot.PlotCrop.PVPlotKind == PVPlotKinds.Gold ||
            mergePlot.PlotCrop.IsCropPerennial == (short)SwitchSelection.Yes)
        {
            mergePlot.PlotCrop.DestructionDate =
                plotViews.Where(plotView => plotView.PlotCrop.DestructionDate != null)
                         .Select(plotView => plotView.PlotCrop.DestructionDate).Max();
        }

        // A destruction date earlier than the harvest date is dropped, whatever the plot kind.
        if (mergePlot.PlotCrop.HarvestingDate != null && mergePlot.PlotCrop.DestructionDate != null &&
            DateHelper.IsGreaterThan(mergePlot.PlotCrop.HarvestingDate, mergePlot.PlotCrop.DestructionDate))
        {
            mergePlot.PlotCrop.DestructionDate = null;
        }
    }
    
    /// <summary>
    /// Estimated dates ignore locks and are not checked against each other. They take the earliest
    /// estimated sowing date and the latest estimated harvest date.
    /// </summary>
    private static void UpdateMergedEstimatedDates(PlotView mergePlot, IEnumerable<PlotView> plotViews)
    {
        mergePlot.PlotCrop.EstimatedSowingDate =
            plotViews.Where(plotView => plotView.PlotCrop.EstimatedSowingDate != null)
                     .Select(plotView => plotView.PlotCrop.EstimatedSowingDate).Min();

        mergePlot.PlotCrop.EstimatedHarvestingDate =
            plotViews.Where(plotView => plotView.PlotCrop.EstimatedHarvestingDate != null)
                     .Select(plotView => plotView.PlotCrop.EstimatedHarvestingDate).Max();

        // The estimated destruction date is merged only for perennial crops. Otherwise the merged
        // plot keeps its own.
        if (mergePlot.PlotCrop.IsCropPerennial == (short)SwitchSelection.Yes)
        {
            mergePlot.PlotCrop.EstimatedDestructionDate =
                plotViews.Where(plotView => plotView.PlotCrop.EstimatedDestructionDate != null).Select(plotView =>
                                                                                    plotView.PlotCrop.EstimatedDestructionDate)
                         .Max();
        }
    }

    /// <summary>
    ///     Merge PlotSurfaces Views
    ///     Preserves instances in mergePlot and update them if needed
    /// </summary>
    /// <param name="mergePlot"></param>
    /// <param name="plotViews"></param>
    private void UpdateMergedPlotSurfacesView(PlotView mergePlot, IEnumerable<PlotView> plotViews)
    {
        // The flag is set back to true only after both loops finish, so an exception in either
        // loop leaves it false.
        _isSurfacesToCalculate = false;

        // SpreadingSurface
        for (int index = 0; index < mergePlot.PlotSurfaces.PlotSPESpreadingSurfaces.Count; index++)
        {
            mergePlot.PlotSurfaces.PlotSPESpreadingSurfaces[index].BeginEdit();
            // Entries are matched by position. Every merged plot must have at least as many
            // spreading-surface entries as mergePlot, in the same order, or the indexer throws.
            // For example, surfaces of 2.5 and 1.5 at index 0 give 4.0 on the merged entry.
            mergePlot.PlotSurfaces.PlotSPESpreadingSurfaces[index].SpreadingSurface =
                plotViews.Select(plotView => plotView.PlotSurfaces.PlotSPESpreadingSurfaces[index].SpreadingSurface)
                         .Sum();
        }

        // ZNTSpreadingSurface
        for (int index = 0; index < mergePlot.PlotSurfaces.PlotZNTSpreadingSurfaces.Count; index++)
        {
            mergePlot.PlotSurfaces.PlotZNTSpreadingSurfaces[index].BeginEdit();
            mergePlot.PlotSurfaces.PlotZNTSpreadingSurfaces[index].SpreadingSurface =
                plotViews.Select(plotView => plotView.PlotSurfaces.PlotZNTSpreadingSurfaces[index].SpreadingSurface)
                         .Sum();
        }

        _isSurfacesToCalculate = true;
    }

    /// <summary>
    /// Met à jour le merge des PlotSpecificationView de la parcelle mergée
    /// </summary>
    /// <param name="mergePlot">La parcelle à merger</param>
    /// <param name="plotViews">La liste des parcelles à merger</param>
    private static void UpdateMergePlotSpecification(PlotView mergePlot, IEnumerable<PlotView> plotViews)
    {
        bool isPlotSpecFound;
        List<Guid> listContractNumberToBlank = new();

        // Recherche des spécifications de parcelles non mergées et ajout dans MergePlot
        foreach (PlotView plotView in plotViews)
        {
            foreach (PlotSpecificationView plotSpecificationView in plotView.PlotSpecifications)
            {
                isPlotSpecFound = false;
                foreach (PlotSpecificationView mergePlotSpecificationView in mergePlot.PlotSpecifications)
                {
                    if (mergePlotSpecificationView.SpecificationId == plotSpecificationView.SpecificationId)
                    {
                        if (mergePlotSpecificationView.ContractNumber != plotSpecificationView.ContractNumber)
                        {
                            // Only the first matching specification in mergePlot is compared. An
                            // id may be added more than once; Contains below handles duplicates.
                            listContractNumberToBlank.Add(mergePlotSpecificationView.SpecificationId);
                        }
                        isPlotSpecFound = true;
                        break;
                    }
                }
                // Specifications added here become comparison targets for plots handled later. A
                // later plot with the same id but a different contract number then blanks it.
                if (!isPlotSpecFound)
                {
                    // A deep copy is added so the merged plot does not share the entity with its
                    // source plot.
                    mergePlot.PlotSpecifications.AddEntity(plotSpecificationView.Entity.DeepCopy());
                }
            }
        }

        // On vide SpecContractNumber dans la PlotSpec issu du merge si une parcelle mergée contient la même SpecContractNumber mais un AmendmentContractNumber différente
        foreach (PlotSpecificationView mergeplotSpecificationView in mergePlot.PlotSpecifications)
        {
            if (listContractNumberToBlank.Contains(mergeplotSpecificationView.SpecificationId))
            {
                mergeplotSpecificationView.BeginEdit();
                // The contract number is blanked with an empty string, not null.
                mergeplotSpecificationView.ContractNumber = "";
                mergeplotSpecificationView.EndEdit();
            }
        }
    }


    private static BusinessResult UpdateMergedPlotHistoryView(PlotView mergePlot, IEnumerable<PlotView> plotViews,
                                                          PlotView firstPlotView)
    {
        HashSet<Guid>? plotIds = null;
        PlotCollection? previousPlots = null;
        BusinessResult businessResult = new();

        // The previous plot and history are updated only for cultivation plots. Other kinds return
        // an empty result.
        if (mergePlot.PlotCrop.PVPlotKind == PVPlotKinds.Cultivation)
        {
            // Y a-t-il une différence entre les parcelles merger sur le premier Precedent de chaque parcelle ?
            if (plotViews.Any(plotView => !plotView.PlotDescription.PreviousPlotId.IsNullOrEmpty() && 
                                          plotView.PlotDescription.PreviousPlotId != firstPlotView.PlotDescription.PreviousPlotId))
            {
                // On récupère l'ensemble des identifiants des premier précédents
                plotIds = new HashSet<Guid>(plotViews.Where(plotView => !plotView.PlotDescription.PreviousPlotId.IsNullOrEmpty())
                                                     .Select(plotView => plotView.PlotDescription.PreviousPlotId!.Value).Distinct());

                // Y a-t-il plus d'une seul parcelles ...
                if (plotIds.Count > 1)
                {
                    // On charge toutes les parcelles concernés et on prends la parcelle ou la surface est la plus grande
                    PlotFilter plotFilter = new()
                    {
                        LoadingLevel = LoadingLevel.EXTENDED,
                        RespectThreshold = false,
                        Ids = plotIds
                    };

                    BusinessResult<PlotCollection> brPreviousPlots =
                        ServiceProviderHelper<IInputPlotService>.Instance.LoadPlots(plotFilter, PlotInfoLevels.Essentials, out _);

                    previousPlots = brPreviousPlots.Value;

                    // Violations from loading the previous plots are kept in businessResult and
                    // are also seen by the HasViolations check further down.
                    businessResult.Merge(brPreviousPlots);

                    // Takes the previous plot with the largest surface. If several share the same
                    // largest surface, the first one in load order wins. If the loaded collection
                    // is empty, First throws.
                    mergePlot.PlotDescription.PreviousPlotId = previousPlots!.First(previousPlot => previousPlot.PlotSurfaces.Surface == previousPlots.Select(previousPlot1 => previousPlot1.PlotSurfaces.Surface).Max()).Id;
                }
                else
                {
                    // Only one distinct id remains, so no load is needed.
                    mergePlot.PlotDescription.PreviousPlotId = plotIds.First();
                }
            }
            else
            {
                // On prend le premier précédent de la première parcelle
                mergePlot.PlotDescription.PreviousPlotId = plotViews.First().PlotDescription.PreviousPlotId;
            }

            // History is reloaded only when mergePlot already carries one.
            if (mergePlot.Entity.PlotHistory != null)
            {
                PlotHistory plotHistory = ServiceProviderHelper<IInputPlotService>.Instance.LoadPlotHistory(mergePlot.Entity, out var brPlot);

                businessResult.Merge(brPlot);

                // This checks the whole accumulated result, so a violation from the earlier
                // previous-plot load also replaces the loaded history. The replacement is an empty
                // history that keeps only the original year code.
                if (businessResult.HasViolations())
                {
                    plotHistory = new PlotHistory { YearCode = mergePlot.Entity.PlotHistory.YearCode };
                }

                mergePlot.Entity.PlotHistory = plotHistory;
            }
        }

        return businessResult;
    }
}
