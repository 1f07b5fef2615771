using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.List.Unit;

namespace Lanlavik.PV.Core.Fertilizing.InputFerti
{
	/// <summary>
	/// Reading representation of FertiPlotDescription.
	/// </summary>
	/// <remarks>
	/// Using a custom derived class here allows client code to handle additional interactions.
	/// </remarks>
	public partial class FertiPlotDescriptionView : EntityViewBase<FertiPlotDescription>
	{
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Name
		{
			get { return GetValue<string>(NameProperty); }
			set { SetValue<string>(NameProperty, value); }
		}

		public void UpdateActionDataFertiPlotResult(FertiElements fertiElement, decimal? doseAfterIntake, decimal? organicIntakeDose, decimal? mineralIntakeDose)
		{
			switch (fertiElement)
			{
				case FertiElements.N:
					FertiPlotNResult.DoseAfterIntake = doseAfterIntake;
					FertiPlotNResult.OrganicIntakeDose = organicIntakeDose;
					FertiPlotNResult.MineralIntakeDose = mineralIntakeDose;
					break;

				case FertiElements.P2O5:
					FertiPlotPResult.DoseAfterIntake = doseAfterIntake;
					FertiPlotPResult.OrganicIntakeDose = organicIntakeDose;
					FertiPlotPResult.MineralIntakeDose = mineralIntakeDose;
					break;

				case FertiElements.K2O:
					FertiPlotKResult.DoseAfterIntake = doseAfterIntake;
					FertiPlotKResult.OrganicIntakeDose = organicIntakeDose;
					FertiPlotKResult.MineralIntakeDose = mineralIntakeDose;
					break;

				case FertiElements.SO3:
					FertiPlotSResult.DoseAfterIntake = doseAfterIntake;
					FertiPlotSResult.OrganicIntakeDose = organicIntakeDose;
					FertiPlotSResult.MineralIntakeDose = mineralIntakeDose;
					break;

				case FertiElements.MgO:
					FertiPlotMGResult.DoseAfterIntake = doseAfterIntake;
					FertiPlotMGResult.OrganicIntakeDose = organicIntakeDose;
					FertiPlotMGResult.MineralIntakeDose = mineralIntakeDose;
					break;

				case FertiElements.CaO:
					FertiPlotCaOResult.DoseAfterIntake = doseAfterIntake;
					FertiPlotCaOResult.OrganicIntakeDose = organicIntakeDose;
					FertiPlotCaOResult.MineralIntakeDose = mineralIntakeDose;
					break;
			}
		}

		internal Boolean BotanicalSpeciesContainsCrop(List<String> fertiBotanicalSpeciesCodes, String fertiCropSeasonKindCode, Guid cropId)
		{
			BusinessResult businessResult;
			var lookupFertiBotanicalSpeciesFilter = new LookupFertiBotanicalSpeciesFilter { LoadingLevel = LoadingLevel.ReferentialDetails };
			LookupFertiBotanicalSpeciesDataProvider.GetEntities(lookupFertiBotanicalSpeciesFilter, out businessResult);

			if (!CheckBusinessResult(businessResult))
				return false;

			lookupFertiBotanicalSpeciesFilter = new LookupFertiBotanicalSpeciesFilter { LoadingLevel = LoadingLevel.Default, Codes = fertiBotanicalSpeciesCodes };
			var fertiBotanicalSpeciesIds = new HashSet<Guid>(LookupFertiBotanicalSpeciesDataProvider.GetEntities(lookupFertiBotanicalSpeciesFilter, out businessResult).Select(item => item.Id));

			return FertilizingRule.BotanicalSpeciesContainsCrop(LookupCropDataProvider.GetEntity(cropId), fertiCropSeasonKindCode, fertiBotanicalSpeciesIds);
		}

		public RightType GetResidueRightType(Guid? cropId)
		{
			RightType rightType;

			// Must take the current crop
			if (cropId != null && LookupCropDataProvider.GetEntity(cropId.Value) != null && !IsMeadowOrFallow(cropId))
				rightType = RightType.Required;
			else rightType = RightType.Hidden;

			return rightType;
		}
		internal Boolean IsMeadowOrFallow(Guid? cropId)
		{
			if (cropId == null)
				return false;

			var crop = LookupCropDataProvider.GetEntity(cropId.Value);

			if (crop != null)
			{
				if (BotanicalSpeciesContainsCrop(new List<string> { "PPERM", "PTEMP" }, null, cropId.Value)
				   || (new List<string> { "JACH1", "JACH2" }).Contains(crop.FertiCropCode))
					return true;
			}

			return false;
		}

		internal void CalculateTheoricYield()
		{
			BeginEdit();

			Guid? femaleOccupancyCoeffLabelId = null;
			if (CornFemaleOccupancyCoeffRightType == RightType.Required && !GuidHelper.IsNullOrEmpty(CornFemaleOccupancyCoeffLabelId))
				femaleOccupancyCoeffLabelId = CornFemaleOccupancyCoeffLabelId;
			else if (RapeFemaleOccupancyCoeffRightType == RightType.Required && !GuidHelper.IsNullOrEmpty(RapeFemaleOccupancyCoeffLabelId))
				femaleOccupancyCoeffLabelId = RapeFemaleOccupancyCoeffLabelId;

			if (femaleOccupancyCoeffLabelId != null && ObjectiveYield != null && !GuidHelper.IsNullOrEmpty(YieldUnitId))
			{
				var femaleOccupancyCoeff = LookupFertiListDataDataProvider.GetEntity(femaleOccupancyCoeffLabelId.Value);

				if (femaleOccupancyCoeff != null && femaleOccupancyCoeff.Value != 0)
				{
					LookupUnit yieldUnit = LookupUnitDataProvider.GetEntity(YieldUnitId.Value);
					TheoricYield = FertilizingRule.CalculateTheoricYield(ObjectiveYield.Value, yieldUnit, femaleOccupancyCoeff);
				}
				else TheoricYield = null;
			}
			else
				TheoricYield = null;
		}

		public Boolean CropIsSugarBeetOrChicory(Guid? cropId)
		{
			if (GuidHelper.IsNullOrEmpty(cropId))
				return false;

			var isSugarBeetOrChicoryBotanicalSpecies = new List<String> { "BETTS", "CHICOS", "CHICOP", "CHICOT" };

			var crop = LookupCropDataProvider.GetEntity(cropId.Value);

			if (crop != null && isSugarBeetOrChicoryBotanicalSpecies.Contains(crop.FertiCropCode))
				return true;

			return false;
		}

		private void UsefulTankProperty_Changing(Object sender, UpdatablePropertyChangingEventArgs<FertiPlotDescription, FertiPlotDescriptionView, int?> e)
		{
			if (e.ProposedValue != null)
				ConsistencyRule.CheckNumberRange(value: e.ProposedValue.Value,
												 minimumValue: 20,
												 maximumValue: 350,
												 entity: e.EntityView.Entity,
												 propertyName: e.Property.Name,
												 businessResult: e.BusinessResult);
		}

		private void CoarseSiltProperty_Changing(Object sender, UpdatablePropertyChangingEventArgs<FertiPlotDescription, FertiPlotDescriptionView, Decimal?> e)
		{
			if (e.ProposedValue != null)
				ConsistencyRule.CheckNumberRange(value: e.ProposedValue.Value,
												 minimumValue: 1,
												 maximumValue: 999,
												 entity: e.EntityView.Entity,
												 propertyName: e.Property.Name,
												 businessResult: e.BusinessResult);
		}

		private void FineSiltProperty_Changing(Object sender, UpdatablePropertyChangingEventArgs<FertiPlotDescription, FertiPlotDescriptionView, Decimal?> e)
		{
			if (e.ProposedValue != null)
				ConsistencyRule.CheckNumberRange(value: e.ProposedValue.Value,
												 minimumValue: 1,
												 maximumValue: 999,
												 entity: e.EntityView.Entity,
												 propertyName: e.Property.Name,
												 businessResult: e.BusinessResult);
		}

		private void H2OpHProperty_Changing(Object sender, UpdatablePropertyChangingEventArgs<FertiPlotDescription, FertiPlotDescriptionView, Decimal?> e)
		{
			if (e.ProposedValue != null)
				ConsistencyRule.CheckNumberRange(value: e.ProposedValue.Value,
												 minimumValue: 0,
												 maximumValue: 14,
												 entity: e.EntityView.Entity,
												 propertyName: e.Property.Name,
												 businessResult: e.BusinessResult);
		}

		private void ObjectiveYieldProperty_Changing(Object sender, UpdatablePropertyChangingEventArgs<FertiPlotDescription, FertiPlotDescriptionView, decimal?> e)
		{
			bool yieldValueIsNotNull = e.ProposedValue != null;
			bool formulaTypeIsXCAUPrairie = (e.EntityView.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUPrairie);

			if (!yieldValueIsNotNull && formulaTypeIsXCAUPrairie)
			{
				var meadowFarmingModes = e.EntityView.MeadowFarmingModes;

				if (meadowFarmingModes.Validate(CultureInfo.CurrentCulture))
					meadowFarmingModes.EndEdit();
				else
					e.CancelValue = true;
			}
		}

		private void LittleStoneContentProperty_Changing(Object sender, UpdatablePropertyChangingEventArgs<FertiPlotDescription, FertiPlotDescriptionView, decimal?> e)
		{
			if (e.ProposedValue != null)
				ConsistencyRule.CheckNumberRange(value: e.ProposedValue.Value,
												 minimumValue: 0,
												 maximumValue: 100,
												 entity: e.EntityView.Entity,
												 propertyNameResourceId: "Core.Fertilizing.InputFertiForm.LittleStoneContent",
												 businessResult: e.BusinessResult);
		}

		private void IrrigationQuantityProperty_Changing(Object sender, UpdatablePropertyChangingEventArgs<FertiPlotDescription, FertiPlotDescriptionView, decimal?> e)
		{
			// Variation in R7.2 SP2 : control only if country is France
			if (FunctionManagerClientHelper.GetSolutionCountryCode().Equals("FR", StringComparison.OrdinalIgnoreCase))
			{
				if (FertilizingRule.CheckIrrigationValue(IsIrrigatedRightType, e.ProposedValue, 400) == false)
				{
					e.BusinessResult.AddError(() => (IrrigationQuantity), BusinessErrorKindsPV.FieldRef.Required, "Core.Fertilizing.Message.IrrigationQuantityRequiredMessage", ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.Millimeter"));
				}
			}
		}

		private void IrrigationConcentrationNO3Property_Changing(Object sender, UpdatablePropertyChangingEventArgs<FertiPlotDescription, FertiPlotDescriptionView, decimal?> e)
		{
			// Variation in R7.2 SP2 : control only if country is France
			if (FunctionManagerClientHelper.GetSolutionCountryCode().Equals("FR", StringComparison.OrdinalIgnoreCase))
			{
				if (!FertilizingRule.CheckIrrigationValue(IsIrrigatedRightType, e.ProposedValue, 300))
				{
					e.BusinessResult.AddError(() => (IrrigationConcentrationNO3), BusinessErrorKindsPV.FieldRef.Required, "Core.Fertilizing.Message.IrrigationConcentrationNO3RequiredMessage", ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.MilligramPerLiter"));
				}
			}
		}

		private void MeadowFarmingModeYieldProperty_Changing(Object sender, UpdatablePropertyChangingEventArgs<MeadowFarmingMode, MeadowFarmingModeView, decimal?> e)
		{
			const Int32 kgPerTon = 1000;

			if (YieldUnitId == null)
				return;

			var unit = Module.InstanceFor(LookupUnitDataProvider.ApplicationDescription).GetEntity(YieldUnitId.Value);

			if (unit != null)
			{
				var maximumAllowedValue = ((ObjectiveYield * unit.Conversion) / kgPerTon);
				if (!FertilizingRule.CheckMeadowFarmingModeYield(e.ProposedValue, maximumAllowedValue))
					e.BusinessResult.AddError(BusinessErrorKindsPV.FieldRef.Consistency, "Core.Fertilizing.Message.MeadowFarmingModeYieldError", String.Format(CultureInfo.CurrentUICulture, "{0:0.##}", maximumAllowedValue));
			}
		}

		private void AnalysisProperties_Changing(Object sender, UpdatablePropertyChangingEventArgs<FertiPlotDescription, FertiPlotDescriptionView, decimal?> e)
		{
			if (e.ProposedValue != null)
				ConsistencyRule.CheckNumberRange(value: e.ProposedValue.Value,
												 minimumValue: 0,
												 maximumValue: 100,
												 entity: e.EntityView.Entity,
												 propertyName: e.Property.Name,
												 businessResult: e.BusinessResult);
		}

		private void PreviousDestructionDateProperty_Changing(Object sender, UpdatablePropertyChangingEventArgs<FertiPlotDescription, FertiPlotDescriptionView, DateTime?> e)
		{
			if (e.ProposedValue != null)
			{
				DateTime minimumValue = new DateTime(e.EntityView.HarvestYearCode.Value - 3, 09, 01);
				DateTime maximumValue = new DateTime(e.EntityView.HarvestYearCode.Value + 1, 08, 31);

				if (!ConsistencyRule.CheckDateBetween(e.ProposedValue.Value, minimumValue, maximumValue))
				{
					e.BusinessResult.EntitiesRef[e.EntityView.Entity].PropertiesRef[nameof(PreviousDestructionDate)].Violations
						.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Warning, "Core.Fertilizing.Message.PreviousDestructionDateErrorMessage",
										 minimumValue.ToString("d", CultureInfo.CurrentCulture),
										 maximumValue.ToString("d", CultureInfo.CurrentCulture));
				}
			}
		}

		private void PenultimateDestructionDateProperty_Changing(Object sender, UpdatablePropertyChangingEventArgs<FertiPlotDescription, FertiPlotDescriptionView, DateTime?> e)
		{
			if (e.ProposedValue != null)
			{
				DateTime minimumValue = new DateTime(e.EntityView.HarvestYearCode.Value - 3, 09, 01);
				DateTime maximumValue = new DateTime(e.EntityView.HarvestYearCode.Value + 1, 08, 31);

				if (!ConsistencyRule.CheckDateBetween(e.ProposedValue.Value, minimumValue, maximumValue))
				{
					e.BusinessResult.EntitiesRef[e.EntityView.Entity].PropertiesRef[nameof(PenultimateDestructionDate)].Violations
						.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Warning, "Core.Fertilizing.Message.PenultimateDestructionDateErrorMessage",
										 minimumValue.ToString("d", CultureInfo.CurrentCulture),
										 maximumValue.ToString("d", CultureInfo.CurrentCulture));
				}
			}
		}

		private void UndersownCropDestructionDateProperty_Changing(Object sender, UpdatablePropertyChangingEventArgs<FertiPlotDescription, FertiPlotDescriptionView, DateTime?> e)
		{
			if (e.ProposedValue != null)
			{
				DateTime minimumValue = new DateTime(e.EntityView.HarvestYearCode.Value - 2, 09, 01);
				DateTime maximumValue = new DateTime(e.EntityView.HarvestYearCode.Value + 1, 08, 31);

				e.CancelValue = !ConsistencyRule.CheckDateBetween(e.ProposedValue.Value, minimumValue, maximumValue);
			}
		}

		private void CECProperty_Changing(Object sender, UpdatablePropertyChangingEventArgs<FertiPlotDescription, FertiPlotDescriptionView, Decimal?> e)
		{
			if (e.ProposedValue != null)
				ConsistencyRule.CheckNumberRange(value: e.ProposedValue.Value,
												 minimumValue: 1,
												 maximumValue: 999,
												 entity: e.EntityView.Entity,
												 propertyName: e.Property.Name,
												 businessResult: e.BusinessResult);
		}

		private void ResiduAnalysisDateProperty_Changing(Object sender, UpdatablePropertyChangingEventArgs<FertiPlotDescription, FertiPlotDescriptionView, DateTime?> e)
		{
			// consistency rules activated only for user actions and not for actions made when data are read
			if (e.PropertyChangeTrigger == PropertyChangeTrigger.InitializationOfEntityView)
				return;

			e.BusinessResult.Merge(FertilizingRule.CheckResiduAnalysisDate(e.EntityView.Entity, e.ProposedValue));
		}

		private void NBalanceStartingDateProperty_Changing(Object sender, UpdatablePropertyChangingEventArgs<FertiPlotDescription, FertiPlotDescriptionView, DateTime?> e)
		{
			// consistency rules activated only for user actions and not for actions made when data are read
			if (e.PropertyChangeTrigger == PropertyChangeTrigger.InitializationOfEntityView)
				return;
			var fertilizingRule = new FertilizingRule();
			e.BusinessResult.Merge(fertilizingRule.CheckNBalanceStartingDate(e.EntityView.Entity, e.ProposedValue));
			e.BusinessResult.Merge(fertilizingRule.CheckDfaDri(e.EntityView.Entity, e.ProposedValue));
		}

		private void HarvestingDateProperty_Changing(Object sender, UpdatablePropertyChangingEventArgs<FertiPlotDescription, FertiPlotDescriptionView, DateTime?> e)
		{
			// consistency rules activated only for user actions and not for actions made when data are read
			if (e.PropertyChangeTrigger == PropertyChangeTrigger.InitializationOfEntityView)
				return;

			// calculate the new EndingAbsorbDate
			DateTime? endingAbsorbDate = null;
			if (e.CurrentValue != null && e.ProposedValue != null && e.EntityView.Entity.EndingAbsorbDate != null)
			{
				var diffOfDate = e.CurrentValue.Value - e.EntityView.Entity.EndingAbsorbDate.Value;
				endingAbsorbDate = e.ProposedValue.Value.Subtract(diffOfDate);
			}

			// check the rule with the new EndingAbsorbDate value
			e.BusinessResult.Merge(new FertilizingRule().CheckHarvestingDate(e.EntityView.Entity, e.ProposedValue, endingAbsorbDate));
		}
	}
}
