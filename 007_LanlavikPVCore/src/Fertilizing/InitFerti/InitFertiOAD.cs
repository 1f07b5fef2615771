/*
 * Builds the OADDescription of a fertilizing plot from per-plot default data and, for the FarmStar
 * kind, from the plot's variety and its latest action. GetData must be called first with the plot
 * ids, because it fills the dictionaries that Execute later reads plot by plot, so one instance
 * serves a batch of plots. Execute creates or replaces the description only when nitrogen is
 * requested or the service level includes sowing, and it keeps the Id of any existing description.
 * InitOADDescription picks defaults by OAD kind and delegates FarmStar work to the private
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Supply;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Fertilizing.InitFerti
{
	public class InitFertiOAD
	{
		#region Attributes

		/// <summary>
		/// Used both for the right check in HasFranceSpecificRight and for the action and supply
		/// loads in InitOADSowingDensity.
		/// </summary>
		private readonly FunctionManager _functionManager;

		/// <summary>
		/// Per-plot defaults filled by GetData; CommonInit reads a plot id that is absent from a
		/// dictionary as null.
		/// </summary>
		private Dictionary<Guid, Guid?> _plotOADFertilizingIds;
		private Dictionary<Guid, int?> _plotCropBotanicalSpeciesIds;
		private Dictionary<Guid, string> _fertiPlotCropCodes;
		private Dictionary<Guid, short?> _plotIsPlowings;
		private Dictionary<Guid, Guid?> _plotNationalVarietyIds;

        /// <summary>
        /// Candidate varieties searched by national variety id when a FarmStar description is
        /// built.
        /// </summary>
        private readonly LookupFarmstarVarietyCollection _farmStarVarieties;

        /// <summary>
        /// Caches the right check: null until HasFranceSpecificRight first runs, then fixed for the
        /// life of the instance.
        /// </summary>
        private bool? _hasFranceSpecificRight;

		#endregion


		#region Constructors
		
		public InitFertiOAD(FunctionManager functionManager, LookupFarmstarVarietyCollection farmStarVarieties)
		{
			this._functionManager = functionManager;
			this._farmStarVarieties = farmStarVarieties;
		}

		#endregion
		
		
		#region Public Methods
		
		/*
			Prepare the part linked with the LookupFertiPlot structure that could be fetch directly with a default condition
		*/
		public BusinessResult GetData(List<Guid> plotIds)
		{
			BusinessResult businessResult = new BusinessResult();

		    // Null or empty ids return a fresh result without loading, and the dictionaries keep
		    // their earlier contents, which are null if GetData never loaded them.
		    if (plotIds.IsNullOrEmpty())
				return businessResult;

		    // Each load reports into the shared businessResult and the method stops at the first
		    // failure, so the later dictionaries keep their previous contents; the fifth load's
		    // outcome reaches the caller through the returned result.
		    this._plotOADFertilizingIds = FertiDalService.GetDefaultData<Guid?>("PlotOADFertilizingId", plotIds, businessResult);
			if (!businessResult.IsSuccess)
				return businessResult;
			this._plotCropBotanicalSpeciesIds = FertiDalService.GetDefaultData<int?>("PlotCropBotanicalSpeciesId", plotIds, businessResult);
			if (!businessResult.IsSuccess)
				return businessResult;
			this._fertiPlotCropCodes = FertiDalService.GetDefaultData<string>("FertiPlotCropCode", plotIds, businessResult);
			if (!businessResult.IsSuccess)
				return businessResult;
			this._plotIsPlowings = FertiDalService.GetDefaultData<short?>("PlotIsPlowing", plotIds, businessResult);
			if (!businessResult.IsSuccess)
			    return businessResult;
		    this._plotNationalVarietyIds = FertiDalService.GetDefaultData<Guid?>("PlotNationalVarietyId", plotIds, businessResult);
			    
			return businessResult;
		}
		
		public void Execute(FertiPlot fertiPlot, InitFertiPlotParams initFertiPlotParams)
		{
			this.CommonInit(fertiPlot, initFertiPlotParams);
		}
		
		private void CommonInit(FertiPlot fertiPlot, InitFertiPlotParams initParams)
		{
			// Nitrogen or a sowing-level service triggers the OAD set-up; for any other request
			// the plot's existing OADDescription is left untouched.
			if (initParams.ElementsToInitialize.HasFlag(FertiElements.N) || initParams.ServiceLevel == ServiceLevel.WithSowing)
			{
			    //Sowing OAD Description properly initialized
				Guid? plotOADFertilizingId = this._plotOADFertilizingIds.ContainsKey(fertiPlot.FertiPlotDescription.PlotId) ? this._plotOADFertilizingIds[fertiPlot.FertiPlotDescription.PlotId] : new Guid?();
				int? plotCropBotanicalSpeciesId = this._plotCropBotanicalSpeciesIds.ContainsKey(fertiPlot.FertiPlotDescription.PlotId) ? this._plotCropBotanicalSpeciesIds[fertiPlot.FertiPlotDescription.PlotId] : new int?();
				string fertiPlotCropCode = this._fertiPlotCropCodes.ContainsKey(fertiPlot.FertiPlotDescription.PlotId) ? this._fertiPlotCropCodes[fertiPlot.FertiPlotDescription.PlotId] : null;
				short? plotIsPlowing = this._plotIsPlowings.ContainsKey(fertiPlot.FertiPlotDescription.PlotId) ? this._plotIsPlowings[fertiPlot.FertiPlotDescription.PlotId] : new short?();
				Guid? plotNationalVarietyId = this._plotNationalVarietyIds.ContainsKey(fertiPlot.FertiPlotDescription.PlotId) ? this._plotNationalVarietyIds[fertiPlot.FertiPlotDescription.PlotId] : new Guid?();
				
				BusinessResult<OADDescription> result;
				// The kind-specific description is built only when the right checked by
				// HasFranceSpecificRight is held and the plot has a crop; otherwise the plot gets
				// an empty description carrying only an Id.
				if (HasFranceSpecificRight() && fertiPlot.FertiPlotDescription.CropId != null)
				{
				    result = InitOADDescription(fertiPlot.FertiPlotDescription.PlotId, plotOADFertilizingId, plotCropBotanicalSpeciesId, fertiPlotCropCode, plotIsPlowing, plotNationalVarietyId, fertiPlot.FertiPlotDescription.HarvestYearId);

				    // On failure the plot keeps its current description unchanged.
				    if (!result.IsSuccess)
				        return;
				    // Copying the old Id keeps the plot's description under the same identity,
				    // while every other field is rebuilt.
				    if (fertiPlot.OADDescription != null)
				        result.Value.Id = fertiPlot.OADDescription.Id;
				    fertiPlot.OADDescription = result.Value;
				}
				else
				{
				    OADDescription localOADDescription = new OADDescription {Id = Guid.NewGuid()};
				    if (fertiPlot.OADDescription != null)
				        localOADDescription.Id = fertiPlot.OADDescription.Id;
				    fertiPlot.OADDescription = localOADDescription;
				}
			}
		}
		#endregion

		#region Public methods

		/* Initialization routine of OAD Description for a given list of plots
		*/
        public BusinessResult<OADDescription> InitOADDescription(Guid plotId, Guid? plotOADFertilizingId, int? plotCropBotanicalSpeciesId, string fertiPlotCropCode, short? plotIsPlowing, Guid? plotNationalVarietyId, Guid harvestYearId)
		{
		    var result = new BusinessResult<OADDescription>();
			// Every call starts from a new Id; callers that need an earlier Id overwrite it
			// afterwards, as CommonInit does.
			var oADDescription = new OADDescription { Id = Guid.NewGuid(), OADFertilizingId = plotOADFertilizingId };
		    result.Value = oADDescription;

		    // Without an OAD kind, the description carries only the new Id and a null
		    // OADFertilizingId.
		    if (plotOADFertilizingId == null)
		        return result;

		    // The kind is matched by comparing the plot's id with Guids parsed from the string
		    // values of OADValidateFertilizingKind members; a kind matching none of the three
		    // branches gets the bare description.
		    if (plotOADFertilizingId.Value == new Guid(EnumHelperPV.StringValueOf(OADValidateFertilizingKind.FarmStar)))
		    {
		        // This branch returns the result built by InitFarmstarOADDescription, including
		        // any errors merged there, and that result carries the same oADDescription
		        // instance.
		        result = InitFarmstarOADDescription(plotId, fertiPlotCropCode, plotIsPlowing, plotNationalVarietyId, harvestYearId, this._farmStarVarieties, oADDescription);
		    }
		    else if (plotOADFertilizingId.Value == new Guid(EnumHelperPV.StringValueOf(OADValidateFertilizingKind.OrgaSoil)))
		    {
		        oADDescription.OADModulationFile = false;
		        if (plotCropBotanicalSpeciesId != null)
		        {
		            // Only plots whose botanical species id is in this fixed set get an Abelio
		            // option, set to Unspecified; for all other plots it keeps its default.
		            var cropBotanicalSpeciesList = new List<int> { 52, 53, 287, 405 };
		            if (cropBotanicalSpeciesList.Contains(plotCropBotanicalSpeciesId.Value))
		                oADDescription.OADAbelioOption = AbelioOptions.Unspecified;
		        }

		        result.Value = oADDescription;
		    }
		    else if (plotOADFertilizingId.Value == new Guid(EnumHelperPV.StringValueOf(OADValidateFertilizingKind.Liquid)))
		    {
		        oADDescription.OADModulationFile = false;
		        oADDescription.OADCommandKindId = 1;
		        result.Value = oADDescription;
		    }
			
            return result;
		}
		#endregion

        #region Private methods

        private bool HasFranceSpecificRight()
        {
            if (_hasFranceSpecificRight != null)
                return _hasFranceSpecificRight.Value;

            // The right counts as granted unless the function is not found or its RightType is
            // Unauthorized.
            var function = _functionManager.GetFunction("241");
            this._hasFranceSpecificRight = function != null && function.RightType != RightType.Unauthorized;
            return _hasFranceSpecificRight.Value;
        }


        private BusinessResult<OADDescription> InitFarmstarOADDescription(Guid plotId, string fertiPlotCropCode, short? plotIsPlowing, Guid? plotNationalVarietyId, Guid harvestYearId, List<LookupFarmstarVariety> farmStarVarieties, OADDescription oADDescription)
        {
            BusinessResult<OADDescription> totalBusinessResult = new BusinessResult<OADDescription>();

            // A missing crop code, or one outside FarmstarCompatibleCropCodes, returns the
            // description as InitOADDescription built it, with no FarmStar defaults.
            if (fertiPlotCropCode.IsNullOrEmpty() || !FertiDataCode.FarmstarCompatibleCropCodes.Contains(fertiPlotCropCode))
            {
                totalBusinessResult.Value = oADDescription;
                return totalBusinessResult;
            }

			// Defaults applied to every compatible crop before the crop-specific fields; OADCode
			// is replaced further down by the code from OADDalService.
			oADDescription.OADCode = string.Empty;
            oADDescription.OADSpaceBetweenRanks = 0;
            oADDescription.OADFertilizingWidth = 24;
            oADDescription.IsFarmstarEco = false;
			// For the COLZH crop code only the organic input frequency is reset and OADPlowing is
			// not set. Every other compatible crop takes plowing from the plot: true only when
			// plotIsPlowing equals 1, so null or any other value gives false.
			if (fertiPlotCropCode == "COLZH")
			{
                oADDescription.OADOrganicInputFrequencyNResult = 0;
			}
			else{
                oADDescription.OADPlowing = false;
                oADDescription.OADPlowing = plotIsPlowing != null && plotIsPlowing.Value == 1;
			}
			if (plotNationalVarietyId != null)
			{
				// Takes the first FarmStar variety whose VarietyId equals the plot's national
				// variety. Entries without a VarietyId never match, and when nothing matches
				// OADFarmstarVariety stays unset.
				var lookupFarmstarVariety = farmStarVarieties.Find(item =>
				{
				    if (item.VarietyId == null)
				        return false;
				    return item.VarietyId.Value == plotNationalVarietyId.Value;
				});
                if (lookupFarmstarVariety != null)
	            {
	                oADDescription.OADFarmstarVariety = lookupFarmstarVariety.Id;
	                if (fertiPlotCropCode == "BTAH")
	                {
	                    // Assigned to "Salle", if possible
	                    LoadListService loadListService = new LoadListService();
	                    LookupVarietyOutletFilter lookupFilter = new LookupVarietyOutletFilter
	                    {
	                        LoadingLevel = LoadingLevel.IdOnly,
	                        FarmstarVarietyId = lookupFarmstarVariety.Id
	                    };
	                    // A failed outlet load is merged into the result but does not stop the
	                    // build. The outlet is set only when the load succeeds and returns exactly
	                    // one outlet whose Id is 4, so none or several outlets leave it unset.
	                    var businessResult = loadListService.LoadVarietyOutlets(lookupFilter);
	                    totalBusinessResult.Merge(businessResult);
	                    if (businessResult.IsSuccess && businessResult.Value.Count == 1 && businessResult.Value.First().Id == 4)
	                        oADDescription.OADVarietyOutletId = 4;
	                }
	            }
			}
			
			// The code depends on the harvest year and on the current third returned by
			// PVContextService, and errors from that lookup also land in totalBusinessResult.
			oADDescription.OADCode = OADDalService.GetCode(harvestYearId, PVContextService.GetCurrentThird(null, totalBusinessResult), null);
            BusinessResult<int?> businessResult1 = InitOADSowingDensity(plotId);
            totalBusinessResult.Merge(businessResult1);
			// A null density leaves OADSowingDensity as it was, whereas 0 is written; 0 comes
			// back, for example, when the last action has no seed supply.
			if (businessResult1.Value != null)
			    oADDescription.OADSowingDensity = businessResult1.Value;

            totalBusinessResult.Value = oADDescription;
			return totalBusinessResult;
		}


		/// <summary>
		/// Computes a sowing density from the seed used on the plot's latest action. Value stays
		/// null whenever a needed piece of data cannot be loaded or found, and every sub-result is
		/// merged, so the caller sees all errors.
		/// </summary>
		private BusinessResult<int?> InitOADSowingDensity(Guid plotId)
		{
            BusinessResult<int?> totalBusinessResult = new BusinessResult<int?>();
            int? result = null;

			BusinessResult localBusinessResult = new BusinessResult();
            var actionDalService = new ActionDalService();
            actionDalService.SetFunctionManager(_functionManager);
            // Only actions linked to this plot are loaded, with the light info levels plus supply
            // filters.
            var actions = actionDalService.LoadActionsWithDependencies(null, LoadingLevel.IdOnly, ActionInfoLevels.LightActionLoadInfoLevels|ActionInfoLevels.SupplyFilters, new ActionFilter { PlotIds = new List<Guid> { plotId } }, null, localBusinessResult);
            totalBusinessResult.Merge(localBusinessResult);
			if (!localBusinessResult.IsSuccess || actions.IsNullOrEmpty())
				return totalBusinessResult;

		    // The latest action by StartingDate is used; because OrderBy is stable, among actions
		    // with the same date the last one in load order wins.
		    var lastAction = actions.OrderBy(item => item.ActionDescription.StartingDate).Last();
			if (lastAction == null || lastAction.ActionSupplies.IsNullOrEmpty())
				return totalBusinessResult;

            LookupSupply localLookupSupply = null;
		    ActionSupply actionSeed = null;
            LoadSupplyService loadSupplyService = new LoadSupplyService();
            // Requests only internal seed supplies whose ids appear on that action's supplies, at
            // full details; UnitId and DoseSeedNumber are read from these later.
            LookupSupplyFilter lookupFilter = new LookupSupplyFilter { LoadingLevel = LoadingLevel.FullDetails, DataKinds = DataKinds.Internal, SupplyCategories = SupplyCategories.Seed, IdsToLoad = new HashSet<Guid>(lastAction.ActionSupplies.Select(item => item.ProdFactId)) };
			var businessResult = loadSupplyService.LoadSupplies(lookupFilter, this._functionManager);
			totalBusinessResult.Merge(businessResult);
			
			if (!businessResult.IsSuccess || businessResult.Value.IsNullOrEmpty())
				return totalBusinessResult;
			
			// Takes the first action supply whose loaded supply is in the Seed category; supplies
			// of other categories, or missing from the load, are skipped.
			foreach (var localActionSupply in lastAction.ActionSupplies)
			{
				localLookupSupply = businessResult.Value.Find(item => item.Id == localActionSupply.ProdFactId);
                if (localLookupSupply != null && localLookupSupply.SupplyCategory == SupplyCategories.Seed)
				{
					actionSeed = localActionSupply;
					break;
				}
			}
			
			// An action with supplies but no seed among them yields a density of 0 rather than
			// null.
			if (actionSeed == null)
			{
                totalBusinessResult.Value = 0;
				return totalBusinessResult;
			}

			if (localLookupSupply == null)
				return totalBusinessResult;
			
			LookupUnit localLookupUnit = null;
		    LoadListService loadListService = new LoadListService();
			LookupUnitFilter lookupUnitFilter = new LookupUnitFilter { LoadingLevel = LoadingLevel.FullDetails, UnitUsageKinds = UnitUsageKinds.None, UnitVisibility = UnitVisibilityKind.Simple, UnitKinds = UnitKinds.None };
			BusinessResult unitBusinessResult;
			// The units are loaded once, and the collection serves both for the seed's unit and
			// for the surface unit of the crop-management setting.
			LookupUnitCollection lookupUnitCollection = loadListService.LoadUnits(lookupUnitFilter, out unitBusinessResult);
			totalBusinessResult.Merge(unitBusinessResult);
			if (unitBusinessResult.IsSuccess)
				localLookupUnit = lookupUnitCollection.Find(item => item.Id == localLookupSupply.UnitId);
			
			if (localLookupUnit == null)
				return totalBusinessResult;

			//Surface unit conversion
		    var plotKindSurfaceUnit = SettingsManager.GetPlotKindSurfaceUnitSettings(PlotKindSurfaceUnitType.CropManagement);
            totalBusinessResult.Merge(plotKindSurfaceUnit);
            if (!plotKindSurfaceUnit.IsSuccess)
                return totalBusinessResult;
		    // targetDensity is the conversion factor of the surface unit configured for crop
		    // management.
		    var targetDensity = lookupUnitCollection.Find(item => item.Id == plotKindSurfaceUnit.Value.UnitId).Conversion;

			//Cross conversion between hectare and the conversion coefficient of the country lookuped by the action unit
			decimal unitConversionRatio = localLookupUnit.Conversion * 1000;
			// Quantities are summed over the seed's support entries and divided by the total
			// worked surface of all plots on the action, giving seed per surface unit. With no
			// worked surface plotSeedQuantity stays 0, and the formulas below then give 0, or null
			// in the mass branch when Pmg is null.
			decimal totalWorkedSurface = lastAction.ActionPlots.Sum(item => item.WorkedSurface);
			decimal totalSeedQuantity = 0;
			foreach(ActionSupportProdFact actionSupportProdFact in actionSeed.ActionSupportProdFacts)
			{
				totalSeedQuantity += actionSupportProdFact.Quantity;
			}
			decimal plotSeedQuantity = 0;
			if (totalWorkedSurface > 0)
				plotSeedQuantity = totalSeedQuantity/totalWorkedSurface;

			//Division by zero control
			if (targetDensity == 0 || unitConversionRatio == 0) return totalBusinessResult;

			//Treatment bifurcation depending on the action unit dimension
			if ((localLookupUnit.UnitKinds & UnitKinds.Mass) == UnitKinds.Mass)
			{
				// Mass units divide by Pmg. With 300 of seed over 2 of worked surface (150),
				// targetDensity 1, unit conversion 1 (ratio 1000) and Pmg 50, the result is 150 /
				// 1 * 1000 / 50 * 1000 = 3,000,000, and the int cast truncates any fraction. A
				// null Pmg leaves the result null, and a zero Pmg gives 0.
				if (actionSeed.Pmg != null)
				{
					if (actionSeed.Pmg.Value != 0) 
						result = (int)(((plotSeedQuantity / targetDensity) * unitConversionRatio / actionSeed.Pmg.Value) * 1000);
					else
						result = 0;
				}
			}
			else
			{
				// Other units multiply by the supply's DoseSeedNumber: 150 per surface with
				// targetDensity 1 and DoseSeedNumber 10 gives 1500, while a zero DoseSeedNumber
				// keeps the result at 0.
				result = 0;
				if (localLookupSupply.DoseSeedNumber != 0)
					result = (int)((plotSeedQuantity / targetDensity) * localLookupSupply.DoseSeedNumber);
			}

		    totalBusinessResult.Value = result;
			return totalBusinessResult;
		}
		
		#endregion
	}
}
