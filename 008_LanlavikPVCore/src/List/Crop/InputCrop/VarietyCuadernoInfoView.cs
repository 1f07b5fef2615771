using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.ComponentModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.List.Crop.InputCrop
{
    public class VarietyCuadernoInfoView : EntityViewBase<VarietyCuadernoInfo>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<VarietyCuadernoInfo, VarietyCuadernoInfoView>
            VarietyCuadernoInfoViewInstance = new EntityInstanceProperty<VarietyCuadernoInfo, VarietyCuadernoInfoView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PV.Common.List.Crop.VarietyCuadernoInfo, Core.List.Crop.InputCrop.VarietyCuadernoInfoView, string>
            SiexCodeProperty = new EntityValueProperty<PV.Common.List.Crop.VarietyCuadernoInfo, Core.List.Crop.InputCrop.VarietyCuadernoInfoView, string>("SiexCode");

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
