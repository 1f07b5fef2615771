using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.ComponentModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.List.Crop.InputCrop
{
    public class GrowthStageCuadernoInfoView : EntityViewBase<GrowthStageCuadernoInfo>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<GrowthStageCuadernoInfo, GrowthStageCuadernoInfoView>
            GrowthStageCuadernoInfoViewInstance = new EntityInstanceProperty<GrowthStageCuadernoInfo, GrowthStageCuadernoInfoView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PV.Common.List.Crop.GrowthStageCuadernoInfo, Core.List.Crop.InputCrop.GrowthStageCuadernoInfoView, string>
            SiexCodeProperty = new EntityValueProperty<PV.Common.List.Crop.GrowthStageCuadernoInfo, Core.List.Crop.InputCrop.GrowthStageCuadernoInfoView, string>("SiexCode");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string SiexCode
        {
            get
            {
                return this.GetValue<string>(SiexCodeProperty);
            }
            set
            {
                this.SetValue<string>(SiexCodeProperty, value);
            }
        }
    }
}
