/*
 * Validation and default-value rules for farms and their per-harvest-year children (PER records,
 * benefits, OAD records and technician infos), plus Cuaderno and specification data. The check
 * methods record violations in a BusinessResult instead of throwing. The static check methods each
 * build and return a new result, while the instance CheckRequiredFields writes into the result the
 * caller passes in. CheckBenefit combines a start/end date ordering check with
 * CheckRequiredBenefitFields by merging the two results. The Initialize methods change the given
 * entity in place, replacing its collections with empty ones and adding per-year children for the
 * given harvest year ids.
 */
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Third.Farm.Cuaderno;
using Lanlavik.PV.Common.Third.Farm.OAD;
using Lanlavik.Rights;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Lanlavik.PV.Core.Third.Farm
{
	public class FarmRule : ThirdRule
	{
		public void CheckRequiredFields(Lanlavik.PV.Common.Third.Farm.Farm farm, bool allowFarmGroupNameError, CustomerKind customerKind, BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(farm, "farm");
			ParameterHelper.CheckNullParameter(customerKind, "customerKind");
			if (businessResult == null)
			{
				businessResult = new Lanlavik.Data.BusinessResult();
			}
			// The company and farm group name checks run only for customer kinds other than
			// WithoutClient; the farm name and city checks below run for every kind.
			if (customerKind != CustomerKind.WithoutClient)
			{
				if (GuidHelper.IsNullOrEmpty(farm.Description.CompanyId))
				{
					// The violation is attached along the object path farm, Description,
					// CompanyId, so it is tied to that nested property and not to the farm as a
					// whole.
					businessResult.EntitiesRef[farm].PropertiesRef["Description"].EntityChildRef[farm.Description].PropertiesRef["CompanyId"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error, "Core.Third.Farm.Message.CompanyRequired");
				}
				// A whitespace-only name counts as missing: "  " trims to "" and fails. Even when
				// the name is missing, the error is recorded only if allowFarmGroupNameError is
				// true.
				if (string.IsNullOrEmpty(farm.Description.FarmGroupName) || string.IsNullOrEmpty(farm.Description.FarmGroupName.Trim()))
				{
					if (allowFarmGroupNameError)
					{
						businessResult.EntitiesRef[farm].PropertiesRef["Description"].EntityChildRef[farm.Description].PropertiesRef["FarmGroupName"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error, "Core.Third.Farm.Message.FarmGroupNameRequired");
					}
				}
			}
			if (string.IsNullOrEmpty(farm.ThirdDescription.Name) || string.IsNullOrEmpty(farm.ThirdDescription.Name.Trim()))
			{
				businessResult.EntitiesRef[farm].PropertiesRef["ThirdDescription"].EntityChildRef[farm.ThirdDescription].PropertiesRef["Name"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error, "Core.Third.Farm.Message.FarmNameRequired");
			}
			if (string.IsNullOrEmpty(farm.ThirdDescription.PostalAddress.CityId) || string.IsNullOrEmpty(farm.ThirdDescription.PostalAddress.CityId.Trim()))
			{
				businessResult.EntitiesRef[farm].PropertiesRef["ThirdDescription"].EntityChildRef[farm.ThirdDescription].PropertiesRef["PostalAddress"].EntityChildRef[farm.ThirdDescription.PostalAddress].PropertiesRef["CityId"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error, "Core.Third.Farm.Message.CityCodeRequired");
			}
		}
		/// <summary>
		/// A null or empty identification yields no error. Each other value is checked only for
		/// France (the pattern below), Germany and Denmark (at most 20 characters) and Austria
		/// (exactly 11 characters), and other countries pass unchecked. farmDescription only names
		/// the property the error is attached to. For example, "12A345678" passes for France but
		/// "12C345678" fails, because the third character must be a digit, A or B.
		/// </summary>
		public static BusinessResult CheckPACIdentification(FarmDescription farmDescription, string newPACIdentification, ManagedCountry country)
		{
			BusinessResult businessResult = new Lanlavik.Data.BusinessResult();
			if (!string.IsNullOrEmpty(newPACIdentification))
			{
				// The pattern is anchored, so the whole value must be exactly nine characters
				// matching it. The timeout guards against slow matching.
				if (country == ManagedCountry.France && !new Regex("^[0-9]{2}[0-9AB][0-9]{6}\\z", RegexOptions.None, TimeSpan.FromMilliseconds(100.0)).IsMatch(newPACIdentification))
				{
					businessResult.AddError(() => farmDescription.PACIdentification, BusinessErrorKindsPV.FieldRef.InputFormat, "Core.Third.Farm.Message.PACIdentificationConsistencyError");
				}
				if (country == ManagedCountry.Germany || country == ManagedCountry.Denmark)
				{
					if (newPACIdentification.Length > 20)
					{
						businessResult.AddError(() => farmDescription.PACIdentification, BusinessErrorKindsPV.FieldRef.InputFormat, "Core.Third.Farm.Message.PACIdentificationConsistencyError");
					}
				}
				if (country == ManagedCountry.Austria && newPACIdentification.Length != 11)
				{
					businessResult.AddError(() => farmDescription.PACIdentification, BusinessErrorKindsPV.FieldRef.InputFormat, "Core.Third.Farm.Message.PACIdentificationConsistencyError");
				}
			}
			return businessResult;
		}
		/// <summary>
		/// Both values are optional, and an unset value is not checked. A set value must fall
		/// within the 0 to 5 range enforced by ConsistencyRule.CheckNumberRange.
		/// </summary>
		public static BusinessResult CheckFarmPER(FarmPER farmPER)
		{
			BusinessResult businessResult = new Lanlavik.Data.BusinessResult();
			if (farmPER.DryMatterBalanceMarginError.HasValue)
			{
				ConsistencyRule.CheckNumberRange(farmPER.DryMatterBalanceMarginError.Value, 0.0m, 5.0m, farmPER, "DryMatterBalanceMarginError", businessResult);
			}
			if (farmPER.ConservationLoss.HasValue)
			{
				ConsistencyRule.CheckNumberRange(farmPER.ConservationLoss.Value, 0.0m, 5.0m, farmPER, "ConservationLoss", businessResult);
			}
			return businessResult;
		}
		/// <summary>
		/// Any collections already on newFarm are replaced, so this is meant for a new farm. FarmId
		/// is copied from newFarm.Id, which must already be set. Each non-null harvest year id adds
		/// one PER, one benefit and one OAD entry, and null ids are skipped. For example, ids {A,
		/// null, B} give two entries in each collection.
		/// </summary>
		public static void InitializeDefaultValues(Lanlavik.PV.Common.Third.Farm.Farm newFarm, FarmGroup farmGroup, DefaultFilterSettings defaultFilterSettings, IEnumerable<Guid?> harvestYearIds = null)
		{
			newFarm.FarmerIds = new List<Farmer>();
			newFarm.FarmPERs = new FarmPERCollection();
			newFarm.FarmBenefits = new FarmBenefitCollection();
			newFarm.FarmPLVH = new FarmPLVH();
			newFarm.FarmOADs = new List<FarmOAD>();
			if (harvestYearIds != null)
			{
				foreach (Guid? current in harvestYearIds)
				{
					if (current.HasValue)
					{
						newFarm.FarmPERs.Add(new FarmPER
						{
							HarvestYearId = current.Value,
							FarmId = newFarm.Id
						});
						newFarm.FarmBenefits.Add(new FarmBenefit
						{
							HarvestYearId = current.Value,
							Benefits = new BenefitCollection()
						});
						newFarm.FarmOADs.Add(new FarmOAD
						{
							HarvestYearId = current.Value,
							FarmId = newFarm.Id,
							TechnicianInfos = new List<FarmOADTechnicianInfo>()
						});
					}
				}
			}
			// A new SupportId is generated on every call.
			newFarm.Description.SupportId = Guid.NewGuid();
			if (farmGroup != null)
			{
				if (!string.IsNullOrEmpty(farmGroup.Name))
				{
					newFarm.Description.FarmGroupName = farmGroup.Name;
				}
				if (!GuidHelper.IsNullOrEmpty(farmGroup.Id))
				{
					newFarm.Description.FarmGroupId = farmGroup.Id;
				}
				if (!GuidHelper.IsNullOrEmpty(farmGroup.CompanyId))
				{
					newFarm.Description.CompanyId = farmGroup.CompanyId;
				}
				if (!string.IsNullOrEmpty(farmGroup.CustomerId))
				{
					newFarm.Description.FarmGroupCustomerId = farmGroup.CustomerId;
				}
				// The OAD client kinds overwrite the customer id copied just above; the default
				// case keeps farmGroup.CustomerId, or empty when it has none.
				switch (farmGroup.OrganismClientKind)
				{
				case OrganismClientKinds.ClientOad:
					newFarm.Description.FarmGroupCustomerId = defaultFilterSettings.MobileOnlyOADCustomerId;
					break;
				case OrganismClientKinds.ClientWithoutOad:
					newFarm.Description.FarmGroupCustomerId = defaultFilterSettings.MobileOnlyCustomerId;
					break;
				default:
					newFarm.Description.FarmGroupCustomerId = farmGroup.CustomerId ?? string.Empty;
					break;
				}
			}
			newFarm.Description.IsOADPaperOption = 0;
			// This replaces any existing ThirdKind with one where only IsEffluentProducerReceiver
			// is set.
			newFarm.ThirdDescription.ThirdKind = new Lanlavik.PV.Common.Third.ThirdKind { IsEffluentProducerReceiver = true };
			newFarm.DataCharacteristics = new List<DataCharacteristic>();
			newFarm.CuadernoInfo = new CuadernoInfo();
			newFarm.CuadernoInfo.PreventiveMeasureInfo = new List<PreventiveMeasureInfo>();
		}
		/// <summary>
		/// The result is true when no farm has a positive SyncBasketCount, so an empty list gives
		/// true.
		/// </summary>
		public static bool CheckFarmIsInSyncBacket(List<Lanlavik.PV.Common.Third.Farm.Farm> farms)
		{
			return !farms.Any((Lanlavik.PV.Common.Third.Farm.Farm item) => item.Description.SyncBasketCount > 0);
		}
		/// <summary>
		/// StartDate is the local current time, and the starting labor is the caller's
		/// currentThirdId.
		/// </summary>
		public static void InitializeFarmBenefitDefaultValues(Benefit newBenefit, Guid currentThirdId, Guid harvestYearId, Guid farmId)
		{
			newBenefit.StartDate = DateTime.Now;
			newBenefit.StartCompanyLaborId = currentThirdId;
            newBenefit.HarvestYearId = harvestYearId;
			newBenefit.FarmId = farmId;
		}
        public static void InitializeFarmOADDefaultValues(FarmOAD newOAD, Guid harvestYearId, Guid farmId)
        {
            // An empty harvestYearId leaves the existing value on newOAD. The technician list is
            // always replaced with an empty one.
            if (!GuidHelper.IsNullOrEmpty(harvestYearId))
            {
                newOAD.HarvestYearId = harvestYearId;
            }
            newOAD.FarmId = farmId;
            newOAD.TechnicianInfos = new List<FarmOADTechnicianInfo>();
        }
        public static void InitializeFarmTechnicianOADDefaultValues(FarmOADTechnicianInfo newOADTechnicianInfo, Guid? currentCompanyLaborId)
		{
			// With no current company labor, MainTechnicianId keeps whatever value it had.
			if (currentCompanyLaborId.HasValue)
			{
				newOADTechnicianInfo.MainTechnicianId = currentCompanyLaborId.Value;
			}
		}
		/// <summary>
		/// A finished benefit gets its end stamped with the current local time and currentThirdId.
		/// An unfinished one has both cleared, so reopening a benefit erases the earlier end. The
		/// same instance is returned.
		/// </summary>
		public static Benefit FinalizeFarmBenefit(Benefit updatingEntity, Guid currentThirdId)
		{
			if (updatingEntity.IsFinished)
			{
				updatingEntity.EndDate = DateTime.Now;
				updatingEntity.EndCompanyLaborId = currentThirdId;
			}
			else
			{
				updatingEntity.EndDate = null;
				updatingEntity.EndCompanyLaborId = null;
			}
			return updatingEntity;
		}
		public static BusinessResult CheckBenefit(Benefit benefit)
		{
			BusinessResult businessResult = new Lanlavik.Data.BusinessResult();
			// The start/end ordering is checked first, and the required-field violations are then
			// merged into the same result.
			ConsistencyRule.CheckNullableDateConsistency(benefit.StartDate, benefit.EndDate, benefit, "StartDate", "EndDate", "Core.Third.Farm.Message.StartAndEndDateConsistencyError", businessResult, DateComparisonType.Before);
			businessResult.Merge(FarmRule.CheckRequiredBenefitFields(benefit));
			return businessResult;
		}
		public static BusinessResult CheckOADTechnicianInfo(FarmOADTechnicianInfo f, FarmOAD oad)
		{
			BusinessResult businessResult = new BusinessResult();
			if (GuidHelper.IsNullOrEmpty(f.PartnerId))
			{
				businessResult.AddError(() => f.PartnerId, BusinessErrorKindsPV.FieldRef.Required, "Core.Third.Farm.Message.OADPartnerRequired");
			}
			if (GuidHelper.IsNullOrEmpty(f.MainTechnicianId))
			{
				businessResult.AddError(() => f.MainTechnicianId, BusinessErrorKindsPV.FieldRef.Required, "Core.Third.Farm.Message.OADMainTechnicianRequired");
			}
			// f is expected to be one of oad.TechnicianInfos, so it counts itself once. A count
			// above 1 means another entry shares both ContractId and PartnerId: for example, [f,
			// g] with g matching both gives 2 and an error. The check is skipped when oad or its
			// list is null.
			if (oad != null && oad.TechnicianInfos != null && oad.TechnicianInfos.Count((FarmOADTechnicianInfo item) => GuidHelper.IsEqual(item.ContractId, f.ContractId) && GuidHelper.IsEqual(item.PartnerId, f.PartnerId)) > 1)
			{
				businessResult.AddError(() => f.ContractId, BusinessErrorKindsPV.FieldRef.Required, "Core.Third.Farm.Message.OADManyIdenticalContractError");
			}
			return businessResult;
		}
		public static BusinessResult CheckRequiredBenefitFields(Benefit benefit)
		{
			BusinessResult businessResult = new Lanlavik.Data.BusinessResult();
			// A BenefitKindId of 0 is treated as unset.
			if (benefit.BenefitKindId == 0)
			{
				businessResult.AddError(() => benefit.BenefitKindId, BusinessErrorKindsPV.FieldRef.Required, "Core.Third.Farm.Message.BenefitKindRequired");
			}
			if (!benefit.StartDate.HasValue)
			{
				businessResult.AddError(() => benefit.StartDate, BusinessErrorKindsPV.FieldRef.Required, "Core.Third.Farm.Message.BenefitStartDateRequired");
			}
			// The end date and end labor are required only once the benefit is finished, matching
			// what FinalizeFarmBenefit stamps.
			if (benefit.IsFinished)
			{
				if (!benefit.EndDate.HasValue)
				{
					businessResult.AddError(() => benefit.EndDate, BusinessErrorKindsPV.FieldRef.Required, "Core.Third.Farm.Message.BenefitStartDateRequired");
				}
				if (GuidHelper.IsNullOrEmpty(benefit.EndCompanyLaborId))
				{
					businessResult.AddError(() => benefit.EndCompanyLaborId, BusinessErrorKindsPV.FieldRef.Required, "Core.Third.Farm.Message.BenefitEndCompanyLaborRequired");
				}
			}
			return businessResult;
		}
		public static BusinessResult CheckRequiredCuadernoFields(CuadernoInfo cuadernoInfo, Function rightSiex)
		{
			BusinessResult businessResult = new Lanlavik.Data.BusinessResult();
			// The autonomous community is required only when the SIEX right is Manage; any other
			// right type returns an empty result.
			if (rightSiex.RightType == RightType.Manage)
			{
				if (!cuadernoInfo.AutonomousCommunityId.HasValue)
				{
					businessResult.AddError(() => cuadernoInfo.AutonomousCommunityId, BusinessErrorKindsPV.FieldRef.Required, "Core.Third.Farm.Message.AutonomousCommunityRequired");
				}
			}
			return businessResult;
		}
		/// <summary>
		/// This resets the specification to no specification and an empty contract number.
		/// </summary>
		public static void InitializeDefaultValues(FarmSpecification spec)
		{
			spec.SpecificationId = Guid.Empty;
			spec.ContractNumber = string.Empty;
		}
	}
}
