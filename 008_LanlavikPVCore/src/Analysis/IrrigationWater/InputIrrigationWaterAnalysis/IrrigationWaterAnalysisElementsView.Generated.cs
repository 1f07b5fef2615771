using System;

using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

using Lanlavik.PV.Common.Analysis.IrrigationWater;
using Lanlavik.PV.Common.Analysis;

namespace Lanlavik.PV.Core.Analysis.IrrigationWater.InputIrrigationWaterAnalysis
{
    public class IrrigationWaterAnalysisElementsView : EntityViewBase<IrrigationWaterAnalysisElements>
    {
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView> IrrigationWaterAnalysisElementsViewInstance = new EntityInstanceProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView>();

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Nullable<decimal>> TotalNitrogenProperty = new EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Nullable<decimal>>("TotalNitrogen");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Guid> TotalNitrogenUnitIdProperty = new EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Guid>("TotalNitrogenUnitId");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Nullable<decimal>> PhosphorusProperty = new EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Nullable<decimal>>("Phosphorus");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Guid> PhosphorusUnitIdProperty = new EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Guid>("PhosphorusUnitId");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Nullable<decimal>> PotassiumProperty = new EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Nullable<decimal>>("Potassium");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Guid> PotassiumUnitIdProperty = new EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Guid>("PotassiumUnitId");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, PotassiumExpression> PotassiumExpressionProperty = new EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, PotassiumExpression>("PotassiumExpression");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Nullable<decimal>> MagnesiumProperty = new EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Nullable<decimal>>("Magnesium");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Guid> MagnesiumUnitIdProperty = new EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Guid>("MagnesiumUnitId");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Nullable<decimal>> BoronProperty = new EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Nullable<decimal>>("Boron");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Guid> BoronUnitIdProperty = new EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Guid>("BoronUnitId");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Nullable<decimal>> CalciumProperty = new EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Nullable<decimal>>("Calcium");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Guid> CalciumUnitIdProperty = new EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Guid>("CalciumUnitId");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Nullable<decimal>> BicarbonateProperty = new EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Nullable<decimal>>("Bicarbonate");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Guid> BicarbonateUnitIdProperty = new EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Guid>("BicarbonateUnitId");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Nullable<decimal>> ChlorideProperty = new EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Nullable<decimal>>("Chloride");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Guid> ChlorideUnitIdProperty = new EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Guid>("ChlorideUnitId");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Nullable<decimal>> SodiumProperty = new EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Nullable<decimal>>("Sodium");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Guid> SodiumUnitIdProperty = new EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Guid>("SodiumUnitId");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Nullable<decimal>> SodiumAbsorptionRatioProperty = new EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Nullable<decimal>>("SodiumAbsorptionRatio");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Nullable<decimal>> H2OpHProperty = new EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Nullable<decimal>>("H2OpH");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Nullable<decimal>> ElectricalConductivityProperty = new EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Nullable<decimal>>("ElectricalConductivity");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Guid> ElectricalConductivityUnitIdProperty = new EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, System.Guid>("ElectricalConductivityUnitId");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, string> WaterOriginProperty = new EntityValueProperty<IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView, string>("WaterOrigin");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> TotalNitrogen
        {
        	get { return GetValue<System.Nullable<decimal>>(TotalNitrogenProperty); }
        	set { SetValue<System.Nullable<decimal>>(TotalNitrogenProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid TotalNitrogenUnitId
        {
        	get { return GetValue<System.Guid>(TotalNitrogenUnitIdProperty); }
        	set { SetValue<System.Guid>(TotalNitrogenUnitIdProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> Phosphorus
        {
        	get { return GetValue<System.Nullable<decimal>>(PhosphorusProperty); }
        	set { SetValue<System.Nullable<decimal>>(PhosphorusProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid PhosphorusUnitId
        {
        	get { return GetValue<System.Guid>(PhosphorusUnitIdProperty); }
        	set { SetValue<System.Guid>(PhosphorusUnitIdProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> Potassium
        {
        	get { return GetValue<System.Nullable<decimal>>(PotassiumProperty); }
        	set { SetValue<System.Nullable<decimal>>(PotassiumProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid PotassiumUnitId
        {
        	get { return GetValue<System.Guid>(PotassiumUnitIdProperty); }
        	set { SetValue<System.Guid>(PotassiumUnitIdProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public PotassiumExpression PotassiumExpression
        {
        	get { return GetValue<PotassiumExpression>(PotassiumExpressionProperty); }
        	set { SetValue<PotassiumExpression>(PotassiumExpressionProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> Magnesium
        {
        	get { return GetValue<System.Nullable<decimal>>(MagnesiumProperty); }
        	set { SetValue<System.Nullable<decimal>>(MagnesiumProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid MagnesiumUnitId
        {
        	get { return GetValue<System.Guid>(MagnesiumUnitIdProperty); }
        	set { SetValue<System.Guid>(MagnesiumUnitIdProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> Boron
        {
        	get { return GetValue<System.Nullable<decimal>>(BoronProperty); }
        	set { SetValue<System.Nullable<decimal>>(BoronProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid BoronUnitId
        {
        	get { return GetValue<System.Guid>(BoronUnitIdProperty); }
        	set { SetValue<System.Guid>(BoronUnitIdProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> Calcium
        {
        	get { return GetValue<System.Nullable<decimal>>(CalciumProperty); }
        	set { SetValue<System.Nullable<decimal>>(CalciumProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid CalciumUnitId
        {
        	get { return GetValue<System.Guid>(CalciumUnitIdProperty); }
        	set { SetValue<System.Guid>(CalciumUnitIdProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> Bicarbonate
        {
        	get { return GetValue<System.Nullable<decimal>>(BicarbonateProperty); }
        	set { SetValue<System.Nullable<decimal>>(BicarbonateProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid BicarbonateUnitId
        {
        	get { return GetValue<System.Guid>(BicarbonateUnitIdProperty); }
        	set { SetValue<System.Guid>(BicarbonateUnitIdProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> Chloride
        {
        	get { return GetValue<System.Nullable<decimal>>(ChlorideProperty); }
        	set { SetValue<System.Nullable<decimal>>(ChlorideProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid ChlorideUnitId
        {
        	get { return GetValue<System.Guid>(ChlorideUnitIdProperty); }
        	set { SetValue<System.Guid>(ChlorideUnitIdProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> Sodium
        {
        	get { return GetValue<System.Nullable<decimal>>(SodiumProperty); }
        	set { SetValue<System.Nullable<decimal>>(SodiumProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid SodiumUnitId
        {
        	get { return GetValue<System.Guid>(SodiumUnitIdProperty); }
        	set { SetValue<System.Guid>(SodiumUnitIdProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> SodiumAbsorptionRatio
        {
        	get { return GetValue<System.Nullable<decimal>>(SodiumAbsorptionRatioProperty); }
        	set { SetValue<System.Nullable<decimal>>(SodiumAbsorptionRatioProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> H2OpH
        {
        	get { return GetValue<System.Nullable<decimal>>(H2OpHProperty); }
        	set { SetValue<System.Nullable<decimal>>(H2OpHProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> ElectricalConductivity
        {
        	get { return GetValue<System.Nullable<decimal>>(ElectricalConductivityProperty); }
        	set { SetValue<System.Nullable<decimal>>(ElectricalConductivityProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid ElectricalConductivityUnitId
        {
        	get { return GetValue<System.Guid>(ElectricalConductivityUnitIdProperty); }
        	set { SetValue<System.Guid>(ElectricalConductivityUnitIdProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string WaterOrigin
        {
        	get { return GetValue<string>(WaterOriginProperty); }
        	set { SetValue<string>(WaterOriginProperty, value); }
        }
    }
}
