using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Progiciel.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.List.City;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.Right;
using Lanlavik.PV.Core.Third.ExternalThird;
using System.Transactions;
using BusinessFilter = Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Core.Import
{
    using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;
    using Variety = Lanlavik.PV.Common.List.Crop.Variety;
	public partial class ImportService : ServiceBase, IImportService
	{
		#region Import plot cadastral plot
		/// <summary>
		/// Import des plots et des parcelles de plots.
		/// </summary>
		/// <param name="added">Liste des plots et parcelles de plots à intégrer.</param>
		/// <param name="reallyImported">Nombre d'éléments réellement intégrés.</param>
		/// <returns>le résultat de l'opération.</returns>
		public BusinessResult ImportPlotCadastralPlots(List<Plot> added, out int reallyImported)
		{

			BusinessResult result = new BusinessResult();
			Connect connect = null;
			reallyImported = 0;

			//----------------------------------------------------
			// Chargement du rapport unité qui sera utilisé pour déterminer les conversions d'unités.
			Unit referenceSurfaceUnit = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.PlotKindCalcul, null, out result);
			// Without the reference unit no worked area can be converted, so the import stops
			// before anything is deleted or added.
			if (result.HasViolations())
			{
				return result;
			}
			// A null or empty list returns the result of the unit load and leaves reallyImported
			// at 0.
			if (added != null && added.Count > 0)
			{
				using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
				{
					Connect connectLocal = DalHelper.GetConnectLocal(connect);
					try
					{
						// Every link already attached to an imported plot is deleted before the
						// new links are added, so re-importing a plot replaces its links instead
						// of duplicating them. The delete runs once for all plots, and if it fails
						// nothing at all is added.
						PlotCadastralPlotDalService.DeletePlotCadastralPlots(new HashSet<Guid>(added.Select(x => x.Id)), connectLocal, result);
						if (!result.HasViolations())
						{
							foreach (Plot plot in added)
							{
								// Only the first link's worked area is converted into the
								// reference surface unit loaded above. The list must hold at least
								// one link, and the conversion must return a value, or this line
								// throws.
								plot.PlotCadastralPlots![0].WorkedArea = UnitHelper.ConvertToReferenceUnit(referenceSurfaceUnit, plot.PlotCadastralPlots![0].WorkedArea)!.Value;
								BusinessResult groupResult = PlotCadastralPlotDalService.AddPlotCadastralPlots(plot.PlotCadastralPlots, plot, UnitConversionMode.WorkingUnitToMetropolitan, connectLocal);//On ajoute la plot cadastral plot au plot avec la conversion de base
								if (!groupResult.HasViolations())
								{
									reallyImported++;
								}
								result.Merge(groupResult);
							}
						}
					}
					finally
					{
						DalHelper.DisposeConnectLocal(connectLocal, connect);
					}
					// Complete is reached even when individual plots reported violations, so the
					// plots that succeeded are committed. An exception thrown inside the loop
					// skips it and rolls back the delete and every add.
					scope.Complete();
				}
			}
			return result;
		}
		#endregion

		#region Import Unité
		/// <summary>
		/// Import des unités.
		/// </summary>
		/// <param name="added">Liste des unités à intégrer.</param>
		/// <param name="reallyImported">Nombre d'éléments réellement intégrés.</param>
		/// <returns>Le résultat de l'opération.</returns>
		public BusinessResult ImportUnits(List<Unit> added, out int reallyImported)
		{
			BusinessResult result = new BusinessResult();
			UnitDalService service = new UnitDalService();
			UnitRuleService rulesService = new UnitRuleService();
			reallyImported = 0;

			if (added != null && added.Count > 0)
			{
				//On vérifie une à une de pouvoir les ajouter
				foreach (Unit unit in added)
				{
					// Each unit is checked and added in its own single-item collection, so one
					// invalid unit only rejects itself and the rest of the list is still imported.
					UnitCollection unitToAddCollection = new UnitCollection();
					unitToAddCollection.Add(unit);
					BusinessResult unitResult = new BusinessResult();
					rulesService.CheckUnits(unitToAddCollection, unitResult);
					if (!unitResult.HasViolations())
					{
						service.AddUnits(unitToAddCollection, new UnitFilter()
						{
							FilterInfoLevels = BusinessFilter.FilterInfoLevels.Cache
						}, unitResult);
						if (!unitResult.HasViolations())
						{
							reallyImported++;
						}
					}
					// Violations from each unit are gathered into the overall result.
					// reallyImported counts only the units that were both valid and saved.
					result.Merge(unitResult);
				}
			}
			return result;
		}
		#endregion

		#region Import Varieté
		/// <summary>
		/// Import des variétés.
		/// </summary>
		/// <param name="added">Liste des variétés à intégrer.</param>
		/// <param name="reallyImported">Nombre d'éléments réellement intégrés.</param>
		/// <returns>le résultat de l'opération.</returns>
		public BusinessResult ImportVarieties(List<Variety> added, out int reallyImported)
		{
			BusinessResult result = new BusinessResult();
			CropDalService service = new CropDalService();
			CropRuleService rulesService = new CropRuleService();

			reallyImported = 0;

			if (added != null && added.Count > 0)
			{
				//On vérifie une à une de pouvoir les ajouter
				foreach (Variety variety in added)
				{
					VarietyCollection varietyToAddCollection = new VarietyCollection();
					varietyToAddCollection.Add(variety);
					BusinessResult varietyResult = new BusinessResult();
					// Only uniqueness is checked before the add. A variety that collides is
					// reported and skipped, and the loop carries on with the next one.
					rulesService.CheckVarietyUnicity(null, new List<Variety> { variety }, varietyResult);
					if (!varietyResult.HasViolations())
					{
						service.AddVarieties(varietyToAddCollection, new VarietyFilter()
						{
							FilterInfoLevels = BusinessFilter.FilterInfoLevels.Cache
						}, false, null, varietyResult);
						if (!varietyResult.HasViolations())
						{
							reallyImported++;
						}
					}
					result.Merge(varietyResult);
				}
			}
			return result;
		}
		#endregion
		#region Import opérations

		/// <summary>
		/// Import des opérations.
		/// </summary>
		/// <param name="added">Liste des Opérations à intégrer.</param>
		/// <param name="reallyImported">Nombre d'éléments réellement intégrés.</param>
		/// <returns>le résultat de l'opération.</returns>
		public BusinessResult ImportOperations(List<Operation> added, out int reallyImported)
		{
			BusinessResult result = new BusinessResult();
			OperationDalService service = new OperationDalService();
			OperationRuleService rulesService = new OperationRuleService();
			OperationCollection unitToAddCollection;
			// This result is renewed for every operation, so one failing operation does not stop
			// the ones after it, and its violations are merged into the total only once.
			BusinessResult unitResult = new BusinessResult();
			reallyImported = 0;

			// Dès que l'on a des opérations
			if (added != null && added.Count > 0)
			{
				//On vérifie une à une de pouvoir les ajouter
				foreach (Operation operation in added)
				{
					unitToAddCollection = new OperationCollection();
					unitResult = new BusinessResult();
					// Only operations linked to a national reference are filled in and added.
					// Without NationalId the collection stays empty, yet the check and the add
					// below still run and may increase the count.
					if (operation.NationalId != null)

					{
						BusinessResult loadListResult;
						HashSet<Guid> ids = new HashSet<Guid>();
						ids.Add(operation.NationalId.Value);
						LookupOperationFilter lookupOperationFilter = new LookupOperationFilter()
						{
							IdsToLoad = ids,
							DataKinds = DataKinds.Reference,
							LoadingLevel = LoadingLevel.Minimum,
							OperationInfoLevels = OperationInfoLevels.OperationKind
							| OperationInfoLevels.DrenchingVolume
							| OperationInfoLevels.PmgAndOrDensityUnit
							| OperationInfoLevels.DisplayTarget
							| OperationInfoLevels.Harvest
							| OperationInfoLevels.Equipment,
						};
						// The reference operation is expected to exist. An empty result makes the
						// index access on the next line throw, and loadListResult is never
						// examined.
						LookupOperationCollection loadListBaseOperation = new LoadListService().LoadOperations(lookupOperationFilter, out loadListResult);

						operation.OperationKindId = loadListBaseOperation[0].OperationKindId;
						operation.DisplayDrenchVolume = loadListBaseOperation[0].DisplayDrenchVolume;
						operation.DisplayPMG = loadListBaseOperation[0].DisplayPMG;
						// The density unit is copied only when the reference shows the PMG field,
						// so the imported operation does not carry a unit for a field that is
						// hidden.
						if (operation.DisplayPMG == 1)
						{
							operation.PMGandDensityUnitId = loadListBaseOperation[0].PMGandDensityUnitId;
						}
						operation.DisplayTarget = loadListBaseOperation[0].DisplayTarget;
						operation.IsHarvestVisible = loadListBaseOperation[0].IsHarvestVisible;
						operation.IsFertilizerQuantityVisible = loadListBaseOperation[0].IsFertilizerQuantityVisible;
						// The code is cleared so that the imported operation does not reuse the
						// reference operation's code.
						operation.Code = null;
						operation.OperationEquipments = loadListBaseOperation[0].OperationEquipments;
						// SKD31939 - On importe l'info de fourniture
						operation.OperationSupplyKinds = loadListBaseOperation[0].OperationSupplyKinds;
						// SKD31985 - On importe l'info de sous-traitance
						operation.OperationThirds = loadListBaseOperation[0].OperationThirds;

						// L'opération sera ajoutée à la liste à ajouter
						unitToAddCollection.Add(operation);

					}

					rulesService.CheckOperations(unitToAddCollection, unitResult);
					if (!unitResult.HasViolations())
					{
						service.AddOperations(new OperationFilter() { FilterInfoLevels = BusinessFilter.FilterInfoLevels.Cache }, unitToAddCollection, unitResult);
						if (!unitResult.HasViolations())
						{
							reallyImported++;
						}
					}
					result.Merge(unitResult);
				}
			}
			return result;
		}
		#endregion

		#region Import plot history

		/// <summary>
		/// Import des plots pour l'association de plots.
		/// </summary>
		/// <param name="addedPlots">Liste des parcelles à associer.</param>
		/// <param name="reallyImported">Nombre d'éléments réellement intégrés.</param>
		/// <returns>le résultat de l'opération.</returns>

		public BusinessResult ImportPlotHistories(List<Plot> addedPlots, out int reallyImported)
		{
			BusinessResult result = new BusinessResult();
			// As with operations, this result is renewed for every plot, so a failed link does not
			// stop later plots from being counted, and its violations are merged only once.
			BusinessResult groupResult = new BusinessResult();
			reallyImported = 0;

			if (addedPlots != null && addedPlots.Count > 0)
			{
				foreach (Plot plot in addedPlots)
				{
					groupResult = new BusinessResult();
					// Each plot must carry a history with a previous plot id, because the
					// null-forgiving accesses throw otherwise. Passing null runs the update
					// outside any connection or transaction set up here.
					PlotDalService.UpdatePreviousIds(new Dictionary<Guid, Guid>() { { plot.Id, plot.PlotHistory!.PreviousPlotId!.Value } }, null, groupResult);
					if (!groupResult.HasViolations())
					{
						reallyImported++;
					}
					result.Merge(groupResult);
				}
			}
			return result;
		}

		#endregion

		#region Import Equipments
		/// <summary>
		/// Import des moyens de production.
		/// </summary>
		/// <param name="added">Liste des moyens de production à intégrer.</param>
		/// <param name="reallyImported">Nombre d'éléments réellement intégrés.</param>
		/// <returns>le résultat de l'opération.</returns>
		public BusinessResult ImportEquipments(List<Lanlavik.PV.Common.Equipment.Equipment> added, out int reallyImported)
		{
			BusinessResult result = new BusinessResult();
			EquipmentDalService service = new EquipmentDalService();
			EquipmentRuleService rulesService = new EquipmentRuleService();
			reallyImported = 0;

			if (added != null && added.Count > 0)
			{
				// The equipment kinds are loaded lazily, only once the first equipment passes its
				// checks, and that single load is reused for the rest of the list.
				LookupEquipmentKindCollection? kinds = null;
				foreach (Lanlavik.PV.Common.Equipment.Equipment equipmentToAdd in added)
				{
					EquipmentCollection equipmentToAddCollection = new EquipmentCollection();
					equipmentToAddCollection.Add(equipmentToAdd);
					BusinessResult equipmentResult = rulesService.CheckEquipment(equipmentToAdd, false);
					if (!equipmentResult.HasViolations())
					{
						if (kinds == null)
						{
							kinds = new LoadEquipmentService().LoadEquipmentKinds(out _);
						}
						if (GuidHelper.IsNullOrEmpty(equipmentToAdd.ImageId))
						{
							// A missing image is replaced by the default image of the equipment's
							// kind. First throws if the kind id is not among the loaded kinds.
							equipmentToAdd.ImageId = kinds.First(kind => kind.Id == equipmentToAdd.EquipmentKindId).DefaultImageId;
						}
						// The guidance record is tied to the equipment's own id before saving, so
						// EquipmentGuidance must not be null.
						equipmentToAdd.EquipmentGuidance.EquipmentId = equipmentToAdd.Id;
						//SKD31021
						equipmentResult = service.AddEquipments(new EquipmentFilter()
						{
							FilterInfoLevels = BusinessFilter.FilterInfoLevels.Cache,
							UnitConversionMode = UnitConversionMode.MetropolitanToWorkingUnit,
						}, equipmentToAddCollection);
						if (!equipmentResult.HasViolations())
						{
							reallyImported++;
						}
					}
					if (equipmentResult.HasViolations())
					{
						BusinessViolationCollection violations = equipmentResult.AllViolations();
						if (violations is not null)
						{
							for (int i = 0; i < violations.Count; i++)
							{
								// The generic unicity violation is reworded into an import message
								// that names the equipment. Every violation is expected to have at
								// least one resource id.
								if (violations[i].IdResource[0] == "Core.Equipment.Message.FarmGroupEquipmentCompanyUnicityError")
								{
									violations[i].Message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.LogEquipmentExist", equipmentToAdd.Name);
								}
							}
						}
					}
					result.Merge(equipmentResult);
				}
			}
			return result;
		}
		#endregion

		#region Import ExternalThirds
		/// <summary>
		/// Importation des tiers externes à la ferme.
		/// </summary>
		/// <param name="added">The added.</param>
		/// <param name="reallyImported">Le nombre de tiers réellement importés.</param>
		/// <returns>
		/// les résultats de l'opération.
		/// </returns>
		public BusinessResult ImportExternalThirds(List<ExternalThird> added, out int reallyImported)
		{
			BusinessResult businessResult = new BusinessResult();
			ExternalThirdRuleService rulesService = new ExternalThirdRuleService();
			ExternalThirdCollection externalThirdToAddCollection;
			// The result is renewed for every third party, just as for operations, so one failing
			// third party does not stop the ones after it, and its violations are merged only
			// once.
			BusinessResult result = new BusinessResult();
			reallyImported = 0;

			if (added != null && added.Count > 0)
			{
				//On vérifie tous les tiers externes de pouvoir les ajouter
				foreach (ExternalThird externalThird in added)
				{
					externalThirdToAddCollection = new ExternalThirdCollection();
					result = new BusinessResult();
					externalThirdToAddCollection.Add(externalThird);
					rulesService.CheckExternalThirds(externalThirdToAddCollection, result);
					if (!result.HasViolations())
					{
						// Pas de nouveau chargement des tiers externes : on renseigne directement le nom et le prénom, sans jointure
						// Affichage de l'exp (filtre) importé au lieu du nom utilisé lors de l'export
						ExternalThirdDalService.AddExternalThirds(externalThirdToAddCollection, new ExternalThirdFilter()
						{
							FilterInfoLevels = BusinessFilter.FilterInfoLevels.Cache,
							Mode = ExternalThirdMode.Import,
						}, result);
						if (!result.HasViolations())
						{
							reallyImported++;
						}
					}
					businessResult.Merge(result);
				}
			}
			return businessResult;
		}
		#endregion

		#region Import cadastral plots

		private static BusinessResult CheckCadastralPlot(CadastralPlot cadastralPlotToAdd, CadastralPlotRuleService cadastralRuleService)
		{
			BusinessResult businessResult = new BusinessResult();
			// Any surface above this limit is rejected with an input-format error. The regular
			// rule check then does not run, and the city code check runs only when the surface
			// passes.
			decimal haToCheck = 9999999.9999m;
			if (cadastralPlotToAdd.Surface > haToCheck)
			{
				//Contrôle de la saisie de la surface
				businessResult.AddError(() => cadastralPlotToAdd.Surface, BusinessErrorKindsPV.FieldRef.InputFormat, "Core.Import.WizardImportForm.LogSurfaceInvalid", cadastralPlotToAdd.Locality);
			}
			else
			{
				CadastralPlotCollection cadastralPlotToAddCollection = new CadastralPlotCollection();
				cadastralPlotToAddCollection.Add(cadastralPlotToAdd);
				businessResult = cadastralRuleService.CheckCadastralPlots(cadastralPlotToAddCollection, true);
			}

			if (!businessResult.HasViolations())
			{
				//Contrôle de la saisie du code commune (plus masquée)
				businessResult = CadastralPlotRule.CheckCadastralPlot(cadastralPlotToAdd);
			}
			return businessResult;
		}

		/// <summary>
		/// Import des plots.
		/// </summary>
		/// <param name="addedCadastralPlots">Liste des plots à intégrer.</param>
		/// <param name="canAddFromReferential">autorise l'ajout d'une commune en référentiel s'il n'existe pas en local.</param>
		/// <param name="cadastralPlotSheetId">The cadastral plot sheet id.</param>
		/// <param name="reallyImported">Nombre d'éléments réellement intégrés.</param>
		/// <param name="addedMapObjects">Liste des plots à intégrer.</param>
		/// <returns>Le résultat de l'opération.</returns>
		public BusinessResult<Guid> ImportCadastralPlots(List<CadastralPlot> addedCadastralPlots, List<PVMapObject>? addedMapObjects, bool canAddFromReferential, Guid cadastralPlotSheetId, out int reallyImported)
		{
			BusinessResult<Guid> result = new();
			BusinessResult businessResult, groupResult;
			CadastralPlotDalService service = new CadastralPlotDalService();
			CadastralPlotRuleService rulesService = new CadastralPlotRuleService();
			CadastralPlotCollection cadastralPlotToAddCollection;
			List<PVMapObject> geoCollection;
			PVMapObject? mapObjectFound = null;

			reallyImported = 0;

			if (addedCadastralPlots != null && addedCadastralPlots.Count > 0)
			{
				//Contrôles unicité par cadastralPlot
				foreach (CadastralPlot cadastralPlotToAdd in addedCadastralPlots)
				{
					businessResult = new BusinessResult();
					cadastralPlotToAddCollection = new CadastralPlotCollection();
					cadastralPlotToAddCollection.Add(cadastralPlotToAdd);

					geoCollection = new List<PVMapObject>();
					if (addedMapObjects != null)
					{
						// The map shape is matched to the plot by MapObjectId. When nothing
						// matches, the plot is saved with an empty geometry list.
						mapObjectFound = addedMapObjects.FirstOrDefault(mapObject => mapObject.Id == cadastralPlotToAdd.MapObjectId);
						if (mapObjectFound is not null)
						{
							geoCollection.Add(mapObjectFound);
						}
					}
					if (string.IsNullOrEmpty(cadastralPlotToAdd.CityId))
					{
						// When the city is missing, it is derived from the map shape, which may be
						// null. If canAddFromReferential is set, a city found only in the
						// referential can be added locally.
						cadastralPlotToAdd.CityId = new CityPVDalService().GetCityIdForPlot(mapObjectFound, cadastralPlotToAdd.FarmId, canAddFromReferential, businessResult).ToString();
					}
					if (!businessResult.HasViolations())
					{
						// gestion du sheet id : on le charge si necessaire
						if (cadastralPlotSheetId == Guid.Empty)
						{
							// The sheet is loaded once, the first time it is needed, and returned
							// through result.Value. Violations go into this plot's result, so a
							// failed load stops the plot and is reported.
							cadastralPlotSheetId = SheetDalService.LoadSheetId(Concept.MapCadastralPlotSheet, businessResult);
							result.Value = cadastralPlotSheetId;
						}
						if (!businessResult.HasViolations())
						{
							BusinessResult ruleResult = CheckCadastralPlot(cadastralPlotToAdd, rulesService);
							businessResult.Merge(ruleResult);

							if (!businessResult.HasViolations())
							{
								//SKD30477 --?? integration des geometries passées en parametre de la fonction
								groupResult = service.AddCadastralPlots(new CadastralPlotFilter() { FilterInfoLevels = BusinessFilter.FilterInfoLevels.Cache }, cadastralPlotToAddCollection, geoCollection!.Count > 0 ? geoCollection : new List<PVMapObject>(), cadastralPlotSheetId);
								if (!groupResult.HasViolations())
								{
									reallyImported++;
								}
								businessResult.Merge(groupResult);
							}
						}
					}
					// The result is merged only for a plot that has violations, which is why the
					// caller reads successes from reallyImported. A missing-surface violation is
					// reworded to name the plot's locality.
					if (businessResult.HasViolations())
					{
						BusinessViolationCollection violations = businessResult.AllViolations();
						for (int i = 0; i < violations.Count; i++)
						{
							if (violations[i].IdResource[0] == "Core.Parcels.CadastralPlot.Message.CadastralPlotSurfaceRequired")
							{
								violations[i].Message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.LogCropSurfaceInvalid", cadastralPlotToAdd.Locality);
							}
						}
						result.Merge(businessResult);
					}
				}
			}
			return result;
		}
		#endregion

		#region Import des analyses de sol
		/// <summary>
		/// Importation des analyses de sol.
		/// </summary>
		/// <param name="added">Liste des analyses de sol à intégrer.</param>
		/// <param name="addedMapObjects">Liste des objets cartes associés aux analyses à intégrer.</param>
		/// <param name="reallyImported">Nombre d'éléments réellement intégrés.</param>
		/// <returns>le résultat de l'opération.</returns>
		public BusinessResult ImportSoilAnalysis(List<SoilAnalysis> added, List<PVMapObject>? addedMapObjects, out int reallyImported)
		{
			BusinessResult result = new BusinessResult();
			SoilAnalysisDalService service = new SoilAnalysisDalService();
			SoilAnalysisRuleService rulesService = new SoilAnalysisRuleService();
			SoilAnalysisCollection soilAnalysisToAddCollection;
			List<PVMapObject> geoCollection;
			PVMapObject? mapObjectFound = null;
			BusinessResult businessResult = new BusinessResult();
			Guid sheetId = Guid.Empty;
			reallyImported = 0;
			if (added != null && added.Count > 0)
			{
				// Chargement des unités de menu et des unités de données
				SoilAnalysisRule soilSoilAnalysisRule = new SoilAnalysisRule();
				LoadListService loadListService = new LoadListService();
				LookupUnitFilter unitFilter = new LookupUnitFilter() { LoadingLevel = LoadingLevel.Minimum };
				BusinessResult unitResult;
				// The units and the analysis definitions are loaded once before the loop and
				// shared by every analysis check.
				IEnumerable<LookupUnit> unitWithPVDictionary = loadListService.LoadUnits(unitFilter, out unitResult).ToList();
				AnalysisDataCollection analysisDatas = service.LoadAnalysisDatas(unitResult);

				// This value is computed once, but its violations go into unitResult, while the
				// violations of GetFarmGroupDisplayInfo go into the overall result.
				FarmGroupResourceKind FarmGroupResourceKind = FunctionManagerServerHelper.GetFarmGroupDisplayInfo(ComputeRightDalService.GetFunctions(null, unitResult, false), "6", result).FarmGroupResourceKind;

				// Dès que l'on a des analyses
				foreach (SoilAnalysis soilAnalysisToAdd in added)
				{
					BusinessResult checkResult = new BusinessResult();
					//On vérifie une à une de pouvoir les ajouter
					soilAnalysisToAddCollection = new SoilAnalysisCollection();
					soilAnalysisToAddCollection.Add(soilAnalysisToAdd);
					//Controle d'unicité
					rulesService.CheckSoilAnalysisUnicity(soilAnalysisToAdd, checkResult);
					if (!checkResult.HasViolations())
					{
						// Contrôles sur les analyses
						soilSoilAnalysisRule.CheckSoilAnalysis(soilAnalysisToAdd, unitWithPVDictionary, analysisDatas, FarmGroupResourceKind, checkResult);
					}
					if (!checkResult.HasViolations())
					{
						geoCollection = new List<PVMapObject>();
						if (addedMapObjects != null)
						{
							mapObjectFound = addedMapObjects.FirstOrDefault(mo => mo.Id == soilAnalysisToAdd.MapObjectId);
							if (mapObjectFound is not null)
							{
								geoCollection.Add(mapObjectFound);
							}
						}
						if (!checkResult.HasViolations())
						{
							// gestion du sheet id : on le charge si necessaire
							if (sheetId == Guid.Empty)
							{
								// businessResult is shared across calls, but the sheet is loaded
								// only once because sheetId stays set after the first successful
								// load.
								sheetId = SheetDalService.LoadSheetId(Concept.MapSoilAnalysisSheet, businessResult);
								result.Merge(businessResult);
							}
							//SKD30477 -- integration des geometries passées en parametre de la fonction
							service.AddSoilAnalyses(new SoilAnalysisFilter() { FilterInfoLevels = BusinessFilter.FilterInfoLevels.Cache }, soilAnalysisToAddCollection, geoCollection!, sheetId, checkResult);
							if (!checkResult.HasViolations())
							{
								reallyImported++;
							}
						}
						result.Merge(checkResult);
					}
					else
					{
						// Messages from a rejected analysis are copied without duplicates, using
						// the message text to tell them apart. Each kept message keeps its error
						// kind but loses its field reference.
						List<string> uniqueViolations = new List<string>();
						foreach (BusinessViolation violation in checkResult.AllViolations())
						{
							if (!uniqueViolations.Contains(violation.Message))
							{
								result.AddError(violation.ErrorKind, violation.Message);
								uniqueViolations.Add(violation.Message);
							}
						}
					}
				}
			}
			return result;
		}
		#endregion

		#region Import secondaries plots

		/// <summary>
		/// Import des plots.
		/// </summary>
		/// <param name="addedPlots">Liste des plots à intégrer.</param>
		/// <param name="addedMapObjects">Liste des plots à intégrer.</param>
		/// <param name="updatedPlots">Liste des plots à intégrer.</param>
		/// <param name="reallyImported">Nombre d'éléments ajoutés.</param>
		/// <param name="reallyUpdated">Nombre d'éléments modifiés.</param>
		/// <returns>Le résultat de l'opération.</returns>
		public BusinessResult ImportSecondaryPlots(List<Plot> addedPlots, List<PVMapObject>? addedMapObjects, List<Plot>? updatedPlots, out int reallyImported, out int reallyUpdated)
		{
			BusinessResult result = new BusinessResult();
			List<PVMapObject> geoCollection;
			PVMapObject? mapObjectFound = null;
			BusinessResult businessResult = new BusinessResult();
			Guid sheetId = Guid.Empty;
			reallyImported = 0;

			PlotRule rule = new PlotRule();
			if (addedPlots != null && addedPlots.Count > 0)
			{
				BusinessResult rightResult = new BusinessResult();
				List<FunctionPV> fgFuncPvForCurrentUser = LoadRightPlot(result, rightResult);
				foreach (Plot plotToAdd in addedPlots)
				{
					BusinessResult checkResult = new();
					PVMapObject? cadastralPlotToUpdate = null;
					// The secondary plot is filled in from its main plot. The main plot's map
					// object, if any, is returned so it can be added to the map objects for this
					// one plot.
					Plot plot = UpdatePlotWithInfoMainPlot(plotToAdd, out cadastralPlotToUpdate);
					plot.PlotCrop.FertiCropId = GetFertiCropId(plot.PlotCrop.CropId, checkResult);
					addedMapObjects = AddedMapObjectsTreatments(addedMapObjects, cadastralPlotToUpdate);
					AddPlotsChecks(result, rule, checkResult, fgFuncPvForCurrentUser, plot);
					if (!checkResult.HasViolations())
					{
						geoCollection = new List<PVMapObject>();
						mapObjectFound = MapObjectTreatments(addedMapObjects, geoCollection, mapObjectFound, plotToAdd);
						if (!checkResult.HasViolations())
						{
							// gestion du sheet id : on le charge si necessaire
							if (sheetId == Guid.Empty)
							{
								sheetId = SheetDalService.LoadSheetId(Concept.MapPlotSheet, businessResult);
								result.Merge(businessResult);
							}
							PlotCollection plotToAddCollection = new PlotCollection();
							plotToAddCollection.Add(plot);
							// The whole addedMapObjects list is passed, not only geoCollection, so
							// the main plot's object added above is available while the plot is
							// saved.
							PlotDalService.AddPlots(plotToAddCollection, addedMapObjects!, sheetId, UnitConversionMode.MetropolitanToWorkingUnit, null, checkResult, true);
							if (!checkResult.HasViolations())
							{
								reallyImported++;
							}
						}
						result.Merge(checkResult);
					}
					else
					{
						ErrorsTreatment(result, checkResult);
					}
					if (cadastralPlotToUpdate is not null)
					{
						// The main plot's object is removed after each plot, so it does not leak
						// into the map objects of the next plot or into the update step below.
						addedMapObjects!.Remove(cadastralPlotToUpdate);
					}
				}
			}
			// Updates run even when there is nothing to add, and they always return reallyUpdated.
			result.Merge(UpdateSecondaryPlot(updatedPlots, addedMapObjects, out reallyUpdated));

			return result;
		}
		#endregion
	}
}
