using System;
using System.CodeDom.Compiler;
using Lanlavik.PV.Common.Economic.OtherCreditCost;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.Data;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost
{
    public class OtherCreditCostSupportView : EntityViewBase<OtherCreditCostSupport>
    {
        #region Instance
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<OtherCreditCostSupport, OtherCreditCostSupportView> OtherCreditCostSupportViewInstance = new EntityInstanceProperty<OtherCreditCostSupport, OtherCreditCostSupportView>();
        #endregion
        #region Ids
        #region PlotId
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OtherCreditCostSupport, OtherCreditCostSupportView, Guid> PlotIdProperty = new EntityValueProperty<OtherCreditCostSupport, OtherCreditCostSupportView, Guid>("PlotId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid PlotId
        {
            get { return GetValue(PlotIdProperty); }
            set { SetValue(PlotIdProperty, value); }
        }
        #endregion
        #endregion
        #region Data
        #region Surface
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OtherCreditCostSupport, OtherCreditCostSupportView, Decimal?> SurfaceProperty = new EntityValueProperty<OtherCreditCostSupport, OtherCreditCostSupportView, Decimal?>("Surface");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Decimal? Surface
        {
            get { return GetValue(SurfaceProperty); }
            set { SetValue(SurfaceProperty, value); }
        }
        #endregion
        #endregion

        static OtherCreditCostSupportView()
        {
            PlotIdProperty.Changed += PlotIdProperty_Changed;
            SurfaceProperty.MinValue = 0;
            SurfaceProperty.Changed += SurfaceProperty_Changed;
            OtherCreditCostSupportViewInstance.Validating += OtherCreditCostSupportViewInstance_Validating;
        }

        private static void OtherCreditCostSupportViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<OtherCreditCostSupport, OtherCreditCostSupportView> e)
        {
            var validationResult = new BusinessResult();
            new OtherCreditCostRule().CheckOtherCreditCostSupport(e.EntityView.UpdatingEntity, validationResult);

            if (validationResult.HasViolations())
            {
                e.BusinessResult.Merge(validationResult);
            }
        }

        private static void SurfaceProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<OtherCreditCostSupport, OtherCreditCostSupportView, Decimal?> e)
        {
            SetTotalSurface((OtherCreditCostView) e.EntityView.ParentView);
        }

        private static void PlotIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<OtherCreditCostSupport, OtherCreditCostSupportView, Guid> e)
        {
            LookupPlot lookupPlot = e.EntityView.Module.InstanceFor(LookupPlotDataProvider.Description).GetEntity(e.CurrentValue);
            e.EntityView.Surface = lookupPlot?.Surface;
            SetTotalSurface((OtherCreditCostView) e.EntityView.ParentView);
        }

        private static void SetTotalSurface(OtherCreditCostView currentOtherCreditCostView)
        {
            Decimal totalSurface = 0;
            foreach (OtherCreditCostSupportView item in currentOtherCreditCostView.OtherCreditCostSupports)
            {
                if (item.Surface > 0)
                {
                    totalSurface += (item.Surface ?? 0);
                }
            }

            currentOtherCreditCostView.TotalSurface = totalSurface;
        }

        #region Right
        [DependOn(nameof(PlotId))]
        public RightType SurfaceCellOverrideRightType
        {
            get
            {
                if (PlotId.IsNullOrEmpty())
                {
                    return RightType.Hidden;
                }
                else
                {
                    return RightType.Unmodifiable;
                }
            }
        }
        #endregion
        [DependOn(nameof(PlotId))]
        public string CropName
        {
            get
            {
                if (Module == null)
                {
                    return null;
                }

                if (PlotId == Guid.Empty)
                {
                    return null;
                }

                LookupPlot plot = Module.InstanceFor(LookupPlotDataProvider.Description).GetEntity(PlotId);

                if (plot is null)
                {
                    return null;
                }

                return plot.CropName;
            }
        }
        [DependOn(nameof(PlotId))]
        public string VarietyName
        {
            get
            {
                if (Module == null)
                {
                    return null;
                }

                if (PlotId == Guid.Empty)
                {
                    return null;
                }

                LookupPlot plot = Module.InstanceFor(LookupPlotDataProvider.Description).GetEntity(PlotId);

                if (plot is null)
                {
                    return null;
                }

                return plot.VarietyName;
            }
        }
    }
} 
