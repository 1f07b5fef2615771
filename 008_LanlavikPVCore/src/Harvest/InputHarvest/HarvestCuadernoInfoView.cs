using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Harvest.InputHarvest
{
    public class HarvestCuadernoInfoView : EntityViewBase<HarvestCuadernoInfo>
    {
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<HarvestCuadernoInfo, HarvestCuadernoInfoView> HarvestCuadernoInfoViewInstance = new EntityInstanceProperty<HarvestCuadernoInfo, HarvestCuadernoInfoView>();

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<HarvestCuadernoInfo, HarvestCuadernoInfoView, short?> VegetalProductIdProperty = new EntityValueProperty<HarvestCuadernoInfo, HarvestCuadernoInfoView, short?>("VegetalProductId");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? VegetalProductId
        {
            get { return GetValue<short?>(VegetalProductIdProperty); }
            set { SetValue<short?>(VegetalProductIdProperty, value); }
        }
    }
}
