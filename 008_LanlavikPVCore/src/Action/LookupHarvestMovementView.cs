using System;
using System.CodeDom.Compiler;

using Lanlavik.PV.Common.Action;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Core.List.Unit;

namespace Lanlavik.PV.Core.Action
{
    public class LookupHarvestMovementView : EntityViewBase<LookupHarvestMovement>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupHarvestMovement, LookupHarvestMovementView, Guid> IdProperty = new(nameof(Id));

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupHarvestMovement, LookupHarvestMovementView, string> HarvestNameProperty = new(nameof(HarvestName));

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupHarvestMovement, LookupHarvestMovementView, Guid> HarvestIdProperty = new(nameof(HarvestId));

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupHarvestMovement, LookupHarvestMovementView, int?> BotanicalSpeciesIdProperty = new(nameof(BotanicalSpeciesId));

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupHarvestMovement, LookupHarvestMovementView, string> PlotNameProperty = new(nameof(PlotName));

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupHarvestMovement, LookupHarvestMovementView, DateTime?> DeliveryDateProperty = new(nameof(DeliveryDate));

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupHarvestMovement, LookupHarvestMovementView, string> CodeProperty = new(nameof(Code));

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupHarvestMovement, LookupHarvestMovementView, decimal?> InitialQuantityProperty = new(nameof(InitialQuantity));

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupHarvestMovement, LookupHarvestMovementView, decimal?> RemainingQuantityProperty = new(nameof(RemainingQuantity));

        public decimal RemainingQuantityHarvestUnit
        {
            get
            {
                var module = Module as LookupHarvestMovementModule;
                var unitDataProvider = module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);

                var unit = unitDataProvider.GetEntity(UnitId);

                return RemainingQuantity.GetValueOrDefault() / unit.Conversion;
            }
        }

        public string UnitSymbol
        {
            get
            {
                var module = Module as LookupHarvestMovementModule;
                var unitDataProvider = module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);

                var unit = unitDataProvider.GetEntity(UnitId);

                return unit.Symbol;
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupHarvestMovement, LookupHarvestMovementView, Guid> UnitIdProperty = new(nameof(UnitId));

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupHarvestMovement, LookupHarvestMovementView, Guid?> ThirdIdProperty = new(nameof(ThirdId));

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupHarvestMovement, LookupHarvestMovementView, Guid> HarvestYearIdProperty = new(nameof(HarvestYearId));

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupHarvestMovement, LookupHarvestMovementView, Guid> FarmIdProperty = new(nameof(FarmId));

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<LookupHarvestMovement, LookupHarvestMovementView> LookupHarvestMovementViewInstance = new();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id
        {
            get { return GetValue(IdProperty); }
            set { SetValue(IdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string HarvestName
        {
            get { return GetValue(HarvestNameProperty); }
            set { SetValue(HarvestNameProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid HarvestId
        {
            get { return GetValue(HarvestIdProperty); }
            set { SetValue(HarvestIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? BotanicalSpeciesId
        {
            get { return GetValue(BotanicalSpeciesIdProperty); }
            set { SetValue(BotanicalSpeciesIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string PlotName
        {
            get { return GetValue(PlotNameProperty); }
            set { SetValue(PlotNameProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DateTime? DeliveryDate
        {
            get { return GetValue(DeliveryDateProperty); }
            set { SetValue(DeliveryDateProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Code
        {
            get { return GetValue(CodeProperty); }
            set { SetValue(CodeProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? InitialQuantity
        {
            get { return GetValue(InitialQuantityProperty); }
            set { SetValue(InitialQuantityProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? RemainingQuantity
        {
            get { return GetValue(RemainingQuantityProperty); }
            set { SetValue(RemainingQuantityProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid UnitId
        {
            get { return GetValue(UnitIdProperty); }
            set { SetValue(UnitIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? ThirdId
        {
            get { return GetValue(ThirdIdProperty); }
            set { SetValue(ThirdIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid HarvestYearId
        {
            get { return GetValue(HarvestYearIdProperty); }
            set { SetValue(HarvestYearIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid FarmId
        {
            get { return GetValue(FarmIdProperty); }
            set { SetValue(FarmIdProperty, value); }
        }
    }
}
