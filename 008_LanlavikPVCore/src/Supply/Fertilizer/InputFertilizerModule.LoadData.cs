/*
 * Loads the fertilizers shown by the module together with the lookup data their fields refer to,
 * and copies component values entered on the current item onto its component data sets of later
 * harvest years. LoadData loads the business filter once and derives the allowed supply data kinds
 * from function rights. LoadDataForMaster then calls the fertilizer service and fills
 * CurrentEntities, and ComputeLookupsSelectedIds gathers the distinct ids that drive the lookup
 * provider calls. Every step merges into one BusinessResult, which is checked at the end. Element
 * changes are recorded in the shared ReportComponent singleton, and ReportComponentDataSets later
 * applies them and clears that state; _reportComponentInProgress guards both sides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Rights;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
	public partial class InputFertilizerModule : PVModule<Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer, FertilizerView>
	{
		/// <summary>
		/// Returns false only when the service refused the load because it matched too many items.
		/// Other failures are merged and passed to CheckBusinessResult instead of being returned.
		/// </summary>
		public bool LoadData(FertilizerInfoLevels fertilizerInfoLevels)
		{
			FertilizerCollection fertilizers = null;
			BusinessResult result;
			bool hasTooManyItems = false;

			// The filter is loaded before LoadDataForMaster, which reads FertilizerFilter.
			LoadBusinessFilterModule();
			SupplyDataKinds fertilizerDataKinds = SupplyDataKinds.None;
			// A function right adds its data kind when the function exists and is anything but
			// Denied. If neither right is granted, the kinds stay None and LoadDataForMaster loads
			// nothing, so fertilizers stays null and every lookup that depends on it is skipped.
			if (FunctionManager.Instance.GetFunction("42") != null && FunctionManager.Instance.GetFunction("42").RightType != RightType.Denied)
			{
				fertilizerDataKinds |= SupplyDataKinds.StoreSupply;
			}
			if (FunctionManager.Instance.GetFunction("41") != null && FunctionManager.Instance.GetFunction("41").RightType != RightType.Denied)
			{
				fertilizerDataKinds |= SupplyDataKinds.AgriculturalSupply;
			}

			BusinessResult businessResult;
			// On a too-many-items refusal, hasTooManyItems is set here and fertilizers stays null.
			this.LoadDataForMaster(fertilizerInfoLevels, out fertilizers, out businessResult, ref hasTooManyItems, fertilizerDataKinds);

			HashSet<Guid> referentialSupplyIds;
			HashSet<int> riskPhraseIds;
			HashSet<int> safetyPhraseIds;
			HashSet<Guid> fertiFertilizerIds;
			HashSet<int> nitrogenFertilizerIds;
			// All five sets come back non-null, even when fertilizers is null, so the Count and
			// Any checks below need no null test.
			ComputeLookupsSelectedIds(fertilizerInfoLevels, fertilizers, fertilizerDataKinds, out referentialSupplyIds, out riskPhraseIds, out safetyPhraseIds, out fertiFertilizerIds, out nitrogenFertilizerIds);

			// Referential supplies are looked up only for ids found on the loaded fertilizers,
			// restricted to agricultural supplies in referential data. Only the BusinessResult of
			// the call is used here.
			if (referentialSupplyIds.Count > 0)
			{
				LookupSupplyDataProvider supplyLookupDataProvider = this.InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description);
				LookupSupplyFilter supplyFilter = new LookupSupplyFilter();
				supplyFilter.LoadingLevel = LoadingLevel.WithBasicInformations; 
				supplyFilter.IdsToLoad = referentialSupplyIds;
				supplyFilter.SupplyCategories = SupplyCategories.AgriSuplly;
				supplyFilter.DataKinds = DataKinds.ReferentialData;
				supplyLookupDataProvider.GetEntities(supplyFilter, out result);
				businessResult.Merge(result);
			}

			// Lookup Units
			if (!businessResult.HasViolations() && fertilizers != null && fertilizers.IsNotNullOrEmpty())
			{
				LookupUnitDataProvider unitDataProvider = this.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);

				LookupUnitFilter unitFilter = new LookupUnitFilter
				                              {
					                              UnitUsageKinds = UnitUsageKinds.None,
						                              UnitVisibility = UnitVisibilityKind.NotHidden,
						                              UnitKinds = UnitKinds.None,
				                              };

				unitFilter.LoadingLevel = LoadingLevel.WithExtendedInformations;
				unitDataProvider.GetEntities(unitFilter, out result);
				businessResult.Merge(result);
			}

			// LookupRiskPhrases
			if (!businessResult.HasViolations() && riskPhraseIds.Count > 0)
			{
				LookupRiskPhraseDataProvider LookupRiskPhraseDataProvider = this.InstanceFor<LookupRiskPhraseDataProvider>(LookupRiskPhraseDataProvider.ContextDescription);

				LookupRiskPhraseFilter LookupRiskPhraseFilter = new LookupRiskPhraseFilter();
				LookupRiskPhraseFilter.IdsToLoad = riskPhraseIds;
				LookupRiskPhraseFilter.LoadingLevel = LoadingLevel.WithBasicInformations;

				// Risk phrases go through InitEntities rather than GetEntities, with only the
				// collected ids.
				LookupRiskPhraseDataProvider.InitEntities(LookupRiskPhraseFilter, out result);
				businessResult.Merge(result);
			}

			// LookupSafetyPhrases
			if (!businessResult.HasViolations() && safetyPhraseIds.Count > 0)
			{
				LookupSafetyPhraseDataProvider LookupSafetyPhraseDataProvider = this.InstanceFor<LookupSafetyPhraseDataProvider>(LookupSafetyPhraseDataProvider.ContextDescription);

				LookupSafetyPhraseFilter LookupSafetyPhraseFilter = new LookupSafetyPhraseFilter();
				LookupSafetyPhraseFilter.IdsToLoad = safetyPhraseIds;
				LookupSafetyPhraseFilter.LoadingLevel = LoadingLevel.WithBasicInformations;

				LookupSafetyPhraseDataProvider.InitEntities(LookupSafetyPhraseFilter, out result);
				businessResult.Merge(result);
			}

			// Lookup FertiFertilizer
			if (!businessResult.HasViolations() && fertiFertilizerIds.Any())
			{
				LookupFertiFertilizerDataProvider supplyLookupDataProvider = this.InstanceFor<LookupFertiFertilizerDataProvider>(LookupFertiFertilizerDataProvider.Description);

				LookupFertiFertilizerFilter supplyFilter = new LookupFertiFertilizerFilter();
				supplyFilter.DataKinds = DataKinds.ReferentialData;
				supplyFilter.IdsToLoad = fertiFertilizerIds;
				supplyFilter.LoadingLevel = LoadingLevel.WithBasicInformations;
				supplyLookupDataProvider.GetEntities(supplyFilter, out result);
				businessResult.Merge(result);
			}

			// Lookup NitrogenFertilizerKind
			if (businessResult.IsSuccess && nitrogenFertilizerIds.Any())
			{
				LookupNitrogenFertilizerKindDataProvider dataProvider = this.InstanceFor<LookupNitrogenFertilizerKindDataProvider>(LookupNitrogenFertilizerKindDataProvider.Description);

				LookupNitrogenFertilizerKindFilter filter = new LookupNitrogenFertilizerKindFilter();
				filter.IdsToLoad = nitrogenFertilizerIds;
				filter.LoadingLevel = LoadingLevel.WithBasicInformations;
				dataProvider.GetEntities(filter, out result);
				businessResult.Merge(result);
			}

			// The null-conditional makes a missing function compare unequal to FullAccess, so the
			// material lookup is skipped. This check needs FullAccess, while the data-kind checks
			// above accept any right except Denied.
			if (businessResult.IsSuccess && FunctionManager.Instance.GetFunction("303")?.RightType == RightType.FullAccess)
			{
				LookupFertilizerMaterialDataProvider supplyLookupDataProvider = this.InstanceFor<LookupFertilizerMaterialDataProvider>(LookupFertilizerMaterialDataProvider.Description);

				LookupFertilizerMaterialFilter supplyFilter = new LookupFertilizerMaterialFilter();
				supplyFilter.LoadingLevel = LoadingLevel.WithExtendedInformations;
				supplyLookupDataProvider.GetEntities(supplyFilter, out result);
				businessResult.Merge(result);
			}

			// Same FullAccess rule as for materials. Fertilizer types are loaded in full, not by
			// id.
			if (businessResult.IsSuccess && FunctionManager.Instance.GetFunction("241")?.RightType == RightType.FullAccess)
			{
				LookupFertilizerTypeDataProvider dataProvider = this.InstanceFor<LookupFertilizerTypeDataProvider>(LookupFertilizerTypeDataProvider.Description);

				LookupFertilizerTypeFilter filter = new LookupFertilizerTypeFilter();
				filter.LoadingLevel = LoadingLevel.WithExtendedInformations;
				dataProvider.GetEntities(filter, out result);
				businessResult.Merge(result);
			}

			// Violations from the service and from every lookup are surfaced here together, after
			// all calls have run.
			this.CheckBusinessResult(businessResult);

			return !hasTooManyItems;
		}

		/// <summary>
		/// Loads the fertilizer entities through the service and puts them into CurrentEntities. It
		/// always hands back a fresh BusinessResult, even when nothing is loaded.
		/// </summary>
		private void LoadDataForMaster(FertilizerInfoLevels fertilizerInfoLevels, out FertilizerCollection fertilizers,
										 out BusinessResult businessResult, ref bool hasTooManyItems, SupplyDataKinds fertilizerDataKinds)
		{
			fertilizers = null;
			businessResult = new BusinessResult();


			// Nothing is loaded unless the caller asks for Identification and at least one data
			// kind is allowed. In that case fertilizers stays null and the result is empty.
			if ((fertilizerInfoLevels & FertilizerInfoLevels.Identification) == FertilizerInfoLevels.Identification && fertilizerDataKinds != SupplyDataKinds.None)
			{
				// With a single id to load, only basic information for that entity is requested.
				// Otherwise the whole filtered list is loaded with extended information.
				if (_idToLoad != Guid.Empty)
				{
					FertilizerFilter.Ids = new HashSet<Guid>() { _idToLoad };
					FertilizerFilter.LoadingLevel = LoadingLevel.WithBasicInformations;
				}
				else
				{
					FertilizerFilter.LoadingLevel = LoadingLevel.WithExtendedInformations;
				}
				// The info levels sent to the service are fixed, whatever levels the caller passed
				// in.
				FertilizerFilter.FertilizerInfoLevels = FertilizerInfoLevels.Identification | FertilizerInfoLevels.ContentDescription | FertilizerInfoLevels.ApplicationDescription | FertilizerInfoLevels.RiskAndSafetyPhrasesDescription | FertilizerInfoLevels.GastosDescription;
				FertilizerFilter.FertilizerDataKinds = fertilizerDataKinds;
				FertilizerFilter.DataKinds = DataKinds.UserData;
				var result = ServiceProviderHelper<IInputFertilizerService>.Instance.LoadFertilizers(FertilizerFilter);
				businessResult.Merge(result);

				if (businessResult.IsSuccess)
				{
					fertilizers = result.Value;
					if (fertilizers != null)
					{
						// A single-entity load appends to CurrentEntities. A full load replaces
						// its content through LoadFrom.
						if (_idToLoad != Guid.Empty)
						{
							CurrentEntities.AddRange(fertilizers);
						}
						else
						{
							CurrentEntities.LoadFrom(fertilizers);
						}
					}
				}
				else if (businessResult.HasViolations(BusinessErrorKindsPV.Rule.HasTooManyItems))
				{
					hasTooManyItems = true;
					businessResult.Clear(BusinessErrorKindsPV.Rule.HasTooManyItems);
				}
			}
		}

		/// <summary>
		/// Collects the distinct lookup ids referenced by the loaded fertilizers. The sets are
		/// created before the null check, so callers always receive empty sets instead of null.
		/// </summary>
		private static void ComputeLookupsSelectedIds(FertilizerInfoLevels fertilizerInfoLevels,
													  FertilizerCollection fertilizers, SupplyDataKinds fertilizerDataKinds,
													  out HashSet<Guid> referentialSupplyIds, out HashSet<int> riskPhraseIds,
		                                              out HashSet<int> safetyPhraseIds, out HashSet<Guid> fertiFertilizerIds,
		                                              out HashSet<int> nitrogenFertilizerIds)
		{
			referentialSupplyIds = new HashSet<Guid>();
			HashSet<int> supplyKindIds = new HashSet<int>();
			riskPhraseIds = new HashSet<int>();
			safetyPhraseIds = new HashSet<int>();
			fertiFertilizerIds = new HashSet<Guid>();
			nitrogenFertilizerIds = new HashSet<int>();

			if (fertilizers == null)
				return;

			foreach (Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer fertilizer in fertilizers)
			{
				// Identification ids are gathered under the same condition that allowed
				// LoadDataForMaster to load.
				if ((fertilizerInfoLevels & FertilizerInfoLevels.Identification) == FertilizerInfoLevels.Identification && fertilizerDataKinds != SupplyDataKinds.None)
				{
					ComputeLookupsSelectedIdsForFertilizerInfo(referentialSupplyIds, fertiFertilizerIds, nitrogenFertilizerIds, supplyKindIds, fertilizer);
				}

				// Phrase ids are collected only when the caller asked for risk and safety phrases.
				if ((fertilizerInfoLevels & FertilizerInfoLevels.RiskAndSafetyPhrasesDescription) == FertilizerInfoLevels.RiskAndSafetyPhrasesDescription)
				{
					ComputeLookupsSelectedIdsForRiskAndAdviceInfo(riskPhraseIds, safetyPhraseIds, fertilizer);
				}
			}
		}
		
		/// <summary>
		/// Adds the ids found on one fertilizer to the shared sets. A null SupplyDescription or
		/// Description simply contributes nothing.
		/// </summary>
		private static void ComputeLookupsSelectedIdsForFertilizerInfo(HashSet<Guid> referentialSupplyIds, HashSet<Guid> fertiFertilizerIds, HashSet<int> nitrogenFertilizerIds, HashSet<int> supplyKindIds, Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer fertilizer)
		{
			// ReferentialSupplyId is nullable. Both a null value and Guid.Empty are left out, so
			// no lookup is made for an unset reference.
			if (fertilizer.SupplyDescription != null && fertilizer.SupplyDescription.ReferentialSupplyId != Guid.Empty && fertilizer.SupplyDescription.ReferentialSupplyId.HasValue && !referentialSupplyIds.Contains(fertilizer.SupplyDescription.ReferentialSupplyId.Value))
			{
				referentialSupplyIds.Add(fertilizer.SupplyDescription.ReferentialSupplyId.Value);
			}

			if (fertilizer.SupplyDescription != null && fertilizer.SupplyDescription.SupplyKindId != 0 && !supplyKindIds.Contains(fertilizer.SupplyDescription.SupplyKindId))
			{
				supplyKindIds.Add(fertilizer.SupplyDescription.SupplyKindId);
			}

			if (fertilizer.Description != null && !fertilizer.Description.FertiFertilizerId.IsNullOrEmpty() && !fertiFertilizerIds.Contains(fertilizer.Description.FertiFertilizerId.Value))
			{
				fertiFertilizerIds.Add(fertilizer.Description.FertiFertilizerId.Value);
			}

			if (fertilizer.Description != null)
			{
				// Null nitrogen kind ids are skipped. Any non-null value, including 0, is
				// collected.
				if (fertilizer.Description.NitrogenFertilizerKindId != null)
				{
					if (!nitrogenFertilizerIds.Contains(fertilizer.Description.NitrogenFertilizerKindId.Value))
					{
						nitrogenFertilizerIds.Add(fertilizer.Description.NitrogenFertilizerKindId.Value);
					}
				}
			}
		}

		/// <summary>
		/// Adds the ids of one fertilizer's risk and safety phrases. Either list may be null and is
		/// then skipped.
		/// </summary>
		private static void ComputeLookupsSelectedIdsForRiskAndAdviceInfo(HashSet<int> riskPhraseIds, HashSet<int> safetyPhraseIds, Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer fertilizer)
		{
			if (fertilizer.RiskAndSafetyPhrasesDescription != null)
			{
				if (fertilizer.RiskAndSafetyPhrasesDescription.RiskPhrases != null)
				{
					foreach (RiskPhrase riskPhrase in fertilizer.RiskAndSafetyPhrasesDescription.RiskPhrases)
					{
						if (!riskPhraseIds.Contains(riskPhrase.Id))
						{
							riskPhraseIds.Add(riskPhrase.Id);
						}
					}
				}

				if (fertilizer.RiskAndSafetyPhrasesDescription.SafetyPhrases != null)
				{
					foreach (SafetyPhrase safetyPhrase in fertilizer.RiskAndSafetyPhrasesDescription.SafetyPhrases)
					{
						if (!safetyPhraseIds.Contains(safetyPhrase.Id))
						{
							safetyPhraseIds.Add(safetyPhrase.Id);
						}
					}
				}
			}
		}

		/// <summary>
		/// Loads the business filter only on the first call for this module instance, so repeated
		/// LoadData calls reuse it.
		/// </summary>
		public void LoadBusinessFilterModule()
		{
			if (!_isFilterLoaded)
			{
                BusinessFilterModule.LoadFilter();
                _isFilterLoaded = true;
			}
		}

		/// <summary>
		/// Records the latest value of one element for later copying. Calls are ignored while
		/// ReportComponentDataSets is running.
		/// </summary>
		private void SetReportComponentFertiElementValue(AllFertiElements fertiElement, decimal? value)
		{
			if (!_reportComponentInProgress)
			{
				//We get harvestYear on first fertileElement changed because it seems that it's not set
				//yet when SetReportComponentHarvestYear is called before
				SetReportComponentHarvestYear();
				// Removing first lets Add replace an earlier value for the same element. The last
				// value entered wins, and null is stored as well.
				if (ReportComponent.Instance.FertilisedElements.ContainsKey(fertiElement))
				{
					ReportComponent.Instance.FertilisedElements.Remove(fertiElement);
				}
				ReportComponent.Instance.FertilisedElements.Add(fertiElement, value);
			}
		}

		/// <summary>
		/// Stores the livestock origin to copy, under the same in-progress guard as element values.
		/// </summary>
		private void SetReportComponentLivestockOrigin(decimal? value)
		{
			if (!_reportComponentInProgress)
			{
				//We get harvestYear on first fertileElement changed because it seems that it's not set
				//yet when SetReportComponentHarvestYear is called before
				SetReportComponentHarvestYear();
				ReportComponent.Instance.LivestockOrigin = value;
			}
		}

		/// <summary>
		/// Fills the report harvest year only once, while it is still Guid.Empty. It takes the
		/// current data set's year, or the filter's default year when that one is null.
		/// </summary>
		private void SetReportComponentHarvestYear()
		{
			if (ReportComponent.Instance.HarvestYearId == Guid.Empty)
			{
				if (CurrentItems.CurrentItem.ComponentDataSets.CurrentItem.HarvestYearId != null)
				{
					ReportComponent.Instance.HarvestYearId = CurrentItems.CurrentItem.ComponentDataSets.CurrentItem.HarvestYearId.Value;
				}
				else
				{
					ReportComponent.Instance.HarvestYearId = FertilizerFilter.DefaultFilterSettings.HarvestYearId;
				}
			}
		}

		/// <summary>
		/// Copies the recorded values into the current item's data sets whose harvest year comes
		/// after the report year. The shared report state is always reset afterwards.
		/// </summary>
		private void ReportComponentDataSets()
		{
			try
			{
				// The flag is set before any value is copied, so the recording methods ignore
				// property changes made during the copy.
				_reportComponentInProgress = true;
				// If no element change was recorded, the harvest year is still empty and nothing
				// is applied.
				if (ReportComponent.Instance.HarvestYearId != Guid.Empty)
				{
					bool reportData = false;
					LookupHarvestYear reportHarvestYear = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(ReportComponent.Instance.HarvestYearId);
					LookupHarvestYear defaultHarvestYear = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(FertilizerFilter.DefaultFilterSettings.HarvestYearId);

					//If harvest year on which to report is before current harvest year, we display a message to ask confirmation
					//to report only on data sets with same harvest year
					if (reportHarvestYear.YearId < defaultHarvestYear.YearId)
					{
						if (DialogBoxService.ShowMessage(ApplicationResources.Instance.GetString("Core.Supply.Fertilizer.Message.ConfirmFertilizerReport"), System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
						{
							reportData = true;
						}
					}
					if (reportData || reportHarvestYear.YearId >= defaultHarvestYear.YearId)
					{
						foreach (FertilizerComponentDataSetView CurrentComponentDataSet in CurrentItems.CurrentItem.ComponentDataSets)
						{
							if (CurrentComponentDataSet.HarvestYearId != null)
							{
								// Only strictly later years receive the values. With report YearId
								// 5, data sets at 5, 6 and 7 yield updates to 6 and 7 only. Data
								// sets without a harvest year are skipped.
								if (InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(CurrentComponentDataSet.HarvestYearId.Value).YearId > reportHarvestYear.YearId)
								{
									ApplyReport(CurrentComponentDataSet);
								}
							}
						}
					}
				}
			}

			finally
			{
				// Runs even when the dialog or a lookup throws, so later edits start with an empty
				// report and recording enabled again.
				_reportComponentInProgress = false;
				ReportComponent.Clear();
			}
		}

		/// <summary>
		/// Writes every recorded element value into one data set. Each element maps to a property
		/// on Description or on CuadernoDescription.
		/// </summary>
		private static void ApplyReport(FertilizerComponentDataSetView componentDataSetView)
		{
			// Both descriptions are put into edit mode first unless already editing, so the
			// assignments below happen inside an edit session.
			if (!componentDataSetView.Description.IsEditing)
			{
				componentDataSetView.Description.BeginEdit();
			}
			if (!componentDataSetView.CuadernoDescription.IsEditing)
			{
				componentDataSetView.CuadernoDescription.BeginEdit();
			}

			// A recorded null is copied as null and overwrites the data set's value. Elements
			// without a case fall to default and are ignored.
			foreach (KeyValuePair<AllFertiElements, decimal?> keyvalue in ReportComponent.Instance.FertilisedElements)
			{
				switch (keyvalue.Key)
				{
					case AllFertiElements.N:
						componentDataSetView.Description.N = keyvalue.Value;
						break;

					case AllFertiElements.P2o5:
						componentDataSetView.Description.P2O5 = keyvalue.Value;
						break;

					case AllFertiElements.K2o:
						componentDataSetView.Description.K2O = keyvalue.Value;
						break;

					case AllFertiElements.Cao:
						componentDataSetView.Description.CaO = keyvalue.Value;
						break;

					case AllFertiElements.Mgo:
						componentDataSetView.Description.MgO = keyvalue.Value;
						break;

					case AllFertiElements.So3:
						componentDataSetView.Description.SO3 = keyvalue.Value;
						break;

					case AllFertiElements.Na2o:
						componentDataSetView.Description.Na2O = keyvalue.Value;
						break;

					case AllFertiElements.Nh4:
						componentDataSetView.Description.NH4 = keyvalue.Value;
						break;

					case AllFertiElements.B:
						componentDataSetView.Description.B = keyvalue.Value;
						break;

					case AllFertiElements.Cu:
						componentDataSetView.Description.Cu = keyvalue.Value;
						break;

					case AllFertiElements.Zn:
						componentDataSetView.Description.Zn = keyvalue.Value;
						break;

					case AllFertiElements.Mn:
						componentDataSetView.Description.Mn = keyvalue.Value;
						break;

					case AllFertiElements.Fe:
						componentDataSetView.Description.Fe = keyvalue.Value;
						break;

					case AllFertiElements.Mo:
						componentDataSetView.Description.Mo = keyvalue.Value;
						break;

					case AllFertiElements.Co:
						componentDataSetView.Description.Co = keyvalue.Value;
						break;

					case AllFertiElements.OrganicMatter:
						componentDataSetView.Description.OrganicMatter = keyvalue.Value;
						break;

					case AllFertiElements.DryMatter:
						componentDataSetView.Description.DryMatter = keyvalue.Value;
						break;

					case AllFertiElements.C_N:
						componentDataSetView.Description.C_N = keyvalue.Value;
						break;

					case AllFertiElements.OrganicN:
						componentDataSetView.CuadernoDescription.OrganicN = keyvalue.Value;
						break;

					case AllFertiElements.NitricN:
						componentDataSetView.CuadernoDescription.NitricN = keyvalue.Value;
						break;

					case AllFertiElements.UreaN:
						componentDataSetView.CuadernoDescription.UreaN = keyvalue.Value;
						break;

					case AllFertiElements.SolubleP2o5:
						componentDataSetView.CuadernoDescription.SolubleP2O5 = keyvalue.Value;
						break;

					case AllFertiElements.Cot:
						componentDataSetView.CuadernoDescription.COT = keyvalue.Value;
						break;

					case AllFertiElements.Cd:
						componentDataSetView.CuadernoDescription.Cd = keyvalue.Value;
						break;

					case AllFertiElements.Pb:
						componentDataSetView.CuadernoDescription.Pb = keyvalue.Value;
						break;

					case AllFertiElements.Ni:
						componentDataSetView.CuadernoDescription.Ni = keyvalue.Value;
						break;

					case AllFertiElements.Hg:
						componentDataSetView.CuadernoDescription.Hg = keyvalue.Value;
						break;

					case AllFertiElements.Cr:
						componentDataSetView.CuadernoDescription.Cr = keyvalue.Value;
						break;

					default:
						break;
				}
			}

			// The livestock origin is copied only when a non-null value was recorded, so a null
			// never clears the target.
			if (ReportComponent.Instance.LivestockOrigin != null)
			{
				componentDataSetView.Description.LivestockOrigin = ReportComponent.Instance.LivestockOrigin.Value;
			}
		}
	}
}
