/*
 * Brings the module's editable plot description up to date from a stored FertiPlotDescription
 * through one static method. The method holds no module state and works only on its two arguments,
 * changing the view in place and returning nothing. Identity fields are copied outright, and the
 * crop name moves only with the crop id. Two crop ids depend on the service level, and residue
 * analysis items are overwritten by position. Every other field is compared and written one by one
 * in a fixed order, so anything that reacts to a setter sees the fields written before it as new
 * and those after it as old.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using System.Windows;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.UIEntityForm;
using Microsoft.Win32;

namespace Lanlavik.PV.Core.Fertilizing
{
    // Suppression message explanation:
    //   CA1506: Avoid excessive class coupling (InputFertiModule > >=55)
    //   The class uses too much other classes (for example, functional classes). This makes maintenance cost increase.
    #pragma warning disable CA1506
    public partial class InputFertiModule : PVModule<FertiPlot, InputFerti.FertiPlotView>, IEnvironmentInfo, IActionModal<InputFertiModule, FertiPlot, InputFerti.FertiPlotView>
    {
        /// <summary>
        /// Copies a fertilization description into its editable view. Both arguments must be
        /// non-null, because the first statement reads from each of them. Only the ServiceLevel.Gap
        /// level also copies the plot crop and variety ids. Most fields are assigned only when the
        /// view's value differs from the source, so a setter runs only when the value really
        /// changes. Any reaction tied to those setters therefore fires only for fields that
        /// actually moved.
        /// </summary>
        internal static void UpdateFertiPlotDescriptionView(FertiPlotDescription fertiPlotDescription, FertiPlotDescriptionView fertiPlotDescriptionView, ServiceLevel serviceLevel)
        {
            // These identity and bookkeeping fields are assigned every time, without first
            // comparing them to the view. Their setters therefore run on every call, even when the
            // value is the same.
            fertiPlotDescriptionView.UnknownMethodCause = fertiPlotDescription.UnknownMethodCause;
            // Name, islet, surface, sensitive-area flag and comment are display and identity data.
            // Together with the plot ids below, they are written before any agronomic field.
            fertiPlotDescriptionView.Name = fertiPlotDescription.Name;
            fertiPlotDescriptionView.IsletId = fertiPlotDescription.IsletId;
            fertiPlotDescriptionView.Surface = fertiPlotDescription.Surface;
            fertiPlotDescriptionView.IsSensitiveArea = fertiPlotDescription.IsSensitiveArea;
            fertiPlotDescriptionView.Comment = fertiPlotDescription.Comment;
            // The plot id and its main, previous and penultimate counterparts are switched
            // together here. Any reaction in a later setter of this method therefore already sees
            // the new plot chain.
            fertiPlotDescriptionView.PlotId = fertiPlotDescription.PlotId;
            fertiPlotDescriptionView.MainPlotId = fertiPlotDescription.MainPlotId;
            fertiPlotDescriptionView.PreviousPlotId = fertiPlotDescription.PreviousPlotId;
            fertiPlotDescriptionView.PenultimatePlotId = fertiPlotDescription.PenultimatePlotId;
            fertiPlotDescriptionView.PlotSupportId = fertiPlotDescription.PlotSupportId;
            // The farm, harvest year and city ids also belong to the unconditional group, so they
            // follow the source even when the view was edited.
            fertiPlotDescriptionView.FarmId = fertiPlotDescription.FarmId;
            fertiPlotDescriptionView.HarvestYearId = fertiPlotDescription.HarvestYearId;
            fertiPlotDescriptionView.CityId = fertiPlotDescription.CityId;
            // IsChecked and ComputeToolUse are overwritten on every call, so a change made on the
            // view to either one does not survive a refresh.
            fertiPlotDescriptionView.IsChecked = fertiPlotDescription.IsChecked;
            fertiPlotDescriptionView.ComputeToolUse = fertiPlotDescription.ComputeToolUse;
            // FertiPlotsGroup is the last unconditional assignment. From here on, writes depend on
            // comparisons or on the service level.
            fertiPlotDescriptionView.FertiPlotsGroup = fertiPlotDescription.FertiPlotsGroup;

            // CropName follows CropId and is refreshed only when the id changes. If the ids
            // already match, the view keeps its current name, even if the source name differs.
            if (fertiPlotDescriptionView.CropId != fertiPlotDescription.CropId)
            {
                // CropId is written before CropName, so when the CropId setter runs, the view
                // still carries the previous crop's name.
                fertiPlotDescriptionView.CropId = fertiPlotDescription.CropId;
                fertiPlotDescriptionView.CropName = fertiPlotDescription.CropName;
            }

            // At any other service level, PlotCropId and PlotVarietyId are left untouched. The
            // view keeps whatever values it already had.
            if (serviceLevel == ServiceLevel.Gap)
            {
                // At the Gap level these two ids are written after CropId, so they always follow
                // the new crop id within the same call.
                fertiPlotDescriptionView.PlotCropId = fertiPlotDescription.PlotCropId;
                fertiPlotDescriptionView.PlotVarietyId = fertiPlotDescription.PlotVarietyId;
            }
            // The remains data source kind is compared on its own. The soil analysis data source
            // kind further down is a separate field with its own check.
            if (fertiPlotDescriptionView.RemainsDataSourceKind != fertiPlotDescription.RemainsDataSourceKind)
            {
                fertiPlotDescriptionView.RemainsDataSourceKind = fertiPlotDescription.RemainsDataSourceKind;
            }
            // A null source list leaves the view's list untouched. An empty source list makes the
            // loop body never run.
            if (fertiPlotDescription.ResiduAnalysisDatas != null)
            {
                // Edit mode is opened on the view's list before the items are overwritten in
                // place.
                fertiPlotDescriptionView.ResiduAnalysisDatas.BeginEdit();
                // Items are matched by position: source item i is written into view item i. The
                // two lists are therefore expected to be in the same order, and the view's list
                // must hold at least as many items as the source.
                for (int i = 0; i < fertiPlotDescription.ResiduAnalysisDatas.Count; i++)
                {
                    // When the view's list is empty, nothing is copied. The items are not created
                    // here, so an empty view list stays empty.
                    if (fertiPlotDescriptionView.ResiduAnalysisDatas.Count != 0)
                    {
                        // Each item takes its values from the matching source item through
                        // SetValues. The second argument is false, and no new items are added.
                        fertiPlotDescriptionView.ResiduAnalysisDatas[i].SetValues(fertiPlotDescription.ResiduAnalysisDatas[i], false);
                    }
                }
            }
            // The P2O5 unit is written here, long before the P2O5, K2O and MgO contents. A
            // reaction to a unit change therefore runs while the view still holds the old content
            // values.
            if (fertiPlotDescriptionView.P2O5SoilContentUnitId != fertiPlotDescription.P2O5SoilContentUnitId)
            {
                fertiPlotDescriptionView.P2O5SoilContentUnitId = fertiPlotDescription.P2O5SoilContentUnitId;
            }
            // Each crop family keeps its own N-balance start fields: Lin here, then cereals and
            // canola, plus the general and meadow development ids. All of them are copied whatever
            // the crop is.
            if (fertiPlotDescriptionView.LinNBalanceStartDevelopmentId != fertiPlotDescription.LinNBalanceStartDevelopmentId)
            {
                fertiPlotDescriptionView.LinNBalanceStartDevelopmentId = fertiPlotDescription.LinNBalanceStartDevelopmentId;
            }
            if (fertiPlotDescriptionView.LinNBalanceStartNAbsKind != fertiPlotDescription.LinNBalanceStartNAbsKind)
            {
                fertiPlotDescriptionView.LinNBalanceStartNAbsKind = fertiPlotDescription.LinNBalanceStartNAbsKind;
            }
            // ResiduesId belongs to the current crop. PreviousResiduesId and PenultimateResiduesId
            // are separate fields with their own checks.
            if (fertiPlotDescriptionView.ResiduesId != fertiPlotDescription.ResiduesId)
            {
                fertiPlotDescriptionView.ResiduesId = fertiPlotDescription.ResiduesId;
            }
            // Pasture age is kept for the current, previous and penultimate crops, each with a
            // separate GBRET variant. Every field of each pair is compared and written
            // independently.
            if (fertiPlotDescriptionView.PastureAgeGpId != fertiPlotDescription.PastureAgeGpId)
            {
                fertiPlotDescriptionView.PastureAgeGpId = fertiPlotDescription.PastureAgeGpId;
            }
            // The K2O and MgO content units follow the P2O5 unit and are also written before their
            // content values.
            if (fertiPlotDescriptionView.K2OSoilContentUnitId != fertiPlotDescription.K2OSoilContentUnitId)
            {
                fertiPlotDescriptionView.K2OSoilContentUnitId = fertiPlotDescription.K2OSoilContentUnitId;
            }
            if (fertiPlotDescriptionView.MgOSoilContentUnitId != fertiPlotDescription.MgOSoilContentUnitId)
            {
                fertiPlotDescriptionView.MgOSoilContentUnitId = fertiPlotDescription.MgOSoilContentUnitId;
            }
            // The P2O5 analysis kind is written before the soil analysis id and date, so it moves
            // ahead of the analysis it describes.
            if (fertiPlotDescriptionView.P2O5AnalysisKindId != fertiPlotDescription.P2O5AnalysisKindId)
            {
                fertiPlotDescriptionView.P2O5AnalysisKindId = fertiPlotDescription.P2O5AnalysisKindId;
            }
            // LammasShootStopGpId and LammasShootId are two separate fields, each written only
            // when it differs.
            if (fertiPlotDescriptionView.LammasShootStopGpId != fertiPlotDescription.LammasShootStopGpId)
            {
                fertiPlotDescriptionView.LammasShootStopGpId = fertiPlotDescription.LammasShootStopGpId;
            }
            // The cereals and canola start kinds are copied even when the current crop belongs to
            // neither family.
            if (fertiPlotDescriptionView.CerealsNBalanceStartNAbsKind != fertiPlotDescription.CerealsNBalanceStartNAbsKind)
            {
                fertiPlotDescriptionView.CerealsNBalanceStartNAbsKind = fertiPlotDescription.CerealsNBalanceStartNAbsKind;
            }
            if (fertiPlotDescriptionView.CanolaNBalanceStartNAbsKind != fertiPlotDescription.CanolaNBalanceStartNAbsKind)
            {
                fertiPlotDescriptionView.CanolaNBalanceStartNAbsKind = fertiPlotDescription.CanolaNBalanceStartNAbsKind;
            }
            // The next undersown crop id is written here, while its sowing date comes much later,
            // so the two can differ while the setters run.
            if (fertiPlotDescriptionView.NextUndersownCropId != fertiPlotDescription.NextUndersownCropId)
            {
                fertiPlotDescriptionView.NextUndersownCropId = fertiPlotDescription.NextUndersownCropId;
            }
            // The soil analysis data source kind is written before SoilAnalysisId and the measured
            // soil values.
            if (fertiPlotDescriptionView.SoilAnalysisDataSourceKind != fertiPlotDescription.SoilAnalysisDataSourceKind)
            {
                fertiPlotDescriptionView.SoilAnalysisDataSourceKind = fertiPlotDescription.SoilAnalysisDataSourceKind;
            }
            // NBalanceStartDevelopmentId, NBalanceStartDensity and NBalanceStartingDate are
            // written separately, in that order across the method.
            if (fertiPlotDescriptionView.NBalanceStartDevelopmentId != fertiPlotDescription.NBalanceStartDevelopmentId)
            {
                fertiPlotDescriptionView.NBalanceStartDevelopmentId = fertiPlotDescription.NBalanceStartDevelopmentId;
            }
            if (fertiPlotDescriptionView.PreviousPastureAgeGpId != fertiPlotDescription.PreviousPastureAgeGpId)
            {
                fertiPlotDescriptionView.PreviousPastureAgeGpId = fertiPlotDescription.PreviousPastureAgeGpId;
            }
            // The GBRET variants are not derived from the non-GBRET values. Each is copied from
            // the source field of the same name.
            if (fertiPlotDescriptionView.GBRETPreviousPastureAgeId != fertiPlotDescription.GBRETPreviousPastureAgeId)
            {
                fertiPlotDescriptionView.GBRETPreviousPastureAgeId = fertiPlotDescription.GBRETPreviousPastureAgeId;
            }
            // The yield unit is written before ObjectiveYield and TheoricYield, so a reaction to a
            // unit change still sees the old yields.
            if (fertiPlotDescriptionView.YieldUnitId != fertiPlotDescription.YieldUnitId)
            {
                fertiPlotDescriptionView.YieldUnitId = fertiPlotDescription.YieldUnitId;
            }
            // The destruction mode is written before the destruction dates further down.
            if (fertiPlotDescriptionView.DestructionModeId != fertiPlotDescription.DestructionModeId)
            {
                fertiPlotDescriptionView.DestructionModeId = fertiPlotDescription.DestructionModeId;
            }
            // SoilAnalysisId is written before its date and before the measured values (clay,
            // carbonate, organic matter and the rest), so those values arrive after the analysis
            // id changes.
            if (fertiPlotDescriptionView.SoilAnalysisId != fertiPlotDescription.SoilAnalysisId)
            {
                fertiPlotDescriptionView.SoilAnalysisId = fertiPlotDescription.SoilAnalysisId;
            }

            // This comparison uses object.Equals instead of the != operator used elsewhere. A null
            // on either side is handled, and two nulls count as equal. Non-null values are
            // compared through the type's own Equals method.
            if (!Equals(fertiPlotDescriptionView.SoilAnalysisDate, fertiPlotDescription.SoilAnalysisDate))
            {
                fertiPlotDescriptionView.SoilAnalysisDate = fertiPlotDescription.SoilAnalysisDate;
            }
            if (fertiPlotDescriptionView.PenultimatePastureAgeGpId != fertiPlotDescription.PenultimatePastureAgeGpId)
            {
                fertiPlotDescriptionView.PenultimatePastureAgeGpId = fertiPlotDescription.PenultimatePastureAgeGpId;
            }
            if (fertiPlotDescriptionView.GBRETPenultimatePastureAgeId != fertiPlotDescription.GBRETPenultimatePastureAgeId)
            {
                fertiPlotDescriptionView.GBRETPenultimatePastureAgeId = fertiPlotDescription.GBRETPenultimatePastureAgeId;
            }
            // The previous and penultimate yield units are written well before PreviousYield and
            // PenultimateYield.
            if (fertiPlotDescriptionView.PreviousYieldUnitId != fertiPlotDescription.PreviousYieldUnitId)
            {
                fertiPlotDescriptionView.PreviousYieldUnitId = fertiPlotDescription.PreviousYieldUnitId;
            }
            if (fertiPlotDescriptionView.PenultimateYieldUnitId != fertiPlotDescription.PenultimateYieldUnitId)
            {
                fertiPlotDescriptionView.PenultimateYieldUnitId = fertiPlotDescription.PenultimateYieldUnitId;
            }
            if (fertiPlotDescriptionView.PenultimateResiduesId != fertiPlotDescription.PenultimateResiduesId)
            {
                fertiPlotDescriptionView.PenultimateResiduesId = fertiPlotDescription.PenultimateResiduesId;
            }
            // SoilKindId is compared alone. The texture, structure and depth fields are separate
            // and written later.
            if (fertiPlotDescriptionView.SoilKindId != fertiPlotDescription.SoilKindId)
            {
                fertiPlotDescriptionView.SoilKindId = fertiPlotDescription.SoilKindId;
            }
            // The rotation crop ids (previous, penultimate, next, post-next and undersown) each
            // have their own check. Unlike CropId, none of them brings a name with it.
            if (fertiPlotDescriptionView.PreviousCropId != fertiPlotDescription.PreviousCropId)
            {
                fertiPlotDescriptionView.PreviousCropId = fertiPlotDescription.PreviousCropId;
            }
            if (fertiPlotDescriptionView.PenultimateCropId != fertiPlotDescription.PenultimateCropId)
            {
                fertiPlotDescriptionView.PenultimateCropId = fertiPlotDescription.PenultimateCropId;
            }
            if (fertiPlotDescriptionView.NextCropId != fertiPlotDescription.NextCropId)
            {
                fertiPlotDescriptionView.NextCropId = fertiPlotDescription.NextCropId;
            }
            if (fertiPlotDescriptionView.PostNextCropId != fertiPlotDescription.PostNextCropId)
            {
                fertiPlotDescriptionView.PostNextCropId = fertiPlotDescription.PostNextCropId;
            }
            if (fertiPlotDescriptionView.UndersownCropId != fertiPlotDescription.UndersownCropId)
            {
                fertiPlotDescriptionView.UndersownCropId = fertiPlotDescription.UndersownCropId;
            }

            // The checks from here on follow the same pattern as above. The view is written only
            // when its value differs from the source.
            if (fertiPlotDescriptionView.SoilDepth != fertiPlotDescription.SoilDepth)
            {
                // SoilDepth and LittleStoneContent come before the irrigation block.
                fertiPlotDescriptionView.SoilDepth = fertiPlotDescription.SoilDepth;
            }
            if (fertiPlotDescriptionView.LittleStoneContent != fertiPlotDescription.LittleStoneContent)
            {
                fertiPlotDescriptionView.LittleStoneContent = fertiPlotDescription.LittleStoneContent;
            }

            // IsIrrigated is written before the irrigation quantity and concentrations, so a
            // reaction to the flag still sees the old quantity and concentrations.
            if (fertiPlotDescriptionView.IsIrrigated != fertiPlotDescription.IsIrrigated)
            {
                fertiPlotDescriptionView.IsIrrigated = fertiPlotDescription.IsIrrigated;
            }
            if (fertiPlotDescriptionView.IrrigationQuantity != fertiPlotDescription.IrrigationQuantity)
            {
                fertiPlotDescriptionView.IrrigationQuantity = fertiPlotDescription.IrrigationQuantity;
            }
            // The NO3 and P2O5 concentrations of irrigation water are separate fields, each
            // written only when it differs.
            if (fertiPlotDescriptionView.IrrigationConcentrationNO3 != fertiPlotDescription.IrrigationConcentrationNO3)
            {
                fertiPlotDescriptionView.IrrigationConcentrationNO3 = fertiPlotDescription.IrrigationConcentrationNO3;
            }
            if (fertiPlotDescriptionView.IrrigationConcentrationP2O5 != fertiPlotDescription.IrrigationConcentrationP2O5)
            {
                fertiPlotDescriptionView.IrrigationConcentrationP2O5 = fertiPlotDescription.IrrigationConcentrationP2O5;
            }
            // These dates are compared with the type's != operator, so two equal values cause no
            // write.
            if (fertiPlotDescriptionView.UndersownCropSowingDate != fertiPlotDescription.UndersownCropSowingDate)
            {
                fertiPlotDescriptionView.UndersownCropSowingDate = fertiPlotDescription.UndersownCropSowingDate;
            }
            if (fertiPlotDescriptionView.UndersownCropDestructionDate != fertiPlotDescription.UndersownCropDestructionDate)
            {
                fertiPlotDescriptionView.UndersownCropDestructionDate = fertiPlotDescription.UndersownCropDestructionDate;
            }
            // ObjectiveYield and TheoricYield are written independently. Neither is computed from
            // the other here.
            if (fertiPlotDescriptionView.ObjectiveYield != fertiPlotDescription.ObjectiveYield)
            {
                fertiPlotDescriptionView.ObjectiveYield = fertiPlotDescription.ObjectiveYield;
            }
            if (fertiPlotDescriptionView.TheoricYield != fertiPlotDescription.TheoricYield)
            {
                fertiPlotDescriptionView.TheoricYield = fertiPlotDescription.TheoricYield;
            }
            // VarietyId is copied at every service level, unlike PlotVarietyId, which only the Gap
            // level copies.
            if (fertiPlotDescriptionView.VarietyId != fertiPlotDescription.VarietyId)
            {
                fertiPlotDescriptionView.VarietyId = fertiPlotDescription.VarietyId;
            }
            // HarvestingDate and HaulmStrippingDate are separate dates. PreviousHarvestingDate
            // appears near the end of the method.
            if (fertiPlotDescriptionView.HarvestingDate != fertiPlotDescription.HarvestingDate)
            {
                fertiPlotDescriptionView.HarvestingDate = fertiPlotDescription.HarvestingDate;
            }
            if (fertiPlotDescriptionView.HaulmStrippingDate != fertiPlotDescription.HaulmStrippingDate)
            {
                fertiPlotDescriptionView.HaulmStrippingDate = fertiPlotDescription.HaulmStrippingDate;
            }
            if (fertiPlotDescriptionView.NBalanceStartDensity != fertiPlotDescription.NBalanceStartDensity)
            {
                fertiPlotDescriptionView.NBalanceStartDensity = fertiPlotDescription.NBalanceStartDensity;
            }
            // The N absorbed is stored for each crop family (cereals, canola, Lin), and all three
            // are copied whatever the crop is.
            if (fertiPlotDescriptionView.NAbsorbedCereals != fertiPlotDescription.NAbsorbedCereals)
            {
                fertiPlotDescriptionView.NAbsorbedCereals = fertiPlotDescription.NAbsorbedCereals;
            }
            if (fertiPlotDescriptionView.NAbsorbedCanola != fertiPlotDescription.NAbsorbedCanola)
            {
                fertiPlotDescriptionView.NAbsorbedCanola = fertiPlotDescription.NAbsorbedCanola;
            }
            if (fertiPlotDescriptionView.NAbsorbedLin != fertiPlotDescription.NAbsorbedLin)
            {
                fertiPlotDescriptionView.NAbsorbedLin = fertiPlotDescription.NAbsorbedLin;
            }
            // The canola fresh weights at the beginning and end of winter are written as a pair,
            // beginning first.
            if (fertiPlotDescriptionView.CanolaFreshWeightBegWinter != fertiPlotDescription.CanolaFreshWeightBegWinter)
            {
                fertiPlotDescriptionView.CanolaFreshWeightBegWinter = fertiPlotDescription.CanolaFreshWeightBegWinter;
            }
            if (fertiPlotDescriptionView.CanolaFreshWeightEndWinter != fertiPlotDescription.CanolaFreshWeightEndWinter)
            {
                fertiPlotDescriptionView.CanolaFreshWeightEndWinter = fertiPlotDescription.CanolaFreshWeightEndWinter;
            }

            // PreviousYield and PenultimateYield come well after their unit ids.
            if (fertiPlotDescriptionView.PreviousYield != fertiPlotDescription.PreviousYield)
            {
                fertiPlotDescriptionView.PreviousYield = fertiPlotDescription.PreviousYield;
            }
            if (fertiPlotDescriptionView.PenultimateYield != fertiPlotDescription.PenultimateYield)
            {
                fertiPlotDescriptionView.PenultimateYield = fertiPlotDescription.PenultimateYield;
            }
            // The current sowing and destruction dates come first. The previous and penultimate
            // destruction dates follow with their own checks.
            if (fertiPlotDescriptionView.SowingDate != fertiPlotDescription.SowingDate)
            {
                fertiPlotDescriptionView.SowingDate = fertiPlotDescription.SowingDate;
            }
            if (fertiPlotDescriptionView.DestructionDate != fertiPlotDescription.DestructionDate)
            {
                fertiPlotDescriptionView.DestructionDate = fertiPlotDescription.DestructionDate;
            }
            if (fertiPlotDescriptionView.PreviousDestructionDate != fertiPlotDescription.PreviousDestructionDate)
            {
                fertiPlotDescriptionView.PreviousDestructionDate = fertiPlotDescription.PreviousDestructionDate;
            }
            // PreviousRemainsAfterWinter is a separate field from RemainsBegWinter, which is
            // written last but one.
            if (fertiPlotDescriptionView.PreviousRemainsAfterWinter != fertiPlotDescription.PreviousRemainsAfterWinter)
            {
                fertiPlotDescriptionView.PreviousRemainsAfterWinter = fertiPlotDescription.PreviousRemainsAfterWinter;
            }
            if (fertiPlotDescriptionView.PenultimateDestructionDate != fertiPlotDescription.PenultimateDestructionDate)
            {
                fertiPlotDescriptionView.PenultimateDestructionDate = fertiPlotDescription.PenultimateDestructionDate;
            }
            if (fertiPlotDescriptionView.MeadowDestrSince10Years != fertiPlotDescription.MeadowDestrSince10Years)
            {
                fertiPlotDescriptionView.MeadowDestrSince10Years = fertiPlotDescription.MeadowDestrSince10Years;
            }
            // ResiduAnalysisDate is written after the residue analysis items have been updated in
            // place.
            if (fertiPlotDescriptionView.ResiduAnalysisDate != fertiPlotDescription.ResiduAnalysisDate)
            {
                fertiPlotDescriptionView.ResiduAnalysisDate = fertiPlotDescription.ResiduAnalysisDate;
            }
            if (fertiPlotDescriptionView.NBalanceStartingDate != fertiPlotDescription.NBalanceStartingDate)
            {
                fertiPlotDescriptionView.NBalanceStartingDate = fertiPlotDescription.NBalanceStartingDate;
            }
            // EstimatedRemains is written before the per-horizon remains values.
            if (fertiPlotDescriptionView.EstimatedRemains != fertiPlotDescription.EstimatedRemains)
            {
                fertiPlotDescriptionView.EstimatedRemains = fertiPlotDescription.EstimatedRemains;
            }
            // The nitrate and ammonium remains are stored per soil horizon. Each horizon is
            // compared and copied on its own, so changing one does not rewrite the others.
            if (fertiPlotDescriptionView.InputRemainsNO3Horizon1 != fertiPlotDescription.InputRemainsNO3Horizon1)
            {
                fertiPlotDescriptionView.InputRemainsNO3Horizon1 = fertiPlotDescription.InputRemainsNO3Horizon1;
            }
            if (fertiPlotDescriptionView.InputRemainsNO3Horizon2 != fertiPlotDescription.InputRemainsNO3Horizon2)
            {
                fertiPlotDescriptionView.InputRemainsNO3Horizon2 = fertiPlotDescription.InputRemainsNO3Horizon2;
            }
            if (fertiPlotDescriptionView.InputRemainsNO3Horizon3 != fertiPlotDescription.InputRemainsNO3Horizon3)
            {
                fertiPlotDescriptionView.InputRemainsNO3Horizon3 = fertiPlotDescription.InputRemainsNO3Horizon3;
            }
            // The fourth NO3 horizon is the last NO3 field copied.
            if (fertiPlotDescriptionView.InputRemainsNO3Horizon4 != fertiPlotDescription.InputRemainsNO3Horizon4)
            {
                fertiPlotDescriptionView.InputRemainsNO3Horizon4 = fertiPlotDescription.InputRemainsNO3Horizon4;
            }
            // Only two NH4 horizons are copied, against four for NO3.
            if (fertiPlotDescriptionView.InputRemainsNH4Horizon1 != fertiPlotDescription.InputRemainsNH4Horizon1)
            {
                fertiPlotDescriptionView.InputRemainsNH4Horizon1 = fertiPlotDescription.InputRemainsNH4Horizon1;
            }
            if (fertiPlotDescriptionView.InputRemainsNH4Horizon2 != fertiPlotDescription.InputRemainsNH4Horizon2)
            {
                fertiPlotDescriptionView.InputRemainsNH4Horizon2 = fertiPlotDescription.InputRemainsNH4Horizon2;
            }
            // The measured soil values follow. Each value is compared alone, so a partial change
            // to an analysis rewrites only the values that differ.
            if (fertiPlotDescriptionView.ClayContent != fertiPlotDescription.ClayContent)
            {
                fertiPlotDescriptionView.ClayContent = fertiPlotDescription.ClayContent;
            }
            if (fertiPlotDescriptionView.TotalCaCO3Content != fertiPlotDescription.TotalCaCO3Content)
            {
                fertiPlotDescriptionView.TotalCaCO3Content = fertiPlotDescription.TotalCaCO3Content;
            }
            if (fertiPlotDescriptionView.OrganicMatter != fertiPlotDescription.OrganicMatter)
            {
                fertiPlotDescriptionView.OrganicMatter = fertiPlotDescription.OrganicMatter;
            }
            if (fertiPlotDescriptionView.TotalCarbon != fertiPlotDescription.TotalCarbon)
            {
                fertiPlotDescriptionView.TotalCarbon = fertiPlotDescription.TotalCarbon;
            }
            if (fertiPlotDescriptionView.CNRatio != fertiPlotDescription.CNRatio)
            {
                fertiPlotDescriptionView.CNRatio = fertiPlotDescription.CNRatio;
            }
            if (fertiPlotDescriptionView.H2OpH != fertiPlotDescription.H2OpH)
            {
                fertiPlotDescriptionView.H2OpH = fertiPlotDescription.H2OpH;
            }
            if (fertiPlotDescriptionView.CEC != fertiPlotDescription.CEC)
            {
                fertiPlotDescriptionView.CEC = fertiPlotDescription.CEC;
            }
            if (fertiPlotDescriptionView.FineSilt != fertiPlotDescription.FineSilt)
            {
                fertiPlotDescriptionView.FineSilt = fertiPlotDescription.FineSilt;
            }
            if (fertiPlotDescriptionView.CoarseSilt != fertiPlotDescription.CoarseSilt)
            {
                fertiPlotDescriptionView.CoarseSilt = fertiPlotDescription.CoarseSilt;
            }
            if (fertiPlotDescriptionView.FineSand != fertiPlotDescription.FineSand)
            {
                fertiPlotDescriptionView.FineSand = fertiPlotDescription.FineSand;
            }
            if (fertiPlotDescriptionView.CoarseSand != fertiPlotDescription.CoarseSand)
            {
                fertiPlotDescriptionView.CoarseSand = fertiPlotDescription.CoarseSand;
            }
            // SamplingDepth closes the soil measurement group and is separate from SoilDepth.
            if (fertiPlotDescriptionView.SamplingDepth != fertiPlotDescription.SamplingDepth)
            {
                fertiPlotDescriptionView.SamplingDepth = fertiPlotDescription.SamplingDepth;
            }
            // IsWheatOnWheat is a single flag compared like the other values.
            if (fertiPlotDescriptionView.IsWheatOnWheat != fertiPlotDescription.IsWheatOnWheat)
            {
                fertiPlotDescriptionView.IsWheatOnWheat = fertiPlotDescription.IsWheatOnWheat;
            }
            // The previous crop's mineral doses are copied for N, P, K and MG. The penultimate
            // doses that follow have no N field in this method.
            if (fertiPlotDescriptionView.PreviousMineralIntakeDoseN != fertiPlotDescription.PreviousMineralIntakeDoseN)
            {
                fertiPlotDescriptionView.PreviousMineralIntakeDoseN = fertiPlotDescription.PreviousMineralIntakeDoseN;
            }
            if (fertiPlotDescriptionView.PreviousMineralIntakeDoseP != fertiPlotDescription.PreviousMineralIntakeDoseP)
            {
                fertiPlotDescriptionView.PreviousMineralIntakeDoseP = fertiPlotDescription.PreviousMineralIntakeDoseP;
            }
            if (fertiPlotDescriptionView.PreviousMineralIntakeDoseK != fertiPlotDescription.PreviousMineralIntakeDoseK)
            {
                fertiPlotDescriptionView.PreviousMineralIntakeDoseK = fertiPlotDescription.PreviousMineralIntakeDoseK;
            }
            if (fertiPlotDescriptionView.PreviousMineralIntakeDoseMG != fertiPlotDescription.PreviousMineralIntakeDoseMG)
            {
                fertiPlotDescriptionView.PreviousMineralIntakeDoseMG = fertiPlotDescription.PreviousMineralIntakeDoseMG;
            }
            if (fertiPlotDescriptionView.PenultimateMineralIntakeDoseP != fertiPlotDescription.PenultimateMineralIntakeDoseP)
            {
                fertiPlotDescriptionView.PenultimateMineralIntakeDoseP = fertiPlotDescription.PenultimateMineralIntakeDoseP;
            }
            if (fertiPlotDescriptionView.PenultimateMineralIntakeDoseK != fertiPlotDescription.PenultimateMineralIntakeDoseK)
            {
                fertiPlotDescriptionView.PenultimateMineralIntakeDoseK = fertiPlotDescription.PenultimateMineralIntakeDoseK;
            }
            if (fertiPlotDescriptionView.PenultimateMineralIntakeDoseMG != fertiPlotDescription.PenultimateMineralIntakeDoseMG)
            {
                fertiPlotDescriptionView.PenultimateMineralIntakeDoseMG = fertiPlotDescription.PenultimateMineralIntakeDoseMG;
            }
            // HasPreviousSulfurIntakes sits apart from the mineral doses and is compared on its
            // own.
            if (fertiPlotDescriptionView.HasPreviousSulfurIntakes != fertiPlotDescription.HasPreviousSulfurIntakes)
            {
                fertiPlotDescriptionView.HasPreviousSulfurIntakes = fertiPlotDescription.HasPreviousSulfurIntakes;
            }
            // The penultimate irrigation intakes are written before the previous ones. Each has
            // its own check.
            if (fertiPlotDescriptionView.PenultimateIrrigationIntakes != fertiPlotDescription.PenultimateIrrigationIntakes)
            {
                fertiPlotDescriptionView.PenultimateIrrigationIntakes = fertiPlotDescription.PenultimateIrrigationIntakes;
            }
            if (fertiPlotDescriptionView.PreviousIrrigationIntakes != fertiPlotDescription.PreviousIrrigationIntakes)
            {
                fertiPlotDescriptionView.PreviousIrrigationIntakes = fertiPlotDescription.PreviousIrrigationIntakes;
            }
            // The two rainfall totals are independent fields. Neither is derived from the other
            // here.
            if (fertiPlotDescriptionView.FieldOctoberFebruaryPluvio != fertiPlotDescription.FieldOctoberFebruaryPluvio)
            {
                fertiPlotDescriptionView.FieldOctoberFebruaryPluvio = fertiPlotDescription.FieldOctoberFebruaryPluvio;
            }
            if (fertiPlotDescriptionView.FieldOctoberAprilPluvio != fertiPlotDescription.FieldOctoberAprilPluvio)
            {
                fertiPlotDescriptionView.FieldOctoberAprilPluvio = fertiPlotDescription.FieldOctoberAprilPluvio;
            }
            // The next undersown crop's sowing date follows its crop id, which was written
            // earlier.
            if (fertiPlotDescriptionView.NextUndersownCropSowingDate != fertiPlotDescription.NextUndersownCropSowingDate)
            {
                fertiPlotDescriptionView.NextUndersownCropSowingDate = fertiPlotDescription.NextUndersownCropSowingDate;
            }
            // EndingAbsorbDate is compared like the other dates.
            if (fertiPlotDescriptionView.EndingAbsorbDate != fertiPlotDescription.EndingAbsorbDate)
            {
                fertiPlotDescriptionView.EndingAbsorbDate = fertiPlotDescription.EndingAbsorbDate;
            }
            // The residue yields for the previous and penultimate crops are written after their
            // yields and residues ids.
            if (fertiPlotDescriptionView.PreviousYieldResidues != fertiPlotDescription.PreviousYieldResidues)
            {
                fertiPlotDescriptionView.PreviousYieldResidues = fertiPlotDescription.PreviousYieldResidues;
            }
            if (fertiPlotDescriptionView.PenultimateYieldResidues != fertiPlotDescription.PenultimateYieldResidues)
            {
                fertiPlotDescriptionView.PenultimateYieldResidues = fertiPlotDescription.PenultimateYieldResidues;
            }
            // The soil contents are written here, after all their unit ids, so a unit and its
            // content never change in the same setter.
            if (fertiPlotDescriptionView.P2O5SoilContent != fertiPlotDescription.P2O5SoilContent)
            {
                fertiPlotDescriptionView.P2O5SoilContent = fertiPlotDescription.P2O5SoilContent;
            }
            if (fertiPlotDescriptionView.MgOSoilContent != fertiPlotDescription.MgOSoilContent)
            {
                fertiPlotDescriptionView.MgOSoilContent = fertiPlotDescription.MgOSoilContent;
            }
            if (fertiPlotDescriptionView.K2OSoilContent != fertiPlotDescription.K2OSoilContent)
            {
                fertiPlotDescriptionView.K2OSoilContent = fertiPlotDescription.K2OSoilContent;
            }
            // The livestock and meadow farming-mode figures are three separate values, each
            // written only when it differs.
            if (fertiPlotDescriptionView.LivestockUnitDaysFarmingMode != fertiPlotDescription.LivestockUnitDaysFarmingMode)
            {
                fertiPlotDescriptionView.LivestockUnitDaysFarmingMode = fertiPlotDescription.LivestockUnitDaysFarmingMode;
            }
            if (fertiPlotDescriptionView.LivestockUnitFarmingMode != fertiPlotDescription.LivestockUnitFarmingMode)
            {
                fertiPlotDescriptionView.LivestockUnitFarmingMode = fertiPlotDescription.LivestockUnitFarmingMode;
            }
            if (fertiPlotDescriptionView.MeadowDaysFarmingMode != fertiPlotDescription.MeadowDaysFarmingMode)
            {
                fertiPlotDescriptionView.MeadowDaysFarmingMode = fertiPlotDescription.MeadowDaysFarmingMode;
            }
            if (fertiPlotDescriptionView.PreviousResiduesId != fertiPlotDescription.PreviousResiduesId)
            {
                fertiPlotDescriptionView.PreviousResiduesId = fertiPlotDescription.PreviousResiduesId;
            }
            // NitrogenDoseComputeKindId is written after most inputs, so a reaction to it sees the
            // new values written above.
            if (fertiPlotDescriptionView.NitrogenDoseComputeKindId != fertiPlotDescription.NitrogenDoseComputeKindId)
            {
                fertiPlotDescriptionView.NitrogenDoseComputeKindId = fertiPlotDescription.NitrogenDoseComputeKindId;
            }
            // Each regional soil characteristic id is kept in its own field. All of them are
            // copied independently of which one is in use.
            if (fertiPlotDescriptionView.EastSoilCharacteristicsId != fertiPlotDescription.EastSoilCharacteristicsId)
            {
                // The east soil characteristic id is written first, and the other regional ids
                // follow in a fixed order.
                fertiPlotDescriptionView.EastSoilCharacteristicsId = fertiPlotDescription.EastSoilCharacteristicsId;
            }
            if (fertiPlotDescriptionView.CenterBourgogneSoilCharacteristicsId != fertiPlotDescription.CenterBourgogneSoilCharacteristicsId)
            {
                fertiPlotDescriptionView.CenterBourgogneSoilCharacteristicsId = fertiPlotDescription.CenterBourgogneSoilCharacteristicsId;
            }
            if (fertiPlotDescriptionView.MassifCentralSoilCharacteristicsId != fertiPlotDescription.MassifCentralSoilCharacteristicsId)
            {
                fertiPlotDescriptionView.MassifCentralSoilCharacteristicsId = fertiPlotDescription.MassifCentralSoilCharacteristicsId;
            }
            if (fertiPlotDescriptionView.LorraineSoilCharacteristicsId != fertiPlotDescription.LorraineSoilCharacteristicsId)
            {
                fertiPlotDescriptionView.LorraineSoilCharacteristicsId = fertiPlotDescription.LorraineSoilCharacteristicsId;
            }
            // PreviousClimaticConditionsId is compared alone.
            if (fertiPlotDescriptionView.PreviousClimaticConditionsId != fertiPlotDescription.PreviousClimaticConditionsId)
            {
                fertiPlotDescriptionView.PreviousClimaticConditionsId = fertiPlotDescription.PreviousClimaticConditionsId;
            }
            // The March crop state and the health status are separate ids.
            if (fertiPlotDescriptionView.MarchCropStateId != fertiPlotDescription.MarchCropStateId)
            {
                fertiPlotDescriptionView.MarchCropStateId = fertiPlotDescription.MarchCropStateId;
            }
            if (fertiPlotDescriptionView.HealthStatusId != fertiPlotDescription.HealthStatusId)
            {
                fertiPlotDescriptionView.HealthStatusId = fertiPlotDescription.HealthStatusId;
            }
            // UndersownCropKindId and its GBRET variant are written far apart. The GBRET one is
            // the last field of the method.
            if (fertiPlotDescriptionView.UndersownCropKindId != fertiPlotDescription.UndersownCropKindId)
            {
                fertiPlotDescriptionView.UndersownCropKindId = fertiPlotDescription.UndersownCropKindId;
            }
            // PreviousCropKindId is separate from PreviousCropId and has its own check.
            if (fertiPlotDescriptionView.PreviousCropKindId != fertiPlotDescription.PreviousCropKindId)
            {
                fertiPlotDescriptionView.PreviousCropKindId = fertiPlotDescription.PreviousCropKindId;
            }
            // SoilTextureKindId is separate from SoilKindId and SoilStructureId.
            if (fertiPlotDescriptionView.SoilTextureKindId != fertiPlotDescription.SoilTextureKindId)
            {
                fertiPlotDescriptionView.SoilTextureKindId = fertiPlotDescription.SoilTextureKindId;
            }
            // The three organic intake frequency ids are kept side by side and all copied.
            if (fertiPlotDescriptionView.BRETOrganicIntakeFreqId != fertiPlotDescription.BRETOrganicIntakeFreqId)
            {
                fertiPlotDescriptionView.BRETOrganicIntakeFreqId = fertiPlotDescription.BRETOrganicIntakeFreqId;
            }
            if (fertiPlotDescriptionView.NFOrganicIntakeFreqId != fertiPlotDescription.NFOrganicIntakeFreqId)
            {
                fertiPlotDescriptionView.NFOrganicIntakeFreqId = fertiPlotDescription.NFOrganicIntakeFreqId;
            }
            if (fertiPlotDescriptionView.MeadowOrganicIntakeFreqId != fertiPlotDescription.MeadowOrganicIntakeFreqId)
            {
                fertiPlotDescriptionView.MeadowOrganicIntakeFreqId = fertiPlotDescription.MeadowOrganicIntakeFreqId;
            }
            // The two ten-year frequency ids, for undersown crops and residue burying, are
            // independent.
            if (fertiPlotDescriptionView.UndersownCrop10YearsFreqId != fertiPlotDescription.UndersownCrop10YearsFreqId)
            {
                fertiPlotDescriptionView.UndersownCrop10YearsFreqId = fertiPlotDescription.UndersownCrop10YearsFreqId;
            }
            if (fertiPlotDescriptionView.ResiduesBurrying10YearsFreqId != fertiPlotDescription.ResiduesBurrying10YearsFreqId)
            {
                fertiPlotDescriptionView.ResiduesBurrying10YearsFreqId = fertiPlotDescription.ResiduesBurrying10YearsFreqId;
            }
            // WaterloggingId is compared alone.
            if (fertiPlotDescriptionView.WaterloggingId != fertiPlotDescription.WaterloggingId)
            {
                fertiPlotDescriptionView.WaterloggingId = fertiPlotDescription.WaterloggingId;
            }
            // The corn occupancy coefficient label is paired with a rape label near the end. The
            // two are copied separately.
            if (fertiPlotDescriptionView.CornFemaleOccupancyCoeffLabelId != fertiPlotDescription.CornFemaleOccupancyCoeffLabelId)
            {
                fertiPlotDescriptionView.CornFemaleOccupancyCoeffLabelId = fertiPlotDescription.CornFemaleOccupancyCoeffLabelId;
            }
            // The meadow farming-mode coefficient use id is compared alone.
            if (fertiPlotDescriptionView.MeadowFarmingModeAppCoeffUseId != fertiPlotDescription.MeadowFarmingModeAppCoeffUseId)
            {
                fertiPlotDescriptionView.MeadowFarmingModeAppCoeffUseId = fertiPlotDescription.MeadowFarmingModeAppCoeffUseId;
            }
            // NumberOfTillersId is compared alone.
            if (fertiPlotDescriptionView.NumberOfTillersId != fertiPlotDescription.NumberOfTillersId)
            {
                fertiPlotDescriptionView.NumberOfTillersId = fertiPlotDescription.NumberOfTillersId;
            }
            // The current undersown crop's growth level is separate from the previous one, which
            // is copied further down.
            if (fertiPlotDescriptionView.UndersownCropGrowthLevelId != fertiPlotDescription.UndersownCropGrowthLevelId)
            {
                fertiPlotDescriptionView.UndersownCropGrowthLevelId = fertiPlotDescription.UndersownCropGrowthLevelId;
            }
            // WinterPluviometryId is an id field kept beside the numeric rainfall totals, not
            // derived from them.
            if (fertiPlotDescriptionView.WinterPluviometryId != fertiPlotDescription.WinterPluviometryId)
            {
                fertiPlotDescriptionView.WinterPluviometryId = fertiPlotDescription.WinterPluviometryId;
            }
            if (fertiPlotDescriptionView.LammasShootId != fertiPlotDescription.LammasShootId)
            {
                fertiPlotDescriptionView.LammasShootId = fertiPlotDescription.LammasShootId;
            }
            // SoilStructureId is compared alone.
            if (fertiPlotDescriptionView.SoilStructureId != fertiPlotDescription.SoilStructureId)
            {
                fertiPlotDescriptionView.SoilStructureId = fertiPlotDescription.SoilStructureId;
            }
            // The crop system and pulse crop rate ids each come in a plain and a GBRET form. Both
            // forms are copied, each on its own comparison.
            if (fertiPlotDescriptionView.CropSystemId != fertiPlotDescription.CropSystemId)
            {
                fertiPlotDescriptionView.CropSystemId = fertiPlotDescription.CropSystemId;
            }
            if (fertiPlotDescriptionView.GBRETCropSystemId != fertiPlotDescription.GBRETCropSystemId)
            {
                fertiPlotDescriptionView.GBRETCropSystemId = fertiPlotDescription.GBRETCropSystemId;
            }
            if (fertiPlotDescriptionView.PulseCropRateId != fertiPlotDescription.PulseCropRateId)
            {
                fertiPlotDescriptionView.PulseCropRateId = fertiPlotDescription.PulseCropRateId;
            }
            if (fertiPlotDescriptionView.GBRETPulseCropRateId != fertiPlotDescription.GBRETPulseCropRateId)
            {
                fertiPlotDescriptionView.GBRETPulseCropRateId = fertiPlotDescription.GBRETPulseCropRateId;
            }
            // MeslinPulseId is compared alone.
            if (fertiPlotDescriptionView.MeslinPulseId != fertiPlotDescription.MeslinPulseId)
            {
                fertiPlotDescriptionView.MeslinPulseId = fertiPlotDescription.MeslinPulseId;
            }
            // The season kind and the meadow destruction-effect season kind are separate ids.
            if (fertiPlotDescriptionView.SeasonKindId != fertiPlotDescription.SeasonKindId)
            {
                fertiPlotDescriptionView.SeasonKindId = fertiPlotDescription.SeasonKindId;
            }
            if (fertiPlotDescriptionView.MeadowDestrEffectSeasonKindId != fertiPlotDescription.MeadowDestrEffectSeasonKindId)
            {
                fertiPlotDescriptionView.MeadowDestrEffectSeasonKindId = fertiPlotDescription.MeadowDestrEffectSeasonKindId;
            }
            // The meadow farming modes for the penultimate and previous crops each have a GBRET
            // variant. The main and previous-years modes follow later.
            if (fertiPlotDescriptionView.PenultMeadowFarmingModeId != fertiPlotDescription.PenultMeadowFarmingModeId)
            {
                fertiPlotDescriptionView.PenultMeadowFarmingModeId = fertiPlotDescription.PenultMeadowFarmingModeId;
            }
            if (fertiPlotDescriptionView.GBRETPenultMeadowFarmingModeId != fertiPlotDescription.GBRETPenultMeadowFarmingModeId)
            {
                fertiPlotDescriptionView.GBRETPenultMeadowFarmingModeId = fertiPlotDescription.GBRETPenultMeadowFarmingModeId;
            }
            if (fertiPlotDescriptionView.PrevMeadowFarmingModeId != fertiPlotDescription.PrevMeadowFarmingModeId)
            {
                fertiPlotDescriptionView.PrevMeadowFarmingModeId = fertiPlotDescription.PrevMeadowFarmingModeId;
            }
            if (fertiPlotDescriptionView.GBRETPrevMeadowFarmingModeId != fertiPlotDescription.GBRETPrevMeadowFarmingModeId)
            {
                fertiPlotDescriptionView.GBRETPrevMeadowFarmingModeId = fertiPlotDescription.GBRETPrevMeadowFarmingModeId;
            }
            // The meadow kind ids for the penultimate and previous crops are compared separately.
            if (fertiPlotDescriptionView.PenultimateMeadowKindId != fertiPlotDescription.PenultimateMeadowKindId)
            {
                fertiPlotDescriptionView.PenultimateMeadowKindId = fertiPlotDescription.PenultimateMeadowKindId;
            }
            if (fertiPlotDescriptionView.PreviousMeadowKindId != fertiPlotDescription.PreviousMeadowKindId)
            {
                fertiPlotDescriptionView.PreviousMeadowKindId = fertiPlotDescription.PreviousMeadowKindId;
            }
            // The previous N-balance starting date is separate from NBalanceStartingDate.
            if (fertiPlotDescriptionView.PrevNBalanceStartingDate != fertiPlotDescription.PrevNBalanceStartingDate)
            {
                fertiPlotDescriptionView.PrevNBalanceStartingDate = fertiPlotDescription.PrevNBalanceStartingDate;
            }
            // The previous undersown crop, its growth level and its destruction date are written
            // in that order.
            if (fertiPlotDescriptionView.PreviousUndersownCropId != fertiPlotDescription.PreviousUndersownCropId)
            {
                fertiPlotDescriptionView.PreviousUndersownCropId = fertiPlotDescription.PreviousUndersownCropId;
            }
            if (fertiPlotDescriptionView.PreviousUndersownCropGrowthLevelId != fertiPlotDescription.PreviousUndersownCropGrowthLevelId)
            {
                fertiPlotDescriptionView.PreviousUndersownCropGrowthLevelId = fertiPlotDescription.PreviousUndersownCropGrowthLevelId;
            }
            if (fertiPlotDescriptionView.PrevUndersownCropDestructDate != fertiPlotDescription.PrevUndersownCropDestructDate)
            {
                fertiPlotDescriptionView.PrevUndersownCropDestructDate = fertiPlotDescription.PrevUndersownCropDestructDate;
            }
            // PreviousMineralizedNitrogen is compared alone.
            if (fertiPlotDescriptionView.PreviousMineralizedNitrogen != fertiPlotDescription.PreviousMineralizedNitrogen)
            {
                fertiPlotDescriptionView.PreviousMineralizedNitrogen = fertiPlotDescription.PreviousMineralizedNitrogen;
            }
            // The main and previous-years meadow farming modes complete the meadow farming-mode
            // group.
            if (fertiPlotDescriptionView.MainMeadowFarmingModeId != fertiPlotDescription.MainMeadowFarmingModeId)
            {
                fertiPlotDescriptionView.MainMeadowFarmingModeId = fertiPlotDescription.MainMeadowFarmingModeId;
            }
            if (fertiPlotDescriptionView.PreviousYearsMeadowFarmingModeId != fertiPlotDescription.PreviousYearsMeadowFarmingModeId)
            {
                fertiPlotDescriptionView.PreviousYearsMeadowFarmingModeId = fertiPlotDescription.PreviousYearsMeadowFarmingModeId;
            }
            // RaisingDate is compared like the other dates.
            if (fertiPlotDescriptionView.RaisingDate != fertiPlotDescription.RaisingDate)
            {
                fertiPlotDescriptionView.RaisingDate = fertiPlotDescription.RaisingDate;
            }
            // UsefulTank is compared alone.
            if (fertiPlotDescriptionView.UsefulTank != fertiPlotDescription.UsefulTank)
            {
                fertiPlotDescriptionView.UsefulTank = fertiPlotDescription.UsefulTank;
            }
            // IsFrostRivenPulseCropAssociated is compared alone.
            if (fertiPlotDescriptionView.IsFrostRivenPulseCropAssociated != fertiPlotDescription.IsFrostRivenPulseCropAssociated)
            {
                fertiPlotDescriptionView.IsFrostRivenPulseCropAssociated = fertiPlotDescription.IsFrostRivenPulseCropAssociated;
            }
            // VarietyOutletId is a separate field from VarietyId and has its own check.
            if (fertiPlotDescriptionView.VarietyOutletId != fertiPlotDescription.VarietyOutletId)
            {
                fertiPlotDescriptionView.VarietyOutletId = fertiPlotDescription.VarietyOutletId;
            }
            // LimingDepthId is compared alone.
            if (fertiPlotDescriptionView.LimingDepthId != fertiPlotDescription.LimingDepthId)
            {
                fertiPlotDescriptionView.LimingDepthId = fertiPlotDescription.LimingDepthId;
            }
            // PreviousHarvestingDate comes long after HarvestingDate.
            if (fertiPlotDescriptionView.PreviousHarvestingDate != fertiPlotDescription.PreviousHarvestingDate)
            {
                fertiPlotDescriptionView.PreviousHarvestingDate = fertiPlotDescription.PreviousHarvestingDate;
            }
            // UseMinValueDose is a single flag compared like the others.
            if (fertiPlotDescriptionView.UseMinValueDose != fertiPlotDescription.UseMinValueDose)
            {
                fertiPlotDescriptionView.UseMinValueDose = fertiPlotDescription.UseMinValueDose;
            }
            // The GBRET penultimate organic intake system id is compared alone.
            if (fertiPlotDescriptionView.GBRETPenultimateOrgIntakeSystemId != fertiPlotDescription.GBRETPenultimateOrgIntakeSystemId)
            {
                fertiPlotDescriptionView.GBRETPenultimateOrgIntakeSystemId = fertiPlotDescription.GBRETPenultimateOrgIntakeSystemId;
            }
            // MeadowNBalanceStartDevelopmentId is a third development id, beside the general and
            // Lin ones.
            if (fertiPlotDescriptionView.MeadowNBalanceStartDevelopmentId != fertiPlotDescription.MeadowNBalanceStartDevelopmentId)
            {
                fertiPlotDescriptionView.MeadowNBalanceStartDevelopmentId = fertiPlotDescription.MeadowNBalanceStartDevelopmentId;
            }
            // The rape occupancy coefficient label is the counterpart of the corn label copied
            // earlier.
            if (fertiPlotDescriptionView.RapeFemaleOccupancyCoeffLabelId != fertiPlotDescription.RapeFemaleOccupancyCoeffLabelId)
            {
                fertiPlotDescriptionView.RapeFemaleOccupancyCoeffLabelId = fertiPlotDescription.RapeFemaleOccupancyCoeffLabelId;
            }
            // IsDrained is compared alone.
            if (fertiPlotDescriptionView.IsDrained != fertiPlotDescription.IsDrained)
            {
                fertiPlotDescriptionView.IsDrained = fertiPlotDescription.IsDrained;
            }
            // ResidueYield is written before its unit, the reverse of the other yield and unit
            // pairs, so here the unit is the field that changes second.
            if (fertiPlotDescriptionView.ResidueYield != fertiPlotDescription.ResidueYield)
            {
                fertiPlotDescriptionView.ResidueYield = fertiPlotDescription.ResidueYield;
            }
            if (fertiPlotDescriptionView.ResidueYieldUnitId != fertiPlotDescription.ResidueYieldUnitId)
            {
                fertiPlotDescriptionView.ResidueYieldUnitId = fertiPlotDescription.ResidueYieldUnitId;
            }
            // IsExportedGrapeStalks is compared alone.
            if (fertiPlotDescriptionView.IsExportedGrapeStalks != fertiPlotDescription.IsExportedGrapeStalks)
            {
                fertiPlotDescriptionView.IsExportedGrapeStalks = fertiPlotDescription.IsExportedGrapeStalks;
            }
            // The GBRET pulse crop rates for the undersown and the secondary crop are separate
            // from the main GBRET pulse crop rate.
            if (fertiPlotDescriptionView.GBRETUndersownCropPulseCropRateId != fertiPlotDescription.GBRETUndersownCropPulseCropRateId)
            {
                fertiPlotDescriptionView.GBRETUndersownCropPulseCropRateId = fertiPlotDescription.GBRETUndersownCropPulseCropRateId;
            }
            if (fertiPlotDescriptionView.GBRETSecondaryCropPulseCropRateId != fertiPlotDescription.GBRETSecondaryCropPulseCropRateId)
            {
                fertiPlotDescriptionView.GBRETSecondaryCropPulseCropRateId = fertiPlotDescription.GBRETSecondaryCropPulseCropRateId;
            }
            // HasVegetableRotation is compared alone.
            if (fertiPlotDescriptionView.HasVegetableRotation != fertiPlotDescription.HasVegetableRotation)
            {
                fertiPlotDescriptionView.HasVegetableRotation = fertiPlotDescription.HasVegetableRotation;
            }
            // IsIrrigatedPrevious is independent of IsIrrigated.
            if (fertiPlotDescriptionView.IsIrrigatedPrevious != fertiPlotDescription.IsIrrigatedPrevious)
            {
                fertiPlotDescriptionView.IsIrrigatedPrevious = fertiPlotDescription.IsIrrigatedPrevious;
            }
            // RemainsBegWinter is separate from PreviousRemainsAfterWinter.
            if (fertiPlotDescriptionView.RemainsBegWinter != fertiPlotDescription.RemainsBegWinter)
            {
                fertiPlotDescriptionView.RemainsBegWinter = fertiPlotDescription.RemainsBegWinter;
            }
            // This is the last write. After it, the view matches the source for every field
            // handled above, apart from CropName when the crop ids were equal, PlotCropId and
            // PlotVarietyId outside the Gap level, and residue analysis items with no counterpart.
            if (fertiPlotDescriptionView.GBRETUndersownCropKindId != fertiPlotDescription.GBRETUndersownCropKindId)
            {
                fertiPlotDescriptionView.GBRETUndersownCropKindId = fertiPlotDescription.GBRETUndersownCropKindId;
            }
        }
    }
}
