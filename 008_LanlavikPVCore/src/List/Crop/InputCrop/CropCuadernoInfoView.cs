using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.ComponentModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.List.Crop.InputCrop
{
    public class CropCuadernoInfoView : EntityViewBase<CropCuadernoInfo>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<CropCuadernoInfo, CropCuadernoInfoView>
            CropCuadernoInfoViewInstance = new EntityInstanceProperty<CropCuadernoInfo, CropCuadernoInfoView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PV.Common.List.Crop.CropCuadernoInfo, Core.List.Crop.InputCrop.CropCuadernoInfoView, string>
            SiexCodeProperty = new EntityValueProperty<PV.Common.List.Crop.CropCuadernoInfo, Core.List.Crop.InputCrop.CropCuadernoInfoView, string>("SiexCode");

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
