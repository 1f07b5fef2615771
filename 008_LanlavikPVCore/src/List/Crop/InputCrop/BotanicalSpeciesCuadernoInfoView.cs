using System;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.ComponentModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.List.Crop.InputCrop
{
    public class BotanicalSpeciesCuadernoInfoView : EntityViewBase<BotanicalSpeciesCuadernoInfo>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<BotanicalSpeciesCuadernoInfo, BotanicalSpeciesCuadernoInfoView>
            BotanicalSpeciesCuadernoInfoViewInstance = new EntityInstanceProperty<BotanicalSpeciesCuadernoInfo, BotanicalSpeciesCuadernoInfoView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PV.Common.List.Crop.BotanicalSpeciesCuadernoInfo, Core.List.Crop.InputCrop.BotanicalSpeciesCuadernoInfoView, System.Nullable<short>>
            DefaultVegetalProductIdProperty = new EntityValueProperty<PV.Common.List.Crop.BotanicalSpeciesCuadernoInfo, Core.List.Crop.InputCrop.BotanicalSpeciesCuadernoInfoView, System.Nullable<short>>("DefaultVegetalProductId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<short> DefaultVegetalProductId
        {
            get
            {
                return this.GetValue<System.Nullable<short>>(DefaultVegetalProductIdProperty);
            }
            set
            {
                this.SetValue<System.Nullable<short>>(DefaultVegetalProductIdProperty, value);
            }
        }
    }
}
