using System;
using System.CodeDom.Compiler;

using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows;
using Lanlavik.Data;

using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.Rights;
using Lanlavik.PV.Core.Parcels.Plot.InputGroupedPlot;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlot
{
    public class PlotPERView : EntityViewBase<PlotPER>
    {

        public Guid HarvestYearId
        {
            get
            {

                PlotView plotView = this.ParentView as PlotView;
                if (plotView != null && plotView.PlotDescription != null)
                {
                    return plotView.PlotDescription.HarvestYearId;
                }

                GroupedPlotView groupedPlotView = this.ParentView as GroupedPlotView;
                if (groupedPlotView != null)
                {
                    InputGroupedPlotModule inputGroupedPlotModule = groupedPlotView.ParentView as InputGroupedPlotModule;
                    if (inputGroupedPlotModule != null)
                    {
                        return inputGroupedPlotModule.GroupedPlotFilter.HarvestYearId;
                    }
                }
                return Guid.Empty;
            }
        }

        private LookupOFAGCrop _oFAGCrop;
        //On renomme pour contourner l'appel à LookupOFAGCropDataProvider, si cette prop est null alors on le recharge à la volé
        [DependOn("OFAGCropId")]
        public LookupOFAGCrop OFAGCrop
        {
            get
            {
                if (_oFAGCrop == null || !Lanlavik.GuidHelper.IsEqual(this.OFAGCropId, this._oFAGCrop.Id))
                {
                    if (Lanlavik.GuidHelper.IsNullOrEmpty(this.OFAGCropId))
                    {
                        _oFAGCrop = null;
                    }
                    else
                    {
                        _oFAGCrop = Module.InstanceFor<LookupOFAGCropDataProvider>().GetEntity(OFAGCropId.Value);
                    }
                }
                return _oFAGCrop;
            }
        }

        #region Properties

        public static readonly ViewBase<PlotPER>.ViewValueProperty<PlotPERView, string> NTypeUnitLabelProperty = new ViewBase<PlotPER>.ViewValueProperty<PlotPERView, string>("NTypeUnitLabel");

        public string NTypeUnitLabel
        {
            get
            {
                return GetValue<string>(PlotPERView.NTypeUnitLabelProperty);
            }
            set
            {
                SetValue<string>(PlotPERView.NTypeUnitLabelProperty, value);
            }
        }


        public new static readonly ViewBase<PlotPER>.ViewValueProperty<PlotPERView, string> PTypeUnitLabelProperty = new ViewBase<PlotPER>.ViewValueProperty<PlotPERView, string>("PTypeUnitLabel");

        public string PTypeUnitLabel
        {
            get
            {
                return GetValue<string>(PlotPERView.PTypeUnitLabelProperty);
            }
            set
            {
                SetValue<string>(PlotPERView.PTypeUnitLabelProperty, value);
            }
        }

        [DependOn("OFAGCropId")]
        public System.Windows.Media.SolidColorBrush OFAGCropForeground
        {
            get
            {
                if (!Lanlavik.GuidHelper.IsNullOrEmpty(this.OFAGCropId) && this.Module != null)
                {
                    LookupHarvestYear harvestYear = this.Module.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(HarvestYearId);
                    LookupOFAGCrop oFAGCrop = this.Module.InstanceFor<LookupOFAGCropDataProvider>().GetEntity(this.OFAGCropId.Value);
                    if (oFAGCrop != null && harvestYear != null)
                    {
                        if (oFAGCrop.EndingYear.HasValue)
                        {
                            if (oFAGCrop.EndingYear.Value < harvestYear.YearId)
                            {
                                return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                            }
                        }
                    }
                }
                return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
            }
        }


        [DependOn("OFAGCropId")]
        public bool IsSAU
        {
            get
            {
                return (OFAGCrop != null) && OFAGCrop.IsSAU;
            }
        }

        [DependOn("OFAGCropId")]
        public bool IsTO
        {
            get
            {
                return (OFAGCrop != null) && OFAGCrop.IsTO;
            }
        }

        [DependOn("OFAGCropId")]
        public bool IsTA
        {
            get
            {
                return (OFAGCrop != null) && OFAGCrop.IsTA;
            }
        }

        [DependOn("OFAGCropId")]
        public bool IsSFE
        {
            get
            {
                return (OFAGCrop != null) && OFAGCrop.IsSFE;
            }
        }

        [DependOn("OFAGCropId")]
        public bool IsSPB
        {
            get
            {
                return (OFAGCrop != null) && OFAGCrop.IsSPB;
            }
        }

        [DependOn("IsNCalculated")]
        public RightType NNeedsRightType
        {
            get
            {
                if (IsNCalculated == null || IsNCalculated == false)
                {
                    return RightType.WRITE;
                }
                else
                {
                    return RightType.READ;
                }
            }
        }

        #endregion

        #region Constructor

        static PlotPERView()
        {
            ContractYearProperty.MinValue = 1;
            ContractYearProperty.MaxValue = 9999;
            FruitTreeHighStalkNumberProperty.MinValue = 1;
            FruitTreeHighStalkNumberProperty.MaxValue = 999;
            IsolatedTreeNumberProperty.MinValue = 1;
            IsolatedTreeNumberProperty.MaxValue = 999;
            StandardYieldProperty.MaxValue = 9999;
            CustomYieldProperty.MaxValue = 9999;
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<PlotPER, PlotPERView> PlotPERViewInstance = new EntityInstanceProperty<PlotPER, PlotPERView>();

        #region Value Properties

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPER, PlotPERView, System.Nullable<System.Guid>> OFAGCropIdProperty = new EntityValueProperty<PlotPER, PlotPERView, System.Nullable<System.Guid>>("OFAGCropId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPER, PlotPERView, System.Nullable<System.Guid>> PreviousOrUndersownCropIdProperty = new EntityValueProperty<PlotPER, PlotPERView, System.Nullable<System.Guid>>("PreviousOrUndersownCropId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPER, PlotPERView, System.Nullable<int>> OFAGCropSowingKindIdProperty = new EntityValueProperty<PlotPER, PlotPERView, System.Nullable<int>>("OFAGCropSowingKindId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPER, PlotPERView, System.Nullable<int>> PreviousOrUndersownCropSowingKindIdProperty = new EntityValueProperty<PlotPER, PlotPERView, System.Nullable<int>>("PreviousOrUndersownCropSowingKindId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPER, PlotPERView, System.Nullable<int>> ContractYearProperty = new EntityValueProperty<PlotPER, PlotPERView, System.Nullable<int>>("ContractYear");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPER, PlotPERView, System.Nullable<int>> FruitTreeHighStalkNumberProperty = new EntityValueProperty<PlotPER, PlotPERView, System.Nullable<int>>("FruitTreeHighStalkNumber");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPER, PlotPERView, System.Nullable<int>> IsolatedTreeNumberProperty = new EntityValueProperty<PlotPER, PlotPERView, System.Nullable<int>>("IsolatedTreeNumber");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPER, PlotPERView, System.Nullable<bool>> IsLandToBuildProperty = new EntityValueProperty<PlotPER, PlotPERView, System.Nullable<bool>>("IsLandToBuild");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPER, PlotPERView, System.Nullable<System.Guid>> NormCropIdProperty = new EntityValueProperty<PlotPER, PlotPERView, System.Nullable<System.Guid>>("NormCropId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPER, PlotPERView, System.Nullable<Int32>> StandardYieldProperty = new EntityValueProperty<PlotPER, PlotPERView, System.Nullable<System.Int32>>("StandardYield");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPER, PlotPERView, System.Nullable<decimal>> NProperty = new EntityValueProperty<PlotPER, PlotPERView, System.Nullable<decimal>>("N");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPER, PlotPERView, System.Nullable<decimal>> PProperty = new EntityValueProperty<PlotPER, PlotPERView, System.Nullable<decimal>>("P");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPER, PlotPERView, System.Nullable<decimal>> CustomYieldProperty = new EntityValueProperty<PlotPER, PlotPERView, System.Nullable<decimal>>("CustomYield");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPER, PlotPERView, System.String> ParcelNumberProperty = new EntityValueProperty<PlotPER, PlotPERView, System.String>("ParcelNumber");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotPER, PlotPERView, bool?> IsNCalculatedProperty = new EntityValueProperty<PlotPER, PlotPERView, System.Nullable<bool>>("IsNCalculated");

        #endregion
        #region Properties

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<Guid> OFAGCropId
        {
            get
            {
                return GetValue<System.Nullable<Guid>>(PlotPERView.OFAGCropIdProperty);
            }
            set
            {
                SetValue<System.Nullable<Guid>>(PlotPERView.OFAGCropIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<Guid> PreviousOrUndersownCropId
        {
            get
            {
                return GetValue<System.Nullable<Guid>>(PlotPERView.PreviousOrUndersownCropIdProperty);
            }
            set
            {
                SetValue<System.Nullable<Guid>>(PlotPERView.PreviousOrUndersownCropIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> OFAGCropSowingKindId
        {
            get
            {
                return GetValue<System.Nullable<int>>(PlotPERView.OFAGCropSowingKindIdProperty);
            }
            set
            {
                SetValue<System.Nullable<int>>(PlotPERView.OFAGCropSowingKindIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> PreviousOrUndersownCropSowingKindId
        {
            get
            {
                return GetValue<System.Nullable<int>>(PlotPERView.PreviousOrUndersownCropSowingKindIdProperty);
            }
            set
            {
                SetValue<System.Nullable<int>>(PlotPERView.PreviousOrUndersownCropSowingKindIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> ContractYear
        {
            get
            {
                return GetValue<System.Nullable<int>>(PlotPERView.ContractYearProperty);
            }
            set
            {
                SetValue<System.Nullable<int>>(PlotPERView.ContractYearProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> FruitTreeHighStalkNumber
        {
            get
            {
                return GetValue<System.Nullable<int>>(PlotPERView.FruitTreeHighStalkNumberProperty);
            }
            set
            {
                SetValue<System.Nullable<int>>(PlotPERView.FruitTreeHighStalkNumberProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> IsolatedTreeNumber
        {
            get
            {
                return GetValue<System.Nullable<int>>(PlotPERView.IsolatedTreeNumberProperty);
            }
            set
            {
                SetValue<System.Nullable<int>>(PlotPERView.IsolatedTreeNumberProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> IsLandToBuild
        {
            get
            {
                return GetValue<System.Nullable<bool>>(PlotPERView.IsLandToBuildProperty);
            }
            set
            {
                SetValue<System.Nullable<bool>>(PlotPERView.IsLandToBuildProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<Guid> NormCropId
        {
            get
            {
                return GetValue<System.Nullable<System.Guid>>(PlotPERView.NormCropIdProperty);
            }
            set
            {
                SetValue<System.Nullable<System.Guid>>(PlotPERView.NormCropIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Int32> StandardYield
        {
            get
            {
                return GetValue<System.Nullable<System.Int32>>(PlotPERView.StandardYieldProperty);
            }
            set
            {
                SetValue<System.Nullable<System.Int32>>(PlotPERView.StandardYieldProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> N
        {
            get
            {
                return GetValue<System.Nullable<decimal>>(PlotPERView.NProperty);
            }
            set
            {
                SetValue<System.Nullable<decimal>>(PlotPERView.NProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> P
        {
            get
            {
                return GetValue<System.Nullable<decimal>>(PlotPERView.PProperty);
            }
            set
            {
                SetValue<System.Nullable<decimal>>(PlotPERView.PProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> CustomYield
        {
            get
            {
                return GetValue<System.Nullable<decimal>>(PlotPERView.CustomYieldProperty);
            }
            set
            {
                SetValue<System.Nullable<decimal>>(PlotPERView.CustomYieldProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.String ParcelNumber
        {
            get
            {
                return GetValue<System.String>(PlotPERView.ParcelNumberProperty);
            }
            set
            {
                SetValue<System.String>(PlotPERView.ParcelNumberProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsNCalculated
        {
            get
            {
                return GetValue<System.Nullable<bool>>(PlotPERView.IsNCalculatedProperty);
            }
            set
            {
                SetValue<System.Nullable<bool>>(PlotPERView.IsNCalculatedProperty, value);
            }
        }

        #endregion
        #endregion
    }
}
