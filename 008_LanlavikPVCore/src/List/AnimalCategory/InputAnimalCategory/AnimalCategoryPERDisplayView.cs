using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory
{
    public class AnimalCategoryPERDisplayView : EntityViewBase<AnimalCategoryPERDisplay>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<AnimalCategoryPERDisplay, AnimalCategoryPERDisplayView> AnimalCategoryPERDisplayViewInstance = new EntityInstanceProperty<AnimalCategoryPERDisplay, AnimalCategoryPERDisplayView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AnimalCategoryPERDisplay, AnimalCategoryPERDisplayView, bool?> MilkProductionDisplayProperty = new EntityValueProperty<AnimalCategoryPERDisplay, AnimalCategoryPERDisplayView, bool?>("MilkProductionDisplay");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? MilkProductionDisplay
        {
            [DebuggerNonUserCode]
            [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            get
            {
                return GetValue(MilkProductionDisplayProperty);
            }
            [DebuggerNonUserCode]
            [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            set
            {
                SetValue(MilkProductionDisplayProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AnimalCategoryPERDisplay, AnimalCategoryPERDisplayView, bool?> TotalConcentrateDisplayProperty = new EntityValueProperty<AnimalCategoryPERDisplay, AnimalCategoryPERDisplayView, bool?>("TotalConcentrateDisplay");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? TotalConcentrateDisplay
        {
            [DebuggerNonUserCode]
            [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            get
            {
                return GetValue(TotalConcentrateDisplayProperty);
            }
            [DebuggerNonUserCode]
            [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            set
            {
                SetValue(TotalConcentrateDisplayProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AnimalCategoryPERDisplay, AnimalCategoryPERDisplayView, bool?> FreeStallDisplayProperty = new EntityValueProperty<AnimalCategoryPERDisplay, AnimalCategoryPERDisplayView, bool?>("FreeStallDisplay");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? FreeStallDisplay
        {
            [DebuggerNonUserCode]
            [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            get
            {
                return GetValue(FreeStallDisplayProperty);
            }
            [DebuggerNonUserCode]
            [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            set
            {
                SetValue(FreeStallDisplayProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AnimalCategoryPERDisplay, AnimalCategoryPERDisplayView, bool?> AverageDailyGainDisplayProperty = new EntityValueProperty<AnimalCategoryPERDisplay, AnimalCategoryPERDisplayView, bool?>("AverageDailyGainDisplay");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? AverageDailyGainDisplay
        {
            [DebuggerNonUserCode]
            [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            get
            {
                return GetValue(AverageDailyGainDisplayProperty);
            }
            [DebuggerNonUserCode]
            [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            set
            {
                SetValue(AverageDailyGainDisplayProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AnimalCategoryPERDisplay, AnimalCategoryPERDisplayView, bool?> LiveWeightDisplayProperty = new EntityValueProperty<AnimalCategoryPERDisplay, AnimalCategoryPERDisplayView, bool?>("LiveWeightDisplay");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? LiveWeightDisplay
        {
            [DebuggerNonUserCode]
            [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            get
            {
                return GetValue(LiveWeightDisplayProperty);
            }
            [DebuggerNonUserCode]
            [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            set
            {
                SetValue(LiveWeightDisplayProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AnimalCategoryPERDisplay, AnimalCategoryPERDisplayView, bool?> CustomFodderConsumptionDisplayProperty = new EntityValueProperty<AnimalCategoryPERDisplay, AnimalCategoryPERDisplayView, bool?>("CustomFodderConsumptionDisplay");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? CustomFodderConsumptionDisplay
        {
            [DebuggerNonUserCode]
            [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            get
            {
                return GetValue(CustomFodderConsumptionDisplayProperty);
            }
            [DebuggerNonUserCode]
            [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            set
            {
                SetValue(CustomFodderConsumptionDisplayProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AnimalCategoryPERDisplay, AnimalCategoryPERDisplayView, bool?> SummeringConcentrateDisplayProperty = new EntityValueProperty<AnimalCategoryPERDisplay, AnimalCategoryPERDisplayView, bool?>("SummeringConcentrateDisplay");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? SummeringConcentrateDisplay
        {
            [DebuggerNonUserCode]
            [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            get
            {
                return GetValue(SummeringConcentrateDisplayProperty);
            }
            [DebuggerNonUserCode]
            [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            set
            {
                SetValue(SummeringConcentrateDisplayProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AnimalCategoryPERDisplay, AnimalCategoryPERDisplayView, bool?> GrassConsumptionDisplayProperty = new EntityValueProperty<AnimalCategoryPERDisplay, AnimalCategoryPERDisplayView, bool?>("GrassConsumptionDisplay");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? GrassConsumptionDisplay
        {
            [DebuggerNonUserCode]
            [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            get
            {
                return GetValue(GrassConsumptionDisplayProperty);
            }
            [DebuggerNonUserCode]
            [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
            set
            {
                SetValue(GrassConsumptionDisplayProperty, value);
            }
        }

        public AnimalCategoryPERDisplayView()
        {
        }
    }
}
