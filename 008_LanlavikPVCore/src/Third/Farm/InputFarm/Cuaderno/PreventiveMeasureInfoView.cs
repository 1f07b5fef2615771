using System;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Third.Farm.Cuaderno;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.Third.Farm.InputFarm.Cuaderno
{
    public class PreventiveMeasureInfoView : EntityViewBase<PreventiveMeasureInfo>
    {
        [DependOn("PreventiveMeasureId")]
        public RightType MeasureEfficiencyRightType
        {
            get
            {
                if (PreventiveMeasureId.HasValue)
                {
                    if (PreventiveMeasureId.Value > 0)
                        return RightType.Visibility;
                }
                return RightType.NoAccess;
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? PreventiveMeasureId
        {
            get
            {
                return this.GetValue(PreventiveMeasureIdProperty);
            }
            set
            {
                this.SetValue(PreventiveMeasureIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? MeasureEfficiencyId
        {
            get
            {
                return this.GetValue(MeasureEfficiencyIdProperty);
            }
            set
            {
                this.SetValue(MeasureEfficiencyIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<PreventiveMeasureInfo, PreventiveMeasureInfoView> PreventiveMeasureInfoViewInstance = new EntityInstanceProperty<PreventiveMeasureInfo, PreventiveMeasureInfoView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PreventiveMeasureInfo, PreventiveMeasureInfoView, short?> PreventiveMeasureIdProperty = new EntityValueProperty<PreventiveMeasureInfo, PreventiveMeasureInfoView, short?>("PreventiveMeasureId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PreventiveMeasureInfo, PreventiveMeasureInfoView, short?> MeasureEfficiencyIdProperty = new EntityValueProperty<PreventiveMeasureInfo, PreventiveMeasureInfoView, short?>("MeasureEfficiencyId");

        public PreventiveMeasureInfoView()
        {
            PreventiveMeasureIdProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<PreventiveMeasureInfo, PreventiveMeasureInfoView, short?>>(PreventiveMeasureIdProperty_Changed);
        }

        
        private void PreventiveMeasureIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PreventiveMeasureInfo, PreventiveMeasureInfoView, short?> e)
        {
            e.EntityView.MeasureEfficiencyId = null;
        }

    }
}
