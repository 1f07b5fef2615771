using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Mobility.SmartSync;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Map.SIE;
using Lanlavik.PV.Core.Map.SNA;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Progiciel.ServiceModel;

namespace Lanlavik.PV.Core.Mobility
{
	/// <summary>
	/// Service permettant de générer un assolement sur base d'un asssolement existant
	/// </summary>
	public sealed class GeneratePlots : MobileServiceBase<GeneratePlotsParams, GeneratePlotsResult>
	{
		/// <summary>
		/// Exécution du service
		/// </summary>
		public override GeneratePlotsResult Run(GeneratePlotsParams param)
		{
			// Base
			AfterTokenAuthentication();

			var br = new BusinessResult();

			// The validation failures come back as an error code with IsValid false. A failure of
			// a lookup that lands in br is turned into an exception by the next CheckBr.
			bool parametersAreValid = GeneratePlotsHelper.CheckGenerateParcelsParams(param, br, out HarvestYear fromHarvestYear, out string errorCode);

			this.CheckBr(br);

			if (!parametersAreValid)
			{
				return new GeneratePlotsResult
				{
					IsValid = false,
					ErrorCode = errorCode,
				};
			}

			var toHarvestYear = GeneratePlotsHelper.GetHarvestYear(param.ToYearId);
			// GetHarvestYear returns null when loading or creating the season fails, so this is a
			// server error rather than a parameter error.
			if (toHarvestYear == null || toHarvestYear.Id.IsNullOrEmpty())
			{
				throw InternalServerError(string.Empty);
			}

			if (!GeneratePlotsHelper.CalculatePlotCountToGenerate(param, fromHarvestYear, toHarvestYear, out int plotCount))
			{
				throw InternalServerError(string.Empty);
			}

			// A source with nothing to copy is reported to the phone as NoGenerateData, and
			// nothing is created or deleted.
			if (plotCount == 0)
			{
				return new GeneratePlotsResult
				{
					IsValid = false,
					ErrorCode = SPGeneratePlotsErrorCode.NoGenerateData,
				};
			}
			else
			{
				// contrôler s'il y a déjà des parcelles/îlots sur le millésime destination
				if (!GeneratePlotsHelper.CheckExistingData(toHarvestYear.Id, param.FarmIds, out bool hasPlots, out bool hasActions))
				{
					// The check fails when the destination season is not in the lookup for these
					// farms, so existing data cannot be ruled out.
					throw InternalServerError(string.Empty);
				}

				// Existing actions block the generation even when ShouldClearExistingPlots is set,
				// because only plots are ever deleted.
				if (hasActions)
				{
					return new GeneratePlotsResult
					{
						IsValid = false,
						ErrorCode = SPGeneratePlotsErrorCode.ExistingActions,
					};
				}

				// Existing plots only block the generation when the caller did not ask to clear
				// them.
				if (hasPlots && !param.ShouldClearExistingPlots)
				{
					return new GeneratePlotsResult
					{
						IsValid = false,
						ErrorCode = SPGeneratePlotsErrorCode.ExistingPlots,
					};
				}

				// suppression des parcelles existantes si celle-ci ne contienne pas d'action
				if (param.ShouldClearExistingPlots && hasPlots)
				{
					GeneratePlotsHelper.DeleteExistingPlots(param, toHarvestYear.Id, br);
					this.CheckBr(br);
				}

				// chargement du paramétrage de génération depuis le millésime source
				GeneratePlotsHelper.ComputeGeneration(param, toHarvestYear.Id, br);
				// Nothing saved before this point is rolled back, so a failure here leaves any
				// deleted plots gone and any created islets in place.
				this.CheckBr(br);

				// mise à jour paramètres utilisateur du millésime courant
				if (param.IsNewCurrentHarvestYear)
				{
					// The destination season becomes the user's current season only once the
					// generation has succeeded.
					GeneratePlotsHelper.SaveCurrentHarvestYear(toHarvestYear.Id, br);
					this.CheckBr(br);
				}
			}

			return new GeneratePlotsResult
			{
				IsValid = true,
				ToHarvestYearId = toHarvestYear.Id,
			};
		}
	}

	/// <summary>
	/// Cette classe a pour but de simplifier le service GeneratePlots.
	/// </summary>
	internal static class GeneratePlotsHelper
	{
		/// <summary>
		/// Permet de vérifier les paramètres d'entrée du service et ajouter des erreurs dans le businessResult si paramètres incorrects.
		/// Cela permet de retourner des messages d'erreurs précis
		/// </summary>
		/// <param name="parameters">Paramètres d'entrée du service</param>
		/// <param name="br">Comporter les erreurs du business</param>
		/// <param name="fromHarvestYear">Paramètres du millésime source</param>
		/// <returns>True si les paramètres d'entrée du service sont corrects</returns>
		internal static bool CheckGenerateParcelsParams(GeneratePlotsParams parameters, BusinessResult br, out HarvestYear fromHarvestYear, out string errorCode)
		{
			errorCode = string.Empty;
			fromHarvestYear = null;

			var common = new CommonRuleService();

			if (parameters.FarmGroupId.IsNullOrEmpty())
			{
				errorCode = SPGeneratePlotsErrorCode.InvalidParams;

				return false;
			}

			// The count must be exactly one. A failed lookup and an unknown group both give
			// FarmGroupNotFound.
			var validFarmGroupIds = common.GetExistingIds(new List<Guid> { parameters.FarmGroupId }, "PV.FarmGroup", "Id", null, br);
			if (!br.IsSuccess || validFarmGroupIds.Count != 1)
			{
				errorCode = SPGeneratePlotsErrorCode.FarmGroupNotFound;

				return false;
			}

			// A null or empty farm list is invalid, and so is any empty Guid in it.
			if (parameters.FarmIds?.Any() != true)
			{
				errorCode = SPGeneratePlotsErrorCode.InvalidParams;

				return false;
			}

			if (parameters.FarmIds.Exists(item => item.IsNullOrEmpty()))
			{
				errorCode = SPGeneratePlotsErrorCode.InvalidParams;

				return false;
			}

			var validFarmIds = common.GetExistingIds(parameters.FarmIds, "PV.Farm", "FarmId", null, br);
			// Every requested farm must exist. If the list holds a duplicate id, the counts will
			// likely differ and FarmNotFound is returned.
			if (!br.IsSuccess || validFarmIds.Count != parameters.FarmIds.Count)
			{
				errorCode = SPGeneratePlotsErrorCode.FarmNotFound;

				return false;
			}

			if (parameters.FromHarvestYearId.IsNullOrEmpty())
			{
				errorCode = SPGeneratePlotsErrorCode.InvalidParams;

				return false;
			}

			var harvestInput = new InputHarvestYearService();

			HarvestYearCollection harvestYears = harvestInput.LoadHarvestYears(new DefaultFilterSettings(), out var innerBr);
			br.Merge(innerBr);
			if (!br.IsSuccess)
			{
				// A load failure returns false with an empty errorCode and leaves the error in br,
				// so the caller throws instead of returning a code.
				return false;
			}

			fromHarvestYear = harvestYears.FirstOrDefault(item => item.Id.Equals(parameters.FromHarvestYearId));

			if (fromHarvestYear == null)
			{
				errorCode = SPGeneratePlotsErrorCode.HarvestYearNotFound;

				return false;
			}

			// Only IsletsOnly and PlotsOnly are accepted. The source is checked last, after the
			// season lookup.
			if (parameters.Source != ParcelsGenerationSource.IsletsOnly && parameters.Source != ParcelsGenerationSource.PlotsOnly)
			{
				errorCode = SPGeneratePlotsErrorCode.InvalidParams;

				return false;
			}

			return true;
		}

		/// <summary>
		/// Permet de récupérer le millésime, ou de le créer si celui-ci n'existe pas déjà.
		/// </summary>
		/// <param name="yearId">Id du millésime recherché</param>
		/// <returns>Le millésime dont l'Id correspond, null si le millésime n'a pas pu être recherché/créé</returns>
		internal static HarvestYear GetHarvestYear(int yearId)
		{
			var harvestYearService = new InputHarvestYearService();

			HarvestYearCollection harvestYears = harvestYearService.LoadHarvestYears(new DefaultFilterSettings(), out var br);
			if (!br.IsSuccess)
			{
				return null;
			}

			HarvestYear toHarvestYear = harvestYears.FirstOrDefault(item => item.YearId == yearId);

			if (toHarvestYear != null)
			{
				return toHarvestYear;
			}

			// The missing season is created together with every year between the last known season
			// and it. Example: if 2022 is the last and 2025 is asked for, 2023, 2024 and 2025 are
			// added and 2025 is returned. This assumes the collection is sorted by YearId and is
			// not empty.
			if (yearId > harvestYears[harvestYears.Count - 1].YearId)
			{
				for (int i = harvestYears[harvestYears.Count - 1].YearId + 1; i <= yearId; i++)
				{
					toHarvestYear = new HarvestYear
					{
						Id = Guid.NewGuid(),
						YearId = i,
						IsVisible = 1,
					};

					br = harvestYearService.AddHarvestYear(toHarvestYear);
					if (!br.IsSuccess)
					{
						return null;
					}
				}

				return toHarvestYear;
			}

			// Otherwise the seasons are created downward from the first known year. Example: if
			// 2020 is the first and 2018 is asked for, 2019 and then 2018 are added. A failure
			// partway leaves the years already added in place.
			for (int i = harvestYears[0].YearId - 1; i >= yearId; i--)
			{
				toHarvestYear = new HarvestYear
				{
					Id = Guid.NewGuid(),
					YearId = i,
					IsVisible = 1,
				};

				br = harvestYearService.AddHarvestYear(toHarvestYear);
				if (!br.IsSuccess)
				{
					return null;
				}
			}

			return toHarvestYear;
		}

		/// <summary>
		/// Permet de récupérer le nombre de parcelles qui vont être générés selon les paramètres en entrées
		/// </summary>
		/// <param name="parameters">Paramètres d'entrée du service</param>
		/// <param name="fromHarvestYear">Info du millésime source</param>
		/// <param name="toHarvestYear">Info du millésime de destination</param>
		/// <param name="plotCount">Nombre de parcelles</param>
		/// <returns>True si la méthode retourne le nombre de parcelles sans erreur</returns>
		internal static bool CalculatePlotCountToGenerate(GeneratePlotsParams parameters, HarvestYear fromHarvestYear, HarvestYear toHarvestYear, out int plotCount)
		{
			if (parameters.Source == ParcelsGenerationSource.PlotsOnly)
			{
				var kinds = PVPlotKinds.MainCrop | PVPlotKinds.Secondary;

				var trace = false;
				// The trace flag is the opposite of IsCropsKept.
				if (!parameters.IsCropsKept)
				{
					trace = true;
				}

				// The difference is the destination YearId minus the source YearId. Example: 2024
				// to 2025 gives 1, which adds undersown plots. 2025 to 2024 gives -1, which adds
				// traces. Any other gap keeps the main and secondary kinds only.
				var years = toHarvestYear.YearId - fromHarvestYear.YearId;
				switch (years)
				{
					case 1:
						kinds |= PVPlotKinds.Secondary | PVPlotKinds.Undersown;
						break;

					case -1:
						kinds |= PVPlotKinds.Trace;
						break;

					default:
						break;
				}

				var plotService = new InputPlotService();

				plotCount = plotService.CountFarmPlots(parameters.FarmIds, fromHarvestYear.Id, toHarvestYear.Id, kinds, trace, out var br);

				return br.IsSuccess;
			}
			else
			{
				var plotService = new InputPlotService();

				plotCount = plotService.CountFarmIslets(parameters.FarmIds, fromHarvestYear.Id, out var br);

				return br.IsSuccess;
			}
		}

		/// <summary>
		/// Permet de confirmer si il y a ou non déjà des parcelles sur le millésime en destination
		/// </summary>
		/// <param name="harvestYearId">Id du millésime de destination</param>
		/// <param name="farmIds">Id des fermes sélectionnées</param>
		/// <param name="hasPlots">True s'il y a des parcelles sur le millésime de destination</param>
		/// <param name="hasActions">True s'il y a des actions sur le millésime de destination</param>
		/// <returns>True si il n'y a pas d'erreurs lors de la vérification</returns>
		internal static bool CheckExistingData(Guid harvestYearId, List<Guid> farmIds, out bool hasPlots, out bool hasActions)
		{
			// Both flags start true so that callers treating failure pessimistically see data as
			// present. The return value says whether the flags can be trusted.
			bool success = false;

			// il y a potentiellement des parcelles
			hasPlots = true;
			hasActions = true;

			var filter = new AvailableLookupHarvestYearFilter
			{
				LoadingLevel = LoadingLevel.DetailPlusIcon,
				FarmIds = farmIds,
				HarvestYearUsage = HarvestYearUsage.OutputHarvestYear,
			};

			var service = new LoadListService();
			var items = service.GetAvailableLookupHarvestYears(filter, out var br);
			if (!br.IsSuccess)
			{
				return success;
			}

			var harvestYearOnDestination = items.FirstOrDefault(item => item.Id.Equals(harvestYearId));

			if (harvestYearOnDestination == null)
			{
				return success;
			}

			success = true;

			if (harvestYearOnDestination.HasPlot == 0)
			{
				hasPlots = false;
			}

			// il y a peut-être des actions
			if (harvestYearOnDestination.HasAction == 0)
			{
				hasActions = false;
			}

			return success;
		}

		/// <summary>
		/// Permet de supprimer les parcelles présentes sur le millésime de destination
		/// </summary>
		/// <param name="parameters">Paramètres d'entrée du service</param>
		/// <param name="toHarvestYearId">Id du millésime de destination</param>
		/// <param name="br">Comporte les erreurs du business</param>
		internal static void DeleteExistingPlots(GeneratePlotsParams parameters, Guid toHarvestYearId, BusinessResult br)
		{
			// suppression sur les c'est îlots
			var plotFilter = new PlotFilter
			{
				LoadingLevel = LoadingLevel.DetailPlusIcon,
				RespectThreshold = false,
				DefaultFilterSettings = new DefaultFilterSettings
				{
					FarmIds = parameters.FarmIds,
					FarmGroupIds = new List<Guid> { parameters.FarmGroupId },
					HarvestYearId = toHarvestYearId,
				},
				PlotFilterSettings = new PlotFilterSettings
				{
					IsMainPlotVisible = 1,
					IsSecondaryPlotVisible = 1,
					IsUndersownPlotVisible = 1,
					IsTraceVisible = 0,
				},
			};

			var plotService = new InputPlotService();
			br.Merge(plotService.Delete(plotFilter));
		}

		/// <summary>
		/// Permet de définir le paramétrage de création à partir du millésime de choisi et de lancer le process de création des îlots/parcelles
		/// </summary>
		/// <param name="parameters">Paramètres d'entrée du service</param>
		/// <param name="toHarvestYearId">Id du millésime de destination</param>
		/// <param name="br">Comporte les erreurs du business</param>
		internal static void ComputeGeneration(GeneratePlotsParams parameters, Guid toHarvestYearId, BusinessResult br)
		{
			// regénération des îlots
			BusinessResult<Dictionary<Guid, Guid>> isletConversionResult = new InputIsletService().GenerateIslets(parameters.FarmIds, new List<Guid> { parameters.FarmGroupId }, parameters.FromHarvestYearId, toHarvestYearId);
			br.Merge(isletConversionResult);

			// Plot generation needs the islet id map built here, so a failure stops before any
			// plots are generated.
			if (!br.IsSuccess)
			{
				return;
			}

			// génération des parcelles
			var generationSetting = new ParcelsGenerationSettings
			{
				Source = parameters.Source,
				IsCropsKept = (short)(parameters.IsCropsKept ? 1 : 0),
				PlotSourceHarvestYearId = parameters.FromHarvestYearId,
				IsletSourceHarvestYearId = parameters.FromHarvestYearId,
				DestinationHarvestYearId = toHarvestYearId,
				IsSIEKept = (short)(parameters.IsSIEKept ? 1 : 0),
				IsRetakeRealizedActions = parameters.IsRetakeRealizedActions,
			};

			var plotInput = new InputPlotService();
			var sieInput = new InputSIEService();
			var snaInput = new InputSnaService();

			// Farms are processed one at a time. A failure stops the loop, and the farms before it
			// keep their generated data.
			foreach (var farmId in parameters.FarmIds)
			{
				BusinessResult innerBr;

				if (generationSetting.Source == ParcelsGenerationSource.PlotsOnly)
				{
					innerBr = plotInput.GenerateParcelsFromPlots(farmId, parameters.FromHarvestYearId, toHarvestYearId, generationSetting, isletConversionResult.Value);
				}
				else
				{
					innerBr = plotInput.GenerateParcelsFromIslets(farmId.Yield().ToList(), parameters.FromHarvestYearId, toHarvestYearId, generationSetting);
				}

				br.Merge(innerBr);
				if (!br.IsSuccess)
				{
					return;
				}

				if (generationSetting.IsSIEKept == 1)
				{
					var sieBr = sieInput.CopyToAnotherHarvestYear(farmId, generationSetting.PlotSourceHarvestYearId, generationSetting.DestinationHarvestYearId);

					br.Merge(sieBr);
					if (!br.IsSuccess)
					{
						return;
					}
				}

				if (generationSetting.Source == ParcelsGenerationSource.PlotsOnly)
				{
					// SNA data is only copied when the plots come from the earlier plots.
					var snaBr = snaInput.Copy(farmId.Yield().ToList(), generationSetting.PlotSourceHarvestYearId, generationSetting.DestinationHarvestYearId);

					br.Merge(snaBr);
					if (!br.IsSuccess)
					{
						return;
					}
				}
			}
		}

		/// <summary>
		/// Permet de modifier le millésime courant dans le profil de l'utilisateur
		/// </summary>
		/// <param name="harvestYearId">Id du millésime à définir comme courant</param>
		/// <param name="br">Comporte les erreurs du business</param>
		internal static void SaveCurrentHarvestYear(Guid harvestYearId, BusinessResult br)
		{
			var settingsService = new SettingsService();
			// A failure to find the current third leaves the error in br and saves nothing.
			var currentThirdId = PVContextService.GetCurrentThird(default, br);
			if (!br.IsSuccess)
			{
				return;
			}

			var defaultSettings = settingsService.LoadDefaultSettings(PVContextLevel.UserCompany, currentThirdId, ServiceContext.Current.DomainId, out var innerBr);
			br.Merge(innerBr);
			if (!br.IsSuccess)
			{
				return;
			}

			// The settings are only written when the current season actually changes.
			if (!defaultSettings.HarvestYearId.Equals(harvestYearId))
			{
				defaultSettings.HarvestYearId = harvestYearId;

				settingsService.SaveDefaultSettings(defaultSettings, PVContextLevel.UserCompany, out innerBr);

				br.Merge(innerBr);
			}
		}
	}
}
