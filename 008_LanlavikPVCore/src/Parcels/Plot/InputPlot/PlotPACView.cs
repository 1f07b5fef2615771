using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Core.Parcels.Plot.InputGroupedPlot;
using Lanlavik.PV.Core.Parcels.PAC;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Microsoft.Win32;
using System.Windows.Baml2006;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlot
{
    public class PlotPACView : EntityViewBase<PlotPAC>
    {
        #region fields

        public static readonly ViewValueProperty<PlotPACView, RightType> GrasslandRelocalizedRightTypeProperty = new ViewValueProperty<PlotPACView, RightType>(nameof(GrasslandRelocalizedRightType));

        private ILookupPACCropDataProvider _overridePACCropDataProvider = null;

        private LookupPACCrop _pACCrop = null;

        #endregion

        #region constructors

        static PlotPACView()
        {
            PACNumberProperty.MaxLength = 3;
        }

        public PlotPACView()
        {
            MAEC1Property.Changing += MAEC1Property_Changing;
            MAEC2Property.Changing += MAEC2Property_Changing;
            MAEC3Property.Changing += MAEC3Property_Changing;
            PRVCommitmentProperty.Changing += PRVCommitmentProperty_Changing;
            PACCropIdProperty.Changed += PACCropIdPropertyChanged;
            InterplantingPACCrop1IdProperty.Changed += InterplantingPACCrop1IdProperty_Changed;
            InterplantingPACCrop2IdProperty.Changed += InterplantingPACCrop2IdProperty_Changed;
            IsOrganicFarmingManagedProperty.Changed += IsOrganicFarmingManagedProperty_Changed;
            OrganicFarmingInvolveProperty.Changed += OrganicFarmingInvolveProperty_Changed;
            MAEC1Property.Changed += MAEC1Property_Changed;
            MAEC2Property.Changed += MAEC2Property_Changed;
            MAEC3Property.Changed += MAEC3Property_Changed;
            IsCertifiedSeedProperty.Changed += IsCertifiedSeedPropertyChanged;
            IsFarmerSeedProperty.Changed += IsFarmerSeedPropertyChanged;
            IsUnderCoverAllYearCultivatedProperty.Changed += IsUnderCoverAllYearCultivatedPropertyChanged;
            IsUnderCoverPartYearCultivatedProperty.Changed += IsUnderCoverPartYearCultivatedPropertyChanged;
            PPConversionProperty.Changed += PPConversionProperty_Changed;
            MandatoryReimplantationProperty.Changed += MandatoryReimplantationProperty_Changed;
            IsDeclaredAsIAEProperty.Changed += IsDeclaredAsIAEProperty_Changed;
        }

        private void IsDeclaredAsIAEProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Parcels.Plot.PlotPAC, PlotPACView, bool?> e)
        {
            if (e.CurrentValue == null) return;

            if (PACRules.IsNonUseOfPhytoAllowed(e.EntityView.PACCrop?.Code))
            {
                if (e.CurrentValue != null)
                {
                    if (e.CurrentValue.Value)
                    {
                        e.EntityView.NonUseOfPhyto = true;
                        return;
                    }
                }

            }
            e.EntityView.NonUseOfPhyto = false;
        }

        private void MandatoryReimplantationProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotPAC, PlotPACView, bool?> e)
        {
            if (e.CurrentValue != null)
            {
                if (e.CurrentValue.Value)
                {
                    e.EntityView.PPConversion = false;
                }
            }
        }

        private void PPConversionProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotPAC, PlotPACView, bool?> e)
        {
            if (e.CurrentValue != null)
            {
                if (e.CurrentValue.Value)
                {
                    e.EntityView.MandatoryReimplantation = false;
                }
            }
        }

        private void PRVCommitmentProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<PlotPAC, PlotPACView, string> e)
        {
            if (!string.IsNullOrWhiteSpace(e.ProposedValue))

                if (!PlotRule.CheckPRVCommitmentValue(e.ProposedValue))

                    e.BusinessResult.AddError(() => e.EntityView.PRVCommitment, BusinessErrorKindsPV.FieldRef.InputFormat, "Core.Parcels.Plot.Message.PRVCommitmentFormatError");
        }

        private void MAEC1Property_Changing(object sender, UpdatablePropertyChangingEventArgs<PlotPAC, PlotPACView, string> e)
        {
            if (!string.IsNullOrWhiteSpace(e.ProposedValue))

                if (!PlotRule.CheckMAECValue(e.ProposedValue))

                    e.BusinessResult.AddError(() => e.EntityView.MAEC1, BusinessErrorKindsPV.FieldRef.InputFormat, "Core.Parcels.Plot.Message.MAECFormatError");
        }

        private void MAEC2Property_Changing(object sender, UpdatablePropertyChangingEventArgs<PlotPAC, PlotPACView, string> e)
        {
            if (!string.IsNullOrWhiteSpace(e.ProposedValue))

                if (!PlotRule.CheckMAECValue(e.ProposedValue))

                    e.BusinessResult.AddError(() => e.EntityView.MAEC2, BusinessErrorKindsPV.FieldRef.InputFormat, "Core.Parcels.Plot.Message.MAECFormatError");
        }

        private void MAEC3Property_Changing(object sender, UpdatablePropertyChangingEventArgs<PlotPAC, PlotPACView, string> e)
        {
            if (!string.IsNullOrWhiteSpace(e.ProposedValue))

                if (!PlotRule.CheckMAECValue(e.ProposedValue))

                    e.BusinessResult.AddError(() => e.EntityView.MAEC3, BusinessErrorKindsPV.FieldRef.InputFormat, "Core.Parcels.Plot.Message.MAECFormatError");
        }

        private void MAEC1Property_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotPAC, PlotPACView, string> e)
        {
            if (!ReferenceEquals(e.EntityView, this)) return;

            if (string.IsNullOrWhiteSpace(e.CurrentValue) ||
                 string.IsNullOrWhiteSpace(e.CurrentValue.Replace("_", "")))
            {
                MAECTarget1 = false;
                MAEC2 = string.Empty;
            }

            if (this.MAECTarget1 == null)
                MAECTarget1 = false;
            if (this.MAECTarget2 == null)
                MAECTarget2 = false;
            if (this.MAECTarget3 == null)
                MAECTarget3 = false;
        }

        private void MAEC2Property_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotPAC, PlotPACView, string> e)
        {
            if (!ReferenceEquals(e.EntityView, this)) return;

            if (string.IsNullOrWhiteSpace(e.CurrentValue) ||
                 string.IsNullOrWhiteSpace(e.CurrentValue.Replace("_", "")))
            {
                MAECTarget2 = false;
                MAEC3 = string.Empty;
            }
        }

        private void MAEC3Property_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotPAC, PlotPACView, string> e)
        {
            if (!ReferenceEquals(e.EntityView, this)) return;

            if (string.IsNullOrWhiteSpace(e.CurrentValue) ||
                 string.IsNullOrWhiteSpace(e.CurrentValue.Replace("_", "")))
            {
                MAECTarget3 = false;
            }
        }

        private void PACCropIdPropertyChanged(object sender, UpdatablePropertyChangedEventArgs<PlotPAC, PlotPACView, Guid?> e)
        {
            if (!ReferenceEquals(e.EntityView, this)) return;

            LookupPACCrop oldPACCrop = null, newPACCrop = null;

            if (!e.CurrentValue.HasValue) ResetPACData();

            if (e.CurrentValue.HasValue) newPACCrop = this.LookupPACCropDataProvider.GetEntity(e.CurrentValue.Value);

            if (e.OldValue.HasValue) oldPACCrop = this.LookupPACCropDataProvider.GetEntity(e.OldValue.Value);

            if (newPACCrop != null)
            {
                if (oldPACCrop != null)
                {
                    if (newPACCrop.PACSpecificationCategory != oldPACCrop.PACSpecificationCategory ||
                        newPACCrop.PACSpecificationKindId != oldPACCrop.PACSpecificationKindId ||
                        newPACCrop.DefaultPACSpecificationId != oldPACCrop.DefaultPACSpecificationId)
                        ResetPACSpecifications();

                    ResetSIEBorderLength(e, oldPACCrop, newPACCrop);
                    ResetIsGrassSystemMeasureTargetArea(e, oldPACCrop, newPACCrop);
                    ResetPACData(newPACCrop);
                    ResetIsUkraineExemption(e);
                    ResetIsUnderForestCover(e);
                    ResetHempCultivationDestination(e);
                    ResetOrchardPlantingDate(e);
                    ResetInterplantingCover(e);
                    ResetIsFarmerSeed(e);
                    ResetIsCertifiedSeed(e);
                    ResetCultivatedUnderCover(e);
                    ResetIsCropForDehydratation(e);
                    ResetPloughingPeriod(e);
                    ResetSecondaryPACCrop(e);
                    ResetSeedDestination(e);
                    ResetIsDeclaredAsIAE(e, newPACCrop);
                    ResetNonUseOfPhyto(e, newPACCrop);
                }

                PlotView plotView = e.EntityView.ParentView as PlotView;

                if (plotView != null)
                {
                    if (!plotView.PlotCrop.CropId.HasValue) InitializePlotCrop(e.CurrentValue.Value);

                    LookupCrop lookupCrop = plotView.PlotCrop.GetLookupCrop();

                    if (lookupCrop != null && GuidHelper.IsEqual(newPACCrop.Id, lookupCrop.PACCropId))
                    {
                        InitPACSpecification(lookupCrop.PACSpecificationId);
                    }
                    else
                    {
                        if (newPACCrop.DefaultPACSpecificationId != null)
                            InitPACSpecification(newPACCrop.DefaultPACSpecificationId);
                    }
                }
            }

            ResetPP(e.EntityView.ParentView, newPACCrop);
            ResetMandatoryReimplantation(e.EntityView.ParentView, newPACCrop);
        }

        private void ResetIsFarmerSeed(UpdatablePropertyChangedEventArgs<PlotPAC, PlotPACView, Guid?> e)
        {
            if (!IsFarmerSeedAllowed())
                e.EntityView.IsFarmerSeed = false;
        }

        private void ResetIsCertifiedSeed(UpdatablePropertyChangedEventArgs<PlotPAC, PlotPACView, Guid?> e)
        {
            if (!IsCertifiedSeedAllowed())
                e.EntityView.IsCertifiedSeed = false;
        }

        private void ResetCultivatedUnderCover(UpdatablePropertyChangedEventArgs<PlotPAC, PlotPACView, Guid?> e)
        {
            if (!CultivatedUnderCoverAllowed())
            {
                e.EntityView.IsUnderCoverAllYearCultivated = false;
                e.EntityView.IsUnderCoverPartYearCultivated = false;
            }
        }

        private void ResetIsCropForDehydratation(UpdatablePropertyChangedEventArgs<PlotPAC, PlotPACView, Guid?> e)
        {
            if (!IsCropForDehydratationAllowed())
                e.EntityView.IsCropForDehydratation = false;
        }

        private void ResetPloughingPeriod(UpdatablePropertyChangedEventArgs<PlotPAC, PlotPACView, Guid?> e)
        {
            if (!PloughingPeriodAllowed())
            {
                e.EntityView.PloughingPeriodId = null;
            }
        }

        private void ResetSecondaryPACCrop(UpdatablePropertyChangedEventArgs<PlotPAC, PlotPACView, Guid?> e)
        {
            if (!SecondaryPACCropAllowed())
                e.EntityView.SecondaryPACCropId = null;
        }

        private void ResetSeedDestination(UpdatablePropertyChangedEventArgs<PlotPAC, PlotPACView, Guid?> e)
        {
            if (!SeedDestinationAllowed())
                e.EntityView.SeedDestination = SeedDestination.None;
        }

        private static void ResetSIEBorderLength(UpdatablePropertyChangedEventArgs<PlotPAC, PlotPACView, Guid?> e, LookupPACCrop oldPACCrop, LookupPACCrop newPACCrop)
        {
            if (newPACCrop.AgriculturalSurfaceCategory != oldPACCrop.AgriculturalSurfaceCategory)
            {
                e.EntityView.SIEBorderLength = null;
            }
        }

        private static void ResetIsGrassSystemMeasureTargetArea(UpdatablePropertyChangedEventArgs<PlotPAC, PlotPACView, Guid?> e, LookupPACCrop oldPACCrop, LookupPACCrop newPACCrop)
        {
            if (newPACCrop.AgriculturalSurfaceCategory != oldPACCrop.AgriculturalSurfaceCategory && newPACCrop.AgriculturalSurfaceCategory != AgriculturalSurfaceCategory.GrasslandYearsManaged)
            {
                e.EntityView.IsGrassSystemMeasureTargetArea = false;
            }
        }

        private void ResetPACData(LookupPACCrop newPACCrop)
        {
            if (newPACCrop.NeedAdditionalData == 0)
            {
                ResetPACData();
            }
        }

        private void ResetOrchardPlantingDate(UpdatablePropertyChangedEventArgs<PlotPAC, PlotPACView, Guid?> e)
        {

            if (!OrchardPlantingDateAllowed(GetIsletRightType()))
            {
                e.EntityView.OrchardPlantingDateId = null;
            }
        }

        private void ResetHempCultivationDestination(UpdatablePropertyChangedEventArgs<PlotPAC, PlotPACView, Guid?> e)
        {

            if (!HempCultivationDestinationAllowed())
            {
                e.EntityView.HempCultivationDestinationId = null;
            }
        }

        private void ResetIsUnderForestCover(UpdatablePropertyChangedEventArgs<PlotPAC, PlotPACView, Guid?> e)
        {
            if (!DOMOnlyAllowed())
            {
                e.EntityView.IsUnderForestCover = false;
            }
        }

        private static void ResetIsUkraineExemption(UpdatablePropertyChangedEventArgs<PlotPAC, PlotPACView, Guid?> e)
        {
            e.EntityView.IsUkraineExemption = false;
        }

        private void ResetInterplantingCover(UpdatablePropertyChangedEventArgs<PlotPAC, PlotPACView, Guid?> e)
        {

            if (!InterplantingCoverAllowed())
            {
                e.EntityView.InterplantingCoverId = null;
            }
        }

        private static void ResetPP(IEntityView parentView, LookupPACCrop newPACCrop)
        {
            if (parentView is PlotView)
            {
                PlotView plotView = (PlotView)parentView;

                if (newPACCrop == null)
                {
                    plotView.ResetPPConversion();
                    plotView.ResetPPPlowing();
                }
                else
                {
                    if (plotView.PlotPAC != null)
                    {
                        // in case grassland became non grassland, reset PPConversion
                        if (plotView.PlotPAC.PPConversion != null)
                        {
                            if (plotView.PlotPAC.PPConversion.Value && newPACCrop.AgriculturalSurfaceCategory != AgriculturalSurfaceCategory.GrasslandYearsManaged)
                            {
                                plotView.ResetPPConversion();
                            }
                        }
                    }
                    if (plotView.PlotPAC != null)
                    {
                        // in case cultivated land became non cultivated (neither permanent or temporary), reset PPPlowing
                        if (plotView.PlotPAC.PPPlowing != null)
                        {
                            if (plotView.PlotPAC.PPPlowing.Value && newPACCrop.AgriculturalSurfaceCategory != AgriculturalSurfaceCategory.CultivatedTemporary &&
                                 newPACCrop.AgriculturalSurfaceCategory != AgriculturalSurfaceCategory.CultivatedPermanent)
                            {
                                plotView.ResetPPPlowing();
                            }
                        }
                    }
                }
            }

            if (parentView is GroupedPlotView)
            {
                GroupedPlotView plotView = (GroupedPlotView)parentView;

                if (newPACCrop == null)
                {
                    plotView.ResetPPConversion();
                    plotView.ResetPPPlowing();
                    return;
                }

                if (plotView.PlotPAC != null)
                {
                    // in case grassland became non grassland, reset PPConversion
                    if (plotView.PlotPAC.PPConversion != null)
                    {
                        if (plotView.PlotPAC.PPConversion.Value && newPACCrop.AgriculturalSurfaceCategory != AgriculturalSurfaceCategory.GrasslandYearsManaged)
                        {
                            plotView.ResetPPConversion();
                        }
                    }
                }
                if (plotView.PlotPAC != null)
                {
                    // in case cultivated land became non cultivated (neither permanent or temporary), reset PPPlowing
                    if (plotView.PlotPAC.PPPlowing != null)
                    {
                        if (plotView.PlotPAC.PPPlowing.Value && newPACCrop.AgriculturalSurfaceCategory != AgriculturalSurfaceCategory.CultivatedTemporary &&
                             newPACCrop.AgriculturalSurfaceCategory != AgriculturalSurfaceCategory.CultivatedPermanent)
                        {
                            plotView.ResetPPPlowing();
                        }
                    }
                }
            }
        }

        private static void ResetMandatoryReimplantation(IEntityView parentView, LookupPACCrop newPACCrop)
        {
            if (parentView is PlotView)
            {
                PlotView plotView = (PlotView)parentView;

                if (newPACCrop == null)
                {
                    plotView.ResetMandatoryReimplantation();
                }
                else
                {
                    if (plotView.PlotPAC != null)
                    {
                        if (newPACCrop.AgriculturalSurfaceCategory != AgriculturalSurfaceCategory.GrasslandYearsManaged)
                        {
                            plotView.ResetMandatoryReimplantation();
                        }
                    }
                }
            }

            if (parentView is GroupedPlotView)
            {
                GroupedPlotView plotView = (GroupedPlotView)parentView;

                if (newPACCrop == null)
                {
                    plotView.ResetMandatoryReimplantation();
                    return;
                }

                if (plotView.PlotPAC != null)
                {
                    if (newPACCrop.AgriculturalSurfaceCategory != AgriculturalSurfaceCategory.GrasslandYearsManaged)
                    {
                        plotView.ResetMandatoryReimplantation();
                    }
                }
            }
        }

        private static void ResetIsDeclaredAsIAE(UpdatablePropertyChangedEventArgs<PlotPAC, PlotPACView, Guid?> e, LookupPACCrop newPACCrop)
        {
            if (!PACRules.IsDeclaredAsIAEAllowed(newPACCrop.Code))
                e.EntityView.IsDeclaredAsIAE = false;
        }

        private static void ResetNonUseOfPhyto(UpdatablePropertyChangedEventArgs<PlotPAC, PlotPACView, Guid?> e, LookupPACCrop newPACCrop)
        {
            if (!PACRules.IsNonUseOfPhytoAllowed(newPACCrop.Code))
                e.EntityView.NonUseOfPhyto = false;
        }

        private void InitializePlotCrop(Guid pACCropId)
        {
            LookupCropFilter lookupCropFilter = new LookupCropFilter();

            lookupCropFilter.LoadingLevel = LoadingLevel.WithoutReference;

            lookupCropFilter.DataKinds = DataKinds.Usable;

            lookupCropFilter.CropInfoLevels = LookupCropInfoLevels.InCropInformation;

            IEnumerable<LookupCrop> lookupCrops = this.LookupCropDataProvider.GetEntities(lookupCropFilter).Value.Where(item => item.PACCropId == pACCropId);

            if (lookupCrops != null && lookupCrops.Count() == 1)
            {
                ((PlotView)base.ParentView).PlotCrop.BeginEdit();

                ((PlotView)base.ParentView).PlotCrop.CropId = lookupCrops.First().Id;
            }
        }

        private void InterplantingPACCrop1IdProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Parcels.Plot.PlotPAC, PlotPACView, Guid?> e)
        {
            if (!ReferenceEquals(e.EntityView, this)) return;

            if (GuidHelper.IsNullOrEmpty(e.CurrentValue))
            {
                InterplantingPACCrop2Id = null;
                InterplantingPACCrop3Id = null;
            }
        }

        private void InterplantingPACCrop2IdProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Parcels.Plot.PlotPAC, PlotPACView, Guid?> e)
        {
            if (!ReferenceEquals(e.EntityView, this)) return;

            if (GuidHelper.IsNullOrEmpty(e.CurrentValue))
            {
                InterplantingPACCrop3Id = null;
            }
        }

        private void IsOrganicFarmingManagedProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Parcels.Plot.PlotPAC, PlotPACView, bool?> e)
        {
            if (!ReferenceEquals(e.EntityView, this)) return;

            if (e.CurrentValue != null)
            {
                if (!e.CurrentValue.Value)
                {
                    IsOrganicMarketManaged = false;

                    if (OrganicFarmingInvolve != OrganicFarmingInvolve.No)
                    {
                        OrganicFarmingInvolve = OrganicFarmingInvolve.No;
                    }
                }
            }
        }

        private void OrganicFarmingInvolveProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Parcels.Plot.PlotPAC, PlotPACView, OrganicFarmingInvolve> e)
        {
            if (!ReferenceEquals(e.EntityView, this)) return;

            if (e.CurrentValue == OrganicFarmingInvolve.No)
            {
                IsAnnualCropsManaged = false;
                return;
            }

            if (e.CurrentValue != OrganicFarmingInvolve.No)
            {
                if (IsOrganicFarmingManaged != null)
                {
                    if (!IsOrganicFarmingManaged.Value)
                    {
                        IsOrganicFarmingManaged = true;
                    }
                }
            }
        }

        private void IsCertifiedSeedPropertyChanged(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Parcels.Plot.PlotPAC, PlotPACView, bool?> e)
        {
            if (e.CurrentValue != null && e.CurrentValue.Value)
            {
                IsFarmerSeedProperty.Changed -= IsFarmerSeedPropertyChanged;
                e.EntityView.IsFarmerSeed = false;
                IsFarmerSeedProperty.Changed += IsFarmerSeedPropertyChanged;
            }
        }

        private void IsFarmerSeedPropertyChanged(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Parcels.Plot.PlotPAC, PlotPACView, bool?> e)
        {
            if (e.CurrentValue != null && e.CurrentValue.Value)
            {
                IsCertifiedSeedProperty.Changed -= IsCertifiedSeedPropertyChanged;
                e.EntityView.IsCertifiedSeed = false;
                IsCertifiedSeedProperty.Changed += IsCertifiedSeedPropertyChanged;
            }
        }

        private void IsUnderCoverAllYearCultivatedPropertyChanged(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Parcels.Plot.PlotPAC, PlotPACView, bool?> e)
        {
            if (e.CurrentValue != null && e.CurrentValue.Value)
            {
                IsUnderCoverPartYearCultivatedProperty.Changed -= IsUnderCoverPartYearCultivatedPropertyChanged;
                e.EntityView.IsUnderCoverPartYearCultivated = false;
                IsUnderCoverPartYearCultivatedProperty.Changed += IsUnderCoverPartYearCultivatedPropertyChanged;
            }
        }

        private void IsUnderCoverPartYearCultivatedPropertyChanged(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Parcels.Plot.PlotPAC, PlotPACView, bool?> e)
        {
            if (e.CurrentValue != null && e.CurrentValue.Value)
            {
                IsUnderCoverAllYearCultivatedProperty.Changed -= IsUnderCoverAllYearCultivatedPropertyChanged;
                e.EntityView.IsUnderCoverAllYearCultivated = false;
                IsUnderCoverAllYearCultivatedProperty.Changed += IsUnderCoverAllYearCultivatedPropertyChanged;
            }
        }

        private void ResetPACData()
        {
            ResetPACSpecifications();
            IsSeedDestination = false;
            IsOrganicFarmingManaged = false;
            OrganicFarmingInvolve = OrganicFarmingInvolve.No;
            IsOrganicMarketManaged = false;
            IsAnnualCropsManaged = false;
            MAEC1 = string.Empty;
            MAECTarget1 = false;
            MAEC2 = string.Empty;
            MAECTarget2 = false;
            MAEC3 = string.Empty;
            MAECTarget3 = false;
            Agroforestry = Agroforestry.None;
            IAEKindId = null;
            SeedDestination = SeedDestination.None;
            IsGrassSystemMeasureTargetArea = false;
            PRVCommitment = string.Empty;
            IsUnderCoverAllYearCultivated = false;
            IsUnderCoverPartYearCultivated = false;
            IsCertifiedSeed = false;
            IsFarmerSeed = false;
            IsUnderForestCover = false;
            IsCropForDehydratation = false;
            IsUkraineExemption = false;
            PloughingPeriodId = null;
            InterplantingCoverId = null;
            OrchardPlantingDateId = null;
            HempCultivationDestinationId = null;
            SecondaryPACCropId = null;
        }

        private void ResetPACSpecifications()
        {
            PACSpecificationId = null;
            PACAssociatedPlotSpecificationId = null;
            InterplantingPACCrop1Id = null;
            InterplantingPACCrop2Id = null;
            InterplantingPACCrop3Id = null;
        }

        private void InitPACSpecification(Guid? pACSpecificationId)
        {
            if (pACSpecificationId != null)
            {
                LookupPACSpecificationFilter lookupPACSpecificationFilter = new LookupPACSpecificationFilter();
                lookupPACSpecificationFilter.IdsToLoad = new HashSet<Guid>() { pACSpecificationId.Value };
                lookupPACSpecificationFilter.LoadingLevel = LoadingLevel.Complete;
                base.CheckBusinessResult(this.LookupPACSpecificationDataProvider.GetEntities(lookupPACSpecificationFilter));
            }

            PACSpecificationId = pACSpecificationId;
        }

        private bool OrchardPlantingDateAllowed(RightType isletRightType)
        {
            return ((PACRules.IsDomOrchardPlantingDateAllowed(PACCrop?.Code) && isletRightType == RightType.Editable) 
                || (PACRules.IsMetroOrchardPlantingDateAllowed(PACCrop?.Code) && isletRightType == RightType.NoAccess));
        }

        public void ResetOrchardPlantingDate()
        {
            OrchardPlantingDateId = null;
            this.RaisePropertyChanged("PACCropId");
        }

        #endregion

        #region Data-dependent right types

        [DependOn("PACCropId")]
        public RightType OrchardPlantingDateRightType
        {
            get
            {
                if (OrchardPlantingDateAllowed(this.GetIsletRightType()) && this.ParentView != null)
                {
                    if (PACCrop != null)
                        if (PACCrop.NeedAdditionalData == 1)
                            return RightType.Editable;

                    return RightType.Creatable;
                }

                return RightType.NoAccess;
            }
        }

        private RightType GetIsletRightType()
        {
            RightType isletRightType = RightType.NoAccess;

            if (this.ParentView != null)
            {
                if (this.ParentView is PlotView)
                {
                    isletRightType = ((PlotView)this.ParentView).IsletDomTomRightType;
                }

                if (this.ParentView is GroupedPlotView)
                {
                    isletRightType = ((GroupedPlotView)ParentView).IsletDomTomRightType;
                }
            }

            return isletRightType;
        }

        private bool DOMOnlyAllowed()
        {
            return PACRules.IsDOMOnlyAllowed(this.PACCrop == null ? string.Empty : this.PACCrop.Code);
        }

        [DependOn("PACCropId")]
        public RightType DOMOnlyRightType
        {
            get
            {
                if (DOMOnlyAllowed())
                {
                    if (PACCrop != null)
                        if (PACCrop.NeedAdditionalData == 1)
                            return RightType.Editable;

                    return RightType.Creatable;
                }

                return RightType.NoAccess;
            }
        }

        private bool HempCultivationDestinationAllowed()
        {
            return PACRules.IsPacCropCompatbileWithHempDestination(this.PACCrop == null ? string.Empty : this.PACCrop.Code);
        }

        [DependOn("PACCropId")]
        public RightType HempCultivationDestinationRightType
        {
            get
            {
                if (HempCultivationDestinationAllowed())
                {
                    if (PACCrop != null)
                    {
                        if (PACCrop.NeedAdditionalData == 1)
                            return RightType.Editable;
                    }

                    return RightType.Creatable;
                }

                return RightType.NoAccess;
            }
        }

        private bool InterplantingCoverAllowed()
        {
            return (PACCrop != null && PACRules.IsInterplantingCoverAllowed(PACCrop.Code));
        }

        [DependOn("PACCropId")]
        public RightType InterplantingCoverRightType
        {
            get
            {
                if (InterplantingCoverAllowed())
                {
                    if (PACCrop != null)
                        if (PACCrop.NeedAdditionalData == 1)
                            return RightType.Editable;

                    return RightType.Creatable;
                }

                return RightType.NoAccess;
            }
        }

        [DependOn("PACCropId")]
        public RightType HasPACCropRightType
        {
            get
            {
                if (GuidHelper.IsNullOrEmpty(this.PACCropId))
                    return RightType.Creatable;

                return RightType.Editable;
            }
        }

        [DependOn("PACCropId")]
        public RightType PACRightType
        {
            get
            {
                if (GuidHelper.IsNullOrEmpty(this.PACCropId) || this.Module == null)
                    return RightType.Creatable;

                if (this.LookupPACCropDataProvider.GetEntity(this.PACCropId.Value).NeedAdditionalData == 1)
                    return RightType.Editable; else return RightType.Creatable;
            }
        }

        [DependOn("PACCropId")]
        public RightType MAECDataRightType
        {
            get
            {
                if (GuidHelper.IsNullOrEmpty(PACCropId))
                {
                    return RightType.Creatable;
                }

                return RightType.Editable; //Mis pour DA1 37s à DA5 01s
            }
        }

        [DependOn("PACCropId")]
        public RightType SpecificationLabelRightType
        {
            get
            {
                if (this.IsSimpleSpecification || this.IsAssociatedPlotSpecification || this.IsCropSpecification)
                {
                    return RightType.Editable;
                }

                return RightType.NoAccess;
            }
        }

        [DependOn("PACCropId")]
        public RightType SpecificationRightType
        {
            get
            {
                if (this.IsSimpleSpecification)
                {
                    return RightType.Editable;
                }
                else if (this.IsUndefinedSpecification)
                {
                    return RightType.Creatable;
                }

                return RightType.NoAccess;
            }
        }

        [DependOn("PACCropId")]
        public RightType AssociatedPlotSpecificationRightType
        {
            get
            {
                if (this.IsAssociatedPlotSpecification)
                {
                    return RightType.Editable;
                }

                return RightType.NoAccess;
            }
        }

        [DependOn("PACCropId")]
        public RightType PACCropSpecification1RightType
        {
            get
            {
                if (this.IsCropSpecification)
                {
                    return RightType.Editable;
                }

                return RightType.NoAccess;
            }
        }

        [DependOn("PACCropId")]
        [DependOn("InterplantingPACCrop1Id")]
        public RightType PACCropSpecification2RightType
        {
            get
            {
                if (this.IsCropSpecification)
                {
                    if (GuidHelper.IsNullOrEmpty(InterplantingPACCrop1Id))
                        return RightType.Creatable;
                    else
                        return RightType.Editable;
                }

                return RightType.NoAccess;
            }
        }

        [DependOn("PACCropId")]
        [DependOn("InterplantingPACCrop2Id")]
        public RightType PACCropSpecification3RightType
        {
            get
            {
                if (PACCrop != null && PACCrop.PACSpecificationCategory == PACSpecificationCategory.DifferentMixedManagement)
                {
                    if (GuidHelper.IsNullOrEmpty(InterplantingPACCrop2Id))
                        return RightType.Creatable;
                    else
                        return RightType.Editable;
                }

                return RightType.NoAccess;
            }
        }

        [DependOn("OrganicFarmingInvolve")]
        public RightType IsAnnualCropsManagedRightType
        {
            get
            {
                if (OrganicFarmingInvolve != OrganicFarmingInvolve.No)
                {
                    return RightType.Editable;
                }

                return RightType.Creatable;
            }
        }

        [DependOn("MAEC1")]
        public RightType MAEC2RightType
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.MAEC1) ||
                     string.IsNullOrWhiteSpace(this.MAEC1.Replace("_", "")))
                {
                    return RightType.Creatable;
                }
                else
                {
                    return RightType.Editable;
                }
            }
        }

        [DependOn("MAEC2")]
        public RightType MAEC3RightType
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.MAEC2) ||
                     string.IsNullOrWhiteSpace(this.MAEC2.Replace("_", "")))
                {
                    return RightType.Creatable;
                }
                else
                {
                    return RightType.Editable;
                }
            }
        }

        [DependOn("MAEC3")]
        public RightType MAECTarget3RightType
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.MAEC3) ||
                     string.IsNullOrWhiteSpace(this.MAEC3.Replace("_", "")))
                {
                    return RightType.Creatable;
                }
                else
                {
                    return RightType.Editable;
                }
            }
        }

        [DependOn("PACCropId")]
        public RightType SIEBorderLengthRightType
        {
            get
            {
                if (PACCrop != null && PACCrop.AgriculturalSurfaceCategory == AgriculturalSurfaceCategory.BorderOfAProducingAgriculturalField)
                {
                    return RightType.Editable;
                }

                return RightType.Creatable;
            }
        }

        [DependOn("PACCropId")]
        public RightType IsGrassSystemMeasureTargetAreaRightType
        {
            get
            {
                if (PACCrop != null && PACCrop.AgriculturalSurfaceCategory == AgriculturalSurfaceCategory.GrasslandYearsManaged)
                {
                    return RightType.Editable;
                }

                return RightType.Creatable;
            }
        }

        private bool IsFarmerSeedAllowed()
        {
            AgriculturalSurfaceCategory agriculturalSurfaceCategory = PACCrop != null ? PACCrop.AgriculturalSurfaceCategory : AgriculturalSurfaceCategory.None;
            string productCode = PACCrop != null ? PACCrop.Code : string.Empty;
            return PACRules.IsFarmerSeedAllowed(agriculturalSurfaceCategory, productCode);
        }

        [DependOn("PACCropId")]
        public RightType IsFarmerSeedRightType
        {
            get
            {
                if (IsFarmerSeedAllowed())
                {
                    if (PACCrop?.NeedAdditionalData == 1)
                    {
                        return RightType.Editable;
                    }
                    return RightType.Creatable;
                }
                return RightType.NoAccess;
            }
        }

        private bool IsCertifiedSeedAllowed()
        {
            AgriculturalSurfaceCategory agriculturalSurfaceCategory = PACCrop != null ? PACCrop.AgriculturalSurfaceCategory : AgriculturalSurfaceCategory.None;
            string productCode = PACCrop != null ? PACCrop.Code : string.Empty;
            return PACRules.IsCertifiedSeedAllowed(agriculturalSurfaceCategory, productCode);
        }

        [DependOn("PACCropId")]
        public RightType IsCertifiedSeedRightType
        {
            get
            {
                if (IsCertifiedSeedAllowed())
                {
                    if (PACCrop?.NeedAdditionalData == 1)
                    {
                        return RightType.Editable;
                    }
                    return RightType.Creatable;
                }
                return RightType.NoAccess;

            }
        }

        [DependOn("PACCropId")]
        public RightType CertifiedOrFarmerSeedRightType
        {
            get
            {
                if (IsFarmerSeedAllowed() || IsCertifiedSeedAllowed())
                {
                    return RightType.Editable;
                }
                return RightType.NoAccess;
            }
        }

        private bool CultivatedUnderCoverAllowed()
        {
            return PACRules.CultivatedUnderCoverAllowed(this.PACCrop == null ? string.Empty : this.PACCrop.Code);
        }

        [DependOn("PACCropId")]
        public RightType CultivatedUnderCoverRightType
        {
            get
            {
                if (CultivatedUnderCoverAllowed())
                {
                    if (PACCrop?.NeedAdditionalData == 1)
                    {
                        return RightType.Editable;
                    }

                    return RightType.Creatable;
                }
                return RightType.NoAccess;
            }
        }

        private bool IsDeclaredAsIAEAllowed()
        {
            return PACRules.IsDeclaredAsIAEAllowed(this.PACCrop == null ? string.Empty : this.PACCrop.Code);
        }

        [DependOn("PACCropId")]
        public RightType IsDeclaredAsIAERightType
        {
            get
            {
                if (IsDeclaredAsIAEAllowed())
                {
                    if (PACCrop?.NeedAdditionalData == 1)
                    {
                        return RightType.Editable;
                    }

                    return RightType.Creatable;
                }

                return RightType.NoAccess;
            }
        }

        [DependOn("PACCropId")]
        [DependOn("IsDeclaredAsIAE")]
        public RightType NonUseOfPhytoRightType
        {
            get
            {
                if (NonUseOfPhytoAllowed())
                {
                    if (PACCrop?.NeedAdditionalData == 1)
                    {
                        if (IsDeclaredAsIAE != true)
                        {
                            return RightType.Creatable;
                        }
                        return RightType.Editable;
                    }

                    return RightType.Creatable;
                }
                return RightType.NoAccess;
            }
        }

        private bool NonUseOfPhytoAllowed()
        {
            return PACRules.IsNonUseOfPhytoAllowed(PACCrop?.Code ?? string.Empty);
        }

        private bool IsCropForDehydratationAllowed()
        {
            return PACRules.IsCropForDehydratationAllowed(this.PACCrop == null ? string.Empty : this.PACCrop.Code);
        }

        [DependOn("PACCropId")]
        public RightType IsCropForDehydratationRightType
        {
            get
            {
                if (IsCropForDehydratationAllowed())
                {
                    if (PACCrop?.NeedAdditionalData == 1)
                    {
                        return RightType.Editable;
                    }

                    return RightType.Creatable;
                }

                return RightType.NoAccess;
            }
        }

        private bool PloughingPeriodAllowed()
        {
            return PACRules.PloughingPeriodAllowed(this.PACCrop == null ? string.Empty : this.PACCrop.Code);
        }

        [DependOn("PACCropId")]
        public RightType PloughingPeriodRightType
        {
            get
            {
                if (PloughingPeriodAllowed())
                {
                    if (PACCrop?.NeedAdditionalData == 1)
                    {
                        return RightType.Editable;
                    }

                    return RightType.Creatable;
                }

                return RightType.NoAccess;
            }
        }

        private bool SecondaryPACCropAllowed()
        {
            AgriculturalSurfaceCategory agriculturalSurfaceCategory = this.PACCrop == null ? AgriculturalSurfaceCategory.None : this.PACCrop.AgriculturalSurfaceCategory;
            string productCode = this.PACCrop == null ? string.Empty : this.PACCrop.Code;
            return PACRules.SecondaryPACCropAllowed(agriculturalSurfaceCategory, productCode);
        }

        [DependOn("PACCropId")]
        public RightType SecondaryPACCropRightType
        {
            get
            {
                if (SecondaryPACCropAllowed())
                {
                    if (PACCrop?.NeedAdditionalData == 1)
                    {
                        return RightType.Editable;
                    }
                    else
                    {
                        return RightType.Creatable;
                    }
                }
                return RightType.NoAccess;
            }
        }

        private bool SeedDestinationAllowed()
        {
            AgriculturalSurfaceCategory agriculturalSurfaceCategory = this.PACCrop == null ? AgriculturalSurfaceCategory.None : this.PACCrop.AgriculturalSurfaceCategory;
            string productCode = this.PACCrop == null ? string.Empty : this.PACCrop.Code;
            return PACRules.SeedDestinationAllowed(agriculturalSurfaceCategory, productCode);
        }

        [DependOn("PACCropId")]
        public RightType SeedDestinationRightType
        {
            get
            {
                if (SeedDestinationAllowed())
                {
                    if (PACCrop?.NeedAdditionalData == 1)
                    {
                        return RightType.Editable;
                    }

                    return RightType.Creatable;
                }

                return RightType.NoAccess;
            }
        }

        public Guid HarvestYearId
        {
            get
            {
                if (base.ParentView is PlotView && ((PlotView)base.ParentView).PlotDescription != null)
                {
                    return ((PlotView)base.ParentView).PlotDescription.HarvestYearId;
                }

                if (base.ParentView is GroupedPlotView)
                {
                    if (((GroupedPlotView)base.ParentView).ParentView is InputGroupedPlotModule)
                    {
                        return ((InputGroupedPlotModule)((GroupedPlotView)base.ParentView).ParentView).GroupedPlotFilter.HarvestYearId;
                    }
                }

                return Guid.Empty;
            }
        }

        public LookupHarvestYear HarvestYear
        {
            get
            {
                return this.LookupHarvestYearDataProvider.GetEntity(this.HarvestYearId);
            }
        }

        public RightType GrasslandRelocalizedRightType
        {
            get { return GetValue(GrasslandRelocalizedRightTypeProperty); }
            set { SetValue(GrasslandRelocalizedRightTypeProperty, value); }
        }

        #endregion

        #region database

        public LookupPACCropDataProvider LookupPACCropDataProvider
        {
            get
            {
                return this.Module.InstanceFor<LookupPACCropDataProvider>();
            }
        }

        public ILookupPACCropDataProvider PACCropDataProvider
        {
            get
            {
                return _overridePACCropDataProvider ?? LookupPACCropDataProvider;
            }

            set
            {
                _overridePACCropDataProvider = value;
            }
        }

        #region Providers non présents dans le data context

        public LookupPACSpecificationDataProvider LookupPACSpecificationDataProvider
        {
            get
            {
                return this.Module.InstanceFor<LookupPACSpecificationDataProvider>();
            }
        }

        public LookupCropDataProvider LookupCropDataProvider
        {
            get
            {
                return this.Module.InstanceFor<LookupCropDataProvider>();
            }
        }

        public LookupHarvestYearDataProvider LookupHarvestYearDataProvider
        {
            get
            {
                return this.Module.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription);
            }
        }

        #endregion

        #endregion

        #region navigation properties

        [DependOn("PACCropId")]
        public LookupPACCrop PACCrop
        {
            get
            {
                if ((this._pACCrop == null) || (!GuidHelper.IsEqual(this.PACCropId, this._pACCrop.Id)))
                {
                    // Store the lookup and keep it for future access
                    if (GuidHelper.IsNullOrEmpty(this.PACCropId))
                    {
                        this._pACCrop = null;
                    }
                    else if (this.Module != null)
                    {
                        this._pACCrop = this.PACCropDataProvider.GetEntity(this.PACCropId.Value);
                    }
                }

                return this._pACCrop;
            }
        }

        public LookupPACSpecification PACSpecification
        {
            get
            {
                if (!GuidHelper.IsNullOrEmpty(this.PACSpecificationId))
                {
                    return this.LookupPACSpecificationDataProvider.GetEntity(this.PACSpecificationId.Value);
                }

                return null;
            }
        }

        /// <summary>
        /// Indique si la spécification est indéfinie
        /// </summary>
        public bool IsUndefinedSpecification
        {
            get
            {
                return (PACCrop == null || PACCrop.PACSpecificationCategory == PACSpecificationCategory.None);
            }
        }

        /// <summary>
        /// Indique si la spécification est simple
        /// </summary>
        public bool IsSimpleSpecification
        {
            get
            {
                return (PACCrop != null && PACCrop.PACSpecificationCategory != PACSpecificationCategory.None &&
                         PACCrop.PACSpecificationCategory != PACSpecificationCategory.AssociatedPlotSpecification &&
                         PACCrop.PACSpecificationCategory != PACSpecificationCategory.Crops &&
                         PACCrop.PACSpecificationCategory != PACSpecificationCategory.DifferentMixedManagement);
            }
        }

        /// <summary>
        /// Indique si la spécification est une spécification de parcelle associée
        /// </summary>
        public bool IsAssociatedPlotSpecification
        {
            get
            {
                return (PACCrop != null && PACCrop.PACSpecificationCategory == PACSpecificationCategory.AssociatedPlotSpecification);
            }
        }

        /// <summary>
        /// Indique si la spécification est de type Crops (assolement)
        /// </summary>
        public bool IsCropSpecification
        {
            get
            {
                return (PACCrop != null &&
                         (PACCrop.PACSpecificationCategory == PACSpecificationCategory.Crops ||
                           PACCrop.PACSpecificationCategory == PACSpecificationCategory.DifferentMixedManagement));
            }
        }

        [DependOn("PACCropId")]
        public string PACSpecificationCategoryName
        {
            get
            {
                if (!GuidHelper.IsNullOrEmpty(PACCropId) && this.Module != null)
                {
                    LookupPACCrop pACCrop = LookupPACCropDataProvider.GetEntity(PACCropId.Value);

                    if (pACCrop != null)
                    {
                        return Lanlavik.ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm." + pACCrop.PACSpecificationCategory.ToString());
                    }
                }

                return string.Empty;
            }
        }

        [DependOn("PACCropId")]
        public SolidColorBrush PACCropForeground
        {
            get
            {
                if (!GuidHelper.IsNullOrEmpty(PACCropId) && this.Module != null)
                {
                    LookupPACCrop pACCrop = LookupPACCropDataProvider.GetEntity(PACCropId.Value);

                    if (pACCrop != null && this.HarvestYear != null)
                    {
                        if (pACCrop.EndingYear.HasValue)
                        {
                            if (pACCrop.EndingYear.Value < this.HarvestYear.YearId)
                            {
                                return new SolidColorBrush(Colors.Red);
                            }
                        }
                    }
                }

                return new SolidColorBrush(Colors.Black);
            }
        }

        [DependOn("PACSpecificationId")]
        public SolidColorBrush PACSpecificationForeground
        {
            get
            {
                if ((PACSpecificationId != null) && this.Module != null)
                {
                    LookupPACSpecification pACSpecification = this.LookupPACSpecificationDataProvider.GetEntity(PACSpecificationId.Value);

                    if (pACSpecification != null && this.HarvestYear != null)
                    {
                        if (pACSpecification.EndingYear.HasValue)
                        {
                            if (pACSpecification.EndingYear.Value < this.HarvestYear.YearId)
                            {
                                return new SolidColorBrush(Colors.Red);
                            }
                        }
                    }
                }

                return new SolidColorBrush(Colors.Black);
            }
        }

        [DependOn("IAEKindId")]
        public string IAEInfoToolTip
        {
            get
            {
                string texte = Lanlavik.ApplicationResources.Instance.GetString("Core.Parcels.Plot.Message.IAEInformation");

                if (this.IAEKindId == 1)
                {
                    texte += "\n\n";
                    texte += Lanlavik.ApplicationResources.Instance.GetString("Core.Parcels.Plot.Message.IAEAgroforestryInformation");
                }

                return texte;
            }
        }

        public string SecondaryPACCropToolTip
        {
            get
            {
                string texte = Lanlavik.ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.SecondaryPACCropToolTip");

                if (HarvestYear != null)
                {
                    return string.Format(texte, HarvestYear.YearId, HarvestYear.YearId + 1);
                }

                return string.Empty;
            }
        }

        public string MeadowConversionToolTip
        {
            get
            {
                string texte = Lanlavik.ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.MeadowConversionToolTip");

                if (HarvestYear != null)
                {
                    return string.Format(texte, HarvestYear.YearId - 1, HarvestYear.YearId);
                }

                return string.Empty;
            }
        }

        #endregion

        #region value objects

        /// <summary>
        /// Gets the property description of the PlotPACView property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<PlotPAC, PlotPACView> PlotPACViewInstance = new EntityInstanceProperty<PlotPAC, PlotPACView>();

        /// <summary>
        /// Gets the property description of the PACCropId property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<Guid>> PACCropIdProperty = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<Guid>>("PACCropId");

        /// <summary>
        /// Gets the property description of the PACNumber property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<int>> PACNumberProperty = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<int>>("PACNumber");

        /// <summary>
        /// Gets the property description of the PACSpecificationId property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<Guid>> PACSpecificationIdProperty = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<Guid>>("PACSpecificationId");

        /// <summary>
        /// Gets the property description of the PACAssociatedPlotSpecificationId property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<Guid>> PACAssociatedPlotSpecificationIdProperty = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<Guid>>("PACAssociatedPlotSpecificationId");

        /// <summary>
        /// Gets the property description of the InterplantingPACCrop1Id property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<Guid>> InterplantingPACCrop1IdProperty = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<Guid>>("InterplantingPACCrop1Id");

        /// <summary>
        /// Gets the property description of the InterplantingPACCrop2Id property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<Guid>> InterplantingPACCrop2IdProperty = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<Guid>>("InterplantingPACCrop2Id");

        /// <summary>
        /// Gets the property description of the InterplantingPACCrop3Id property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<Guid>> InterplantingPACCrop3IdProperty = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<Guid>>("InterplantingPACCrop3Id");

        /// <summary>
        /// Gets the property description of the IsSeedDestination property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>> IsSeedDestinationProperty = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>>("IsSeedDestination");

        /// <summary>
        /// Gets the property description of the IsOrganicFarmingManaged property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>> IsOrganicFarmingManagedProperty = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>>("IsOrganicFarmingManaged");

        /// <summary>
        /// Gets the property description of the OrganicFarmingInvolve property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, OrganicFarmingInvolve> OrganicFarmingInvolveProperty = new EntityValueProperty<PlotPAC, PlotPACView, OrganicFarmingInvolve>("OrganicFarmingInvolve");

        /// <summary>
        /// Gets the property description of the IsOrganicMarketManaged property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>> IsOrganicMarketManagedProperty = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>>("IsOrganicMarketManaged");

        /// <summary>
        /// Gets the property description of the MAEC1 property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, string> MAEC1Property = new EntityValueProperty<PlotPAC, PlotPACView, string>("MAEC1");

        /// <summary>
        /// Gets the property description of the MAECTarget1 property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>> MAECTarget1Property = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>>("MAECTarget1");

        /// <summary>
        /// Gets the property description of the MAEC2 property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, string> MAEC2Property = new EntityValueProperty<PlotPAC, PlotPACView, string>("MAEC2");

        /// <summary>
        /// Gets the property description of the MAECTarget2 property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>> MAECTarget2Property = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>>("MAECTarget2");

        /// <summary>
        /// Gets the property description of the MAEC3 property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, string> MAEC3Property = new EntityValueProperty<PlotPAC, PlotPACView, string>("MAEC3");

        /// <summary>
        /// Gets the property description of the MAECTarget3 property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>> MAECTarget3Property = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>>("MAECTarget3");

        /// <summary>
        /// Gets the property description of the Agroforestry property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Agroforestry> AgroforestryProperty = new EntityValueProperty<PlotPAC, PlotPACView, Agroforestry>("Agroforestry");

        /// <summary>
        /// Gets the property description of the IAEKindId property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<int>> IAEKindIdProperty = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<int>>("IAEKindId");

        /// <summary>
        /// Gets the property description of the IsAnnualCropsManaged property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>> IsAnnualCropsManagedProperty = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>>("IsAnnualCropsManaged");

        /// <summary>
        /// Gets the property description of the SeedDestination property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, SeedDestination> SeedDestinationProperty = new EntityValueProperty<PlotPAC, PlotPACView, SeedDestination>("SeedDestination");

        /// <summary>
        /// Gets the property description of the SIEBorderLength property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<decimal>> SIEBorderLengthProperty = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<decimal>>("SIEBorderLength");

        /// <summary>
        /// Gets the property description of the IsGrassSystemMeasureTargetArea property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>> IsGrassSystemMeasureTargetAreaProperty = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>>("IsGrassSystemMeasureTargetArea");

        /// <summary>
        /// Gets the property description of the PPConversion property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>> PPConversionProperty = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>>("PPConversion");

        /// <summary>
        /// Gets the property description of the PPPlowing property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>> PPPlowingProperty = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>>("PPPlowing");

        /// <summary>
        /// Gets the property description of the PRVCommitment property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, string> PRVCommitmentProperty = new EntityValueProperty<PlotPAC, PlotPACView, string>("PRVCommitment");

        /// <summary>
        /// Gets the property description of the IsUnderCoverAllYearCultivated property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>> IsUnderCoverAllYearCultivatedProperty = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>>("IsUnderCoverAllYearCultivated");

        /// <summary>
        /// Gets the property description of the IsUnderCoverPartYearCultivated property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>> IsUnderCoverPartYearCultivatedProperty = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>>("IsUnderCoverPartYearCultivated");

        /// <summary>
        /// Gets the property description of the IsCertifiedSeed property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>> IsCertifiedSeedProperty = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>>("IsCertifiedSeed");

        /// <summary>
        /// Gets the property description of the IsFarmerSeed property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>> IsFarmerSeedProperty = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>>("IsFarmerSeed");

        /// <summary>
        /// Gets the property description of the IsUnderForestCover property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>> IsUnderForestCoverProperty = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>>("IsUnderForestCover");

        /// <summary>
        /// Gets the property description of the IsCropForDehydratation property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>> IsCropForDehydratationProperty = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>>("IsCropForDehydratation");

        /// <summary>
        /// Gets the property description of the IsUkraineExemption property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>> IsUkraineExemptionProperty = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>>("IsUkraineExemption");

        /// <summary>
        /// Gets the property description of the MandatoryReimplantation property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>> MandatoryReimplantationProperty = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>>("MandatoryReimplantation");

        /// <summary>
        /// Gets the property description of the PloughingPeriodId property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<short>> PloughingPeriodIdProperty = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<short>>("PloughingPeriodId");

        /// <summary>
        /// Gets the property description of the InterplantingCoverId property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<short>> InterplantingCoverIdProperty = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<short>>("InterplantingCoverId");

        /// <summary>
        /// Gets the property description of the SecondaryPACCropId property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<Guid>> SecondaryPACCropIdProperty = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<Guid>>("SecondaryPACCropId");

        /// <summary>
        /// Gets the property description of the OrchardPlantingDateId property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<short>> OrchardPlantingDateIdProperty = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<short>>("OrchardPlantingDateId");

        /// <summary>
        /// Gets the property description of the HempCultivationDestinationId property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<short>> HempCultivationDestinationIdProperty = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<short>>("HempCultivationDestinationId");

        /// <summary>
        /// Gets the property description of the IsDeclaredAsIAE property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>> IsDeclaredAsIAEProperty = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>>("IsDeclaredAsIAE");

        /// <summary>
        /// Gets the property description of the NonUseOfPhyto property.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>> NonUseOfPhytoProperty = new EntityValueProperty<PlotPAC, PlotPACView, Nullable<bool>>("NonUseOfPhyto");

        #region PlotPAC Properties


        /// <summary>
        /// Accède à la PACid
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Guid> PACCropId
        {
            get
            {
                return GetValue(PACCropIdProperty);
            }

            set
            {
                SetValue(PACCropIdProperty, value);
            }
        }

        /// <summary>
        /// Accède au numero de commitment PAC
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<int> PACNumber
        {
            get
            {
                return GetValue(PACNumberProperty);
            }

            set
            {
                SetValue(PACNumberProperty, value);
            }
        }

        /// <summary>
        /// Accède à la PACSpecificationId
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Guid> PACSpecificationId
        {
            get
            {
                return GetValue(PACSpecificationIdProperty);
            }

            set
            {
                SetValue(PACSpecificationIdProperty, value);
            }
        }

        /// <summary>
        /// Accède à la PACAssociatedPlotSpecificationId
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Guid> PACAssociatedPlotSpecificationId
        {
            get
            {
                return GetValue(PACAssociatedPlotSpecificationIdProperty);
            }

            set
            {
                SetValue(PACAssociatedPlotSpecificationIdProperty, value);
            }
        }

        /// <summary>
        /// Accède à la InterplantingPACCrop1Id
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Guid> InterplantingPACCrop1Id
        {
            get
            {
                return GetValue(InterplantingPACCrop1IdProperty);
            }

            set
            {
                SetValue(InterplantingPACCrop1IdProperty, value);
            }
        }

        /// <summary>
        /// Accède à la InterplantingPACCrop2Id
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Guid> InterplantingPACCrop2Id
        {
            get
            {
                return GetValue(InterplantingPACCrop2IdProperty);
            }

            set
            {
                SetValue(InterplantingPACCrop2IdProperty, value);
            }
        }

        /// <summary>
        /// Accède à la InterplantingPACCrop3Id
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Guid> InterplantingPACCrop3Id
        {
            get
            {
                return GetValue(InterplantingPACCrop3IdProperty);
            }

            set
            {
                SetValue(InterplantingPACCrop3IdProperty, value);
            }
        }

        /// <summary>
        /// Accède à l'indicateur de culture de semence / plantant. 
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<bool> IsSeedDestination
        {
            get
            {
                return GetValue(IsSeedDestinationProperty);
            }

            set
            {
                SetValue(IsSeedDestinationProperty, value);
            }
        }

        /// <summary>
        /// Accède à l'indicateur de l'implication en agriculture biologique
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<bool> IsOrganicFarmingManaged
        {
            get
            {
                return GetValue(IsOrganicFarmingManagedProperty);
            }

            set
            {
                SetValue(IsOrganicFarmingManagedProperty, value);
            }
        }

        /// <summary>
        /// Accède à l'implication en agriculture biologique
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public OrganicFarmingInvolve OrganicFarmingInvolve
        {
            get
            {
                return GetValue(OrganicFarmingInvolveProperty);
            }

            set
            {
                SetValue(OrganicFarmingInvolveProperty, value);
            }
        }

        /// <summary>
        /// Accède à l'indicateur du marché en agriculture biologique.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<bool> IsOrganicMarketManaged
        {
            get
            {
                return GetValue(IsOrganicMarketManagedProperty);
            }

            set
            {
                SetValue(IsOrganicMarketManagedProperty, value);
            }
        }

        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string MAEC1
        {
            get
            {
                return GetValue(MAEC1Property);
            }

            set
            {
                SetValue(MAEC1Property, value);
            }
        }

        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<bool> MAECTarget1
        {
            get
            {
                return GetValue(MAECTarget1Property);
            }

            set
            {
                SetValue(MAECTarget1Property, value);
            }
        }

        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string MAEC2
        {
            get
            {
                return GetValue(MAEC2Property);
            }

            set
            {
                SetValue(MAEC2Property, value);
            }
        }

        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<bool> MAECTarget2
        {
            get
            {
                return GetValue(MAECTarget2Property);
            }

            set
            {
                SetValue(MAECTarget2Property, value);
            }
        }

        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string MAEC3
        {
            get
            {
                return GetValue(MAEC3Property);
            }

            set
            {
                SetValue(MAEC3Property, value);
            }
        }

        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<bool> MAECTarget3
        {
            get
            {
                return GetValue(MAECTarget3Property);
            }

            set
            {
                SetValue(MAECTarget3Property, value);
            }
        }

        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Agroforestry Agroforestry
        {
            get
            {
                return GetValue(AgroforestryProperty);
            }

            set
            {
                SetValue(AgroforestryProperty, value);
            }
        }

        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<int> IAEKindId
        {
            get
            {
                return GetValue(IAEKindIdProperty);
            }

            set
            {
                SetValue(IAEKindIdProperty, value);
            }
        }

        /// <summary>
        /// Accède à l'indicateur de l'implication en agriculture biologique en cultures annuelles.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<bool> IsAnnualCropsManaged
        {
            get
            {
                return GetValue(IsAnnualCropsManagedProperty);
            }

            set
            {
                SetValue(IsAnnualCropsManagedProperty, value);
            }
        }

        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public SeedDestination SeedDestination
        {
            get
            {
                return GetValue(SeedDestinationProperty);
            }

            set
            {
                SetValue(SeedDestinationProperty, value);
            }
        }

        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<decimal> SIEBorderLength
        {
            get
            {
                return GetValue(SIEBorderLengthProperty);
            }

            set
            {
                SetValue(SIEBorderLengthProperty, value);
            }
        }

        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<bool> IsGrassSystemMeasureTargetArea
        {
            get
            {
                return GetValue(IsGrassSystemMeasureTargetAreaProperty);
            }

            set
            {
                SetValue(IsGrassSystemMeasureTargetAreaProperty, value);
            }
        }

        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<bool> PPConversion
        {
            get
            {
                return GetValue(PPConversionProperty);
            }

            set
            {
                SetValue(PPConversionProperty, value);
            }
        }

        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<bool> PPPlowing
        {
            get
            {
                return GetValue(PPPlowingProperty);
            }

            set
            {
                SetValue(PPPlowingProperty, value);
            }
        }

        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string PRVCommitment
        {
            get
            {
                return GetValue(PRVCommitmentProperty);
            }

            set
            {
                SetValue(PRVCommitmentProperty, value);
            }
        }

        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<bool> IsUnderCoverAllYearCultivated
        {
            get
            {
                return GetValue(IsUnderCoverAllYearCultivatedProperty);
            }

            set
            {
                SetValue(IsUnderCoverAllYearCultivatedProperty, value);
            }
        }

        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<bool> IsUnderCoverPartYearCultivated
        {
            get
            {
                return GetValue(IsUnderCoverPartYearCultivatedProperty);
            }

            set
            {
                SetValue(IsUnderCoverPartYearCultivatedProperty, value);
            }
        }

        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<bool> IsCertifiedSeed
        {
            get
            {
                return GetValue(IsCertifiedSeedProperty);
            }

            set
            {
                SetValue(IsCertifiedSeedProperty, value);
            }
        }

        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<bool> IsFarmerSeed
        {
            get
            {
                return GetValue(IsFarmerSeedProperty);
            }

            set
            {
                SetValue(IsFarmerSeedProperty, value);
            }
        }

        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<bool> IsUnderForestCover
        {
            get
            {
                return GetValue(IsUnderForestCoverProperty);
            }

            set
            {
                SetValue(IsUnderForestCoverProperty, value);
            }
        }

        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<bool> IsCropForDehydratation
        {
            get
            {
                return GetValue(IsCropForDehydratationProperty);
            }

            set
            {
                SetValue(IsCropForDehydratationProperty, value);
            }
        }

        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<bool> IsUkraineExemption
        {
            get
            {
                return GetValue(IsUkraineExemptionProperty);
            }

            set
            {
                SetValue(IsUkraineExemptionProperty, value);
            }
        }

        /// <summary>
        /// Accède à l'indicateur de reimplantation de l'existant.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<bool> MandatoryReimplantation
        {
            get
            {
                return GetValue(MandatoryReimplantationProperty);
            }

            set
            {
                SetValue(MandatoryReimplantationProperty, value);
            }
        }

        /// <summary>
        /// Periode de labour
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<short> PloughingPeriodId
        {
            get
            {
                return GetValue(PloughingPeriodIdProperty);
            }

            set
            {
                SetValue(PloughingPeriodIdProperty, value);
            }
        }

        /// <summary>
        /// couverture sous l'interplant
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<short> InterplantingCoverId
        {
            get
            {
                return GetValue(InterplantingCoverIdProperty);
            }

            set
            {
                SetValue(InterplantingCoverIdProperty, value);
            }
        }

        /// <summary>
        /// Deuxieme culture
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Guid> SecondaryPACCropId
        {
            get
            {
                return GetValue(SecondaryPACCropIdProperty);
            }

            set
            {
                SetValue(SecondaryPACCropIdProperty, value);
            }
        }

        /// <summary>
        /// date de plantation de vergers
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<short> OrchardPlantingDateId
        {
            get
            {
                return GetValue(OrchardPlantingDateIdProperty);
            }

            set
            {
                SetValue(OrchardPlantingDateIdProperty, value);
            }
        }

        /// <summary>
        /// Destination de la culture de chanvre
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<short> HempCultivationDestinationId
        {
            get
            {
                return GetValue(HempCultivationDestinationIdProperty);
            }

            set
            {
                SetValue(HempCultivationDestinationIdProperty, value);
            }
        }

        /// <summary>
        /// IAE déclaré
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<bool> IsDeclaredAsIAE
        {
            get
            {
                return GetValue(IsDeclaredAsIAEProperty);
            }

            set
            {
                SetValue(IsDeclaredAsIAEProperty, value);
            }
        }

        /// <summary>
        /// non utilisation d'engrais et de PPP
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<bool> NonUseOfPhyto
        {
            get
            {
                return GetValue(NonUseOfPhytoProperty);
            }

            set
            {
                SetValue(NonUseOfPhytoProperty, value);
            }
        }
        #endregion

        #endregion
    }
}
