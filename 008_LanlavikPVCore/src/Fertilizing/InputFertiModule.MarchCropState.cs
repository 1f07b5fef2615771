/*
 * Part of the fertilizing input module that sets the access rights of every tab except weather,
 * validates a single fertilizing plot before it is saved, and derives a March crop condition
 * lookup id from four agricultural-state inputs. Validation runs only outside grouped input, and
 * combines fertilizing rules, checks on residue and meadow yields, and a Farmstar code check that
 * calls the fertilizing service. The module also clears its cached loaded kinds, raises the
 * grouped input dialog events and prepares the harvest year lookup filter.
 */
#region Usings
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;
#endregion
namespace Lanlavik.PV.Core.Fertilizing
{
	/// <summary>
	/// <see cref="InputFertiModule"/> provides a module to allow user to input data about fertilizing input.
	/// </summary>
	public partial class InputFertiModule : PVModule<FertiPlot, FertiPlotView>
		, IEnvironmentInfo
		, Lanlavik.PV.Core.Action.IActionModal<InputFertiModule, FertiPlot, FertiPlotView>
	{
		#region Private Methods
		/// <summary>
		/// In grouped input, if the grouped plots do not all share the same fertilizing method,
		/// these tabs get Empty rights; otherwise they take AdviceRightType.
		/// </summary>
		private void UpdateDataAllTabsExceptWeatherRightType()
		{
			if (States.IsActive(CommonStates.GroupedInputState) && !FertiMethodRule.CheckIfSameMethod(GroupedFertiPlots))
			{
				DataAllTabsExceptWeatherRightType = Rights.RightType.Empty;
			}
			else
			{
				DataAllTabsExceptWeatherRightType = AdviceRightType;
			}
		}

		private void FertiPlotViewInstance_Validating(object sender, Windows.Data.PropertyDescription.EntityInstancePropertyValidatingEventArgs<FertiPlot, FertiPlotView> e)
		{
			BusinessResult result = new BusinessResult();
			// Checks run only outside grouped input and while _saveAfterActionAdded is false;
			// otherwise the empty result merged at the end adds nothing.
			if (!e.EntityView.Module.States.IsActive(CommonStates.GroupedInputState))
			{
				if (!_saveAfterActionAdded)
				{
					// The plot being updated is wrapped in a one-item collection so the
					// collection-based rule check can be reused.
					result = new FertilizingRule().CheckFertiPlots(new FertiPlotCollection() { e.EntityView.UpdatingEntity }, true);
					// The residue yield unit is only checked when the residue fields are editable.
					if (e.EntityView.FertiPlotDescription.ResidueRightType == Rights.RightType.ReadWrite)
					{
						result.Merge(FertilizingRule.CheckResidueYieldUnitId(e.EntityView.UpdatingEntity));
					}
					result.Merge(FertilizingRule.CheckMeadowFarmingModeYields(e.EntityView.UpdatingEntity, GetYieldUnitConversion(e.EntityView)));
					if (e.EntityView.OADDescription != null)
					{
						// The Farmstar code checks apply only when the OAD fertilizing id equals
						// the Guid built from the FertiPlot kind's string value.
						if (e.EntityView.OADDescription.OADFertilizingId.HasValue && e.EntityView.OADDescription.OADFertilizingId.Value == new Guid(EnumHelperPV.StringValueOf(OADValidateFertilizingKind.FertiPlot)))
						{
							if (!FertilizingRule.CheckFarmstarCode(e.EntityView.OADDescription.OADCode))
							{
								result.AddError(() => e.EntityView.OADDescription.OADCode, BusinessErrorKindsPV.FieldRef.Required, "Core.Fertilizing.Message.OADFarmstarCodeRequiredMessage");
							}
							else
							{
								// Uniqueness is only queried once the code passes the first check;
								// a failed service call adds no error, because only a successful
								// false value does.
								BusinessResult<bool> bsResult = ServiceProviderHelper<IFertiService>.Instance.CheckFarmstarCodeUnicity(e.EntityView.OADDescription.UpdatingEntity);
								if (bsResult.IsSuccess && !bsResult.Value)
								{
									result.AddError(() => e.EntityView.OADDescription.OADCode, BusinessErrorKindsPV.FieldRef.Unicity, "Core.Fertilizing.Message.OADFarmstarCodeUnicityMessage"
											, e.EntityView.OADDescription.OADCode);
								}
							}
						}
					}
				}
			}
			// Merging keeps anything already in the event's result alongside the errors found
			// here.
			e.BusinessResult.Merge(result);
		}

		#endregion
		#region Methods
		#region Public Override
		public void ClearCache()
		{
			_loadedFertiListDataKinds = new List<FertiListDataKind>();
			_loadedFertiGroupKinds = new List<FertiGroupKind>();
		}
		#endregion
		#region Private Event Raisers
		private void OnOpenedGroupedInputDialogBox()
		{
			EventArgs e = new EventArgs();
			OpenedGroupedInputDialogBox(this, e);
		}
		private void OnClosedGroupedInputDialogBox()
		{
			EventArgs e = new EventArgs();
			ClosedGroupedInputDialogBox(this, e);
		}
		#endregion
		#region Private Property Handlers
		/// <summary>
		/// Handles the change of the IsFrostRivenPulseCropAssociated property.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The event data of the changed property.</param>
		private void IsFrostRivenPulseCropAssociatedProperty_Changed(object sender, Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<FertiPlotDescription, FertiPlotDescriptionView, short?> e)
		{
			// The changed property's name is passed so that the default values of the variables
			// depending on it are set again.
			SetDependencyVariableDefaultValues(e.Property.Name);
		}
		/// <summary>
		/// Converts the four inputs to lookup codes, then picks GOOD, MEDIUM or POOR among the crop
		/// condition entries and returns that entry's id, or null if the lookup fails.
		/// </summary>
		internal Guid? GetMarchCropStateId(short? wheatOnWheat, Guid healthStatusId, Guid soilStructureId, Guid waterloggingId)
		{
			LookupFertiListData item;
			// A null value counts as not wheat on wheat; only the value 1 means wheat on wheat.
			bool agriculturalStateWheatOnWheat = wheatOnWheat.HasValue ? wheatOnWheat.Value == 1 : false;
			string agriculturalStateHealthStatusCode = string.Empty;
			// An empty id, or one with no matching entry, leaves the code blank, so it matches
			// none of the codes compared below.
			if (!GuidHelper.IsNullOrEmpty(healthStatusId))
			{
				item = LookupFertiListDataDataProvider.GetEntity(healthStatusId);
				if (item != null)
				{
					agriculturalStateHealthStatusCode = item.Code;
				}
			}
			string agriculturalStateSoilStructureCode = string.Empty;
			if (!GuidHelper.IsNullOrEmpty(soilStructureId))
			{
				item = LookupFertiListDataDataProvider.GetEntity(soilStructureId);
				if (item != null)
				{
					agriculturalStateSoilStructureCode = item.Code;
				}
			}
			string agriculturalStateWaterloggingCode = string.Empty;
			if (!GuidHelper.IsNullOrEmpty(waterloggingId))
			{
				item = LookupFertiListDataDataProvider.GetEntity(waterloggingId);
				if (item != null)
				{
					agriculturalStateWaterloggingCode = item.Code;
				}
			}

			// nbGood counts the favourable factors among three: no wheat on wheat, good health and
			// good soil structure. Waterlogging is not counted. Example: wheat on wheat with good
			// health and any other soil structure gives nbGood 1, so the result is POOR.
			int nbGood = 0;
			if (!agriculturalStateWheatOnWheat)
			{
				nbGood++;
			}
			if (agriculturalStateHealthStatusCode == "GOOD")
			{
				nbGood++;
			}
			if (agriculturalStateSoilStructureCode == "GOOD")
			{
				nbGood++;
			}

			LookupFertiListDataFilter filter = new LookupFertiListDataFilter
			{
				FertiListDataKinds = new List<FertiListDataKind> { FertiListDataKind.FertiCropInCondition },
				LoadingLevel = LoadingLevel.Development,
				FertiListInfoLevel = FertiListInfoLevel.Simple
			};
			BusinessResult<IEnumerable<LookupFertiListData>> businessResult = LookupFertiListDataDataProvider.GetEntities(filter);
			// If the call fails or returns no entries, the method falls through and returns null.
			if (CheckBusinessResult(businessResult) && businessResult.Value.Any())
			{
				string wantedFertiListDataCode;
				if (!agriculturalStateWheatOnWheat && agriculturalStateHealthStatusCode == "GOOD" && agriculturalStateSoilStructureCode == "GOOD"
					&& agriculturalStateWaterloggingCode == "WELLDRAINED")
				{
					wantedFertiListDataCode = "GOOD";
				}
				else if (agriculturalStateWaterloggingCode == "LARGEEXCESSOFWATER" || nbGood < 2)
				{
					wantedFertiListDataCode = "POOR";
				}
				else
				{
					wantedFertiListDataCode = "MEDIUM";
				}
				// First throws if no entry carries the wanted code.
				return businessResult.Value.First(fertiListData => fertiListData.Code == wantedFertiListDataCode).Id;
			}
			return null;
		}
		#endregion
		#region Private Event Handlers

		private void Initialize_LookupHarvestYear(object sender, Windows.Lookups.InitializeLookupModuleEventArgs<LookupHarvestYearFilter> e)
		{
			// When filter parameters are given, the lookup loads at technical level and filters on
			// the criteria text; on a plain load it uses development level.
			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.TechnicalCaracteristics;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
			}
			else if(e.CurrentTrigger == Windows.Controls.InitializeTrigger.Load)
			{
				e.Params.LoadingLevel = LoadingLevel.Development;
			}

			// Whatever the trigger, earlier harvest years are discarded and the current year is
			// passed to the lookup.
			e.Params.DiscardBackHarvestYears = true;
			e.Params.CurrentYearId = CurrentHarvestYear.YearId;
		}
		#endregion
		#endregion Methods
	}
}
