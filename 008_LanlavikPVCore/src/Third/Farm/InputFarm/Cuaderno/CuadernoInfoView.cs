using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Third.Farm.Cuaderno;
using System.CodeDom.Compiler;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Third.Farm;
using System.Windows;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Third.Farm.InputFarm.Cuaderno
{
    public class CuadernoInfoView : EntityViewBase<CuadernoInfo>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Code
        {
            get
            {
                return this.GetValue(CodeProperty);
            }
            set
            {
                this.SetValue(CodeProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<PreventiveMeasureInfoView> PreventiveMeasureInfo
        {
            get
            {
                return this.GetValue(PreventiveMeasureInfoProperty);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? AutonomousCommunityId
        {
            get
            {
                return this.GetValue(AutonomousCommunityIdProperty);
            }
            set
            {
                this.SetValue(AutonomousCommunityIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ManagementUnit
        {
            get
            {
                return this.GetValue(ManagementUnitProperty);
            }
            set
            {
                this.SetValue(ManagementUnitProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<CuadernoInfo, CuadernoInfoView> CuadernoInfoViewInstance;

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CuadernoInfo, CuadernoInfoView, string> CodeProperty;

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<CuadernoInfo, CuadernoInfoView, PreventiveMeasureInfo, PreventiveMeasureInfoView> PreventiveMeasureInfoProperty;

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CuadernoInfo, CuadernoInfoView, short?> AutonomousCommunityIdProperty;

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CuadernoInfo, CuadernoInfoView, string> ManagementUnitProperty;

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        static CuadernoInfoView()
        {
            CuadernoInfoViewInstance = new EntityInstanceProperty<CuadernoInfo, CuadernoInfoView>();
            CodeProperty = new EntityValueProperty<CuadernoInfo, CuadernoInfoView, string>("Code");
            PreventiveMeasureInfoProperty = new EntityListProperty<CuadernoInfo, CuadernoInfoView, PreventiveMeasureInfo, PreventiveMeasureInfoView>("PreventiveMeasureInfo");
            AutonomousCommunityIdProperty = new EntityValueProperty<CuadernoInfo, CuadernoInfoView, short?>("AutonomousCommunityId");
            ManagementUnitProperty = new EntityValueProperty<CuadernoInfo, CuadernoInfoView, string>("ManagementUnit");
            CodeProperty.MaxLength = 8;
            CodeProperty.MinValue = 0;
            CodeProperty.MaxValue = 99999999;
            CodeProperty.FilterChar = "0123456789";
        }

    }
}
