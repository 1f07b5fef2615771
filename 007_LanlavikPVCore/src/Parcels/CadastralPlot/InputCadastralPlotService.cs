/*
 * Runs the business operations on cadastral plots: it adds and updates them after rule checks,
 * loads and deletes them, copies them into plots, secondary objects or spreading units, fetches
 * lease contract data for them in pages, and checks harvest years for grouped input. Every method
 * collects errors in a BusinessResult. Each step merges its own result into that one and returns
 * early once it holds violations. The copy to plots has three stages. InitializePlotsCopy sets the
 * sheets and loads the lookup data, CreatePlotFromCadastralPlot builds one plot per cadastral
 * plot, and CopyMapObjectsForPlots reloads the geometries under their new ids. Those stages share
 * a list of source map object ids, a source-to-new id dictionary and a running plot code, and the
 * plots are written only at the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Common;

using Lanlavik.PV.Common.BusinessFilter;

using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Common.List.ZNT;
using Lanlavik.PV.Core.List.ZNT;
using Lanlavik.PV.Common.Right;
using System.Collections.Generic;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using System.Linq;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.PV.Common.Right;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.Resources;
using System;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Core.Map.Secondary;
using Lanlavik.PV.Core.Right;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Core.Map.Spreading;
using static Lanlavik.Math;
using Lanlavik.PV.Core.Parcels.CadastralPlot.Arendas;
using Lanlavik.PV.Common.Parcels.CadastralPlot.Arendas;

namespace Lanlavik.PV.Core.Parcels.CadastralPlot
{
	/// <summary>
	/// Stateless apart from its two settable dependency properties at the bottom, which only the
	/// Arendas import uses; every other method creates its own DAL service or calls static DAL
	/// methods.
	/// </summary>
	public class InputCadastralPlotService : Lanlavik.ServiceModel.ServiceBase, IInputCadastralPlotService
	{
		#region Public methods

		/// <summary>
		/// Ajoute les parcelles cadastrales passées en paramètre, en effectuant les contrôles de gestion nécessaires.
		/// </summary>
		/// <param name="cadastralPlots">Collection de parcelles cadastrales à ajouter</param>
		/// <param name="addedMapObjects">List of added objects</param>
		/// <param name="sheetId">Planche</param>
		/// <returns>Erreurs et message remontés par les contrôles de gestion</returns>
		public BusinessResult AddCadastralPlots(CadastralPlotCollection cadastralPlots, List<PVMapObject> addedMapObjects, Guid sheetId)
		{
			// The null check runs before the rule service and the DAL are reached.
			Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(cadastralPlots, "cadastralPlots");

			BusinessResult result = new BusinessResult();

			// Contrôles de gestion sur les parcelles
			result.Merge(new CadastralPlotRuleService().CheckCadastralPlots(cadastralPlots, true));

			// Nothing is written unless every rule check passed; otherwise the caller gets the
			// violations and the collection stays unsaved. The rule check is called with true here
			// and with false in UpdateCadastralPlots.
			if (!result.HasViolations())
			{
				// The filter only asks for rights filtering; the map objects and sheetId are
				// passed through unchanged so the DAL writes plots and geometry together.
				result.Merge(new CadastralPlotDalService().AddCadastralPlots(
					new CadastralPlotFilter
					{
						FilterInfoLevels = FilterInfoLevels.Right,
					}
					, cadastralPlots
					, addedMapObjects
					, sheetId
				));
			}

			return result;
		}

		/// <summary>
		/// Récupère les parcelles cadastrales répondant aux paramètres de filtre passés en entrée
		/// </summary>
		/// <param name="filter">Le filtre permettant de récuperer les parcelles cadastrales filtrés</param>
		/// <returns>La collection des parcelles cadastrales</returns>
		public BusinessResult<CadastralPlotCollection> LoadCadastralPlots(CadastralPlotFilter filter)
		{
			BusinessResult<CadastralPlotCollection> result = new BusinessResult<CadastralPlotCollection>();

			// The static DAL load writes its errors into the same result it returns, so Value can
			// be set while result also carries errors.
			result.Value = Lanlavik.PV.Core.Parcels.CadastralPlot.CadastralPlotDalService.LoadCadastralPlots(filter, null, result);

			return result;
		}

		/// <summary>
		/// Met à jour les parcelles cadastrales passées en paramètre, en effectuant les contrôles de gestion nécessaires.
		/// </summary>
		/// <param name="cadastralPlots">Collection de parcelles cadastrales à modifier</param>
		/// <param name="modifiedMapObjects">Liste des objets cartographiques des parcelles cadastrales à modifier</param>
		/// <returns>Erreurs et message remontés par les contrôles de gestion</returns>
		public BusinessResult UpdateCadastralPlots(CadastralPlotCollection cadastralPlots, List<PVMapObject> modifiedMapObjects, Guid sheetId, bool geometryModified)
		{
			Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(cadastralPlots, "cadastralPlots");

			// Contrôles de gestion sur les parcelles
			BusinessResult result = new CadastralPlotRuleService().CheckCadastralPlots(cadastralPlots, false, geometryModified);

			if (!result.HasViolations())
			{
				result.Merge(new CadastralPlotDalService().UpdateCadastralPlots(
					new CadastralPlotFilter
					{
						FilterInfoLevels = FilterInfoLevels.Right,
					}
					, cadastralPlots
					, modifiedMapObjects
					, sheetId
				));
			}

			return result;
		}

		/// <summary>
		/// Supprime les parcelles cadastrales passées en paramètre
		/// </summary>
		/// <param name="cadastralPlotIds">List des Ids des parcelles cadastrales à supprimer</param>
		/// <returns>Erreurs et message remontés par les contrôles de gestions</returns>
		public BusinessResult DeleteCadastralPlots(List<Guid> cadastralPlotIds)
		{
			Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(cadastralPlotIds, "cadastralPlotIds");

			// Deletion runs no rule checks here; the DAL result is returned as is.
			return new CadastralPlotDalService().DeleteCadastralPlots(
				new CadastralPlotFilter
				{
					FilterInfoLevels = FilterInfoLevels.Right,
				}
				, cadastralPlotIds
				, null
			);
		}

		/// <summary>
		/// Copy a list of Cadastral plots into the "Parcel" concept
		/// </summary>
		/// <param name="ids"></param>
		/// <param name="copyToSettings"></param>
		/// <returns></returns>
		public BusinessResult<CopyToResult> CopyCadastralPlotsToPlots(HashSet<Guid> ids, CopyToSettings copyToSettings)
		{
			BusinessResult<CopyToResult> result = new BusinessResult<CopyToResult>();

			// Copy result
			result.Value = new CopyToResult();

			// These four values are filled by InitializePlotsCopy and hold empty defaults when it
			// returns early.
			Guid imageId;
			Lanlavik.PV.Common.Parcels.Plot.SPEKindCollection sPEKinds;
			Lanlavik.PV.Common.List.ZNT.ZNTKindCollection zNTKinds;
			Lanlavik.PV.Common.List.HarvestYear.LookupHarvestYear harvestYearDestination;

			// Initialize Table data necessary to create plot
			BusinessResult<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlotCollection> initPlotsResult = InitializePlotsCopy(copyToSettings, ids, out imageId, out sPEKinds, out zNTKinds, out harvestYearDestination);
			result.Merge(initPlotsResult);

			// A failed initialisation or an empty load, for example ids the rights filter removed,
			// ends with an empty CopyToResult and no ids.
			if (!result.IsSuccess || initPlotsResult.Value == null || initPlotsResult.Value.Count == 0)
			{
				return result;
			}

			PlotCollection plotsToAdd = new PlotCollection();

			List<Guid> mapObjectIdsToCopy = new List<Guid>();
			Dictionary<Guid, Guid> mapObjectIdDictionary = new Dictionary<Guid, Guid>();

			// Last plot code assigned
			string lastCodeAdded = string.Empty;

			// Functions
			FunctionManager manager = Lanlavik.PV.Common.Right.ComputeRightDalService.GetFunctions(null, result, false);
			// Rights are loaded once for the whole batch and reused for every plot.
			if (!result.IsSuccess)
			{
				return result;
			}
			List<FunctionPV> functions = new List<FunctionPV>();
			// The list holds only those of the two functions the manager returns; an absent
			// function is simply left out and later read as not granted.
			FunctionPV pvFunction = manager.GetFunction(((int)Lanlavik.PV.Common.Entities.Function.FunctionId.ParcelleSIEX).ToString()) as FunctionPV;
			if (pvFunction != null)
			{
				functions.Add(pvFunction);
			}
			pvFunction = manager.GetFunction(((int)Lanlavik.PV.Common.Entities.Function.FunctionId.PARGene).ToString()) as FunctionPV;
			if (pvFunction != null)
			{
				functions.Add(pvFunction);
			}
			// True when the account may create cities or add them from the referential; it is
			// passed down to the city lookup done from each plot's geometry.
			bool canAddFromReferential = FunctionManagerServerHelper.IsRightTypeCreation(manager, ((int)Lanlavik.PV.Common.Entities.Function.FunctionId.Cities).ToString())
				|| FunctionManagerServerHelper.IsRightTypeAddFromReferential(manager, ((int)Lanlavik.PV.Common.Entities.Function.FunctionId.Cities).ToString());
			// NameGenerated is set before any plot is built and stays true for every successful
			// copy to plots.
			result.Value.NameGenerated = true;
			// The id list, the id dictionary, plotsToAdd and lastCodeAdded carry over between
			// iterations; the first failing plot aborts the whole batch before anything is
			// written.
			foreach (var cadastralPlot in initPlotsResult.Value)
			{

				// Copy parcelles
				BusinessResult<Lanlavik.PV.Common.Parcels.Plot.Plot> plotBr = CreatePlotFromCadastralPlot(copyToSettings, cadastralPlot, mapObjectIdsToCopy, mapObjectIdDictionary, imageId, sPEKinds, zNTKinds, harvestYearDestination, plotsToAdd, ref lastCodeAdded, functions, canAddFromReferential);
				result.Merge(plotBr);

				if (!result.IsSuccess)
				{
					return result;
				}
				// Adding each plot here lets the next iteration see its EDICode when checking for
				// duplicate codes.
				plotsToAdd.Add(plotBr.Value);
			}

			// handle the map objects
			BusinessResult<List<PVMapObject>> copiedMapObjectsBr = new BusinessResult<List<PVMapObject>>();
			copiedMapObjectsBr.Value = new List<PVMapObject>();
			// Map objects are copied only when at least one cadastral plot had a geometry;
			// otherwise AddPlots gets the empty list and every plot keeps the cadastral surface.
			if (mapObjectIdsToCopy.Any())
			{
				// Besides copying geometry, this overwrites each matching plot's surface with the
				// area of its map object.
				copiedMapObjectsBr = CopyMapObjectsForPlots(copyToSettings, mapObjectIdsToCopy, mapObjectIdDictionary, plotsToAdd);
				result.Merge(copiedMapObjectsBr);

				if (!result.IsSuccess)
				{
					return result;
				}
			}

			// Add new plots
			// A ajouter à la fin de la méthode pour la gestion des modules diffus
			Lanlavik.PV.Core.Parcels.Plot.PlotDalService.AddPlots(plotsToAdd, copiedMapObjectsBr.Value, copyToSettings.DestinationSheetId, default(UnitConversionMode), null, result, true);

			// AddPlots records its errors into result, so the check is made on result itself.
			if (!result.IsSuccess)
			{
				return result;
			}

			// One entry per plot, in the order the cadastral plots were loaded.
			result.Value.CopiedMapObjectIds = (from item in plotsToAdd
											   select item.MapObjectId).ToList();

			result.Value.CopiedIds = (from item in plotsToAdd
									  select item.Id).ToList();
			return result;
		}

		/// <summary>
		/// Copy map objects from an other concept
		/// </summary>
		/// <param name="copyToSettings"></param>
		/// <param name="mapObjectIdsToCopy"></param>
		/// <param name="mapObjectIdDictionary"></param>
		/// <param name="plotsToAdd"></param>
		/// <returns></returns>
		private BusinessResult<List<PVMapObject>> CopyMapObjectsForPlots(CopyToSettings copyToSettings, List<Guid> mapObjectIdsToCopy, Dictionary<Guid, Guid> mapObjectIdDictionary, PlotCollection plotsToAdd)
		{
			BusinessResult<List<Lanlavik.PV.Common.Map.PVMapObject>> result = new BusinessResult<List<Lanlavik.PV.Common.Map.PVMapObject>>();

			// copie des mapobjects
			List<PVMapObject> pvMapObjects;
			BusinessResult internalBr = new BusinessResult();
			// Geometries are read from the source sheet under their original ids, which were
			// gathered in GeneratePlotDataFromCadastralPlotData.
			pvMapObjects = Lanlavik.PV.Core.Map.MapObjectDalService.LoadMapObjects(mapObjectIdsToCopy, copyToSettings.SourceSheetId, internalBr);
			result.Merge(internalBr);

			if (result.HasViolations())
			{
				return result;
			}

			pvMapObjects.ForEach(mapObject =>
			{
				// Each loaded object takes the new id chosen for its plot, so AddPlots stores it
				// as the plot's geometry. Every requested id was added as a dictionary key at the
				// same moment it was added to the list, so each loaded id has a key.
				mapObject.Id = mapObjectIdDictionary[mapObject.Id];
			});

			// calcul de la surface dans l'unité du plot
			Unit plotSurfaceUnit = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.EstimatedSurface, null, out internalBr);
			result.Merge(internalBr);
			if (result.HasViolations())
			{
				return result;
			}
			// A factor of 1 keeps the raw area when no estimated-surface unit is configured.
			decimal convertionValue = 1;
			if (plotSurfaceUnit != null)
			{
				convertionValue = UnitHelperService.GetConvertionValue(plotSurfaceUnit.Id, null, internalBr);
				result.Merge(internalBr);
				if (result.HasViolations())
				{
					return result;
				}
			}

			// hydratation de la surface
			foreach (var plot in plotsToAdd)
			{
				var mapObject = pvMapObjects.FirstOrDefault(mo => mo.Id == plot.MapObjectId);
				if (mapObject != null)
				{
					// For example, an Area of 25000 with a conversion value of 10000 gives a
					// Surface of 2.5. Plots with no matching object keep the cadastral surface.
					// This runs after GeneratePlotData, so the SPE and ZNT spreading surfaces keep
					// the value copied from the cadastral plot.
					plot.PlotSurfaces.Surface = (decimal)mapObject.Area / convertionValue;
				}
			}

			result.Value = pvMapObjects;
			return result;
		}

		/// <summary>
		/// Load data necessary to create a plot based on a Cadastral plot
		/// </summary>
		/// <param name="ids"></param>
		/// <param name="copyToSettings"></param>
		private BusinessResult<CadastralPlotCollection> InitializePlotsCopy(CopyToSettings copyToSettings, HashSet<Guid> ids, out Guid imageId, out SPEKindCollection sPEKinds, out ZNTKindCollection zNTKinds, out LookupHarvestYear harvestYearDestination)
		{
			// externalBr is reused by each load below and merged after each call.
			BusinessResult<CadastralPlotCollection> result = new BusinessResult<CadastralPlotCollection>();
			BusinessResult externalBr = new BusinessResult();

			// The out values get defaults first so every early return leaves them assigned.
			imageId = Guid.Empty;
			sPEKinds = new SPEKindCollection();
			zNTKinds = new ZNTKindCollection();
			harvestYearDestination = new LookupHarvestYear();

			// load source sheet
			copyToSettings.SourceSheetId = SheetDalService.GetSystemSheetId(SheetBusinessKindKind.BACKGROUND, null, externalBr);
			// copyToSettings is changed in place: SourceSheetId becomes the BACKGROUND system
			// sheet and DestinationSheetId the DEFAULT one, replacing what the caller passed.
			// Later steps and AddPlots read these values.
			result.Merge(externalBr);
			if (result.HasViolations())
			{
				return result;
			}

			// load destination sheet
			copyToSettings.DestinationSheetId = SheetDalService.GetSystemSheetId(SheetBusinessKindKind.DEFAULT, null, externalBr);
			result.Merge(externalBr);
			if (result.HasViolations())
			{
				return result;
			}

			// load passed cadastral plots data
			result.Value = Lanlavik.PV.Core.Parcels.CadastralPlot.CadastralPlotDalService.LoadCadastralPlots(new CadastralPlotFilter
			{
				Ids = ids,
				LoadingLevel = LoadingLevel.WithList,
				FilterInfoLevels = FilterInfoLevels.Right | FilterInfoLevels.DefaultFilter,
				DefaultFilterSettings = new Common.Settings.DefaultFilterSettings
				{
					HarvestYearId = copyToSettings.SourceHarvestYearId,
					FarmIds = copyToSettings.SourceFarmIds
				}
			}, null, result);

			// With no plots loaded, the remaining lookups are skipped and the out values keep
			// their defaults.
			if (result.HasViolations() || result.Value.Count == 0)
			{
				return result;
			}

			// load destination harvest year
			LoadListService service = new LoadListService();
			// Only the destination harvest year is requested; its YearId feeds plot initialisation
			// and the estimated dates.
			LookupHarvestYearFilter harvestYearFilter = new LookupHarvestYearFilter
			{
				LoadingLevel = LoadingLevel.BusinessObject,
				IdsToLoad = new HashSet<Guid> { copyToSettings.DestinationHarvestYearId }
			};

			// First() takes the single requested year; an empty list throws
			// InvalidOperationException before externalBr is examined.
			harvestYearDestination = service.LoadHarvestYears(harvestYearFilter, out externalBr).First();

			result.Merge(externalBr);

			if (result.HasViolations())
			{
				return result;
			}

			// Load image
			ImageCollection images = new Lanlavik.PV.Common.UIEntityForm.ImageLibraryService().LoadImagesByConcept(Lanlavik.PV.Common.Concept.SP, out externalBr);
			result.Merge(externalBr);
			if (result.HasViolations())
			{
				return result;
			}
			// Picks the id of the image whose resource id matches; First() throws
			// InvalidOperationException if no image of the concept has it.
			imageId = images.Where(image => image.IdResource == "IconeParcellePrincipale").Select(image => image.Id).First();

			// Load speadings
			sPEKinds = Lanlavik.PV.Core.Parcels.Plot.PlotDalService.LoadSPEKinds(LoadingLevel.BusinessObject, null, externalBr);
			result.Merge(externalBr);
			if (result.HasViolations())
			{
				return result;
			}

			// The ZNT merge is not checked here; the caller tests IsSuccess on the merged result.
			zNTKinds = new Lanlavik.PV.Core.List.ZNT.ZNTKindDalService().LoadZNTKinds(true, null, externalBr);
			result.Merge(externalBr);

			return result;
		}

		/// <summary>
		/// Builds one unsaved plot. The order of steps is: defaults from rights, then cadastral
		/// data, then computed defaults, then a unique code, then rule checks, then the cadastral
		/// link. Shared batch state is updated through the list, dictionary, plotsToAdd and
		/// lastCodeAdded.
		/// </summary>
		private BusinessResult<Lanlavik.PV.Common.Parcels.Plot.Plot> CreatePlotFromCadastralPlot(CopyToSettings copyToSettings, Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot cadastralPlot, List<Guid> mapObjectIdsToCopy, Dictionary<Guid, Guid> mapObjectIdDictionary, Guid imageId, Lanlavik.PV.Common.Parcels.Plot.SPEKindCollection sPEKinds, Lanlavik.PV.Common.List.ZNT.ZNTKindCollection zNTKinds, Lanlavik.PV.Common.List.HarvestYear.LookupHarvestYear harvestYearDestination, PlotCollection plotsToAdd, ref string lastCodeAdded, List<FunctionPV> functions, bool canAddFromReferential)
		{
			BusinessResult<Lanlavik.PV.Common.Parcels.Plot.Plot> result = new BusinessResult<Lanlavik.PV.Common.Parcels.Plot.Plot>();

			// Create the plot
			Lanlavik.PV.Common.Parcels.Plot.Plot newPlot = new Lanlavik.PV.Common.Parcels.Plot.Plot();

			// Initialize the plot
			InitPlotParameters initPlotParameters = new InitPlotParameters();
			// Each lookup returns null when the function is absent from the list, and a null
			// function is treated as not granted.
			Function functionSaisieSIEX = FunctionManagerHelper.GetFunction(functions, ((int)Lanlavik.PV.Common.Entities.Function.FunctionId.ParcelleSIEX).ToString());
			Function functionPARGene = FunctionManagerHelper.GetFunction(functions, ((int)Lanlavik.PV.Common.Entities.Function.FunctionId.PARGene).ToString());
			Function functionSPEManaged = FunctionManagerHelper.GetFunction(functions, ((int)Lanlavik.PV.Common.Entities.Function.FunctionId.SPE).ToString());

			// SpecificAreaKind is set to EnFait only when the SIEX function exists and is not
			// Forbidden; otherwise the default is left.
			if (functionSaisieSIEX != null && functionSaisieSIEX.RightType != RightType.Forbidden)
			{
				initPlotParameters.SpecificAreaKind = SpecificAreaKind.EnFait;
			}

			initPlotParameters.IsPACManaged = functionPARGene != null && functionPARGene.RightType != RightType.Forbidden;

			if (functionSPEManaged != null && functionSPEManaged.RightType != RightType.Forbidden)
			{
				initPlotParameters.IsPERManaged = true;
			}

			// GenerateTrace picks WithoutAgronomists instead of Standard; GeneratePlotData makes
			// the same choice again on PlotCrop.
			initPlotParameters.PVPlotKind = copyToSettings.GenerateTrace ? PVPlotKinds.WithoutAgronomists : PVPlotKinds.Standard;
			initPlotParameters.FarmId = copyToSettings.DestinationFarmId;
			initPlotParameters.HarvestYear = harvestYearDestination.YearId;

			BusinessResult internalBr;
			// The estimated-surface unit is loaded again for each plot, and its Id becomes the
			// plot's surface unit.
			Unit plotSurfaceUnit = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.EstimatedSurface, null, out internalBr);
			result.Merge(internalBr);
			initPlotParameters.SurfaceUnitId = plotSurfaceUnit.Id;
			// SIEX management is on only when the solution country code equals the FR code string.
			initPlotParameters.IsSIEXManaged = FunctionManagerServerHelper.GetSolutionCountryCode() == CountryCode.FR.ToString();

			// Defaults are applied first so the cadastral values set next override them.
			new PlotRule().InitializeDefaultValues(newPlot, initPlotParameters);

			// This must run before GeneratePlotData, because it assigns the new plot Id that
			// GeneratePlotData copies into MainPlotId.
			BusinessResult toAdd = GeneratePlotDataFromCadastralPlotData(newPlot, copyToSettings, cadastralPlot, mapObjectIdsToCopy, mapObjectIdDictionary, canAddFromReferential);
			result.Merge(toAdd);
			if (result.HasViolations())
			{
				return result;
			}

			// Compute default plot values
			toAdd = GeneratePlotData(newPlot, imageId, sPEKinds, zNTKinds, harvestYearDestination, copyToSettings.GenerateTrace);
			// toAdd now holds GeneratePlotData's result; it then collects GetNewPlotCode's errors
			// and is merged just after.
			if (result.HasViolations())
			{
				return result;
			}

			// Get the plot name
			string newCode = Lanlavik.PV.Core.Parcels.Plot.PlotDalService.GetNewPlotCode(newPlot, null, toAdd);
			result.Merge(toAdd);
			if (result.HasViolations())
			{
				return result;
			}
			// The DAL does not see the unsaved batch, so it can hand out the same code twice. If
			// the code is new in plotsToAdd it is kept and remembered after removing the # and $
			// characters. If it is already taken, the last code plus one is used instead. When
			// lastCodeAdded is still empty, the plot keeps the EDICode set by its defaults.
			if (plotsToAdd.FirstOrDefault(f => f.PlotDescription.EDICode == newCode) == null)
			{
				newPlot.PlotDescription.EDICode = newCode;

				lastCodeAdded = newCode;
				// replace the number parameters by actual value
				lastCodeAdded = lastCodeAdded.Replace("#", "");
				lastCodeAdded = lastCodeAdded.Replace("$", "");
			}
			else if (!lastCodeAdded.IsNullOrEmpty())
			{
				// For example, a lastCodeAdded of "12" gives "13", which becomes both this plot's
				// code and the new counter. Convert.ToInt32 throws FormatException if the
				// remembered code has any non-digit characters left.
				lastCodeAdded = (Convert.ToInt32(lastCodeAdded, CultureInfo.InvariantCulture) + 1).ToString(CultureInfo.InvariantCulture);
				newPlot.PlotDescription.EDICode = lastCodeAdded;
			}

			// CheckPlot gets the same function list that was built once for the batch.
			result.Merge(new PlotRule().CheckPlot(newPlot, functions));

			if (result.HasViolations())
			{
				return result;
			}

			// Get available cadastral plot list to manage plot cadastral plots depending of user right
			BusinessResult<List<Guid>> availableCadastralPlots = new CadastralPlotDalService().GetAvailableCadastralPlots(newPlot.PlotDescription.FarmId, newPlot.PlotDescription.HarvestYearId);
			// The available list is computed for the destination farm and harvest year.
			result.Merge(availableCadastralPlots);
			if (!result.IsSuccess)
			{
				return result;
			}

			// Associate cadastral plots
			newPlot.PlotCadastralPlots = new PlotCadastralPlotCollection();
			// The plot is linked to its source cadastral plot only if the destination allows it;
			// otherwise it is created with an empty link collection. The worked area is the full
			// cadastral surface.
			if (availableCadastralPlots.Value.Contains(cadastralPlot.Id))
			{
				newPlot.PlotCadastralPlots.Add(new PlotCadastralPlot
				{
					CadastralPlot = cadastralPlot,
					WorkedArea = cadastralPlot.Surface,
				});
			}
			result.Value = newPlot;
			return result;
		}

		/// <summary>
		/// Fills the computed defaults. It reads newPlot.Id and Surface, so both must already be
		/// set by GeneratePlotDataFromCadastralPlotData.
		/// </summary>
		private static BusinessResult GeneratePlotData(Lanlavik.PV.Common.Parcels.Plot.Plot newPlot, Guid imageId, Lanlavik.PV.Common.Parcels.Plot.SPEKindCollection sPEKinds, Lanlavik.PV.Common.List.ZNT.ZNTKindCollection zNTKinds, Lanlavik.PV.Common.List.HarvestYear.LookupHarvestYear harvestYearDestination, bool generateTrace)
		{
			BusinessResult result = new BusinessResult();
			newPlot.PlotDescription.ImageId = imageId;

			newPlot.PlotDescription.Comment = String.Empty;
			// The plot is its own main plot.
			newPlot.PlotCrop.MainPlotId = newPlot.Id;
			if (generateTrace)
			{
				newPlot.PlotCrop.PVPlotKindId = (int)PVPlotKinds.WithoutAgronomists; // See PVPlotKind.cs
			}
			else
			{
				newPlot.PlotCrop.PVPlotKindId = (int)PVPlotKinds.Standard; // See PVPlotKind.cs
			}

			// SPE Surfaces
			newPlot.PlotSurfaces.PlotSPESpreadingSurfaces = new SPESpreadingSurfaceCollection();
			// SPE orders are numbered from 1 in collection order, so three kinds get 1, 2 and 3;
			// each spreading surface starts at the plot's current surface.
			int i = 1;
			foreach (SPEKind spe in sPEKinds)
			{
				PlotSPESpreadingSurface speSurface = new PlotSPESpreadingSurface();
				speSurface.SPEKindName = spe.Name;
				speSurface.Order = i;
				speSurface.SpreadingSurface = newPlot.PlotSurfaces.Surface;
				newPlot.PlotSurfaces.PlotSPESpreadingSurfaces.Add(speSurface);
				i++;
			}

			// ZNT Surfaces
			newPlot.PlotSurfaces.PlotZNTSpreadingSurfaces = new PlotZNTSpreadingSurfaceCollection();
			PlotZNTSpreadingSurface plotZNTSpreadingSurface;
			// ZNT entries take their order from the kind itself rather than a counter.
			foreach (ZNTKind zntKind in zNTKinds)
			{
				plotZNTSpreadingSurface = new PlotZNTSpreadingSurface();
				plotZNTSpreadingSurface.ZNTKindId = zntKind.Id;
				plotZNTSpreadingSurface.Order = zntKind.Order;
				plotZNTSpreadingSurface.Name = zntKind.Name;
				plotZNTSpreadingSurface.SpreadingSurface = newPlot.PlotSurfaces.Surface;
				newPlot.PlotSurfaces.PlotZNTSpreadingSurfaces.Add(plotZNTSpreadingSurface);
			}

			// Yield history
			newPlot.PlotCrop.YieldHistory = new PlotYieldHistory();

			// Crop destination and yield values are cleared and left for the user to choose.
			newPlot.PlotCrop.CropDestinationId = null;
			newPlot.PlotCrop.ObjectiveYield = null;
			newPlot.PlotCrop.YieldUnitId = null;

			// Generate the SupportId to avoid concurrency errors when updating the database
			newPlot.PlotDescription.SupportId = Guid.NewGuid();
			// Initialize estimated dates
			PlotRule.InitializeEstimatedDates(newPlot.PlotCrop, harvestYearDestination.YearId, FunctionManagerServerHelper.GetSolutionCountryCode());

			result.HasViolations();

			return result;
		}

		/// <summary>
		/// Copies the identity, destination, geometry reference, city, surface and name from the
		/// cadastral plot onto the new plot, and records the geometry to copy in the shared list
		/// and dictionary.
		/// </summary>
		private BusinessResult GeneratePlotDataFromCadastralPlotData(Lanlavik.PV.Common.Parcels.Plot.Plot newPlot, CopyToSettings copyToSettings, Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot cadastralPlot, List<Guid> mapObjectIdsToCopy, Dictionary<Guid, Guid> mapObjectIdDictionary, bool canAddFromReferential)
		{
			BusinessResult result = new BusinessResult();
			// A fresh Id replaces whatever the defaults assigned.
			newPlot.Id = Guid.NewGuid();

			if (newPlot.PlotDescription == null)
			{
				newPlot.PlotDescription = new PlotDescription();
			}

			newPlot.PlotDescription.FarmId = copyToSettings.DestinationFarmId;
			newPlot.PlotDescription.HarvestYearId = copyToSettings.DestinationHarvestYearId;

			// Only cadastral plots with a geometry get a new map object id; Dictionary.Add throws
			// ArgumentException if two plots in the batch share the same source MapObjectId.
			if (!cadastralPlot.MapObjectId.IsNullOrEmpty())
			{
				mapObjectIdsToCopy.Add(cadastralPlot.MapObjectId);
				newPlot.MapObjectId = Guid.NewGuid();
				mapObjectIdDictionary.Add(cadastralPlot.MapObjectId, newPlot.MapObjectId);
			}

			// The load runs even when MapObjectId is empty; when nothing comes back, the city
			// falls back to the cadastral plot's CityId.
			PVMapObject cadastralPlotMapObject = Lanlavik.PV.Core.Map.MapObjectDalService.LoadMapObjects(new List<Guid>() { cadastralPlot.MapObjectId }, copyToSettings.SourceSheetId, result).FirstOrDefault();

			if (result.HasViolations())
			{
				return result;
			}

			if (cadastralPlotMapObject != null)
			{
				// The city id is worked out from the geometry for the destination farm, honouring
				// canAddFromReferential, and is stored as a string.
				newPlot.PlotDescription.CityId = new Lanlavik.PV.Core.List.City.CityPVDalService().GetCityIdForPlot(cadastralPlotMapObject, copyToSettings.DestinationFarmId, canAddFromReferential, result).ToString();
				if (result.HasViolations())
				{
					return result;
				}
			}
			else
			{
				newPlot.PlotDescription.CityId = cadastralPlot.CityId;
			}

			// The cadastral surface is a starting value that CopyMapObjectsForPlots may later
			// replace with the geometry area. The name below uses Locality, or the resource word
			// followed by the EDICode set by the defaults, since the new code is only assigned
			// later.
			newPlot.PlotSurfaces.Surface = cadastralPlot.Surface;

			// Used to generate comment and description of the plot
			newPlot.PlotDescription.Name = !string.IsNullOrEmpty(cadastralPlot.Locality) ? cadastralPlot.Locality : Lanlavik.ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.Field") + " " + newPlot.PlotDescription.EDICode;
			return result;
		}

		#endregion Public methods

		/// <summary>
		/// Copy a list of Cadastral plots into the "Secondary Objects" concept
		/// </summary>
		/// <param name="ids"></param>
		/// <param name="copyToSettings"></param>
		/// <returns></returns>
		public BusinessResult<CopyToResult> CopyCadastralPlotsToSecondaryObjects(HashSet<Guid> ids, CopyToSettings copyToSettings)
		{
			// Turns each cadastral plot into a secondary object paired with its map object, then
			// saves all of them in one Add call.
			BusinessResult<CopyToResult> result = new BusinessResult<CopyToResult>();

			// Copy result
			result.Value = new CopyToResult();

			// load passed cadastral plots data
			CadastralPlotCollection cadastralPlots = Lanlavik.PV.Core.Parcels.CadastralPlot.CadastralPlotDalService.LoadCadastralPlots(new CadastralPlotFilter
			{
				Ids = ids,
				FilterInfoLevels = FilterInfoLevels.Right,
				DefaultFilterSettings = new Common.Settings.DefaultFilterSettings
				{
					HarvestYearId = copyToSettings.SourceHarvestYearId,
					FarmIds = copyToSettings.SourceFarmIds
				}
			}, null, result);

			// A failed load or an empty selection returns an empty CopyToResult.
			if (!result.IsSuccess || cadastralPlots.Count == 0)
			{
				return result;
			}

			// SourceSheetId here is whatever the caller set; this method does not look up the
			// system sheets.
			List<PVMapObject> pvMapObjects = Lanlavik.PV.Core.Map.MapObjectDalService.LoadMapObjects(
				cadastralPlots.Select(item => item.MapObjectId)
				.ToList(),
				copyToSettings.SourceSheetId, result);

			if (!result.IsSuccess)
			{
				return result;
			}

			// ToDictionary throws ArgumentException on duplicate map object ids, and the indexer
			// in the loop throws KeyNotFoundException for a cadastral plot whose map object was
			// not returned.
			Dictionary<Guid, PVMapObject> pvMapObjectDictionary = pvMapObjects.ToDictionary(item => item.Id);

			// Compute right link level of account to recreate suited links between Business links
			RightLinkLevel rightLinkLevel = !copyToSettings.DestinationFarmGroupId.IsNullOrEmpty() ? RightLinkLevel.FarmGroup : RightLinkLevel.Farm;

			List<SecondaryObjectMapObject> secondaryObjects = new List<SecondaryObjectMapObject>();

			foreach (var cadastralPlot in cadastralPlots)
			{
				SecondaryObjectMapObject secondaryObjectMapObject = new SecondaryObjectMapObject();

				// Copie du SecondaryObject
				secondaryObjectMapObject.SecondaryObject = new Common.Map.Secondary.SecondaryObject();
				secondaryObjectMapObject.SecondaryObject.Id = Guid.NewGuid();
				secondaryObjectMapObject.SecondaryObject.Name = cadastralPlot.Locality;
				secondaryObjectMapObject.SecondaryObject.ObjectBusinessKindId = copyToSettings.DestinationObjectBusinessKindId;
				// FarmGroupId is filled only when DestinationFarmGroupId is set, which also
				// switches rightLinkLevel to FarmGroup for the Add call.
				secondaryObjectMapObject.SecondaryObject.FarmGroupId = rightLinkLevel == RightLinkLevel.FarmGroup ? copyToSettings.DestinationFarmGroupId : (Guid?)null;

				// Copie du MapObject
				secondaryObjectMapObject.SecondaryObject.MapObjectId = Guid.NewGuid();
				// The loaded map object has its Id, kind and sheet rewritten to the new id, the
				// destination kind and the destination sheet before it is saved.
				secondaryObjectMapObject.MapObject = pvMapObjectDictionary[cadastralPlot.MapObjectId];
				secondaryObjectMapObject.MapObject.Id = secondaryObjectMapObject.SecondaryObject.MapObjectId;
				secondaryObjectMapObject.MapObject.ObjectBusinessKindId = copyToSettings.DestinationObjectBusinessKindId;
				secondaryObjectMapObject.MapObject.SheetId = copyToSettings.DestinationSheetId;

				secondaryObjects.Add(secondaryObjectMapObject);
			}

			SecondaryObjectDalService secondaryObjectDalService = new SecondaryObjectDalService();
			// Giving the DAL service the same result makes Add record its errors there, which the
			// IsSuccess check below reads.
			secondaryObjectDalService.Br = result;
			secondaryObjectDalService.Add(secondaryObjects, rightLinkLevel);

			if (!result.IsSuccess)
			{
				return result;
			}

			// Ids come back in the order of the loaded cadastral plots.
			result.Value.CopiedMapObjectIds = secondaryObjects.Select(item => item.SecondaryObject.MapObjectId).ToList();
			result.Value.CopiedIds = secondaryObjects.Select(item => item.SecondaryObject.Id).ToList();

			return result;
		}

		/// <summary>
		/// Copy a list of Cadastral plots into the "Spreading Units" concept
		/// </summary>
		/// <param name="ids">The ids to copy</param>
		/// <param name="copyToSettings">Necessary settings to make copy</param>
		/// <returns></returns>
		public BusinessResult<CopyToResult> CopyCadastralPlotsToSpreadingUnits(HashSet<Guid> ids, CopyToSettings copyToSettings)
		{
			BusinessResult<CopyToResult> result = new BusinessResult<CopyToResult>();

			// Copy result
			result.Value = new CopyToResult();

			CadastralPlotDalService dalService = new CadastralPlotDalService();

			// load passed cadastral plots data
			CadastralPlotCollection cadastralPlots = Lanlavik.PV.Core.Parcels.CadastralPlot.CadastralPlotDalService.LoadCadastralPlots(new CadastralPlotFilter
			{
				Ids = ids,
				FilterInfoLevels = FilterInfoLevels.Right,
				DefaultFilterSettings = new Common.Settings.DefaultFilterSettings
				{
					HarvestYearId = copyToSettings.SourceHarvestYearId,
					FarmIds = copyToSettings.SourceFarmIds
				}
			}, null, result);

			if (!result.IsSuccess || cadastralPlots.Count == 0)
			{
				return result;
			}

			bool nameGenerated = false;
			// The copier builds the spreading unit and map object pairs and reports through
			// nameGenerated whether it had to generate names.
			BusinessResult<List<SpreadingUnitMapObject>> spreadingUnitMapObjectS = SpreadingUnitCopier.InitializeSpreadingUnitsFromCadastralPlots(cadastralPlots, copyToSettings, ref nameGenerated);
			result.Merge(spreadingUnitMapObjectS);
			if (!result.IsSuccess)
			{
				return result;
			}

			result.Value.NameGenerated = nameGenerated;

			BusinessResult dalResult = new BusinessResult();

			// Complete is called only after a successful Add, so on failure the session is
			// disposed without it.
			using (var copyDal = new Lanlavik.PV.Common.DalTools.DataAccessSession<SqlDataExceptionHandler<object>>(dalResult))
			{
				// The DAL service runs on the session's connection and writes its errors to
				// dalResult, which is merged straight after Add.
				var spreadingUnitDalService = new Lanlavik.PV.Core.Map.Spreading.SpreadingUnitDalService
				{
					Connect = copyDal.Connection as Lanlavik.Progiciel.Data.Connect,
					Br = dalResult
				};

				spreadingUnitDalService.Add(spreadingUnitMapObjectS.Value);
				result.Merge(dalResult);

				if (result.IsSuccess == true)
				{
					result.Value.CopiedMapObjectIds = spreadingUnitMapObjectS.Value
						.Select(item => item.MapObject.Id)
						.ToList();
					result.Value.CopiedIds = spreadingUnitMapObjectS.Value
						.Select(item => item.SpreadingUnit.Id)
						.ToList();

					copyDal.Complete();
				}
			}

			return result;
		}

		/// <summary>
		/// Fetches lease contract data from the consumer by plan number, assigns one contract per
		/// plot, saves it and returns the contract fields of every plot.
		/// </summary>
		public BusinessResult<List<ImportArendasContractDataReturn>> ImportArendasContractData(List<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot> cadastralPlots)
		{
			BusinessResult<List<ImportArendasContractDataReturn>> result = new BusinessResult<List<ImportArendasContractDataReturn>>();

			// Clearing first makes plots with no returned contract end up with null number and
			// URL.
			foreach (var cadastralPlot in cadastralPlots)
			{
				cadastralPlot.ArendasContractNumber = null;
				cadastralPlot.ArendasContractUrl = null;
			}

			List<ArendasContractData> arendasContractDatas = new List<ArendasContractData>();

			// Plan numbers are sent in pages: 45 plots give requests for 20, 20 and then 5
			// numbers, since Min(20, 45 - 40) is 5.
			int numberPerPage = 20;

			var consumer = this.ArendasContractDataConsumer;
			// The injected consumer is reused for every page; only its number list changes between
			// calls.
			consumer.ClientId = ServiceContext.Current.ClientId;

			for (int i = 0; i < cadastralPlots.Count; i += numberPerPage)
			{
				// The list is cleared so each request carries only the current page.
				consumer.CadastralNumbers.Clear();
				consumer.CadastralNumbers.AddRange(cadastralPlots.GetRange(i, Min(numberPerPage, cadastralPlots.Count - i)).Select(item => item.PlanNumber));
				consumer.Execute();
				// Any failed page ends the import with one error. Data from earlier pages is
				// dropped and nothing is saved, while the plots in memory keep their cleared
				// contract fields.
				if (consumer.HasError)
				{
					result.AddError(ArendasAPI.UnexpectedError, Lanlavik.ApplicationResources.Instance.GetString("Core.Parcels.CadastralPlot.Message.ImportArendasDataFailedMessage"));
					return result;
				}
				arendasContractDatas.AddRange(consumer.Result);
			}

			// A contract can name several plan numbers, several contracts can come back for one plan
			// number, and several plots can share a plan number; each plot in the group gets the
			// same chosen contract.
			foreach (var info in arendasContractDatas.SelectMany(item => item.CadastralNumber, (item, cadastralNumber) => new { item, cadastralNumber }).GroupBy(pair => pair.cadastralNumber, pair => pair.item))
			{
				// Plots whose plan number matches no returned contract keep the null values set
				// above.
				foreach (var cadastralPlot in cadastralPlots.Where(item => item.PlanNumber == info.Key))
				{
					// The highest contract number uses string comparison, so for example "9" ranks
					// above "10"; the first contract carrying that number is taken.
					string maxContractNumber = info.Max(item => item.ContractNumber);
					ArendasContractData arendasContractData = info.First(item => item.ContractNumber == maxContractNumber);
					cadastralPlot.ArendasContractNumber = arendasContractData.ContractNumber;
					cadastralPlot.ArendasContractUrl = arendasContractData.ContractUrl;
				}
			}

			// All plots are saved, including those left with null contract fields.
			result.Merge(this.CadastralPlotDalService.UpdateArendasContractDatas(new CadastralPlotCollection(cadastralPlots), null));

			// The return list is built even when the save added errors; it has one entry per input
			// plot.
			result.Value = new List<ImportArendasContractDataReturn>();
			foreach (var cadastralPlot in cadastralPlots)
			{
				result.Value.Add(new ImportArendasContractDataReturn
				{
					Id = cadastralPlot.Id,
					ContractNumber = cadastralPlot.ArendasContractNumber,
					ContractUrl = cadastralPlot.ArendasContractUrl,
				});
			}

			return result;
		}

		/// <summary>
		/// Vérifie l'ordre des campagnes et la compatibilité des campagnes des parcelles cadastrales avec la parcelle cadastrale regroupée
		/// </summary>
		public BusinessResult CheckCadastralPlotHarvestYearForGroupedInput(Guid groupedCadastralPlotId, List<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot> cadastralPlots)
		{
			BusinessResult result = new BusinessResult();

			// After the first failed order check, order checks stop for the remaining plots, while
			// the compatibility check still runs for every plot.
			bool stopOnHarvestYearOrderControlResult = false;
			foreach (var cadastralPlot in cadastralPlots)
			{
				if (!stopOnHarvestYearOrderControlResult)
				{
					BusinessResult internalBr = CadastralPlotRuleService.CheckHarvestYearOrder(cadastralPlot, groupedCadastralPlotId);
					stopOnHarvestYearOrderControlResult = !internalBr.IsSuccess;
					result.Merge(internalBr);
				}
				result.Merge(CadastralPlotRuleService.CheckHarvestYearPlotCompatibility(cadastralPlot, groupedCadastralPlotId));
			}

			return result;
		}

		#region IInputCadastralPlotService

		/// <summary>
		/// Defaults to a new consumer and can be replaced through the setter;
		/// ImportArendasContractData is its only user here.
		/// </summary>
		public IArendasContractDataConsumer ArendasContractDataConsumer { get; set; } = new ArendasContractDataConsumer();

		#endregion IInputCadastralPlotService

		#region ICadastralPlotDalService

		/// <summary>
		/// Used only to save the Arendas contract data; the other methods create their own DAL
		/// instance or call the static DAL methods.
		/// </summary>
		public ICadastralPlotDalService CadastralPlotDalService { get; set; } = new CadastralPlotDalService();

		#endregion ICadastralPlotDalService
	}
}
