using System;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.PV.Core.Fertilizing.InputFerti
{
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public partial class PreviousInputFertilizerView
    {
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView> PreviousInputFertilizerViewInstance = new  EntityInstanceProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView>();
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Guid> PreviousInputFertilizerIdProperty = new  EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Guid>(nameof(Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer.PreviousInputFertilizerId));
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Guid> FertilizerIdProperty = new  EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Guid>(nameof(Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer.FertilizerId));
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Nullable<decimal>> PreviousDoseProperty = new  EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Nullable<decimal>>(nameof(Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer.PreviousDose));
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Nullable<decimal>> PenultimateDoseProperty = new  EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Nullable<decimal>>(nameof(Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer.PenultimateDose));
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Nullable<decimal>> AntePenultimateDoseProperty = new  EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Nullable<decimal>>(nameof(Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer.AntePenultimateDose));
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Nullable<System.Guid>> BRETOrganicIntakeFreqIdProperty = new  EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Nullable<System.Guid>>(nameof(Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer.BRETOrganicIntakeFreqId));
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Nullable<System.Guid>> GBRETOrganicIntakeFreqIdProperty = new  EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Nullable<System.Guid>>(nameof(Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer.GBRETOrganicIntakeFreqId));
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Nullable<int>> GBRETGCOrganicIntakeFreqProperty = new  EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Nullable<int>>(nameof(Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer.GBRETGCOrganicIntakeFreq));
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Guid> NumberOfYearsOfOrgaIntakesIdProperty = new  EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Guid>(nameof(Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer.NumberOfYearsOfOrgaIntakesId));
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Nullable<short>> PreviousDoseInjectedProperty = new  EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Nullable<short>>(nameof(Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer.PreviousDoseInjected));
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Nullable<System.DateTime>> PreviousIntakeDateProperty = new  EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Nullable<System.DateTime>>(nameof(Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer.PreviousIntakeDate));
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Nullable<int>> FertilizerOrderProperty = new  EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Nullable<int>>(nameof(Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer.FertilizerOrder));
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Nullable<int>> PreviousOrganicSupplyNumberProperty = new  EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Nullable<int>>(nameof(Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer.PreviousOrganicSupplyNumber));
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Nullable<int>> PenultimateOrganicSupplyNumberProperty = new  EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Nullable<int>>(nameof(Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer.PenultimateOrganicSupplyNumber));
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Nullable<int>> AntePenultimateOrganicSupplyNumberProperty = new  EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Nullable<int>>(nameof(Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer.AntePenultimateOrganicSupplyNumber));
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Nullable<decimal>> Minus3DoseProperty = new  EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Nullable<decimal>>(nameof(Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer.Minus3Dose));
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Nullable<decimal>> Minus4DoseProperty = new  EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Nullable<decimal>>(nameof(Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer.Minus4Dose));
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Nullable<decimal>> Minus5DoseProperty = new  EntityValueProperty<Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView, System.Nullable<decimal>>(nameof(Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer.Minus5Dose));
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid PreviousInputFertilizerId
        {
            get => GetValue(PreviousInputFertilizerIdProperty);
            set => SetValue(PreviousInputFertilizerIdProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid FertilizerId
        {
            get => GetValue(FertilizerIdProperty);
            set => SetValue(FertilizerIdProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> PreviousDose
        {
            get => GetValue(PreviousDoseProperty);
            set => SetValue(PreviousDoseProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> PenultimateDose
        {
            get => GetValue(PenultimateDoseProperty);
            set => SetValue(PenultimateDoseProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> AntePenultimateDose
        {
            get => GetValue(AntePenultimateDoseProperty);
            set => SetValue(AntePenultimateDoseProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> BRETOrganicIntakeFreqId
        {
            get => GetValue(BRETOrganicIntakeFreqIdProperty);
            set => SetValue(BRETOrganicIntakeFreqIdProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> GBRETOrganicIntakeFreqId
        {
            get => GetValue(GBRETOrganicIntakeFreqIdProperty);
            set => SetValue(GBRETOrganicIntakeFreqIdProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> GBRETGCOrganicIntakeFreq
        {
            get => GetValue(GBRETGCOrganicIntakeFreqProperty);
            set => SetValue(GBRETGCOrganicIntakeFreqProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid NumberOfYearsOfOrgaIntakesId
        {
            get => GetValue(NumberOfYearsOfOrgaIntakesIdProperty);
            set => SetValue(NumberOfYearsOfOrgaIntakesIdProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<short> PreviousDoseInjected
        {
            get => GetValue(PreviousDoseInjectedProperty);
            set => SetValue(PreviousDoseInjectedProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> PreviousIntakeDate
        {
            get => GetValue(PreviousIntakeDateProperty);
            set => SetValue(PreviousIntakeDateProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> FertilizerOrder
        {
            get => GetValue(FertilizerOrderProperty);
            set => SetValue(FertilizerOrderProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> PreviousOrganicSupplyNumber
        {
            get => GetValue(PreviousOrganicSupplyNumberProperty);
            set => SetValue(PreviousOrganicSupplyNumberProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> PenultimateOrganicSupplyNumber
        {
            get => GetValue(PenultimateOrganicSupplyNumberProperty);
            set => SetValue(PenultimateOrganicSupplyNumberProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> AntePenultimateOrganicSupplyNumber
        {
            get => GetValue(AntePenultimateOrganicSupplyNumberProperty);
            set => SetValue(AntePenultimateOrganicSupplyNumberProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> Minus3Dose
        {
            get => GetValue(Minus3DoseProperty);
            set => SetValue(Minus3DoseProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> Minus4Dose
        {
            get => GetValue(Minus4DoseProperty);
            set => SetValue(Minus4DoseProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> Minus5Dose
        {
            get => GetValue(Minus5DoseProperty);
            set => SetValue(Minus5DoseProperty, value);
        }
    }
}
