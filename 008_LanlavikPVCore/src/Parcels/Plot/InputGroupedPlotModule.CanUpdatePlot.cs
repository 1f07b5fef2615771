/*
 * Decides, for the info level chosen in GroupedPlotFilter, whether the current grouped plot holds
 * enough data for an update to be applied. Most CanUpdatePlot properties return false outside
 * their own level and true once at least one of that level's fields is set; the description check
 * behaves differently. CheckErrors re-files the violations of a business result under the current
 * entity, or under its PAC or Mileos child, drops repeated messages and hands the result to
 * CheckBusinessResult. UpdateEntityWithCrop copies crop-derived values from the crop lookup. Two
 * view commands open the objective yield calculator, writing its results back into the item, and
 * show an information message.
 */
#region Imports

using System;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Parcels.Plot.InputGroupedPlot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;

#endregion

namespace Lanlavik.PV.Core.Parcels.Plot
{
   public partial class InputGroupedPlotModule : UIItemModule<GroupedPlot, InputGroupedPlot.GroupedPlotView>
   {
      #region Properties

      /// <summary>
      /// This check is not limited to the Description level. When the level is another one, or
      /// every listed field is empty at Description level, it falls back to the group: a non-empty
      /// PlotsGroup gives true, otherwise only a CropCycleStartDate does. For example, at level
      /// Soil with no group and no start date it returns false; at Description level with a Comment
      /// set it returns true without looking at the group.
      /// </summary>
      private bool CanUpdatePlotDescription
      {
         get
         {
            if (this.GroupedPlotFilter.InfoLevel != GroupedPlotInfoLevel.Description ||
                (!this.CurrentItem.IsletId.HasValue &&
                 !this.CurrentItem.BlockNumber.IsNotNullOrEmpty() &&
                 !this.CurrentItem.FarmingPracticeId.HasValue &&
                 !this.CurrentItem.OrganicAgricultureConductId.HasValue &&
                 !this.CurrentItem.Comment.IsNotNullOrEmpty() &&
                 !this.CurrentItem.FertilizerDiaryComment.IsNotNullOrEmpty() &&
                 !this.CurrentItem.PhytoDiaryComment.IsNotNullOrEmpty() &&
                 !this.CurrentItem.IsSensitiveArea.HasValue &&
                 !this.CurrentItem.ProtectionKindId.HasValue &&
                 !this.CurrentItem.IrrigationKindId.HasValue &&
                 !this.CurrentItem.OADPhytoKindIds.Any()))
            {
               if (!this.CurrentItem.PlotsGroup.IsNotNullOrEmpty())
               {
                  return this.CurrentItem.CropCycleStartDate.HasValue;
               }
            }

            return true;
         }
      }

      /// <summary>
      /// True only at Soil level with at least one of the eight soil fields set, and false at any
      /// other level. A nullable flag such as IsDrained counts as set even when it holds false,
      /// because only HasValue is tested.
      /// </summary>
      private bool CanUpdatePlotSoil
      {
         get
         {
            if (this.GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.Soil)
            {
               if (!this.CurrentItem.SoilKindId.HasValue &&
                   !this.CurrentItem.SoilAnalysisId.HasValue &&
                   !this.CurrentItem.OADFertilizingId.HasValue &&
                   !this.CurrentItem.RemainsAnalysisDate.HasValue &&
                   !this.CurrentItem.CorrectedRemains.HasValue &&
                   !this.CurrentItem.IsDrained.HasValue &&
                   !this.CurrentItem.LeafAnalysisId.HasValue &&
                   !this.CurrentItem.IrrigationWaterAnalysisId.HasValue)
               {
                  return false;
               }

               return true;
            }

            return false;
         }
      }

      /// <summary>
      /// The MainCrop and SecondaryCrop levels share the same seven fields, so any crop, date or
      /// flag is enough. IsGrazedByDairyCows or IsExportedGrapeStalks set to false still enables
      /// the update, since HasValue is true.
      /// </summary>
      private bool CanUpdatePlotMainOrSecundaryCrop
      {
         get
         {
            if (this.GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.MainCrop ||
                this.GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.SecondaryCrop)
            {
               if (!this.CurrentItem.CropId.HasValue &&
                   !this.CurrentItem.SowingDate.HasValue &&
                   !this.CurrentItem.HarvestingDate.HasValue &&
                   !this.CurrentItem.ResiduesId.HasValue &&
                   !this.CurrentItem.RegrowthId.HasValue &&
                   !this.CurrentItem.IsGrazedByDairyCows.HasValue &&
                   !this.CurrentItem.IsExportedGrapeStalks.HasValue)
               {
                  return false;
               }

               return true;
            }

            return false;
         }
      }

      /// <summary>
      /// At either undersown level, a CropId or a NextCropId is enough. Other fields of the item
      /// are not considered.
      /// </summary>
      private bool CanUpdatePlotUndersownCrop
      {
         get
         {
            if (this.GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.UndersownCropNext ||
                this.GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.UndersownCropFall)
            {
               if (!this.CurrentItem.CropId.HasValue &&
                   !this.CurrentItem.NextCropId.HasValue)
               {
                  return false;
               }

               return true;
            }

            return false;
         }
      }

      /// <summary>
      /// LogBook level. CuadernoCropKind counts as set when it differs from None, and CoverKindIds
      /// counts as set only when it is non-empty. Text fields count only when they are non-empty.
      /// </summary>
      private bool CanUpdatePlotCuadernoDeCampo
      {
         get
         {
            if (this.GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.LogBook)
            {
               if (!this.CurrentItem.AdviceModeId.HasValue &&
                   !this.CurrentItem.SpecificAreaKindId.HasValue &&
                   !this.CurrentItem.WaterPointName.IsNotNullOrEmpty() &&
                   !this.CurrentItem.IsWaterPointIncluded.HasValue &&
                   !this.CurrentItem.WaterPointDistance.HasValue &&
                   !this.CurrentItem.AgriculturalActivityDetailId.HasValue &&
                   !this.CurrentItem.SustainableManagement.HasValue &&
                   this.CurrentItem.CuadernoCropKind == CuadernoCropKind.None &&
                   !this.CurrentItem.CoverKindIds.IsNotNullOrEmpty())
               {
                  return false;
               }

               return true;
            }

            return false;
         }
      }

      /// <summary>
      /// FarmBook level. Text fields such as PlannedRotation count only when they are non-empty.
      /// Numeric and date fields count as soon as they have a value, zero included.
      /// </summary>
      private bool CanUpdatePlotFarmBook
      {
         get
         {
            if (this.GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.FarmBook)
            {
               if (!this.CurrentItem.ProductionKindId.HasValue &&
                   !this.CurrentItem.NCropNeed.HasValue &&
                   !this.CurrentItem.PlannedRotation.IsNotNullOrEmpty() &&
                   !this.CurrentItem.NFarmLaborMineralisation.HasValue &&
                   !this.CurrentItem.NGreenFertilizer.HasValue &&
                   !this.CurrentItem.NIrrigation.HasValue &&
                   !this.CurrentItem.BloomingDate.HasValue &&
                   !this.CurrentItem.PhytoPreventiveMeasure.IsNotNullOrEmpty() &&
                   !this.CurrentItem.SoilConservation.IsNotNullOrEmpty())
               {
                  return false;
               }

               return true;
            }

            return false;
         }
      }

      /// <summary>
      /// At PAC level, only the PAC crop decides. PlotPAC is read without a null test, so it must
      /// exist whenever this level is selected.
      /// </summary>
      private bool CanUpdatePlotPAC
      {
         get
         {
            if (this.GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.PAC)
            {
               return this.CurrentItem.PlotPAC.PACCropId.HasValue;
            }

            return false;
         }
      }

      /// <summary>
      /// For example, with common crop 5, an item crop of 5 and nothing else set, the result is
      /// false; an item crop of 7 gives true. With no common crop, any item crop gives true.
      /// ParcelNumber counts only when it is non-empty.
      /// </summary>
      private bool CanUpdatePlotPER
      {
         get
         {
            if (this.GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.PER)
            {
               // The OFAG crop counts as empty when the item has none (the update only sets a
               // chosen crop), or when it equals the common crop. A value equal to the common
               // crop therefore does not enable the update by itself.
               if ((this.GroupedPlotFilter.CommonOFAGCropId.HasValue || !this.CurrentItem.PlotPER.OFAGCropId.HasValue) &&
                   (!this.GroupedPlotFilter.CommonOFAGCropId.HasValue || !this.CurrentItem.PlotPER.OFAGCropId.HasValue || this.GroupedPlotFilter.CommonOFAGCropId.Value == this.CurrentItem.PlotPER.OFAGCropId.Value) &&
                   !this.CurrentItem.PlotPER.PreviousOrUndersownCropId.HasValue &&
                   !this.CurrentItem.PlotPER.OFAGCropSowingKindId.HasValue &&
                   !this.CurrentItem.PlotPER.PreviousOrUndersownCropSowingKindId.HasValue &&
                   !this.CurrentItem.PlotPER.NormCropId.HasValue &&
                   !this.CurrentItem.PlotPER.StandardYield.HasValue &&
                   !this.CurrentItem.PlotPER.CustomYield.HasValue &&
                   !this.CurrentItem.PlotPER.N.HasValue &&
                   !this.CurrentItem.PlotPER.P.HasValue &&
                   String.IsNullOrEmpty(this.CurrentItem.PlotPER.ParcelNumber) &&
                   !this.CurrentItem.PlotPER.ContractYear.HasValue &&
                   !this.CurrentItem.PlotPER.FruitTreeHighStalkNumber.HasValue &&
                   !this.CurrentItem.PlotPER.IsolatedTreeNumber.HasValue &&
                   !this.CurrentItem.PlotPER.IsLandToBuild.HasValue)
               {
                  return false;
               }

               return true;
            }

            return false;
         }
      }

      /// <summary>
      /// A non-null Specifications value enables the update even if it holds no entries.
      /// </summary>
      private bool CanUpdatePlotSpecification
      {
         get
         {
            return this.GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.Specification && this.CurrentItem.Specifications != null;
         }
      }

      /// <summary>
      /// At AdditionalInformation level, only a non-empty holding reference enables the update.
      /// </summary>
      private bool CanUpdatePlotAdditionalInfo
      {
         get
         {
            return this.GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.AdditionalInformation && this.CurrentItem.HoldingReference.IsNotNullOrEmpty();
         }
      }

      /// <summary>
      /// Either ZNT reduction differing from NotSpecified is enough. Both must be NotSpecified for
      /// the result to be false.
      /// </summary>
      private bool CanUpdatePlotZNTInfo
      {
         get
         {
            return this.GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.ZNT &&  (this.CurrentItem.ZntReductionAqua != ZNTReductionAqua.NotSpecified || this.CurrentItem.ZntReductionResident != ZNTReductionResident.NotSpecified);
         }
      }

      /// <summary>
      /// The two constructor fields are compared with null, so an empty string counts as set here.
      /// Elsewhere in this class, text fields go through IsNotNullOrEmpty instead.
      /// </summary>
      private bool CanUpdatePlotMileos
      {
         get
         {
            if (this.GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.Mileos)
            {
               if (this.CurrentItem.PlotMileos.WeatherStationConstructor == null
                  && this.CurrentItem.PlotMileos.StationConstructorCode == null
                  && !this.CurrentItem.PlotMileos.Raising30PercentDate.HasValue
                  && !this.CurrentItem.PlotMileos.ActiveGrowthDate.HasValue
                  && !this.CurrentItem.PlotMileos.StabilizedGrowthDate.HasValue
                  && !this.CurrentItem.PlotMileos.HaulmSenescenceDate.HasValue
                  && !this.CurrentItem.PlotMileos.HaulmStrippingDate.HasValue
                  && !this.CurrentItem.PlotMileos.ObservationDate.HasValue
                  && !this.CurrentItem.PlotMileos.MileosTechnicianId.HasValue)
               {
                  return false;
               }

               return true;
            }

            return false;
         }
      }

      #endregion

      #region Methods

      /// <summary>
      /// Builds a new result rather than editing the one passed in. At PAC and Mileos levels, the
      /// helpers nest violations under the child entity. At any other level, each violation goes
      /// under its own property on CurrentItem.Entity. Within one property, a message already
      /// present is skipped, so duplicates reported by several rules show only once.
      /// </summary>
      private void CheckErrors(BusinessResult businessResult)
      {
         var businessResultForData = businessResult.AllViolations();
         var checkedBusinessResult = new BusinessResult();

         if (this.GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.PAC)
         {
            checkedBusinessResult.Merge(this.CheckPACErrors(businessResult));
         }
         else if (this.GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.Mileos)
         {
            checkedBusinessResult.Merge(this.CheckMileosErrors(businessResult));
         }
         else
         {
            foreach (var error in businessResultForData)
            {
               // CropDestinationId violations are filed under DestinationId. A "required" message
               // reported under both names therefore ends up as a single violation on
               // DestinationId.
               if (error.PropertyName == "CropDestinationId")
               {
                  if (!checkedBusinessResult.EntitiesRef[this.CurrentItem.Entity].PropertiesRef["DestinationId"].Violations.Any(item => item.Message == error.Message))
                  {
                     checkedBusinessResult.EntitiesRef[this.CurrentItem.Entity].PropertiesRef["DestinationId"].Violations.Add(error);
                  }
               }
               else if (!checkedBusinessResult.EntitiesRef[this.CurrentItem.Entity].PropertiesRef[error.PropertyName].Violations.Any(item => item.Message == error.Message))
               {
                  checkedBusinessResult.EntitiesRef[this.CurrentItem.Entity].PropertiesRef[error.PropertyName].Violations.Add(error);
               }
            }
         }

         // Only the rebuilt result is passed on; the incoming businessResult is not.
         this.CheckBusinessResult(checkedBusinessResult);
      }

      /// <summary>
      /// Every violation is placed under the PlotPAC property and the PlotPAC child of
      /// CurrentEntity. Each PropertyName is therefore read as a property of PlotPAC. Repeated
      /// messages per property are dropped, as in CheckErrors.
      /// </summary>
      private BusinessResult CheckPACErrors(BusinessResult businessResult)
      {
         var businessResultForData = businessResult.AllViolations();
         var checkedBusinessResult = new BusinessResult();

         foreach (var error in businessResultForData)
         {
            if (!checkedBusinessResult.EntitiesRef[this.CurrentEntity].PropertiesRef[nameof(GroupedPlot.PlotPAC)].EntityChildRef[this.CurrentEntity.PlotPAC].PropertiesRef[error.PropertyName].Violations.Any(item => item.Message == error.Message))
            {
               checkedBusinessResult.EntitiesRef[this.CurrentEntity].PropertiesRef[nameof(GroupedPlot.PlotPAC)].EntityChildRef[this.CurrentEntity.PlotPAC].PropertiesRef[error.PropertyName].Violations.Add(error);
            }
         }

         return checkedBusinessResult;
      }

      /// <summary>
      /// Same nesting as CheckPACErrors, but under the PlotMileos property and child entity.
      /// Repeated messages per property are dropped.
      /// </summary>
      private BusinessResult CheckMileosErrors(BusinessResult businessResult)
      {
         var businessResultForData = businessResult.AllViolations();
         var checkedBusinessResult = new BusinessResult();

         foreach (var error in businessResultForData)
         {
            if (!checkedBusinessResult.EntitiesRef[this.CurrentEntity].PropertiesRef[nameof(GroupedPlot.PlotMileos)].EntityChildRef[this.CurrentEntity.PlotMileos].PropertiesRef[error.PropertyName].Violations.Any(item => item.Message == error.Message))
            {
               checkedBusinessResult.EntitiesRef[this.CurrentEntity].PropertiesRef[nameof(GroupedPlot.PlotMileos)].EntityChildRef[this.CurrentEntity.PlotMileos].PropertiesRef[error.PropertyName].Violations.Add(error);
            }
         }

         return checkedBusinessResult;
      }

      /// <summary>
      /// Runs only when the entity has a CropId. A lookup result that is null or has an empty Guid
      /// id leaves FertiCropId, ImageId and IsCropPerenial with their previous values. Clearing
      /// CropId also leaves them unchanged.
      /// </summary>
      private void UpdateEntityWithCrop()
      {
         if (this.CurrentItem.Entity.CropId.HasValue)
         {
            // The crop is fetched through LookupCropDataProvider by its id.
            LookupCrop newLookupCrop = this.InstanceFor<LookupCropDataProvider>().GetEntity(this.CurrentItem.Entity.CropId.Value);

            if (newLookupCrop != null && newLookupCrop.Id != Guid.Empty)
            {
               this.CurrentItem.Entity.FertiCropId = newLookupCrop.FertiCropId;
               this.CurrentItem.Entity.ImageId = newLookupCrop.ImageId;
               this.CurrentItem.Entity.IsCropPerenial = newLookupCrop.IsPerennial;
            }
         }
      }

      #endregion

      #region Commands

      /// <summary>
      /// Read from the static LookupCropDataProvider-independent command property registered below,
      /// which binds the command to its execute handler.
      /// </summary>
      public ViewCommand LoadObjectiveYieldCalculatorCommand
      {
         get { return this.GetValue(LoadObjectiveYieldCalculatorCommandProperty); }
      }

      public static readonly ViewCommandProperty<InputGroupedPlotModule> LoadObjectiveYieldCalculatorCommandProperty = new ViewCommandProperty<InputGroupedPlotModule>(
         nameof(LoadObjectiveYieldCalculatorCommand), LoadObjectiveYieldCalculatorCommandProperty_Execute);

      /// <summary>
      /// Farms and harvest year come from the filter, and crop and yield unit from the current
      /// item. A fresh PlotYieldHistory is passed so the dialog can fill it. Nothing is written
      /// back unless the dialog returns OK.
      /// </summary>
      private static void LoadObjectiveYieldCalculatorCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputGroupedPlotModule> e)
      {
         var currentItem = e.EntityView.CurrentItem;
         var param = new ParamObjectiveYieldCalculator
         {
            SelectionMode = SelectionMode.Grouped,
            FarmIds = e.EntityView.GroupedPlotFilter.FarmIds,
            CurrentHarvestYearId = e.EntityView.GroupedPlotFilter.HarvestYearId,
            PlotYieldHistory = new PlotYieldHistory(),
            CropId = currentItem.CropId,
            YieldUnitId = currentItem.YieldUnitId
         };

         if (UIFormProxy<ObjectiveYieldCalculatorFormProxy>.Instance.ShowDialog(param) == DialogResult.OK)
         {
            // YieldHistory values
            var yieldhistory = currentItem.YieldHistory;
            // An edit that is already open is joined instead of begun a second time.
            if (!yieldhistory.IsEditing)
            {
               yieldhistory.BeginEdit();
            }

            // Each of the six past-year yields is overwritten with the value returned by the
            // dialog.
            yieldhistory.YieldMinusSix = param.PlotYieldHistory.YieldMinusSix;
            yieldhistory.YieldMinusFive = param.PlotYieldHistory.YieldMinusFive;
            yieldhistory.YieldMinusFour = param.PlotYieldHistory.YieldMinusFour;
            yieldhistory.YieldMinusThree = param.PlotYieldHistory.YieldMinusThree;
            yieldhistory.YieldMinusTwo = param.PlotYieldHistory.YieldMinusTwo;
            yieldhistory.YieldMinusOne = param.PlotYieldHistory.YieldMinusOne;

            // ObjectiveYield value
            if (!currentItem.IsEditing)
            {
               currentItem.BeginEdit();
            }

            // The current item is placed in edit mode first, mirroring the yield history, before
            // the objective yield is assigned.
            currentItem.ObjectiveYield = param.ObjectiveYield;
         }
      }

      public ViewCommand GetIAEInformationCommand
      {
         get { return this.GetValue(GetIAEInformationCommandProperty); }
      }

      public static readonly ViewCommandProperty<InputGroupedPlotModule> GetIAEInformationCommandProperty = new ViewCommandProperty<InputGroupedPlotModule>(
         nameof(GetIAEInformationCommand), GetIAEInformationCommandProperty_Executed);

      /// <summary>
      /// Shows a localized message selected by resource key; the current item is not changed.
      /// </summary>
      private static void GetIAEInformationCommandProperty_Executed(object sender, ViewCommandExecutedEventArgs<InputGroupedPlotModule> e)
      {
         DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Parcels.Plot.Message.IAEInformation"), System.Windows.MessageBoxButton.OK);
      }

      #endregion
   }
}
