/*
 * Gathers, into deduplicating sets, the identifiers of reference data that actions, fertilization
 * plots, plain plots and previous inputs point to, so a caller can read each set afterwards and
 * load that data in bulk. Each PrepareToLoad method reads one source object, skips identifiers
 * that GuidHelper.IsNullOrEmpty rejects, and adds the rest to the matching HashSet. Several
 * methods feed the same set, for example CropIds, SupplyIds, CityIds and SoilKindIds, so
 * duplicates across sources collapse to one entry. Methods may be called in any order and any
 * number of times, and the class itself never clears a set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Fertilizing;

namespace Lanlavik.PV.Core.Fertilizing.Converter;
using Action = Lanlavik.PV.Common.Action.Action;

public class FEDConverterLoaderHelper
{
   // FertiListDataKinds

   public HashSet<FertiListDataKind> FertiListDataKinds { get; } = new HashSet<FertiListDataKind>();
   public HashSet<Guid> FertiListIds { get; } = new HashSet<Guid>();

   // FertiGroups

   public HashSet<Guid> FertiGroupIds { get; } = new HashSet<Guid>();
   public HashSet<FertiGroupKind> FertiGroupKinds { get; } = new HashSet<FertiGroupKind>();

   // Crops

   public HashSet<Guid> CropIds { get; } = new HashSet<Guid>();

   // Varieties

   public HashSet<Guid> VarietyIds { get; } = new HashSet<Guid>();

   // Cities

   public HashSet<Guid> CityIds { get; } = new HashSet<Guid>();

   // SoilKinds

   public HashSet<Guid> SoilKindIds { get; } = new HashSet<Guid>();

   // CropSystems

   public HashSet<Guid> CropSystemIds { get; } = new HashSet<Guid>();

   // Supplies

   public HashSet<Guid> SupplyIds { get; } = new HashSet<Guid>();

   // BurryingModes

   public HashSet<Guid> BurryingModeIds { get; } = new HashSet<Guid>();

   // BurryingDelays

   public HashSet<Guid> BurryingDelayIds { get; } = new HashSet<Guid>();

   // GrowthStages

   public HashSet<Guid> GrowthStageIds { get; } = new HashSet<Guid>();
   // SoilAnalysis

   public HashSet<Guid> SoilAnalysisIds { get; } = new HashSet<Guid>();

   #region Actions helpers

   /// <summary>
   /// ActionPlots is enumerated without a null check, so the action must carry a non-null plot
   /// collection; only plots with a growth stage contribute.
   /// </summary>
   public void PrepareToLoadGrowthStages(Action action)
   {
      foreach (ActionPlot actionPlot in action.ActionPlots)
      {
         if (!GuidHelper.IsNullOrEmpty(actionPlot.GrowthStageId))
         {
            // Value is safe here because the check above has already ruled out null.
            GrowthStageIds.Add(actionPlot.GrowthStageId.Value);
         }
      }
   }

   public void PrepareToLoadFertilizers(Action action)
   {
      // An absent or empty supply list adds nothing and returns early.
      if (action.ActionSupplies == null || !action.ActionSupplies.Any())
      {
         return;
      }

      foreach (ActionSupply actionSupply in action.ActionSupplies)
      {
         // ProdFactId is added without unwrapping, so it is a plain Guid and this check only
         // filters the empty value.
         if (!GuidHelper.IsNullOrEmpty(actionSupply.ProdFactId))
         {
            SupplyIds.Add(actionSupply.ProdFactId);
         }
      }
   }

   public void PrepareToLoadBurryingDelays(Action action)
   {
      // ActionDescription is dereferenced directly and must be non-null; the same holds for the
      // burying mode method below.
      if (!GuidHelper.IsNullOrEmpty(action.ActionDescription.BurryingDelayId))
      {
         BurryingDelayIds.Add(action.ActionDescription.BurryingDelayId.Value);
      }
   }

   public void PrepareToLoadBurryingModes(Action action)
   {
      if (!GuidHelper.IsNullOrEmpty(action.ActionDescription.BurryingModeId))
      {
         BurryingModeIds.Add(action.ActionDescription.BurryingModeId.Value);
      }
   }

   #endregion

   #region FertiPlots helpers

   /// <summary>
   /// Copies every id of an already built set into CropIds; the caller's set is only read, not
   /// kept.
   /// </summary>
   internal void PrepareToLoadMainPlotCrops(HashSet<Guid> cropIds)
   {
      CropIds.UnionWith(cropIds);
   }

   public void PrepareToLoadCrops(FertiPlot fertiPlot)
   {
      // Takes every crop id the fertilizing helper returns for all info levels, with no empty
      // check of its own, then adds the previous crop separately.
      foreach (Guid cropId in FertilizingHelper.GetCropsIds(fertiPlot.FertiPlotDescription, PlotCropInfoLevels.All))
      {
         CropIds.Add(cropId);
      }

      if (!GuidHelper.IsNullOrEmpty(fertiPlot.FertiPlotDescription.OldCropId))
      {
         CropIds.Add(fertiPlot.FertiPlotDescription.OldCropId.Value);
      }
   }

   /// <summary>
   /// Records up to four pasture or meadow group ids, each tagged with the group kind that
   /// describes which year or situation it belongs to.
   /// </summary>
   public void PrepareToLoadFertiGroups(FertiPlot fertiPlot)
   {
      CompleteFertiGroupProperties(FertiGroupKind.CultivatedPasturePreviousPreviousYear, fertiPlot.FertiPlotDescription.PreviousPastureAgeGpId);
      CompleteFertiGroupProperties(FertiGroupKind.CultivatedPastureLastPenultimateYear, fertiPlot.FertiPlotDescription.PenultimatePastureAgeGpId);
      CompleteFertiGroupProperties(FertiGroupKind.CultivatedPastureLastYear, fertiPlot.FertiPlotDescription.PastureAgeGpId);
      CompleteFertiGroupProperties(FertiGroupKind.MeadowBrokenIntoLammasShootOrStopGrowth, fertiPlot.FertiPlotDescription.LammasShootStopGpId);
   }

   /// <summary>
   /// The kind is added only when an id is present, so FertiGroupKinds lists just kinds actually
   /// referenced. Example: with only PastureAgeGpId set, FertiGroupIds gets that one id and
   /// FertiGroupKinds gets CultivatedPastureLastYear.
   /// </summary>
   private void CompleteFertiGroupProperties(FertiGroupKind fertiGroupKind, Guid? itemId)
   {
      if (!GuidHelper.IsNullOrEmpty(itemId))
      {
         FertiGroupIds.Add((Guid) itemId);
         FertiGroupKinds.Add(fertiGroupKind);
      }
   }

   /// <summary>
   /// Maps each optional list field of the plot description to its list kind. Some kinds are passed
   /// for more than one field (soil mechanical profile, meadow kind, undersown crop evolution
   /// level, the two GBRET meadow years, and the application coefficient use), and the set keeps
   /// each such kind once.
   /// </summary>
   public void PrepareToLoadFertiLists(FertiPlot fertiPlot)
   {
      CompleteFertiListProperties(FertiListDataKind.PreviousClimaticConditions, fertiPlot.FertiPlotDescription.PreviousClimaticConditionsId);
      CompleteFertiListProperties(FertiListDataKind.BretHarvestingOrganicSupply10Years, fertiPlot.FertiPlotDescription.BRETOrganicIntakeFreqId);
      CompleteFertiListProperties(FertiListDataKind.CornHarvestingOrganicSupply10Years, fertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId);
      CompleteFertiListProperties(FertiListDataKind.MeadowHarvestingOrganicSupply10Years, fertiPlot.FertiPlotDescription.MeadowOrganicIntakeFreqId);
      CompleteFertiListProperties(FertiListDataKind.UndersownCrop10Years, fertiPlot.FertiPlotDescription.UndersownCrop10YearsFreqId);
      CompleteFertiListProperties(FertiListDataKind.ResiduesBurrying10Years, fertiPlot.FertiPlotDescription.ResiduesBurrying10YearsFreqId);
      CompleteFertiListProperties(FertiListDataKind.NumberOfTillers, fertiPlot.FertiPlotDescription.NumberOfTillersId);
      CompleteFertiListProperties(FertiListDataKind.UndersownCropEvolutionLevel, fertiPlot.FertiPlotDescription.UndersownCropGrowthLevelId);
      CompleteFertiListProperties(FertiListDataKind.WinterPluviometry, fertiPlot.FertiPlotDescription.WinterPluviometryId);
      CompleteFertiListProperties(FertiListDataKind.MeslinPulseKind, fertiPlot.FertiPlotDescription.MeslinPulseId);
      CompleteFertiListProperties(FertiListDataKind.PulseCropAmount, fertiPlot.FertiPlotDescription.PulseCropRateId);
      CompleteFertiListProperties(FertiListDataKind.GbretPulseCropAmount, fertiPlot.FertiPlotDescription.GBRETPulseCropRateId);
      CompleteFertiListProperties(FertiListDataKind.SoilMechanicalProfile, fertiPlot.FertiPlotDescription.PrevMeadowFarmingModeId);
      // Same kind as the previous line; two distinct ids here add two ids but one kind.
      CompleteFertiListProperties(FertiListDataKind.SoilMechanicalProfile, fertiPlot.FertiPlotDescription.PenultMeadowFarmingModeId);
      CompleteFertiListProperties(FertiListDataKind.GbretSoilMechanicalProfile, fertiPlot.FertiPlotDescription.GBRETPrevMeadowFarmingModeId);
      CompleteFertiListProperties(FertiListDataKind.GbretPenultSoilMechanicalProfile, fertiPlot.FertiPlotDescription.GBRETPenultMeadowFarmingModeId);
      CompleteFertiListProperties(FertiListDataKind.PreviousYearsMeadowFarmingMode, fertiPlot.FertiPlotDescription.PreviousYearsMeadowFarmingModeId);
      CompleteFertiListProperties(FertiListDataKind.MeadowFarmingMode, fertiPlot.FertiPlotDescription.MainMeadowFarmingModeId);
      CompleteFertiListProperties(FertiListDataKind.FertiKindMeadowPrevAndPenult, fertiPlot.FertiPlotDescription.PreviousMeadowKindId);
      CompleteFertiListProperties(FertiListDataKind.FertiKindMeadowPrevAndPenult, fertiPlot.FertiPlotDescription.PenultimateMeadowKindId);
      CompleteFertiListProperties(FertiListDataKind.MarchCropState, fertiPlot.FertiPlotDescription.MarchCropStateId);
      CompleteFertiListProperties(FertiListDataKind.LammasShootClimaticConditions, fertiPlot.FertiPlotDescription.LammasShootId);
      CompleteFertiListProperties(FertiListDataKind.LorraineSoilCharacteristics, fertiPlot.FertiPlotDescription.LorraineSoilCharacteristicsId);
      CompleteFertiListProperties(FertiListDataKind.MassifCentralSoilCharacteristics, fertiPlot.FertiPlotDescription.MassifCentralSoilCharacteristicsId);
      CompleteFertiListProperties(FertiListDataKind.CenterBourgogneSoilCharacteristics, fertiPlot.FertiPlotDescription.CenterBourgogneSoilCharacteristicsId);
      CompleteFertiListProperties(FertiListDataKind.EastSoilCharacteristics, fertiPlot.FertiPlotDescription.EastSoilCharacteristicsId);
      CompleteFertiListProperties(FertiListDataKind.CornFemaleOccupancyCoeffLabelId, fertiPlot.FertiPlotDescription.CornFemaleOccupancyCoeffLabelId);
      // CropSystemId is read here as a list item and also by PrepareToLoadCropSystems, so when
      // both run the same id lands in FertiListIds and CropSystemIds.
      CompleteFertiListProperties(FertiListDataKind.CropSystem, fertiPlot.FertiPlotDescription.CropSystemId);
      CompleteFertiListProperties(FertiListDataKind.GbretCropSystem, fertiPlot.FertiPlotDescription.GBRETCropSystemId);
      CompleteFertiListProperties(FertiListDataKind.UndersownCropEvolutionLevel, fertiPlot.FertiPlotDescription.PreviousUndersownCropGrowthLevelId);
      CompleteFertiListProperties(FertiListDataKind.NitrogenBalancePreviousLevel, fertiPlot.FertiPlotDescription.VarietyOutletId);
      // Default to null so that, when there are no meadow farming modes, the three calls below
      // pass null and add nothing.
      Guid? appCoeffUseKind1Id = default;
      Guid? appCoeffUseKind2Id = default;
      Guid? appCoeffUseKind3Id = default;
      if (fertiPlot.FertiPlotDescription.MeadowFarmingModes.IsNotNullOrEmpty())
      {
         // Looks up the meadow farming modes at positions 1, 2 and 3; the null-conditional access
         // yields null when a position has no entry, which the completion method then ignores.
         appCoeffUseKind1Id = FertilizingRule.GetMeadowFarmingMode(fertiPlot.FertiPlotDescription.MeadowFarmingModes, 1)?.MeadowFarmingModeAppCoeffUseId;
         appCoeffUseKind2Id = FertilizingRule.GetMeadowFarmingMode(fertiPlot.FertiPlotDescription.MeadowFarmingModes, 2)?.MeadowFarmingModeAppCoeffUseId;
         appCoeffUseKind3Id = FertilizingRule.GetMeadowFarmingMode(fertiPlot.FertiPlotDescription.MeadowFarmingModes, 3)?.MeadowFarmingModeAppCoeffUseId;
      }

      CompleteFertiListProperties(FertiListDataKind.MeadowFarmingModeUseApplicationCoeff, appCoeffUseKind1Id);
      CompleteFertiListProperties(FertiListDataKind.MeadowFarmingModeUseApplicationCoeff, appCoeffUseKind2Id);
      CompleteFertiListProperties(FertiListDataKind.MeadowFarmingModeUseApplicationCoeff, appCoeffUseKind3Id);
      // Intégration des Labels (Calcaire en agriculture biologique)
      CompleteFertiListProperties(FertiListDataKind.ProfondeurApportCalcaire, fertiPlot.FertiPlotDescription.LimingDepthId);
      // GBRET
      CompleteFertiListProperties(FertiListDataKind.GBretFromMeadowYear1AndYear2, fertiPlot.FertiPlotDescription.GBRETPreviousPastureAgeId);
      CompleteFertiListProperties(FertiListDataKind.GBretFromMeadowYear1AndYear2, fertiPlot.FertiPlotDescription.GBRETPenultimatePastureAgeId);
      CompleteFertiListProperties(FertiListDataKind.GbretPenultimateOrgIntakeSystem, fertiPlot.FertiPlotDescription.GBRETPenultimateOrgIntakeSystemId);
      CompleteFertiListProperties(FertiListDataKind.MeadowNBalanceStartDevelopment, fertiPlot.FertiPlotDescription.MeadowNBalanceStartDevelopmentId);
      CompleteFertiListProperties(FertiListDataKind.FemaleOccupancyCoeffLabelRapeCane, fertiPlot.FertiPlotDescription.RapeFemaleOccupancyCoeffLabelId);
      CompleteFertiListProperties(FertiListDataKind.GBRETUndersownCropPulseCropRate, fertiPlot.FertiPlotDescription.GBRETUndersownCropPulseCropRateId);
      CompleteFertiListProperties(FertiListDataKind.GBRETSecondaryCropPulseCropRate, fertiPlot.FertiPlotDescription.GBRETSecondaryCropPulseCropRateId);
      CompleteFertiListProperties(FertiListDataKind.Gbreteligibilityundersowncrop, fertiPlot.FertiPlotDescription.GBRETUndersownCropKindId);
   }

   /// <summary>
   /// Same add-if-present rule as the group version. Example: PrevMeadowFarmingModeId and
   /// PenultMeadowFarmingModeId set to two different ids give two entries in FertiListIds and a
   /// single SoilMechanicalProfile in FertiListDataKinds.
   /// </summary>
   private void CompleteFertiListProperties(FertiListDataKind fertiListDataKind, Guid? itemId)
   {
      if (!GuidHelper.IsNullOrEmpty(itemId))
      {
         FertiListIds.Add((Guid) itemId);
         FertiListDataKinds.Add(fertiListDataKind);
      }
   }

   public void PrepareToLoadCities(FertiPlot fertiPlot)
   {
      // CityId is held as a string; null or empty strings are skipped before parsing.
      if (!string.IsNullOrEmpty(fertiPlot.FertiPlotDescription.CityId))
      {
         // The Guid string constructor throws FormatException for a non-empty string that is not a
         // valid Guid, and this method does not catch it.
         var cityId = new Guid(fertiPlot.FertiPlotDescription.CityId);

         // Checked again because a well-formed string can still parse to the empty Guid, which
         // must not be added.
         if (!GuidHelper.IsNullOrEmpty(cityId))
         {
            CityIds.Add(cityId);
         }
      }
   }

   /// <summary>
   /// The cast after the check unwraps the nullable id; the same pattern holds for varieties and
   /// crop systems below.
   /// </summary>
   public void PrepareToLoadSoilKinds(FertiPlot fertiPlot)
   {
      if (!GuidHelper.IsNullOrEmpty(fertiPlot.FertiPlotDescription.SoilKindId))
      {
         SoilKindIds.Add((Guid) fertiPlot.FertiPlotDescription.SoilKindId);
      }
   }

   public void PrepareToLoadVarieties(FertiPlot fertiPlot)
   {
      if (!GuidHelper.IsNullOrEmpty(fertiPlot.FertiPlotDescription.VarietyId))
      {
         VarietyIds.Add((Guid) fertiPlot.FertiPlotDescription.VarietyId);
      }
   }

   public void PrepareToLoadCropSystems(FertiPlot fertiPlot)
   {
      if (!GuidHelper.IsNullOrEmpty(fertiPlot.FertiPlotDescription.CropSystemId))
      {
         CropSystemIds.Add((Guid) fertiPlot.FertiPlotDescription.CropSystemId);
      }
   }

   /// <summary>
   /// Previous input fertilizers share SupplyIds with action supplies, so one fertilizer used in
   /// both places is stored once; a null or empty list adds nothing.
   /// </summary>
   public void PrepareToLoadFertilizers(PreviousInputDescription previousInputDescription)
   {
      if (previousInputDescription.PreviousInputFertilizers == null || !previousInputDescription.PreviousInputFertilizers.Any())
      {
         return;
      }

      foreach (PreviousInputFertilizer previousInputFertilizer in previousInputDescription.PreviousInputFertilizers)
      {
         if (!GuidHelper.IsNullOrEmpty(previousInputFertilizer.FertilizerId))
         {
            // FertilizerId is added directly, so it is a plain Guid and only the empty value is
            // filtered.
            SupplyIds.Add(previousInputFertilizer.FertilizerId);
         }
      }
   }

   #endregion FertiPlots helpers

   #region Plots helpers

   /// <summary>
   /// Plot overload: PlotCrop must be non-null, and only its single crop id is collected, unlike
   /// the ferti plot version that also takes the previous crop.
   /// </summary>
   public void PrepareToLoadCrops(PV.Common.Parcels.Plot.Plot plot)
   {
      if (!GuidHelper.IsNullOrEmpty(plot.PlotCrop.CropId))
      {
         CropIds.Add((Guid) plot.PlotCrop.CropId);
      }
   }

   /// <summary>
   /// PlotDescription is dereferenced directly and must be non-null, as in the city and soil
   /// analysis methods that follow.
   /// </summary>
   public void PrepareToLoadSoilKinds(PV.Common.Parcels.Plot.Plot plot)
   {
      if (!GuidHelper.IsNullOrEmpty(plot.PlotDescription.SoilKindId))
      {
         SoilKindIds.Add((Guid) plot.PlotDescription.SoilKindId);
      }
   }

   /// <summary>
   /// Same parse-then-recheck sequence as the ferti plot city method, including the FormatException
   /// on a malformed string.
   /// </summary>
   public void PrepareToLoadCities(PV.Common.Parcels.Plot.Plot plot)
   {
      if (!string.IsNullOrEmpty(plot.PlotDescription.CityId))
      {
         var cityId = new Guid(plot.PlotDescription.CityId);

         if (!GuidHelper.IsNullOrEmpty(cityId))
         {
            CityIds.Add(cityId);
         }
      }
   }

   /// <summary>
   /// Soil analysis ids come only from plain plots; no other method in this class fills
   /// SoilAnalysisIds.
   /// </summary>
   public void PrepareToLoadSoilAnalysis(PV.Common.Parcels.Plot.Plot plot)
   {
      if (!GuidHelper.IsNullOrEmpty(plot.PlotDescription.SoilAnalysisId))
      {
         SoilAnalysisIds.Add((Guid) plot.PlotDescription.SoilAnalysisId);
      }
   }

   #endregion Plots helpers
}
