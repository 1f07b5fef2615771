/*
 * Keeps a grouped plot's PAC and PER sub-records in step with its crop, variety, yield unit and
 * PAC crop, and derives the plot's grassland-relocalized right. Change handlers take the edited
 * view from the event arguments and pass it to the Init and Update methods. Those methods create a
 * missing sub-record without edit tracking, open an edit on it, and fill ids from lookups that
 * data providers load. GroupedPlotFilter's info level, plot kind and city ids are shared state
 * that decides which fields get filled. InitPACSpecification reads PlotPAC.PACCropId, so a variety
 * default only applies once a PAC crop is set, for example by InitPACCrop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Parcels.Plot.InputGroupedPlot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class InputGroupedPlotModule : UIItemModule<GroupedPlot, GroupedPlotView>
    {
        /// <summary>
        /// Clears all three dates when there was no previous crop, or when the dates still match
        /// that crop's estimates. A match means the sowing date has the same day and month as the
        /// estimated sowing date, and the harvesting or destruction date has the same day and month
        /// as the estimated harvest date. Years are ignored. A sowing date the user moved by one
        /// day fails the match, so every date is kept.
        /// </summary>
        private static void InitializeDates(UpdatablePropertyChangedEventArgs<GroupedPlot, GroupedPlotView, Guid?> e, LookupCrop oldCrop)
        {
            if (oldCrop is null || (e.EntityView.SowingDate.HasValue && oldCrop.EstimatedSowingDate.HasValue &&
                    e.EntityView.SowingDate.Value.Day == oldCrop.EstimatedSowingDate.Value.Day && e.EntityView.SowingDate.Value.Month == oldCrop.EstimatedSowingDate.Value.Month &&
                    ((e.EntityView.HarvestingDate.HasValue && oldCrop.EstimatedHarvestDate.HasValue &&
                        e.EntityView.HarvestingDate.Value.Day == oldCrop.EstimatedHarvestDate.Value.Day &&
                            e.EntityView.HarvestingDate.Value.Month == oldCrop.EstimatedHarvestDate.Value.Month) ||
                            (e.EntityView.DestructionDate.HasValue && oldCrop.EstimatedHarvestDate.HasValue &&
                                e.EntityView.DestructionDate.Value.Day == oldCrop.EstimatedHarvestDate.Value.Day &&
                                    e.EntityView.DestructionDate.Value.Month == oldCrop.EstimatedHarvestDate.Value.Month))))
            {
                e.EntityView.SowingDate = null;
                e.EntityView.HarvestingDate = null;
                e.EntityView.DestructionDate = null;
            }
        }
        private void YieldUnitIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<GroupedPlot, GroupedPlotView, System.Guid> e)
        {
            // Copies the new yield unit onto the realized yield unit so both use the same unit.
            e.EntityView.RealizedYieldUnitId = e.CurrentValue;
        }
        private void InitPACCrop(GroupedPlotView plot, LookupCrop newCrop)
        {
            if (plot.PlotPAC == null)
            {
                // SetValueWithoutEdit attaches the new record without starting edit tracking; the
                // BeginEdit call below opens the edit.
                plot.SetValueWithoutEdit(GroupedPlotView.PlotPACProperty, new PlotPAC());
            }
            plot.PlotPAC!.BeginEdit();
            // Below Detail level the PAC fields are left untouched after BeginEdit.
            if (GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.Detail)
            {
                if (newCrop.PACCropId != null)
                {
                    LookupPACCropFilter lookupPACCropFilter = new LookupPACCropFilter() { LoadingLevel = LoadingLevel.Medium, IdsToLoad = new HashSet<Guid>() { newCrop.PACCropId.Value } };
                    // Loads the referenced PAC crop through its provider and checks the result
                    // with CheckBusinessResult before the ids are copied.
                    CheckBusinessResult(InstanceFor<LookupPACCropDataProvider>().GetEntities(lookupPACCropFilter));
                    plot.PlotPAC.PACCropId = newCrop.PACCropId;
                    plot.PlotPAC.PACSpecificationId = newCrop.PACSpecificationId;
                }
                else
                {
                    plot.PlotPAC.PACCropId = null;
                    plot.PlotPAC.PACSpecificationId = null;
                }
            }
        }

        private void InitPERCrop(GroupedPlotView plot, LookupCrop newCrop)
        {
            if (plot.PlotPER == null)
            {
                // Same pattern as InitPACCrop: create the PER record silently, then open an edit
                // on it.
                plot.SetValueWithoutEdit(GroupedPlotView.PlotPERProperty, new PlotPER());
            }
            //On reinitialise les infos PER
            plot.PlotPER.BeginEdit();

            if (GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.Detail)
            {

                // Norm data applies only to plot kinds P, D and V. For any other kind the norm
                // crop id is cleared.
                if (newCrop.NormCropId != null && (GroupedPlotFilter.PVPlotKind == PVPlotKinds.P || GroupedPlotFilter.PVPlotKind == PVPlotKinds.D || GroupedPlotFilter.PVPlotKind == PVPlotKinds.V))
                {
                    LookupNormCropFilter lookupNormCropFilter = new LookupNormCropFilter() { LoadingLevel = LoadingLevel.Medium, IdsToLoad = new HashSet<Guid>() { newCrop.NormCropId.Value } };
                    var result = InstanceFor<LookupNormCropDataProvider>().GetEntities(lookupNormCropFilter);
                    // If the lookup fails the check, NormCropId keeps its previous value rather
                    // than being cleared.
                    if (CheckBusinessResult(result))
                    {
                        var normCrop = result.Value.FirstOrDefault();

                        plot.PlotPER.NormCropId = newCrop.NormCropId;
                        // The id is set even when no norm crop came back. In that case
                        // StandardYield, N and P keep their old values.
                        if (normCrop != null)
                        {
                            plot.PlotPER.StandardYield = normCrop.StandardYield;
                            plot.PlotPER.N = normCrop.N;
                            plot.PlotPER.P = normCrop.P;
                        }
                    }
                }
                else
                {
                    plot.PlotPER.NormCropId = null;
                }

                // The OFAG crop applies only to plot kind P.
                if (newCrop.OFAGCropId != null && GroupedPlotFilter.PVPlotKind == PVPlotKinds.P)
                {
                    LookupOFAGCropFilter lookupOFAGCropFilter = new LookupOFAGCropFilter() { LoadingLevel = LoadingLevel.Medium, IdsToLoad = new HashSet<Guid>() { newCrop.OFAGCropId.Value } };
                    CheckBusinessResult(InstanceFor<LookupOFAGCropDataProvider>().GetEntities(lookupOFAGCropFilter));

                    plot.PlotPER.OFAGCropId = newCrop.OFAGCropId;
                }
                else
                {
                    plot.PlotPER.OFAGCropId = null;
                }
            }
        }

        private void VarietyIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<GroupedPlot, GroupedPlotView, Guid?> e)
        {
            // The PAC specification is only recomputed when right "138" is not of type None.
            if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "138"))
            {
                InitPACSpecification(e.EntityView, e.CurrentValue);
            }
        }

        private void InitPACSpecification(GroupedPlotView plot, Guid? newVarietyId)
        {
            if (plot.PlotPAC == null)
            {
                plot.SetValueWithoutEdit(GroupedPlotView.PlotPACProperty, new PlotPAC());
            }

            // Unlike InitPACCrop, BeginEdit here only runs at Detail level.
            if (GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.Detail)
            {
                var plotPAC = plot.PlotPAC!;
                plotPAC.BeginEdit();
                // Clears the specification first, so it stays null unless every condition below
                // finds a variety default.
                plotPAC.PACSpecificationId = null;

                if (newVarietyId != null && plotPAC.PACCropId is not null)
                {
                    var lookupPACCp = InstanceFor<LookupPACCropDataProvider>().GetEntity(plotPAC.PACCropId.Value);

                    // Only PAC crops whose specification category is InFieldDiagnosis take a
                    // default from the variety.
                    if (lookupPACCp is not null && lookupPACCp.PACSpecificationCategory == PACSpecificationCategory.InFieldDiagnosis)
                        UdpatePlotPACSpecification(plotPAC, newVarietyId.Value);
                }
            }
        }

        private void UdpatePlotPACSpecification(PlotPACView plotPAC, Guid varietyId)
        {
            LookupVariety receivedVariety = InstanceFor<LookupVarietyDataProvider>().GetEntity(varietyId);

            // If the variety is not found or has no default, the specification stays as the caller
            // left it (null).
            if (receivedVariety is not null)
            {
                if (receivedVariety.DefaultPACSpecificationId.HasValue)
                {
                    var lookupPACSpecificationFilter = new LookupPACSpecificationFilter()
                    {
                        IdsToLoad = new HashSet<Guid>() { receivedVariety.DefaultPACSpecificationId.Value },
                        LoadingLevel = LoadingLevel.Medium
                    };
                    CheckBusinessResult(InstanceFor<LookupPACSpecificationDataProvider>().GetEntities(lookupPACSpecificationFilter));

                    plotPAC.PACSpecificationId = receivedVariety.DefaultPACSpecificationId;
                }
            }
        }
        /// <summary>
        /// Sets GrasslandRelocalizedRightType to R only when the PAC crop is a mixed forage area
        /// and every loaded city's RegionLevel2LocationCode is in the list below. Any other outcome
        /// sets U. A plot without PlotPAC is left unchanged.
        /// </summary>
        public void UpdateGrasslandRelocalized(GroupedPlotView plot)
        {
            if (plot.PlotPAC == null)
            {
                return;
            }

            List<string> relocalizedCityIds = new List<string>() { "02", "60", "80", "59", "62", "27", "76", "14", "50", "61" };
            // The edit is opened before any early return, so every exit below except the PlotPAC
            // null check writes the right type inside an edit.
            plot.PlotPAC.BeginEdit();

            if (plot.PlotPAC.PACCrop == null || plot.PlotPAC.PACCrop.AgriculturalSurfaceCategory != AgriculturalSurfaceCategory.MixedForageArea)
            {
                plot.PlotPAC.GrasslandRelocalizedRightType = RightType.U;
                return;
            }

            CityFilter cityFilter = new CityFilter();
            // City ids are stored as strings. new Guid throws if one is not a valid Guid.
            cityFilter.IdsToLoad = new HashSet<Guid>(GroupedPlotFilter.CityIds.Select(item => new Guid(item)));
            cityFilter.LoadingLevel = LoadingLevel.Medium;
            cityFilter.DataKinds = DataKinds.FR;

            BusinessResult<IEnumerable<CityPV>> result = InstanceFor<Lanlavik.PV.Core.Location.CityDataProvider>().GetEntities(cityFilter);
            // A failed load or an empty result counts as not relocalized.
            if (!CheckBusinessResult(result) || result.Value.IsNullOrEmpty())
            {
                plot.PlotPAC.GrasslandRelocalizedRightType = RightType.U;
                return;
            }

            // With two cities, the first in the list sets R, then the second not in the list
            // overwrites it with U and returns. So R survives only if all cities match.
            foreach (var item in result.Value)
            {
                if (!relocalizedCityIds.Contains(item.RegionLevel2LocationCode))
                {
                    plot.PlotPAC.GrasslandRelocalizedRightType = RightType.U;
                    return;
                }
                else
                {
                    plot.PlotPAC.GrasslandRelocalizedRightType = RightType.R;
                }
            }
        }
        /// <summary>
        /// Recomputes the grassland right whenever the PAC crop changes, because that right depends
        /// on the crop's surface category.
        /// </summary>
        private void PACCropIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotPAC, PlotPACView, Guid?> e)
        {
            // ParentView may not be a GroupedPlotView, in which case nothing is updated.
            if (e.EntityView.ParentView is GroupedPlotView plot)
                UpdateGrasslandRelocalized(plot);
        }
    }
}
