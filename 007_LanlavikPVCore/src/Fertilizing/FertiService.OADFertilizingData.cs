/*
 * Builds default values on a fertilizing plot after one of its variables changes, and builds the
 * plot's OAD description from crop, variety and plot data. GetDependencyVariableDefaultValues
 * works on a deep copy of the plot. For some variable codes it first primes the shared
 * CurrentFertiEngine with nitrogen data converted from that copy. It then runs the initializer for
 * the changed code, optionally recomputes and saves the plot, and refreshes recommended actions.
 * InitializeOADFertilizingData picks a Farmstar or Abelio path from the plot's OAD id and gathers
 * a crop code, botanical species, national variety and plowing flag through list and DAL services.
 * Those values are handed to InitFertiOAD, which builds the new description. The penultimate-crop
 * initializer copies yield and residue defaults from the crop lookup, or clears every penultimate
 * field when no crop is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Fertilizing.InitFerti;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Engine.Fertilizing;

namespace Lanlavik.PV.Core.Fertilizing
{
	public partial class FertiService : ServiceBase, IFertiService
	{
		/// <summary>
		/// GetDependencyVariableDefaultValues
		/// </summary>
		///		<returns>
		/// FertiPlot initialized
		///		</returns>
		public FertiPlot GetDependencyVariableDefaultValues(string fertiVariableCode, FertiPlot fertiPlot,
			out bool methodChange, out BusinessResult businessResult)
		{
			// Every initializer below mutates this copy rather than the caller's plot; the copy, a
			// recomputed plot or null is what gets returned.
			FertiPlot fertiPlotCloned = CloneableManager.DeepCopy(fertiPlot);
			businessResult = new BusinessResult();
			// Only the CropId and SoilKindId initializers receive this flag by ref and can change
			// it; for every other code it stays true.
			methodChange = true;

			// Engine initialization usefull for variables that need a Calc : e.g CropId
			FertiEngineData fertiEngineData = null;
			// Only these codes need engine data. For any other code fertiEngineData stays null and
			// CurrentFertiEngine keeps whatever state it already had.
			switch (fertiVariableCode)
			{
				case "CropId":
				case "SoilKindId":
				case "RemainsDataSourceKind":
				case "SoilAnalysisId":
				case "SoilAnalysisDataSourceKind":
				case "UndersownCropId":
				case "PreviousClimaticConditionsId":
				case "IsIrrigatedPrevious":
					FEDConverter.ConvertFertiPlots(new FertiPlotCollection() {fertiPlotCloned});
					// Index 0 is the converted form of the single plot placed in the collection on
					// the line above.
					fertiEngineData = FEDConverter.Result[0];
					CurrentFertiEngine.Initialize(fertiEngineData, FertiElements.N);
					break;
			}

			// A code matching no case leaves the copy unchanged here, though the local compute and
			// the action update below may still run for it.
			switch (fertiVariableCode)
			{
				case "CropId":
					//Dependency filter
					fertiPlotCloned = InitializeCropDefaultData(fertiPlotCloned,
						ref methodChange, fertiEngineData, businessResult);
					break;
				case "SoilKindId":
					fertiPlotCloned = InitializeSoilKindDefaultData(fertiPlotCloned,
						ref methodChange, fertiEngineData, businessResult);
					break;
				// This case does not use the engine, so it was not primed in the first switch.
				case "NBalanceStartNAbsKind":
					new InitFertiCrop(_fertiListDataHelperService.Value, _fertiInitHelperService.Value)
						.InitDefaultDataNBalanceStartAbs(fertiPlotCloned, businessResult);
					break;
				case "RemainsDataSourceKind":
					InitializeRemainsData(fertiPlotCloned, fertiEngineData, businessResult);
					break;
				case "SoilAnalysisId":
				case "SoilAnalysisDataSourceKind":
					// These two codes read the engine through CurrentFertiEngine, which the first
					// switch initialized from this same copy.
					new InitFertiAnalysis(MemorizedUnits).InitSoilAnalysisData(fertiPlotCloned,
						null, CurrentFertiEngine, businessResult);
					break;
				case "UndersownCropId":
					InitializeUndersownCropData(fertiPlotCloned, fertiEngineData, businessResult);
					break;
				case "PreviousCropId":
					InitializePreviousCropData(fertiPlotCloned, businessResult);
					break;
				case "PenultimateCropId":
					InitializePenultimateCropData(fertiPlotCloned, businessResult);
					break;
				case "PreviousResiduesId":
					InitializePreviousResiduesData(fertiPlotCloned, businessResult);
					break;
				case "PenultimateResiduesId":
					InitializePenultimateResiduesData(fertiPlotCloned, businessResult);
					break;
				case "PreviousClimaticConditionsId":
					InitializePreviousClimaticConditionsData(fertiPlotCloned);
					break;
				case "IsIrrigatedPrevious":
					InitializePreviousMineralizedNitrogen(fertiPlotCloned, false);
					break;
			}

			// In local deployment every code except CropId triggers a compute-and-save at the
			// minimum layer. An empty result makes the method return null instead of the copy.
			if (DeploymentMode.isLocal == true && fertiVariableCode != "CropId")
			{
				FertiPlotCollection fertiPlots = new FertiPlotCollection() {fertiPlotCloned};
				FertiPlotCollection fertiPlotsComputed = CalcAndSave(fertiPlots,
					ServiceLevel.Minimum_Layer, out BusinessResult computeBusinessResult);
				businessResult.Merge(computeBusinessResult);

				if (fertiPlotsComputed.IsNotNullOrEmpty())
				{
					fertiPlotCloned = fertiPlotsComputed[0];
				}
				else
				{
					fertiPlotCloned = null;
				}
			}

			// The rule service lists the codes whose change requires recommended fertilizing
			// actions to be recomputed. Their errors join the same result, and the plot is
			// returned whether or not the result is a success.
			if (FertiRuleService.GetFertiVariableCodeActionComputeNeeded().Contains(fertiVariableCode))
			{
				FertiPlotCollection fertiPlots = new FertiPlotCollection() {fertiPlotCloned};
				UpdateFertilizingActions(null, fertiPlots, ActionStatuses.Recommended, out BusinessResult computeBusinessResult);
				businessResult.Merge(computeBusinessResult);
			}

			return fertiPlotCloned;
		}

		/// <summary>
		/// Unlike the method above, this mutates and returns the plot passed in. It reads
		/// OADDescription.OADFertilizingId before any null check of OADDescription.
		/// </summary>
		public BusinessResult<FertiPlot> InitializeOADFertilizingData(FertiPlot fertiPlot)
		{
			BusinessResult<FertiPlot> businessResult = new BusinessResult<FertiPlot>();
			int? plotCropBotanicalSpeciesId = null;
			string fertiPlotCropCode = null;
			Guid? plotNationalVarietyId = null;
			short? plotIsPlowing = null;
			BusinessResult<LookupFarmstarVarietyCollection> farmstarVarietyResult = new BusinessResult<LookupFarmstarVarietyCollection>();
			// The OAD id is compared with a Guid parsed from the string value attached to each
			// OADValidateFertilizingKind member.
			if (fertiPlot.OADDescription.OADFertilizingId.HasValue && fertiPlot.OADDescription.OADFertilizingId.Value == new Guid(EnumHelperPV.StringValueOf(OADValidateFertilizingKind.Farmstar)))
			{
				farmstarVarietyResult = InitializeFarmstarData(fertiPlot, ref fertiPlotCropCode, ref plotNationalVarietyId, ref plotIsPlowing);
				businessResult.Merge(farmstarVarietyResult);
			}
			else if (fertiPlot.OADDescription.OADFertilizingId.HasValue && fertiPlot.OADDescription.OADFertilizingId.Value == new Guid(EnumHelperPV.StringValueOf(OADValidateFertilizingKind.Abelio)))
			{
				// On the Abelio path the helper merges its errors straight into businessResult,
				// while the Farmstar path merges through farmstarVarietyResult.
				farmstarVarietyResult.Value = new LookupFarmstarVarietyCollection();	//avoid delete data when recalculate
				InitializeAbelioData(fertiPlot, ref plotCropBotanicalSpeciesId, ref fertiPlotCropCode, businessResult);
			}
			else
			{
				// With no OAD id or an unrecognised one, every gathered value stays null and
				// InitFertiOAD gets an empty variety collection.
				farmstarVarietyResult.Value = new LookupFarmstarVarietyCollection();	// No OAD
			}
			// If a loading step failed, the plot is returned unchanged along with the errors.
			if (businessResult.IsSuccess)
			{
				BusinessResult<OADDescription> oadDescriptionResult = new InitFertiOAD(GetFunctionManager(businessResult), farmstarVarietyResult.Value)
					.InitOADDescription(fertiPlot.FertiPlotDescription.PlotId, fertiPlot.OADDescription.OADFertilizingId,
						plotCropBotanicalSpeciesId, fertiPlotCropCode, plotIsPlowing, plotNationalVarietyId, fertiPlot.FertiPlotDescription.HarvestYearId);
				businessResult.Merge(oadDescriptionResult);

				if (oadDescriptionResult.IsSuccess)
				{
					// Keeps the stored description's Id so that the rebuilt description replaces
					// it under the same identity.
					if (fertiPlot.OADDescription != null && fertiPlot.OADDescription.Id.IsNullOrEmpty() == false)
					{
						oadDescriptionResult.Value.Id = fertiPlot.OADDescription.Id;
					}
					fertiPlot.OADDescription = oadDescriptionResult.Value;
				}
			}

			businessResult.Value = fertiPlot;

			return businessResult;
		}

		/// <summary>
		/// Resolves two values from the plot's crop in two lookups: first the crop, then its ferti
		/// crop through FertiCropId. Only the crop load result is merged, so a failed ferti crop
		/// load just leaves the crop code null.
		/// </summary>
		private static void InitializeAbelioData(FertiPlot fertiPlot, ref int? plotCropBotanicalSpeciesId, ref string fertiPlotCropCode, BusinessResult businessResult)
		{
			LoadListService loadListService = new LoadListService();

			if (fertiPlot.FertiPlotDescription.CropId.HasValue)
			{
				LookupCropCollection cropCollection = loadListService.LoadCrops(new LookupCropFilter()
				{
					LoadingLevel = LoadingLevel.ModificationInfoOnly,
					IdsToLoad = new HashSet<Guid> { fertiPlot.FertiPlotDescription.CropId.Value },
					DataKinds = DataKinds.Default,
					CropInfoLevels = LookupCropInfoLevels.FertiInfoOnly
				}, null, out BusinessResult loadCropResult);

				if (loadCropResult.IsSuccess)
				{
					// The crop is matched by id instead of taking the first element, so an
					// unexpected extra row cannot be picked.
					LookupCrop unmanagedCrop = cropCollection.Find(item => item.Id == fertiPlot.FertiPlotDescription.CropId.Value);
					if (unmanagedCrop != null)
					{
						// The species is set as soon as the crop is found, even if the ferti crop
						// lookup that follows fails.
						plotCropBotanicalSpeciesId = unmanagedCrop.BotanicalSpeciesId;

						BusinessResult<LookupFertiCropCollection> fertiCropResult = loadListService.LoadFertiCrops(new LookupFertiCropFilter()
						{
							LoadingLevel = LoadingLevel.ModificationInfoOnly,
							DataKinds = DataKinds.Static,
							IdsToLoad = new HashSet<Guid>() { unmanagedCrop.FertiCropId }
						});

						if (fertiCropResult.IsSuccess && fertiCropResult.Value.Any())
						{
							LookupFertiCrop fertiPlotCrop = fertiCropResult.Value[0];
							if (fertiPlotCrop != null)
							{
								fertiPlotCropCode = fertiPlotCrop.Code;
							}
						}
					}
				}

				businessResult.Merge(loadCropResult);
			}
		}

		/// <summary>
		/// Loads the Farmstar variety list, then runs the crop, variety and plot steps in that
		/// order. Each step runs only while the accumulated result is still a success. The returned
		/// Value is the variety list that InitFertiOAD receives.
		/// </summary>
		private BusinessResult<LookupFarmstarVarietyCollection> InitializeFarmstarData(FertiPlot fertiPlot,
			ref string fertiPlotCropCode,
			ref Guid? plotNationalVarietyId,
			ref short? plotIsPlowing)
		{
			LoadListService loadListService = new LoadListService();

			BusinessResult<LookupFarmstarVarietyCollection> farmstarVarietyResult = loadListService.LoadFarmstarVarieties(new LookupFarmstarVarietyFilter()
			{
				LoadingLevel = LoadingLevel.FertiInfoOnly
			});

			if (farmstarVarietyResult.IsSuccess)
			{
				// The crop step reads CropId.Value without its own check, so it is called only
				// when a crop is set.
				if (fertiPlot.FertiPlotDescription.CropId.HasValue)
				{
					farmstarVarietyResult.Merge(InitializeFarmstarCropData(fertiPlot, ref fertiPlotCropCode));
				}
			}
			if (farmstarVarietyResult.IsSuccess)
			{
				farmstarVarietyResult.Merge(InitializeFarmstarVarietyData(fertiPlot, ref plotNationalVarietyId));
			}
			if (farmstarVarietyResult.IsSuccess)
			{
				farmstarVarietyResult.Merge(InitializeFarmstarPlotData(fertiPlot, ref plotIsPlowing));
			}
			return farmstarVarietyResult;
		}

		private static BusinessResult InitializeFarmstarPlotData(FertiPlot fertiPlot, ref short? plotIsPlowing)
		{
			BusinessResult businessResult = new BusinessResult();

			// Asks the DAL for the default "PlotIsPlowing" value, keyed by plot id.
			Dictionary<Guid, short?> loadPlotIsPloingResult = FertiDalService.GetDefaultData<short?>("PlotIsPlowing",
				new List<Guid>() { fertiPlot.FertiPlotDescription.PlotId }, businessResult);

			if (businessResult.IsSuccess)
			{
				// If the plot id is absent from the dictionary, the flag is set to null rather
				// than keeping its previous value.
				plotIsPlowing = loadPlotIsPloingResult.ContainsKey(fertiPlot.FertiPlotDescription.PlotId) ?
							loadPlotIsPloingResult[fertiPlot.FertiPlotDescription.PlotId] : (short?)null;
			}

			return businessResult;
		}

		/// <summary>
		/// Prefers the variety stored on the ferti plot. If there is none, it falls back to the
		/// variety of the stored plot's crop. With neither a variety nor a crop, it returns an
		/// empty result and leaves the national variety id untouched.
		/// </summary>
		private BusinessResult InitializeFarmstarVarietyData(FertiPlot fertiPlot, ref Guid? plotNationalVarietyId)
		{
			BusinessResult businessResult = new BusinessResult();
			LoadListService loadListService = new LoadListService();

			if (fertiPlot.FertiPlotDescription.VarietyId.HasValue)
			{
				// The out argument replaces the local result, so the returned result is the one
				// from this load.
				LookupVarietyCollection varietyCollection = loadListService.LoadVarieties(new LookupVarietyFilter()
				{
					LoadingLevel = LoadingLevel.ModificationInfoOnly,
					DataKinds = DataKinds.Default,
					IdsToLoad = new HashSet<Guid> { fertiPlot.FertiPlotDescription.VarietyId.Value }
				}, out businessResult);

				if (businessResult.IsSuccess)
				{
					LookupVariety variety = varietyCollection.Find(item => item.Id == fertiPlot.FertiPlotDescription.VarietyId.Value);
					if (variety != null)
					{
						plotNationalVarietyId = variety.NationalVarietyId;
					}
				}
			}
			else if (fertiPlot.FertiPlotDescription.CropId.HasValue)
			{
				PlotDalService plotDalService = new PlotDalService();
				plotDalService.SetFunctionManager(GetFunctionManager(businessResult, null));
				PlotCollection plots = plotDalService.LoadPlots(new PlotFilter()
				{
					LoadingLevel = LoadingLevel.ModificationInfoOnly,
					Ids = new HashSet<Guid>() { fertiPlot.FertiPlotDescription.PlotId }
				}, PlotInfoLevels.Geodetic, businessResult);

				// The fallback is used only when exactly one plot is loaded for the id.
				if (businessResult.IsSuccess && plots.Count == 1)
				{
					PV.Common.Parcels.Plot.Plot plot = plots[0];

					// The plot's own variety counts only if that plot grows the same crop. For
					// example, if the plot now carries a different crop than the ferti plot, no
					// national variety is set.
					if (plot.PlotCrop.CropId.HasValue && plot.PlotCrop.CropId.Value == fertiPlot.FertiPlotDescription.CropId.Value)
					{
						if (plot.PlotCrop.VarietyId.HasValue)
						{
							LookupVarietyCollection varietyCollection = loadListService.LoadVarieties(new LookupVarietyFilter()
							{
								LoadingLevel = LoadingLevel.ModificationInfoOnly,
								DataKinds = DataKinds.Default,
								IdsToLoad = new HashSet<Guid> { plot.PlotCrop.VarietyId.Value }
							}, out businessResult);

							if (businessResult.IsSuccess)
							{
								LookupVariety variety = varietyCollection.Find(item => item.Id == plot.PlotCrop.VarietyId.Value);
								if (variety != null)
								{
									plotNationalVarietyId = variety.NationalVarietyId;
								}
							}
						}
					}
				}
			}
			return businessResult;
		}

		/// <summary>
		/// Does the same crop-then-ferti-crop lookup as the Abelio path, but merges the ferti crop
		/// result into the returned crop result.
		/// </summary>
		private static BusinessResult InitializeFarmstarCropData(FertiPlot fertiPlot, ref string fertiPlotCropCode)
		{
			LoadListService loadListService = new LoadListService();
			LookupCropCollection cropCollection = loadListService.LoadCrops(new LookupCropFilter()
			{
				LoadingLevel = LoadingLevel.ModificationInfoOnly,
				IdsToLoad = new HashSet<Guid> { fertiPlot.FertiPlotDescription.CropId.Value },
				DataKinds = DataKinds.Default,
				CropInfoLevels = LookupCropInfoLevels.FertiInfoOnly
			}, null, out BusinessResult cropResult);
			if (cropResult.IsSuccess)
			{
				LookupCrop crop = cropCollection.Find(item => item.Id == fertiPlot.FertiPlotDescription.CropId.Value);
				if (crop != null)
				{
					BusinessResult<LookupFertiCropCollection> fertiCropResult = loadListService.LoadFertiCrops(new LookupFertiCropFilter()
					{
						LoadingLevel = LoadingLevel.ModificationInfoOnly,
						DataKinds = DataKinds.Static,
						IdsToLoad = new HashSet<Guid>() { crop.FertiCropId }
					});

					if (fertiCropResult.IsSuccess && fertiCropResult.Value.Any())
					{
						LookupFertiCrop fertiPlotCrop = fertiCropResult.Value[0];
						if (fertiPlotCrop != null)
						{
							// The code comes from the first ferti crop returned for the single
							// requested FertiCropId.
							fertiPlotCropCode = fertiPlotCrop.Code;
						}
					}
					cropResult.Merge(fertiCropResult);
				}
			}

			return cropResult;
		}
		/// <summary>
		/// Either fills the penultimate yield, unit and residues from the crop lookup, or clears
		/// every penultimate field when no penultimate crop is set.
		/// </summary>
		private static void InitializePenultimateCropData(FertiPlot fertiPlot, BusinessResult businessResult)
		{
			if (fertiPlot.FertiPlotDescription.PenultimateCropId.IsNullOrEmpty() == false)
			{
				LoadListService loadListService = new LoadListService();

				//Crop data verfify
				LookupCropCollection cropCollection = loadListService.LoadCrops(new LookupCropFilter()
				{
					IdsToLoad = new HashSet<Guid>() { fertiPlot.FertiPlotDescription.PenultimateCropId.Value },
					LoadingLevel = LoadingLevel.ModificationInfoOnly,
					DataKinds = DataKinds.Default,
					CropInfoLevels = LookupCropInfoLevels.FertiInfoOnly
				}, null, out BusinessResult cropResult);

				// The result is merged before the collection is checked. An empty collection
				// leaves all earlier penultimate values as they were.
				businessResult.Merge(cropResult);

				if (cropCollection.IsNotNullOrEmpty())
				{
					// Index 0 is safe to use because only one crop id was requested.
					LookupCrop crop = cropCollection[0];

					fertiPlot.FertiPlotDescription.PenultimateYield = crop.ObjectiveYield;
					fertiPlot.FertiPlotDescription.PenultimateYieldUnitId = crop.YieldUnitId;
					fertiPlot.FertiPlotDescription.PenultimateResiduesId = crop.ResiduesId;
					// Residues are cleared first so that a value from an earlier crop cannot
					// survive unless the yield-based branch below recomputes it.
					fertiPlot.FertiPlotDescription.PenultimateYieldResidues = null;

					// Crops whose ferti code is PTEMP or PPERM keep their pasture and meadow
					// fields and lose their residues id. Every other crop has those pasture fields
					// cleared.
					if (crop.FertiCropCode != "PTEMP" && crop.FertiCropCode != "PPERM")
					{
						fertiPlot.FertiPlotDescription.PenultimatePastureAgeGpId = null;
						fertiPlot.FertiPlotDescription.GBRETPenultimatePastureAgeId = null;
						fertiPlot.FertiPlotDescription.PenultMeadowFarmingModeId = null;
						fertiPlot.FertiPlotDescription.GBRETPenultMeadowFarmingModeId = null;
						fertiPlot.FertiPlotDescription.PenultimateMeadowKindId = null;
						fertiPlot.FertiPlotDescription.PenultimateDestructionDate = null;

						// For yield-based residues, the crop's default residue value is divided by
						// 1000. For example, 2500 becomes 2.5.
						if (fertiPlot.FertiPlotDescription.PenultimateResiduesId == (int)FertiPlotYieldResidueKind.YieldBased)
						{
							Dictionary<Guid, decimal?> getPenultimateResiduesDataResult = FertiDalService.GetDefaultData<decimal?>("CropYieldResidues",
								new List<Guid>() { fertiPlot.FertiPlotDescription.PenultimateCropId.Value }, businessResult);

							if (businessResult.IsSuccess && getPenultimateResiduesDataResult.IsNotNullOrEmpty())
							{
								// Once the dictionary is non-empty, this indexer expects it to
								// contain the penultimate crop id as a key.
								fertiPlot.FertiPlotDescription.PenultimateYieldResidues = getPenultimateResiduesDataResult[fertiPlot.FertiPlotDescription.PenultimateCropId.Value] / 1000;
							}
						}
					}
					else
					{
						fertiPlot.FertiPlotDescription.PenultimateResiduesId = null;
					}

				}
			}
			else
			{
				// Without a penultimate crop, every dependent penultimate field is reset together,
				// so no partial data remains.
				fertiPlot.FertiPlotDescription.PenultimateYield = null;
				fertiPlot.FertiPlotDescription.PenultimateYieldUnitId = null;
				fertiPlot.FertiPlotDescription.PenultimateResiduesId = null;
				fertiPlot.FertiPlotDescription.PenultimatePastureAgeGpId = null;
				fertiPlot.FertiPlotDescription.GBRETPenultimatePastureAgeId = null;
				fertiPlot.FertiPlotDescription.PenultMeadowFarmingModeId = null;
				fertiPlot.FertiPlotDescription.GBRETPenultMeadowFarmingModeId = null;
				fertiPlot.FertiPlotDescription.PenultimateMeadowKindId = null;
				fertiPlot.FertiPlotDescription.PenultimateDestructionDate = null;
				fertiPlot.FertiPlotDescription.PenultimateYieldResidues = null;
			}
		}
	}
}
