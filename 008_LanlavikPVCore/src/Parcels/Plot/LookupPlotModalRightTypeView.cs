using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Classe View pour l'entité LookupPlotModalRightType.
    /// </summary>
    public class LookupPlotModalRightTypeView : EntityViewBase<LookupPlotModalRightType>
    {
        #region Fields

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<LookupPlotModalRightType, LookupPlotModalRightTypeView> LookupPlotModalRightTypeViewInstance = new EntityInstanceProperty<LookupPlotModalRightType, LookupPlotModalRightTypeView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupPlotModalRightType, LookupPlotModalRightTypeView, RightType> HarvestYearColumnOverrideRightTypeProperty = new EntityValueProperty<LookupPlotModalRightType, LookupPlotModalRightTypeView, RightType>("HarvestYearColumnOverrideRightType");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupPlotModalRightType, LookupPlotModalRightTypeView, RightType> HarvestingDateColumnOverrideRightTypeProperty = new EntityValueProperty<LookupPlotModalRightType, LookupPlotModalRightTypeView, RightType>("HarvestingDateColumnOverrideRightType");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupPlotModalRightType, LookupPlotModalRightTypeView, RightType?> FarmColumnOverrideRightTypeProperty = new EntityValueProperty<LookupPlotModalRightType, LookupPlotModalRightTypeView, RightType?>("FarmColumnOverrideRightType");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupPlotModalRightType, LookupPlotModalRightTypeView, RightType> HarvestYearFilterOverrideRightTypeProperty = new EntityValueProperty<LookupPlotModalRightType, LookupPlotModalRightTypeView, RightType>("HarvestYearFilterOverrideRightType");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupPlotModalRightType, LookupPlotModalRightTypeView, RightType?> FarmFilterOverrideRightTypeProperty = new EntityValueProperty<LookupPlotModalRightType, LookupPlotModalRightTypeView, RightType?>("FarmFilterOverrideRightType");

        #endregion Fields

        #region Properties

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public RightType HarvestYearColumnOverrideRightType
        {
            get => this.GetValue(HarvestYearColumnOverrideRightTypeProperty);
            set => this.SetValue(HarvestYearColumnOverrideRightTypeProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public RightType HarvestingDateColumnOverrideRightType
        {
            get => this.GetValue(HarvestingDateColumnOverrideRightTypeProperty);
            set => this.SetValue(HarvestingDateColumnOverrideRightTypeProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public RightType? FarmColumnOverrideRightType
        {
            get => this.GetValue(FarmColumnOverrideRightTypeProperty);
            set => this.SetValue(FarmColumnOverrideRightTypeProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public RightType HarvestYearFilterOverrideRightType
        {
            get => this.GetValue(HarvestYearFilterOverrideRightTypeProperty);
            set => this.SetValue(HarvestYearFilterOverrideRightTypeProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public RightType? FarmFilterOverrideRightType
        {
            get => this.GetValue(FarmFilterOverrideRightTypeProperty);
            set => this.SetValue(FarmFilterOverrideRightTypeProperty, value);
        }

        #endregion Properties
    }
}
