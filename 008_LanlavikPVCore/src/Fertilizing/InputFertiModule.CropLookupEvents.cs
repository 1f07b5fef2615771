/*
 * Prepares the lookup lists that the fertilizing plot screen opens for crops, city, soil kind,
 * soil analysis, islet, variety and fertilizing list data, and keeps a few derived fields of the
 * current plot description in step. Each Initialize_* handler fills the lookup's parameters from
 * the current item's FertiPlotDescription. It picks a lighter loading level while the user types a
 * filter and a full one when the lookup loads, and preselects the field's current value. The crop
 * handlers share the _is…CropLookupOpening flags: they clear all six and raise one, so only the
 * most recently opened crop lookup is marked. The derived-field updates run only while
 * FertiComputeReentrancy.CanCompute is true.
 */
namespace Lanlavik.PV.Core.Fertilizing
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.ServiceModel;
	using Lanlavik.ComponentModel;
	using Lanlavik.Data;
	using Lanlavik.Data.Query;
	using Lanlavik.PV.Common;
	using Lanlavik.PV.Common.Analysis.SoilAnalysis;
	using Lanlavik.PV.Common.Fertilizing;
	using Lanlavik.PV.Common.List.Crop;
	using Lanlavik.PV.Common.List.SoilKind;
	using Lanlavik.PV.Common.Location;
	using Lanlavik.PV.Common.Right;
	using Lanlavik.PV.Common.Settings;
	using Lanlavik.PV.Common.Third.Farm;
	using Lanlavik.PV.Core.Action;
	using Lanlavik.PV.Core.Contracts;
	using Lanlavik.PV.Core.Fertilizing.InputFerti;
	using Lanlavik.PV.Core.List.Crop;
	using Lanlavik.PV.Core.Parcels.Islet;
	using Lanlavik.PV.Core.Parcels.Plot;
	using Lanlavik.PV.Core.Rules;
	using Lanlavik.PV.Core.Third.Farm;
	using Lanlavik.PV.Core.UIEntityForm;
	using Lanlavik.Progiciel.Data.PostalAddress;
	using Lanlavik.Rights;
	using Lanlavik.Windows;
	using Lanlavik.Windows.Controls;
	using Lanlavik.Windows.Lookups;
	using Lanlavik.Windows.Rights;
	using FunctionManager = Lanlavik.Windows.Rights.FunctionManager;

	/// <summary>
	/// Vue page d'apport PLObS.
	/// </summary>
	public partial class InputFertiModule : PVModule<FertiPlot, FertiPlotView>, IEnvironmentInfo, IActionModal<InputFertiModule, FertiPlot, FertiPlotView>
	{
		/// <summary>
		/// Returns the group kinds that apply to the current plot's N calculation method, or null
		/// when there is no current item or the method code matches none of the listed methods.
		/// With onlyUnloadKinds, kinds already in _loadedFertiGroupKinds are removed. On the first
		/// such call that list is still null, so it is created empty and the full list is returned.
		/// Example: a CAU prairie method with CoeffAdjustment already loaded returns { CropList,
		/// Region }.
		/// </summary>
		private List<FertiGroupKind> GetFertiGroupKinds(bool onlyUnloadKinds)
		{
			List<FertiGroupKind> result = null;

			if (this.CurrentItems.CurrentItem == null)
			{
				return result;
			}

			// The null-conditional chain leaves the code null when the description or its N result
			// is missing. A null code then falls through to the final null result unless one of
			// the rule checks accepts null.
			string fertiCalculationMethodCode = this.CurrentItems.CurrentItem.FertiPlotDescription?.FertiPlotNResult?.MethodCode;
			if (FertiMethodRule.IsNFMethod(fertiCalculationMethodCode) || FertiMethodRule.IsBretMethod(fertiCalculationMethodCode) ||
				FertiMethodRule.IsHNormandieMethod(fertiCalculationMethodCode) ||
				FertiMethodRule.IsCAPSWMethod(fertiCalculationMethodCode) || FertiMethodRule.IsMSWMethod(fertiCalculationMethodCode) ||
				FertiMethodRule.IsLORMethod(fertiCalculationMethodCode) || FertiMethodRule.IsMRAMethod(fertiCalculationMethodCode) || FertiMethodRule.IsPCNMethod(fertiCalculationMethodCode) ||
				FertiMethodRule.IsGBRETGCMethod(fertiCalculationMethodCode) || FertiMethodRule.IsGBRETForfaitaireMethod(fertiCalculationMethodCode) || FertiMethodRule.IsGBRETLegIndustMethod(fertiCalculationMethodCode))
			{
				result = new List<FertiGroupKind>() { FertiGroupKind.CoeffAdjustment, FertiGroupKind.Soil };
			}
			else if (FertiMethodRule.IsCAUPrairieMethod(fertiCalculationMethodCode))
			{
				result = new List<FertiGroupKind>() { FertiGroupKind.CropList, FertiGroupKind.Region, FertiGroupKind.CoeffAdjustment };
			}
			else if (FertiMethodRule.IsGBRETPrairieMethod(fertiCalculationMethodCode))
			{
				result = new List<FertiGroupKind>() { FertiGroupKind.CoeffAdjustment };
			}

			if (onlyUnloadKinds)
			{
				// This branch only creates the tracking list and never adds to it; the list is
				// read here to filter the result.
				if (this._loadedFertiGroupKinds == null)
				{
					this._loadedFertiGroupKinds = new List<FertiGroupKind>();
				}
				else if (result != null)
				{
					result.RemoveAll(item => this._loadedFertiGroupKinds.Contains(item));
				}
			}

			return result;
		}

		/// <summary>
		/// Recomputes MarchCropStateId from the wheat-on-wheat flag, health status, soil structure
		/// and waterlogging ids. It is skipped during a reentrant compute and while the grouped
		/// input state is active, so the stored value stays as it was in those cases.
		/// </summary>
		internal void UpdateMarchCropState(FertiPlotView fertiplotView)
		{
			if (FertiComputeReentrancy.CanCompute && !this.States.IsActive(CommonStates.GroupedInputState))
			{
				fertiplotView.FertiPlotDescription.MarchCropStateId = this.GetMarchCropStateId(
					fertiplotView.FertiPlotDescription.IsWheatOnWheat,
					fertiplotView.FertiPlotDescription.HealthStatusId,
					fertiplotView.FertiPlotDescription.SoilStructureId,
					fertiplotView.FertiPlotDescription.WaterloggingId);
			}
		}

		/// <summary>
		/// Sets IsWheatOnWheat by comparing the ferti crop codes of the current and previous crops.
		/// A missing or unknown current crop is compared as an empty code. When there is no
		/// previous crop, or it is not found, the flag is left unchanged rather than cleared. The
		/// method reads CurrentItem without a null check, so a current item must exist.
		/// </summary>
		private void UpdateWheatOnWheat()
		{
			if (FertiComputeReentrancy.CanCompute)
			{
				string actualCropCode = string.Empty;
				if (this.CurrentItems.CurrentItem.FertiPlotDescription.CropId.HasValue)
				{
					var actualCrop = this.LookupCropDataProvider.GetEntity(this.CurrentItems.CurrentItem.FertiPlotDescription.CropId.Value);
					if (actualCrop != null)
					{
						actualCropCode = actualCrop.FertiCropCode;
					}
				}

				if (this.CurrentItems.CurrentItem.FertiPlotDescription.PreviousCropId.HasValue)
				{
					var previousCrop = this.LookupCropDataProvider.GetEntity(this.CurrentItems.CurrentItem.FertiPlotDescription.PreviousCropId.Value);
					if (previousCrop != null)
					{
						string previousCropCode = previousCrop.FertiCropCode;
						this.CurrentItems.CurrentItem.FertiPlotDescription.IsWheatOnWheat = FertilizingRule.IsWheatOnWheat(actualCropCode, previousCropCode);
					}
				}
			}
		}

		#region IEnvironmentInfo

		/// <summary>
		/// Clears every crop lookup opening flag. Each crop handler calls this before raising its
		/// own flag, so only the most recently opened crop lookup is marked.
		/// </summary>
		private void ResetIsCropLookupOpeningProperties()
		{
			this._isCropLookupOpening = false;
			this._isUndersownCropLookupOpening = false;
			this._isPreviousCropLookupOpening = false;
			this._isPenultimateCropLookupOpening = false;
			this._isPostNextCropLookupOpening = false;
			this._isNextCropLookupOpening = false;
		}

		#region LookupCrop

		/// <summary>
		/// Builds the current crop lookup through the shared setup, preselects the stored CropId
		/// when it is set and non-empty, and marks this lookup as the one opening.
		/// </summary>
		private void Initialize_LookupCrop_CropId(object sender, InitializeLookupModuleEventArgs<LookupCropFilter> e)
		{
			this.Initialize_LookupCrop(sender, e);

			#region Preselect the current value
			if (this.CurrentItems.CurrentItem != null && !GuidHelper.IsNullOrEmpty(this.CurrentItems.CurrentItem.FertiPlotDescription.CropId))
			{
				e.Params.SelectedKeys = new HashSet<Guid> { this.CurrentItems.CurrentItem.FertiPlotDescription.CropId.Value };
			}
			#endregion

			// Repeats the active and real crop level already set by the shared setup, so this
			// lookup keeps that level even if the shared setup changes.
			e.Params.CropInfoLevels = LookupCropInfoLevels.Active | LookupCropInfoLevels.Real;
			this.ResetIsCropLookupOpeningProperties();
			this._isCropLookupOpening = true;
		}

		/// <summary>
		/// Same sequence as the CropId handler, applied to the undersown crop field and its flag.
		/// </summary>
		private void Initialize_LookupCrop_UndersownCropId(object sender, InitializeLookupModuleEventArgs<LookupCropFilter> e)
		{
			this.Initialize_LookupCrop(sender, e);

			#region Preselect the current value
			if (this.CurrentItems.CurrentItem != null && !GuidHelper.IsNullOrEmpty(this.CurrentItems.CurrentItem.FertiPlotDescription.UndersownCropId))
			{
				e.Params.SelectedKeys = new HashSet<Guid> { this.CurrentItems.CurrentItem.FertiPlotDescription.UndersownCropId.Value };
			}
			#endregion

			e.Params.CropInfoLevels = LookupCropInfoLevels.Active | LookupCropInfoLevels.Real;
			this.ResetIsCropLookupOpeningProperties();
			this._isUndersownCropLookupOpening = true;
		}

		/// <summary>
		/// Same sequence, applied to the previous crop field; the preselected value is also the one
		/// UpdateWheatOnWheat reads.
		/// </summary>
		private void Initialize_LookupCrop_PreviousCropId(object sender, InitializeLookupModuleEventArgs<LookupCropFilter> e)
		{
			this.Initialize_LookupCrop(sender, e);

			#region Preselect the current value
			if (this.CurrentItems.CurrentItem != null && !GuidHelper.IsNullOrEmpty(this.CurrentItems.CurrentItem.FertiPlotDescription.PreviousCropId))
			{
				e.Params.SelectedKeys = new HashSet<Guid> { this.CurrentItems.CurrentItem.FertiPlotDescription.PreviousCropId.Value };
			}
			#endregion

			e.Params.CropInfoLevels = LookupCropInfoLevels.Active | LookupCropInfoLevels.Real;
			this.ResetIsCropLookupOpeningProperties();
			this._isPreviousCropLookupOpening = true;
		}

		/// <summary>
		/// Same sequence, applied to the penultimate crop field.
		/// </summary>
		private void Initialize_LookupCrop_PenultimateCropId(object sender, InitializeLookupModuleEventArgs<LookupCropFilter> e)
		{
			this.Initialize_LookupCrop(sender, e);

			#region Preselect the current value
			if (this.CurrentItems.CurrentItem != null && !GuidHelper.IsNullOrEmpty(this.CurrentItems.CurrentItem.FertiPlotDescription.PenultimateCropId))
			{
				e.Params.SelectedKeys = new HashSet<Guid> { this.CurrentItems.CurrentItem.FertiPlotDescription.PenultimateCropId.Value };
			}
			#endregion

			e.Params.CropInfoLevels = LookupCropInfoLevels.Active | LookupCropInfoLevels.Real;
			this.ResetIsCropLookupOpeningProperties();
			this._isPenultimateCropLookupOpening = true;
		}

		/// <summary>
		/// Same sequence, preselecting PreviousUndersownCropId; it raises the penultimate crop flag
		/// after the reset.
		/// </summary>
		private void Initialize_LookupCrop_PreviousUndersownCropId(object sender, InitializeLookupModuleEventArgs<LookupCropFilter> e)
		{
			this.Initialize_LookupCrop(sender, e);

			#region Preselect the current value
			if (this.CurrentItems.CurrentItem != null && !GuidHelper.IsNullOrEmpty(this.CurrentItems.CurrentItem.FertiPlotDescription.PreviousUndersownCropId))
			{
				e.Params.SelectedKeys = new HashSet<Guid> { this.CurrentItems.CurrentItem.FertiPlotDescription.PreviousUndersownCropId.Value };
			}
			#endregion

			e.Params.CropInfoLevels = LookupCropInfoLevels.Active | LookupCropInfoLevels.Real;
			this.ResetIsCropLookupOpeningProperties();
			this._isPenultimateCropLookupOpening = true;
		}

		/// <summary>
		/// Same sequence, applied to the next crop field.
		/// </summary>
		private void Initialize_LookupCrop_NextCropId(object sender, InitializeLookupModuleEventArgs<LookupCropFilter> e)
		{
			this.Initialize_LookupCrop(sender, e);

			#region Preselect the current value
			if (this.CurrentItems.CurrentItem != null && !GuidHelper.IsNullOrEmpty(this.CurrentItems.CurrentItem.FertiPlotDescription.NextCropId))
			{
				e.Params.SelectedKeys = new HashSet<Guid> { this.CurrentItems.CurrentItem.FertiPlotDescription.NextCropId.Value };
			}
			#endregion

			e.Params.CropInfoLevels = LookupCropInfoLevels.Active | LookupCropInfoLevels.Real;
			this.ResetIsCropLookupOpeningProperties();
			this._isNextCropLookupOpening = true;
		}

		/// <summary>
		/// Same sequence, applied to the post-next crop field.
		/// </summary>
		private void Initialize_LookupCrop_PostNextCropId(object sender, InitializeLookupModuleEventArgs<LookupCropFilter> e)
		{
			this.Initialize_LookupCrop(sender, e);

			#region Preselect the current value
			if (this.CurrentItems.CurrentItem != null && !GuidHelper.IsNullOrEmpty(this.CurrentItems.CurrentItem.FertiPlotDescription.PostNextCropId))
			{
				e.Params.SelectedKeys = new HashSet<Guid> { this.CurrentItems.CurrentItem.FertiPlotDescription.PostNextCropId.Value };
			}
			#endregion

			e.Params.CropInfoLevels = LookupCropInfoLevels.Active | LookupCropInfoLevels.Real;
			this.ResetIsCropLookupOpeningProperties();
			this._isPostNextCropLookupOpening = true;
		}

		/// <summary>
		/// Shared crop lookup setup. During a typed search it loads the DtoList level with
		/// reference data only. It widens to user data, and allows creating user data from the
		/// referential, when the user has the creation or add-from-referential right on function
		/// "91". On the loading trigger it uses DtoListFull with reference data. Any other trigger
		/// leaves the loading level and data kinds untouched.
		/// </summary>
		private void Initialize_LookupCrop(object sender, InitializeLookupModuleEventArgs<LookupCropFilter> e)
		{
			e.Params.CropInfoLevels = LookupCropInfoLevels.Active | LookupCropInfoLevels.Real;
			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.DtoList;
				// The typed filter criteria become the search text sent to the lookup.
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
				e.Params.DataKinds = DataKinds.ReferenceData;
				e.Params.CanCreateUserDataFromReferential = false;

				if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "91") ||
					FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "91"))
				{
					e.Params.DataKinds = DataKinds.ReferenceData | DataKinds.UserData;
					e.Params.CanCreateUserDataFromReferential = true;
				}
			}
			else if (e.CurrentTrigger == InitializeTrigger.Loading)
			{
				e.Params.LoadingLevel = LoadingLevel.DtoListFull;
				e.Params.DataKinds = DataKinds.ReferenceData;
			}

			// Lists are sorted by use unless the right type for function "217" is None.
			if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "217"))
			{
				e.Params.IsUsedSorted = true;
			}

			// Restricts the lookup to one farm group, the default one taken from the screen's
			// filter settings.
			e.Params.FarmGroupIds = new List<Guid>(1) { DefaultFilterSettingsHelper.GetDefaultFarmGroupId(this.FertiPlotFilter.DefaultFilterSettings) };
		}
		#endregion

		/// <summary>
		/// Sets up the city lookup through LocationHelper with a LocationPVFilter that does not
		/// filter by country. It passes empty commune name and postcode. User data and creation
		/// from the referential are added only during a typed search and only with the creation or
		/// add-from-referential right on function "31".
		/// </summary>
		private void Initialize_LookupCity_CityId(object sender, InitializeLookupModuleEventArgs<LocationFilter> e)
		{
			var dataKinds = DataKinds.ReferenceData;
			bool canCreateUserDataFromReferential = false;
			var solutionCountryCode = FunctionManagerClientHelper.GetSolutionCountryCode();
			string communeName = string.Empty;
			string postCode = string.Empty;

			if (e.FilterParams != null)
			{
				if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "31") ||
					FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "31"))
				{
					dataKinds |= DataKinds.UserData;
					canCreateUserDataFromReferential = true;
				}
			}

			HashSet<Guid> selectedKeys = null;
			// CityId is stored as a string and turned into a Guid for preselection. A non-empty
			// value that is not a valid Guid string makes the Guid constructor throw a
			// FormatException.
			if (this.CurrentItems.CurrentItem != null && !string.IsNullOrEmpty(this.CurrentItems.CurrentItem.FertiPlotDescription.CityId))
			{
				selectedKeys = new HashSet<Guid> { new Guid(this.CurrentItems.CurrentItem.FertiPlotDescription.CityId) };
			}

			e.Params.CustomFilter = new LocationPVFilter()
			{
				DataKinds = dataKinds,
				IsFilteredByCountry = false,
				CanCreateUserDataFromReferential = canCreateUserDataFromReferential,
				SelectedKeys = selectedKeys
			};

			LocationHelper.LookupCityInitialize(this, solutionCountryCode, communeName, postCode, e.Params);
		}

		/// <summary>
		/// Always offers reference and user soil kinds. It passes the plot's city, and the right
		/// type from DomTomRightType, only when a city is set. The stored SoilKindId is preselected
		/// on the loading trigger only, not during a typed search.
		/// </summary>
		private void Initialize_LookupSoilKind_SoilKindId(object sender, InitializeLookupModuleEventArgs<LookupSoilKindFilter> e)
		{
			e.Params.DataKinds = DataKinds.ReferenceData | DataKinds.UserData;
			if (this.CurrentItems.CurrentItem != null && !string.IsNullOrEmpty(this.CurrentItems.CurrentItem.FertiPlotDescription.CityId))
			{
				e.Params.CityId = this.CurrentItems.CurrentItem.FertiPlotDescription.CityId;

				e.Params.EDISoilKindRightType = this.CurrentItems.CurrentItem.DomTomRightType();
			}

			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.DtoList;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
			}
			else if (e.CurrentTrigger == InitializeTrigger.Loading)
			{
				e.Params.LoadingLevel = LoadingLevel.DtoListFull;
				if (this.CurrentItems.CurrentItem != null)
				{
					if (this.CurrentItems.CurrentItem.FertiPlotDescription.SoilKindId.HasValue)
					{
						e.Params.SelectedKeys = new HashSet<Guid>()
						{
							this.CurrentItems.CurrentItem.FertiPlotDescription.SoilKindId.Value
						};
					}
				}
			}
		}

		/// <summary>
		/// Scopes the soil analysis lookup to the farm group of the first farm in the filter
		/// settings, when that farm is found, and to the filter's harvest year. On the loading
		/// trigger it reads CurrentItem without a null check while preselecting the stored
		/// analysis.
		/// </summary>
		private void Initialize_SoilAnalysis_SoilAnalysisId(object sender, InitializeLookupModuleEventArgs<LookupSoilAnalysisFilter> e)
		{
			if (this.FertiPlotFilter.DefaultFilterSettings.FarmIds.Any())
			{
				var lookupFarm = this.LookupFarmDataProvider.GetEntity(this.FertiPlotFilter.DefaultFilterSettings.FarmIds[0]);

				if (lookupFarm != null)
				{
					e.Params.FarmGroupId = lookupFarm.FarmGroupId;
				}
			}

			e.Params.CurrentHarvestYearId = this.FertiPlotFilter.DefaultFilterSettings.HarvestYearId;

			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.DtoList;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
			}
			else if (e.CurrentTrigger == InitializeTrigger.Loading)
			{
				e.Params.LoadingLevel = LoadingLevel.DtoListFull;
				if (this.CurrentItems.CurrentItem.FertiPlotDescription.SoilAnalysisId.HasValue)
				{
					e.Params.SelectedKeys = new HashSet<Guid>()
					{
						this.CurrentItems.CurrentItem.FertiPlotDescription.SoilAnalysisId.Value
					};
				}
			}
		}

		/// <summary>
		/// Configures the islet lookup. A typed search of one character or more is enough to query.
		/// The stored IsletId is preselected only on the loading trigger.
		/// </summary>
		private void Initialize_LookupIslet_IsletId(object sender, InitializeLookupModuleEventArgs<LookupIsletQuery> e)
		{
			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.DtoList;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
				e.Params.FilterValueMinLength = 1;
			}
			else if (e.CurrentTrigger == InitializeTrigger.Loading)
			{
				e.Params.LoadingLevel = LoadingLevel.DtoListFull;
				if (this.CurrentItems.CurrentItem != null && !GuidHelper.IsNullOrEmpty(this.CurrentItems.CurrentItem.FertiPlotDescription.IsletId))
				{
					e.Params.SelectedKeys = new HashSet<Guid>() { this.CurrentItems.CurrentItem.FertiPlotDescription.IsletId.Value };
				}
			}
		}

		/// <summary>
		/// Configures the variety lookup within the default farm group, with seeds included. When
		/// the current crop is found, the list is narrowed to that crop's botanical species and the
		/// crop id is passed with Update right. The data-kind rules match the crop lookup but use
		/// function "92". Unlike most handlers here, the stored VarietyId is preselected on every
		/// trigger.
		/// </summary>
		private void Initialize_LookupVariety_VarietyId(object sender, InitializeLookupModuleEventArgs<LookupVarietyFilter> e)
		{
			e.Params.BotanicalSpeciesOverrideRightType = RightType.None;
			e.Params.AddSeed = true;
			e.Params.FarmGroupIds = new List<Guid>(1) { DefaultFilterSettingsHelper.GetDefaultFarmGroupId(this.FertiPlotFilter.DefaultFilterSettings) };
			if (this.CurrentItems.CurrentItem != null && !GuidHelper.IsNullOrEmpty(this.CurrentItems.CurrentItem.FertiPlotDescription.CropId))
			{
				var currentCrop = this.LookupCropDataProvider.GetEntity(this.CurrentItems.CurrentItem.FertiPlotDescription.CropId.Value);
				if (currentCrop != null)
				{
					e.Params.BotanicalSpeciesId = currentCrop.BotanicalSpeciesId;
					e.Params.CropId = currentCrop.Id;
					e.Params.CropRightType = RightType.Update;
				}
			}

			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.DtoList;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
				e.Params.DataKinds = DataKinds.ReferenceData;
				e.Params.CanCreateUserDataFromReferential = false;

				if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "92") ||
					FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "92"))
				{
					e.Params.DataKinds = DataKinds.ReferenceData | DataKinds.UserData;
					e.Params.CanCreateUserDataFromReferential = true;
				}
			}
			else if (e.CurrentTrigger == InitializeTrigger.Loading)
			{
				e.Params.LoadingLevel = LoadingLevel.DtoListFull;
				e.Params.DataKinds = DataKinds.ReferenceData;
			}

			if (this.CurrentItems.CurrentItem != null && !GuidHelper.IsNullOrEmpty(this.CurrentItems.CurrentItem.FertiPlotDescription.VarietyId))
			{
				e.Params.SelectedKeys = new HashSet<Guid> { this.CurrentItems.CurrentItem.FertiPlotDescription.VarietyId.Value };
			}

			if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "217"))
			{
				e.Params.IsUsedSorted = true;
			}
		}

		/// <summary>
		/// Derives the list data kind from the bound property name by dropping its last two
		/// characters. Example: a property named "MeadowFarmingModeId" yields "MeadowFarmingMode".
		/// Enum.Parse throws when the remaining name is not a FertiListDataKind member, so each
		/// property bound to this handler must follow that naming.
		/// </summary>
		private void Initialize_LookupFertiListData(object sender, InitializeLookupModuleEventArgs<LookupFertiListDataFilter> e)
		{
			const int RemoveLength = 2;
			string kindName = e.SourceProperty.Name.Substring(0, e.SourceProperty.Name.Length - RemoveLength);
			FertiListDataKind fertiListDataKind = (FertiListDataKind)Enum.Parse(typeof(FertiListDataKind), kindName);
			FertiListDataKind kindSynonyme = EnumHelperPV.MasterEnumValueOf<FertiListDataKind, FertiListDataKind>(fertiListDataKind);

			// Exclusions are reset on every call; only the meadow farming mode kind fills them.
			e.Params.ExcludedValueIds = new HashSet<Guid>();
			// The exclusion check uses the kind parsed from the property name, before any synonym
			// replaces it.
			if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.FertiPlotDescription != null && fertiListDataKind == FertiListDataKind.MeadowFarmingMode)
			{
				e.Params.ExcludedValueIds = this.GetExcludedPasturedMeadowFarmingModeIds(this.CurrentItems.CurrentItem.FertiPlotDescription, e.Manager.SelectedKeys);
			}

			// When the kind has a master value, the lookup queries that master kind instead; None
			// means the kind has no master and is kept.
			if (kindSynonyme != FertiListDataKind.None)
			{
				fertiListDataKind = kindSynonyme;
			}

			e.Params.FertiListDataKinds = new List<FertiListDataKind>() { fertiListDataKind };
			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.DtoList;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
			}
			else if (e.CurrentTrigger == InitializeTrigger.Loading)
			{
				e.Params.LoadingLevel = LoadingLevel.DtoListFull;
			}
		}

		/// <summary>
		/// Builds the meadow farming mode ids to hide from the lookup. It starts from the
		/// AppCoeffUse ids of the plot's existing rows and drops the first selected key, which is
		/// the row being edited. If any remaining id is a pastured mode, every MeadowFarmingMode
		/// list entry whose code is in PasturedMeadowFarmingModeCodes is also excluded. Example:
		/// rows A (pastured) and B; editing B hides A and all pastured modes, while editing A hides
		/// only B.
		/// </summary>
		private HashSet<Guid> GetExcludedPasturedMeadowFarmingModeIds(FertiPlotDescriptionView fertiPlotDescriptionView, IList selectedKeys)
		{
			HashSet<Guid> excludedPasturedMeadowFarmingModeIds = new HashSet<Guid>();
			if (fertiPlotDescriptionView.MeadowFarmingModes.IsNotNullOrEmpty())
			{
				foreach (MeadowFarmingModeView meadowFarmingModeView in fertiPlotDescriptionView.MeadowFarmingModes)
				{
					if (meadowFarmingModeView.MeadowFarmingModeAppCoeffUseId.HasValue)
					{
						excludedPasturedMeadowFarmingModeIds.Add(meadowFarmingModeView.MeadowFarmingModeAppCoeffUseId.Value);
					}
				}
			}

			Guid? idSelectedKeys = null;
			if (selectedKeys != null && selectedKeys.Count > 0)
			{
				// The first selected key is read as a nullable Guid. Any other element type gives
				// null, and then no row is put back into the results.
				idSelectedKeys = selectedKeys[0] as Guid?;
			}

			// C'est la ligne en cours de modification , il ne faut pas lexclure de la recherche
			if (idSelectedKeys.HasValue)
			{
				excludedPasturedMeadowFarmingModeIds.Remove(idSelectedKeys.Value);
			}

			// S'il y a déjà un codage de prairie paturée
			bool canAddNewPasturedMeadowFarmingMode = false;
			// The flag, despite its name, becomes true once one remaining id is pastured. After
			// that IsPasturedMeadowFarmingMode is no longer called, though the loop still runs to
			// the end.
			foreach (Guid idToRemove in excludedPasturedMeadowFarmingModeIds)
			{
				if (!canAddNewPasturedMeadowFarmingMode)
				{
					canAddNewPasturedMeadowFarmingMode = this.IsPasturedMeadowFarmingMode(idToRemove);
				}
			}

			if (canAddNewPasturedMeadowFarmingMode)
			{
				// Scans every list data entry from the provider and keeps only meadow farming
				// modes whose code is a pastured code. The query is enumerated once, by the loop
				// below.
				var canAddNewPasturedMeadowFarmingModeIds = this.LookupFertiListDataDataProvider.GetEntities()
					.Where(fertiListData => fertiListData.FertiListDataKind == FertiListDataKind.MeadowFarmingMode && this.PasturedMeadowFarmingModeCodes.Contains(fertiListData.Code))
					.Select(fertiListData => fertiListData.Id);
				foreach (var newAddId in canAddNewPasturedMeadowFarmingModeIds)
				{
					excludedPasturedMeadowFarmingModeIds.Add(newAddId);
				}
			}

			return excludedPasturedMeadowFarmingModeIds;
		}

		#endregion
	}
}
