namespace Lanlavik.PV.Core.Parcels.Plot.InputPlot
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;

    using Lanlavik.Configuration;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Fertilizing;
    using Lanlavik.PV.Common.Parcels;
    using Lanlavik.PV.Common.Parcels.Islet;
    using Lanlavik.PV.Common.Parcels.Plot;
    using Lanlavik.PV.Common.Third.Farm;
    using Lanlavik.PV.Core.Parcels.Islet;
    using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
    using Lanlavik.PV.Core.Settings;
    using Lanlavik.PV.Core.Third.Farm;
    using Lanlavik.Rights;
    using Lanlavik.Windows;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.Windows.Rights;
    using FunctionManager = Lanlavik.Windows.Rights.FunctionManager;

    /// <summary>
    /// Input Plot.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Generated code")]
    public class PlotDescriptionView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Parcels.Plot.PlotDescription>
    {
        #region Fields

        /// <summary>
        /// Description of the ActionsCost property.
        /// </summary>
        public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.PV.Common.Parcels.Plot.PlotDescription>.ViewValueProperty<PlotDescriptionView, string> ActionsCostProperty = new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.PV.Common.Parcels.Plot.PlotDescription>.ViewValueProperty<PlotDescriptionView, string>("ActionsCost");

        #endregion

        #region Properties

        /// <summary>
        /// Gets the Farm.
        /// </summary>
        public LookupFarm Farm
        {
            get
            {
                if (this.Module == null)
                {
                    return null;
                }

                return this.Module.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(this.FarmId);
            }
        }

        /// <summary>
        /// Gets the Farm name.
        /// </summary>
        public string FarmName
        {
            get
            {
                if (this.Farm == null)
                {
                    return string.Empty;
                }

                return this.Farm.Name;
            }
        }

        /// <summary>
        /// Gets the Islet Code.
        /// </summary>
        public string IsletCode
        {
            get
            {
                if (!GuidHelper.IsNullOrEmpty(this.IsletId))
                {
                    BusinessResult<LookupIslet> lookupIsletResult = this.Module.InstanceFor<LookupIsletDataProvider>(LookupIsletDataProvider.Description).GetEntity(this.IsletId.Value);
                    this.CheckBusinessResult(lookupIsletResult);

                    LookupIslet value = lookupIsletResult.Value;
                    if (value == null)
                    {
                        return string.Empty;
                    }

                    if (FunctionManager.Instance.GetFunction("239").RightType != RightType.Undefined)
                    {
                        return value.ANCode;
                    }

                    if (!value.Code.HasValue)
                    {
                        return string.Empty;
                    }

                    return value.Code.ToString();
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the Numeric value of the Isletcode.
        /// </summary>
        [DependOn("IsletId")]
        public int NumericIsletCode
        {
            get
            {
                if (!GuidHelper.IsNullOrEmpty(this.IsletId))
                {
                    BusinessResult<LookupIslet> lookupIsletResult = this.Module.InstanceFor<LookupIsletDataProvider>(LookupIsletDataProvider.Description).GetEntity(this.IsletId.Value);
                    this.CheckBusinessResult(lookupIsletResult);

                    LookupIslet value = lookupIsletResult.Value;
                    if (value != null)
                    {
                        if (value.Code.HasValue)
                        {
                            return value.Code.Value;
                        }
                    }
                }

                return 0;
            }
        }

        /// <summary>
        /// Gets the previous crop name.
        /// </summary>
        [DependOn("PreviousPlotId")]
        public string PreviousCropName
        {
            get
            {
                LookupPlot lookupPlot = null;
                if (this.PreviousPlotId.HasValue)
                {
                    lookupPlot = this.Module.InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description).GetEntity(this.PreviousPlotId.Value);
                }

                if (lookupPlot != null)
                {
                    return lookupPlot.CropName;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the Tooltip for OAD info.
        /// </summary>
        [DependOn("OADPhytoKindIds")]
        public string ToolTipOAD
        {
            get
            {
                if (this.OADPhytoKindIds == null || this.OADPhytoKindIds.Count == 0)
                {
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.SelectOAD");
                }
                else
                {
                    string oadLabel = default(string);
                    if (this.OADPhytoKindIds != null && this.OADPhytoKindIds.Count == 1)
                    {
                        oadLabel = this.Module.InstanceFor<LookupOADPhytoDataProvider>(LookupOADPhytoDataProvider.Description).GetEntity(this.OADPhytoKindIds[0]).Name;
                    }

                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.ClickToOADResult", oadLabel);
                }
            }
        }

        /// <summary>
        /// Gets the RightLevel for launching the OAD application.
        /// </summary>
        [DependOn("OADPhytoKindIds")]
        public RightType OADPhytoLinkRightType
        {
            get
            {
                if (this.OADPhytoKindIds == null || this.OADPhytoKindIds.Count == 0)
                {
                    return RightType.Read;
                }
                else
                {
                    if (this.OADPhytoKindIds.Count == 1)
                    {
                        LookupOADPhyto lookup =
                            this.Module.InstanceFor<LookupOADPhytoDataProvider>(LookupOADPhytoDataProvider.Description).GetEntity(this.OADPhytoKindIds[0]);

                        if (lookup.Id == (int)KindOADPhyto.Rimpro
                            || this.Farm == null
                            || !this.Farm.OADPhytoUrls.Exists(item => (int)item.Kind == lookup.Id))
                        {
                            return RightType.Read;
                        }
                    }

                    return RightType.Write;
                }
            }
        }

        /// <summary>
        /// Gets the SelectedOADPhytoCategories.
        /// </summary>
        [DependOn("OADPhytoKindIds")]
        public HashSet<OADPhytoCategory> SelectedOADPhytoCategories
        {
            get
            {
                HashSet<OADPhytoCategory> result = new HashSet<OADPhytoCategory>();
                if (this.OADPhytoKindIds != null)
                {
                    foreach (int phytoKind in this.OADPhytoKindIds)
                    {
                        LookupOADPhyto lookupPhyto = this.Module.InstanceFor<LookupOADPhytoDataProvider>(LookupOADPhytoDataProvider.Description).GetEntity(phytoKind);
                        result.Add(lookupPhyto.OADPhytoCategory);
                    }
                }

                return result;
            }
        }

        #endregion

        #region Field Descriptions
        /// <summary>
        /// Description of the PlotDescriptionViewInstance property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView> PlotDescriptionViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView>();
        /// <summary>
        /// Description of the EDICode property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string> EDICodeProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string>("EDICode");
        /// <summary>
        /// Description of the Name property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string> NameProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string>("Name");
        /// <summary>
        /// Description of the Comment property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string> CommentProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string>("Comment");
        /// <summary>
        /// Description of the FertilizerDiaryComment property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string> FertilizerDiaryCommentProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string>("FertilizerDiaryComment");
        /// <summary>
        /// Description of the PhytoDiaryComment property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string> PhytoDiaryCommentProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string>("PhytoDiaryComment");
        /// <summary>
        /// Description of the HarvestYearId property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Guid> HarvestYearIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Guid>("HarvestYearId");
        /// <summary>
        /// Description of the FarmId property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Guid> FarmIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Guid>("FarmId");
        /// <summary>
        /// Description of the IsletId property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<System.Guid>> IsletIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<System.Guid>>("IsletId");
        /// <summary>
        /// Description of the SoilAnalysisId property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<System.Guid>> SoilAnalysisIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<System.Guid>>("SoilAnalysisId");
        /// <summary>
        /// Description of the SoilKindId property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<System.Guid>> SoilKindIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<System.Guid>>("SoilKindId");
        /// <summary>
        /// Description of the ImageId property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Guid> ImageIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Guid>("ImageId");
        /// <summary>
        /// Description of the SupportId property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Guid> SupportIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Guid>("SupportId");
        /// <summary>
        /// Description of the CityId property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string> CityIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string>("CityId");
        /// <summary>
        /// Description of the PreviousPlotId property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<System.Guid>> PreviousPlotIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<System.Guid>>("PreviousPlotId");
        /// <summary>
        /// Description of the ExternalId property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string> ExternalIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string>("ExternalId");
        /// <summary>
        /// Description of the TraceabilityCode property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string> TraceabilityCodeProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string>("TraceabilityCode");
        /// <summary>
        /// Description of the ParentPlotId property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<System.Guid>> ParentPlotIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<System.Guid>>("ParentPlotId");
        /// <summary>
        /// Description of the ParentPlotCode property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string> ParentPlotCodeProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string>("ParentPlotCode");
        /// <summary>
        /// Description of the OADFertilizingId property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<System.Guid>> OADFertilizingIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<System.Guid>>("OADFertilizingId");
        /// <summary>
        /// Description of the WaterPointDistance property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<decimal>> WaterPointDistanceProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<decimal>>("WaterPointDistance");
        /// <summary>
        /// Description of the IsWaterPointIncluded property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<Lanlavik.PV.Common.BooleanResponse>> IsWaterPointIncludedProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<Lanlavik.PV.Common.BooleanResponse>>("IsWaterPointIncluded");
        /// <summary>
        /// Description of the WaterPointName property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string> WaterPointNameProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string>("WaterPointName");
        /// <summary>
        /// Description of the SpecificAreaKindId property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<int>> SpecificAreaKindIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<int>>("SpecificAreaKindId");
        /// <summary>
        /// Description of the AdviceModeId property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<int>> AdviceModeIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<int>>("AdviceModeId");
        /// <summary>
        /// Description of the IrrigationKindId property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<int>> IrrigationKindIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<int>>("IrrigationKindId");
        /// <summary>
        /// Description of the ProtectionKindId property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<int>> ProtectionKindIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<int>>("ProtectionKindId");
        /// <summary>
        /// Description of the IsSensitiveArea property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<bool>> IsSensitiveAreaProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<bool>>("IsSensitiveArea");
        /// <summary>
        /// Description of the IsPlowing property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<bool>> IsPlowingProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<bool>>("IsPlowing");
        /// <summary>
        /// Description of the HoldingReference property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string> HoldingReferenceProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string>("HoldingReference");
        /// <summary>
        /// Description of the ProductionKindId property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<int>> ProductionKindIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<int>>("ProductionKindId");
        /// <summary>
        /// Description of the PlannedRotation property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string> PlannedRotationProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string>("PlannedRotation");
        /// <summary>
        /// Description of the NCropNeed property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<decimal>> NCropNeedProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<decimal>>("NCropNeed");
        /// <summary>
        /// Description of the NFarmLaborMineralisation property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<decimal>> NFarmLaborMineralisationProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<decimal>>("NFarmLaborMineralisation");
        /// <summary>
        /// Description of the NGreenFertilizer property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<decimal>> NGreenFertilizerProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<decimal>>("NGreenFertilizer");
        /// <summary>
        /// Description of the NIrrigation property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<decimal>> NIrrigationProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<decimal>>("NIrrigation");
        /// <summary>
        /// Description of the BlockNumber property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string> BlockNumberProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string>("BlockNumber");
        /// <summary>
        /// Description of the BloomingDate property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<System.DateTime>> BloomingDateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<System.DateTime>>("BloomingDate");
        /// <summary>
        /// Description of the SoilConservation property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string> SoilConservationProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string>("SoilConservation");
        /// <summary>
        /// Description of the PhytoPreventiveMeasure property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string> PhytoPreventiveMeasureProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string>("PhytoPreventiveMeasure");
        /// <summary>
        /// Description of the OADPhytoKindIds property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, int> OADPhytoKindIdsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, int>("OADPhytoKindIds");
        /// <summary>
        /// Description of the PlotNResult property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, Lanlavik.PV.Common.Fertilizing.PlotResult, PlotResultView> PlotNResultProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, Lanlavik.PV.Common.Fertilizing.PlotResult, PlotResultView>("PlotNResult");
        /// <summary>
        /// Description of the PlotPResult property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, Lanlavik.PV.Common.Fertilizing.PlotResult, PlotResultView> PlotPResultProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, Lanlavik.PV.Common.Fertilizing.PlotResult, PlotResultView>("PlotPResult");
        /// <summary>
        /// Description of the PlotKResult property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, Lanlavik.PV.Common.Fertilizing.PlotResult, PlotResultView> PlotKResultProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, Lanlavik.PV.Common.Fertilizing.PlotResult, PlotResultView>("PlotKResult");
        /// <summary>
        /// Description of the PlotMGResult property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, Lanlavik.PV.Common.Fertilizing.PlotResult, PlotResultView> PlotMGResultProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, Lanlavik.PV.Common.Fertilizing.PlotResult, PlotResultView>("PlotMGResult");
        /// <summary>
        /// Description of the PlotSResult property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, Lanlavik.PV.Common.Fertilizing.PlotResult, PlotResultView> PlotSResultProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, Lanlavik.PV.Common.Fertilizing.PlotResult, PlotResultView>("PlotSResult");
        /// <summary>
        /// Description of the PlotCaOResult property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, Lanlavik.PV.Common.Fertilizing.PlotResult, PlotResultView> PlotCaOResultProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, Lanlavik.PV.Common.Fertilizing.PlotResult, PlotResultView>("PlotCaOResult");
        /// <summary>
        /// Description of the RemainsAnalysisDate property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<System.DateTime>> RemainsAnalysisDateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<System.DateTime>>("RemainsAnalysisDate");
        /// <summary>
        /// Description of the CorrectedRemains property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<int>> CorrectedRemainsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<int>>("CorrectedRemains");
        /// <summary>
        /// Description of the RegionLevel2Code property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string> RegionLevel2CodeProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string>("RegionLevel2Code");
        /// <summary>
        /// Description of the IsDrained property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<bool>> IsDrainedProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<bool>>("IsDrained");
        /// <summary>
        /// Description of the PlotsGroup property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string> PlotsGroupProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, string>("PlotsGroup");
        /// <summary>
        /// Description of the Longitude property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<decimal>> LongitudeProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<decimal>>("Longitude");
        /// <summary>
        /// Description of the Latitude property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<decimal>> LatitudeProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<decimal>>("Latitude");
        /// <summary>
        /// Description of the FarmingPracticeId property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<Lanlavik.PV.Common.Parcels.Plot.FarmingPractice>> FarmingPracticeIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<Lanlavik.PV.Common.Parcels.Plot.FarmingPractice>>("FarmingPracticeId");
        /// <summary>
        /// Description of the SourceId property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<short>> SourceIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<short>>("SourceId");
        /// <summary>
        /// Description of the OrganicAgricultureConductId property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<Lanlavik.PV.Common.Parcels.OrganicAgricultureConduct>> OrganicAgricultureConductIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, System.Nullable<Lanlavik.PV.Common.Parcels.OrganicAgricultureConduct>>("OrganicAgricultureConductId");
        #endregion
        static PlotDescriptionView()
        {
            WaterPointDistanceProperty.FixedDecimal = true;
            WaterPointDistanceProperty.FixedInteger = true;
            WaterPointDistanceProperty.FormatText = "###0.00";
            WaterPointDistanceProperty.InputFormatText = "###0.00";
            WaterPointNameProperty.MaxLength = 20;
            TraceabilityCodeProperty.MaxLength = 15;
            BlockNumberProperty.MaxLength = 11;
            OADPhytoKindIdsProperty.ItemsChanging += OADPhytoKindIdsProperty_ItemsChanging;
            PlotsGroupProperty.MaxLength = 35;
            IsletIdProperty.Changed += IsletIdProperty_Changed;
            RemainsAnalysisDateProperty.Changed += RemainsAnalysisDateProperty_Changed;
            FarmingPracticeIdProperty.Changed += FarmingPracticeIdProperty_Changed;
        }

        private static void OADPhytoKindIdsProperty_ItemsChanging(object sender, PrimitiveItemsChangingEventArgs<int> e)
        {
            if (e.CurrentItems == null)
            {
                return;
            }

            // 12517 - vérifier les droits au moment du changement de liste
            if (!InputPlotSettingsModule.HasOADPhytoRightType)
            {
                if (e.CurrentItems.Contains((int)KindOADPhyto.Oad) && !e.ProposedItems.Contains((int)KindOADPhyto.Oad))
                {
                    e.ProposedItems.Add((int)KindOADPhyto.Oad);
                }

                if (e.CurrentItems.Contains((int)KindOADPhyto.OadNag) && !e.ProposedItems.Contains((int)KindOADPhyto.OadNag))
                {
                    e.ProposedItems.Add((int)KindOADPhyto.OadNag);
                }
            }

            if (!InputPlotSettingsModule.HasOADPrevilisRightType && e.CurrentItems.Contains((int)KindOADPhyto.PrevilisPhyto) && !e.ProposedItems.Contains((int)KindOADPhyto.PrevilisPhyto))
            {
                e.ProposedItems.Add((int)KindOADPhyto.PrevilisPhyto);
            }

            if (!InputPlotSettingsModule.HasOADRimproRightType && e.CurrentItems.Contains((int)KindOADPhyto.Rimpro) && !e.ProposedItems.Contains((int)KindOADPhyto.Rimpro))
            {
                e.ProposedItems.Add((int)KindOADPhyto.Rimpro);
            }
        }

        #region Ctor

        private static void IsletIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, Guid?> e)
        {
            if (FunctionManager.Instance.GetFunction("138") != null
                && FunctionManager.Instance.GetFunction("138").RightType == RightType.Write
                && e.EntityView.ParentView is PlotView)
            {
                // 11467 : Si la parcelle passe d'un îlot BIO à non BIO, décocher la coche "remplacer en conversion bio par sans traitement" et "remplacer en année de labour par sans traitement".
                // 11472 : Si la parcelle passe d'un îlot non BIO à BIO, décocher la coche "remplacer sans traitement par en conversion bio" et "remplacer sans traitement par en année de labour".
                PlotView plotView = (PlotView)e.EntityView.ParentView;

                if (plotView.PlotPAC != null)
                {
                    if (plotView.PPConversionRightType != RightType.Write)
                    {
                        plotView.ResetPPConversion();
                    }

                    if (plotView.PPPlowingRightType != RightType.Write)
                    {
                        plotView.ResetPPPlowing();
                    }

                    plotView.PlotPAC.ResetOrchardPlantingDate();
                }
            }
        }

        private static void RemainsAnalysisDateProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, DateTime?> e)
        {
            /* 8387: le statut passe à actualisé si la date d'analyse des reliquats est changée */
            PlotView plotView = (PlotView)e.EntityView.ParentView;

            ((InputPlotModule)e.EntityView.Module).UpdateIsActionsNeedRefresh(plotView);
        }

        private static void FarmingPracticeIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, FarmingPractice?> e)
        {
            bool? isPlowingChanged = PlotViewHelper.GetChangedPlowingFromFarmingPractice(e.EntityView.IsPlowing, e.CurrentValue);
            if (isPlowingChanged.HasValue)
            {
                e.EntityView.IsPlowing = isPlowingChanged;
            }
        }
        #endregion

        #region View CoreTypeMember
        #region Properties
        /// <summary>
        /// Gets or sets the ActionsCost.
        /// </summary>
        public string ActionsCost
        {
            get
            {
                return this.GetValue<string>(ActionsCostProperty);
            }

            set
            {
                this.SetValue<string>(ActionsCostProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the EDICode.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string EDICode
        {
            get
            {
                return this.GetValue<string>(EDICodeProperty);
            }

            set
            {
                this.SetValue<string>(EDICodeProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the Name.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name
        {
            get
            {
                return this.GetValue<string>(NameProperty);
            }

            set
            {
                this.SetValue<string>(NameProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the Comment.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Comment
        {
            get
            {
                return this.GetValue<string>(CommentProperty);
            }

            set
            {
                this.SetValue<string>(CommentProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the FertilizerDiaryComment.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string FertilizerDiaryComment
        {
            get
            {
                return this.GetValue<string>(FertilizerDiaryCommentProperty);
            }

            set
            {
                this.SetValue<string>(FertilizerDiaryCommentProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the PhytoDiaryComment.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string PhytoDiaryComment
        {
            get
            {
                return this.GetValue<string>(PhytoDiaryCommentProperty);
            }

            set
            {
                this.SetValue<string>(PhytoDiaryCommentProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the HarvestYearId.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid HarvestYearId
        {
            get
            {
                return this.GetValue<System.Guid>(HarvestYearIdProperty);
            }

            set
            {
                this.SetValue<System.Guid>(HarvestYearIdProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the FarmId.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid FarmId
        {
            get
            {
                return this.GetValue<System.Guid>(FarmIdProperty);
            }

            set
            {
                this.SetValue<System.Guid>(FarmIdProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the IsletId.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> IsletId
        {
            get
            {
                return this.GetValue<System.Nullable<System.Guid>>(IsletIdProperty);
            }

            set
            {
                this.SetValue<System.Nullable<System.Guid>>(IsletIdProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the SoilAnalysisId.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> SoilAnalysisId
        {
            get
            {
                return this.GetValue<System.Nullable<System.Guid>>(SoilAnalysisIdProperty);
            }

            set
            {
                this.SetValue<System.Nullable<System.Guid>>(SoilAnalysisIdProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the SoilKindId.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> SoilKindId
        {
            get
            {
                return this.GetValue<System.Nullable<System.Guid>>(SoilKindIdProperty);
            }

            set
            {
                this.SetValue<System.Nullable<System.Guid>>(SoilKindIdProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the ImageId.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid ImageId
        {
            get
            {
                return this.GetValue<System.Guid>(ImageIdProperty);
            }

            set
            {
                this.SetValue<System.Guid>(ImageIdProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the SupportId.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid SupportId
        {
            get
            {
                return this.GetValue<System.Guid>(SupportIdProperty);
            }

            set
            {
                this.SetValue<System.Guid>(SupportIdProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the CityId.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string CityId
        {
            get
            {
                return this.GetValue<string>(CityIdProperty);
            }

            set
            {
                this.SetValue<string>(CityIdProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the PreviousPlotId.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> PreviousPlotId
        {
            get
            {
                return this.GetValue<System.Nullable<System.Guid>>(PreviousPlotIdProperty);
            }

            set
            {
                this.SetValue<System.Nullable<System.Guid>>(PreviousPlotIdProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the ExternalId.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ExternalId
        {
            get
            {
                return this.GetValue<string>(ExternalIdProperty);
            }

            set
            {
                this.SetValue<string>(ExternalIdProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the TraceabilityCode.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string TraceabilityCode
        {
            get
            {
                return this.GetValue<string>(TraceabilityCodeProperty);
            }

            set
            {
                this.SetValue<string>(TraceabilityCodeProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the ParentPlotId.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> ParentPlotId
        {
            get
            {
                return this.GetValue<System.Nullable<System.Guid>>(ParentPlotIdProperty);
            }

            set
            {
                this.SetValue<System.Nullable<System.Guid>>(ParentPlotIdProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the ParentPlotCode.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ParentPlotCode
        {
            get
            {
                return this.GetValue<string>(ParentPlotCodeProperty);
            }

            set
            {
                this.SetValue<string>(ParentPlotCodeProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the OADFertilizingId.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> OADFertilizingId
        {
            get
            {
                return this.GetValue<System.Nullable<System.Guid>>(OADFertilizingIdProperty);
            }

            set
            {
                this.SetValue<System.Nullable<System.Guid>>(OADFertilizingIdProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the WaterPointDistance.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> WaterPointDistance
        {
            get
            {
                return this.GetValue<System.Nullable<decimal>>(WaterPointDistanceProperty);
            }

            set
            {
                this.SetValue<System.Nullable<decimal>>(WaterPointDistanceProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the IsWaterPointIncluded.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<Lanlavik.PV.Common.BooleanResponse> IsWaterPointIncluded
        {
            get
            {
                return this.GetValue<System.Nullable<Lanlavik.PV.Common.BooleanResponse>>(IsWaterPointIncludedProperty);
            }

            set
            {
                this.SetValue<System.Nullable<Lanlavik.PV.Common.BooleanResponse>>(IsWaterPointIncludedProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the WaterPointName.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string WaterPointName
        {
            get
            {
                return this.GetValue<string>(WaterPointNameProperty);
            }

            set
            {
                this.SetValue<string>(WaterPointNameProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the SpecificAreaKindId.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> SpecificAreaKindId
        {
            get
            {
                return this.GetValue<System.Nullable<int>>(SpecificAreaKindIdProperty);
            }

            set
            {
                this.SetValue<System.Nullable<int>>(SpecificAreaKindIdProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the AdviceModeId.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> AdviceModeId
        {
            get
            {
                return this.GetValue<System.Nullable<int>>(AdviceModeIdProperty);
            }

            set
            {
                this.SetValue<System.Nullable<int>>(AdviceModeIdProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the IrrigationKindId.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> IrrigationKindId
        {
            get
            {
                return this.GetValue<System.Nullable<int>>(IrrigationKindIdProperty);
            }

            set
            {
                this.SetValue<System.Nullable<int>>(IrrigationKindIdProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the ProtectionKindId.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> ProtectionKindId
        {
            get
            {
                return this.GetValue<System.Nullable<int>>(ProtectionKindIdProperty);
            }

            set
            {
                this.SetValue<System.Nullable<int>>(ProtectionKindIdProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the IsSensitiveArea.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> IsSensitiveArea
        {
            get
            {
                return this.GetValue<System.Nullable<bool>>(IsSensitiveAreaProperty);
            }

            set
            {
                this.SetValue<System.Nullable<bool>>(IsSensitiveAreaProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the IsPlowing.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> IsPlowing
        {
            get
            {
                return this.GetValue<System.Nullable<bool>>(IsPlowingProperty);
            }

            set
            {
                this.SetValue<System.Nullable<bool>>(IsPlowingProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the HoldingReference.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string HoldingReference
        {
            get
            {
                return this.GetValue<string>(HoldingReferenceProperty);
            }

            set
            {
                this.SetValue<string>(HoldingReferenceProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the ProductionKindId.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> ProductionKindId
        {
            get
            {
                return this.GetValue<System.Nullable<int>>(ProductionKindIdProperty);
            }

            set
            {
                this.SetValue<System.Nullable<int>>(ProductionKindIdProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the PlannedRotation.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string PlannedRotation
        {
            get
            {
                return this.GetValue<string>(PlannedRotationProperty);
            }

            set
            {
                this.SetValue<string>(PlannedRotationProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the NCropNeed.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> NCropNeed
        {
            get
            {
                return this.GetValue<System.Nullable<decimal>>(NCropNeedProperty);
            }

            set
            {
                this.SetValue<System.Nullable<decimal>>(NCropNeedProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the NFarmLaborMineralisation.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> NFarmLaborMineralisation
        {
            get
            {
                return this.GetValue<System.Nullable<decimal>>(NFarmLaborMineralisationProperty);
            }

            set
            {
                this.SetValue<System.Nullable<decimal>>(NFarmLaborMineralisationProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the NGreenFertilizer.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> NGreenFertilizer
        {
            get
            {
                return this.GetValue<System.Nullable<decimal>>(NGreenFertilizerProperty);
            }

            set
            {
                this.SetValue<System.Nullable<decimal>>(NGreenFertilizerProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the NIrrigation.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> NIrrigation
        {
            get
            {
                return this.GetValue<System.Nullable<decimal>>(NIrrigationProperty);
            }

            set
            {
                this.SetValue<System.Nullable<decimal>>(NIrrigationProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the BlockNumber.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string BlockNumber
        {
            get
            {
                return this.GetValue<string>(BlockNumberProperty);
            }

            set
            {
                this.SetValue<string>(BlockNumberProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the BloomingDate.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> BloomingDate
        {
            get
            {
                return this.GetValue<System.Nullable<System.DateTime>>(BloomingDateProperty);
            }

            set
            {
                this.SetValue<System.Nullable<System.DateTime>>(BloomingDateProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the SoilConservation.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string SoilConservation
        {
            get
            {
                return this.GetValue<string>(SoilConservationProperty);
            }

            set
            {
                this.SetValue<string>(SoilConservationProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the PhytoPreventiveMeasure.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string PhytoPreventiveMeasure
        {
            get
            {
                return this.GetValue<string>(PhytoPreventiveMeasureProperty);
            }

            set
            {
                this.SetValue<string>(PhytoPreventiveMeasureProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the OADPhytoKindIds.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Collections.Generic.IList<int> OADPhytoKindIds
        {
            get
            {
                return this.GetValue<System.Collections.Generic.IList<int>>(OADPhytoKindIdsProperty);
            }

            set
            {
                this.SetValue<System.Collections.Generic.IList<int>>(OADPhytoKindIdsProperty, value);
            }
        }
        /// <summary>
        /// Gets the PlotNResult.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public PlotResultView PlotNResult
        {
            get
            {
                return this.GetValue<PlotResultView>(PlotNResultProperty);
            }
        }
        /// <summary>
        /// Gets the PlotPResult.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public PlotResultView PlotPResult
        {
            get
            {
                return this.GetValue<PlotResultView>(PlotPResultProperty);
            }
        }
        /// <summary>
        /// Gets the PlotKResult.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public PlotResultView PlotKResult
        {
            get
            {
                return this.GetValue<PlotResultView>(PlotKResultProperty);
            }
        }
        /// <summary>
        /// Gets the PlotMGResult.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public PlotResultView PlotMGResult
        {
            get
            {
                return this.GetValue<PlotResultView>(PlotMGResultProperty);
            }
        }
        /// <summary>
        /// Gets the PlotSResult.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public PlotResultView PlotSResult
        {
            get
            {
                return this.GetValue<PlotResultView>(PlotSResultProperty);
            }
        }
        /// <summary>
        /// Gets the PlotCaOResult.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public PlotResultView PlotCaOResult
        {
            get
            {
                return this.GetValue<PlotResultView>(PlotCaOResultProperty);
            }
        }
        /// <summary>
        /// Gets or sets the RemainsAnalysisDate.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> RemainsAnalysisDate
        {
            get
            {
                return this.GetValue<System.Nullable<System.DateTime>>(RemainsAnalysisDateProperty);
            }

            set
            {
                this.SetValue<System.Nullable<System.DateTime>>(RemainsAnalysisDateProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the CorrectedRemains.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> CorrectedRemains
        {
            get
            {
                return this.GetValue<System.Nullable<int>>(CorrectedRemainsProperty);
            }

            set
            {
                this.SetValue<System.Nullable<int>>(CorrectedRemainsProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the RegionLevel2Code.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string RegionLevel2Code
        {
            get
            {
                return this.GetValue<string>(RegionLevel2CodeProperty);
            }

            set
            {
                this.SetValue<string>(RegionLevel2CodeProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the IsDrained.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> IsDrained
        {
            get
            {
                return this.GetValue<System.Nullable<bool>>(IsDrainedProperty);
            }

            set
            {
                this.SetValue<System.Nullable<bool>>(IsDrainedProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the PlotsGroup.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string PlotsGroup
        {
            get
            {
                return this.GetValue<string>(PlotsGroupProperty);
            }

            set
            {
                this.SetValue<string>(PlotsGroupProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the Longitude.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> Longitude
        {
            get
            {
                return this.GetValue<System.Nullable<decimal>>(LongitudeProperty);
            }

            set
            {
                this.SetValue<System.Nullable<decimal>>(LongitudeProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the Latitude.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> Latitude
        {
            get
            {
                return this.GetValue<System.Nullable<decimal>>(LatitudeProperty);
            }

            set
            {
                this.SetValue<System.Nullable<decimal>>(LatitudeProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the FarmingPracticeId.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<Lanlavik.PV.Common.Parcels.Plot.FarmingPractice> FarmingPracticeId
        {
            get
            {
                return this.GetValue<System.Nullable<Lanlavik.PV.Common.Parcels.Plot.FarmingPractice>>(FarmingPracticeIdProperty);
            }

            set
            {
                this.SetValue<System.Nullable<Lanlavik.PV.Common.Parcels.Plot.FarmingPractice>>(FarmingPracticeIdProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the SourceId.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<short> SourceId
        {
            get
            {
                return this.GetValue<System.Nullable<short>>(SourceIdProperty);
            }

            set
            {
                this.SetValue<System.Nullable<short>>(SourceIdProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the OrganicAgricultureConductId.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<Lanlavik.PV.Common.Parcels.OrganicAgricultureConduct> OrganicAgricultureConductId
        {
            get
            {
                return this.GetValue<System.Nullable<Lanlavik.PV.Common.Parcels.OrganicAgricultureConduct>>(OrganicAgricultureConductIdProperty);
            }

            set
            {
                this.SetValue<System.Nullable<Lanlavik.PV.Common.Parcels.OrganicAgricultureConduct>>(OrganicAgricultureConductIdProperty, value);
            }
        }
        #endregion
        #endregion
    }
}
