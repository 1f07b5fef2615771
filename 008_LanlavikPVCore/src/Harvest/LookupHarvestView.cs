using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.Harvest
{

    public class LookupHarvestView : LookupEntityView<LookupHarvest>
    {
        public string UsedFontWeight { get { return PVLookupHelper.GetUsedFontWeight(Entity.IsUsed); } }

        public string HarvestOriginKindLabel
        {
            get
            {
                switch (HarvestOriginKind)
                {
                    case HarvestOriginKind.CodedHarvest:
                        return ApplicationResources.Instance.GetString("Core.Harvest.InputHarvestForm.Custom");
                    case HarvestOriginKind.CropSpecies:
                        return ApplicationResources.Instance.GetString("Core.Harvest.InputHarvestForm.Crop");
                    case HarvestOriginKind.BotanicalVariety:
                        return ApplicationResources.Instance.GetString("Core.Harvest.InputHarvestForm.%Activity%Variety");
                    default:
                        return null;
                }
            }
        }

        public string HarvestOriginKindResourceId
        {
            get
            {
                switch (HarvestOriginKind)
                {
                    case HarvestOriginKind.CodedHarvest:
                        return "IconeInventaire";
                    case HarvestOriginKind.CropSpecies:
                        return ApplicationResources.Instance.ConvertIdWithResourcesAlias("IconeHarvest.%Activity%");
                    case HarvestOriginKind.BotanicalVariety:
                        return ApplicationResources.Instance.ConvertIdWithResourcesAlias("IconeSeed.%Activity%");
                    default:
                        return null;
                }
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Harvest.LookupHarvest, LookupHarvestView> LookupHarvestViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Harvest.LookupHarvest, LookupHarvestView>();
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Harvest.LookupHarvest, LookupHarvestView, global::System.Guid> IdProperty = new EntityValueProperty<Lanlavik.PV.Common.Harvest.LookupHarvest, LookupHarvestView, global::System.Guid>("Id");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Guid Id
        {
            get
            {
                return this.GetValue(IdProperty);

            }

            set
            {
                this.SetValue(IdProperty, value);

            }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Harvest.LookupHarvest, LookupHarvestView, global::System.String> NameProperty = new EntityValueProperty<Lanlavik.PV.Common.Harvest.LookupHarvest, LookupHarvestView, global::System.String>("Name");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.String Name
        {
            get
            {
                return this.GetValue(NameProperty);

            }

            set
            {
                this.SetValue(NameProperty, value);

            }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Harvest.LookupHarvest, LookupHarvestView, global::System.Guid> UnitIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Harvest.LookupHarvest, LookupHarvestView, global::System.Guid>("UnitId");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Guid UnitId
        {
            get
            {
                return this.GetValue(UnitIdProperty);

            }

            set
            {
                this.SetValue(UnitIdProperty, value);

            }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Harvest.LookupHarvest, LookupHarvestView, global::System.String> UnitSymbolProperty = new EntityValueProperty<Lanlavik.PV.Common.Harvest.LookupHarvest, LookupHarvestView, global::System.String>("UnitSymbol");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.String UnitSymbol
        {
            get
            {
                return this.GetValue(UnitSymbolProperty);

            }

            set
            {
                this.SetValue(UnitSymbolProperty, value);

            }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Harvest.LookupHarvest, LookupHarvestView, global::System.String> BotanicalSpeciesNameProperty = new EntityValueProperty<Lanlavik.PV.Common.Harvest.LookupHarvest, LookupHarvestView, global::System.String>("BotanicalSpeciesName");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.String BotanicalSpeciesName
        {
            get
            {
                return this.GetValue(BotanicalSpeciesNameProperty);

            }

            set
            {
                this.SetValue(BotanicalSpeciesNameProperty, value);

            }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Harvest.LookupHarvest, LookupHarvestView, Lanlavik.PV.Common.Harvest.HarvestKinds> HarvestKindProperty = new EntityValueProperty<Lanlavik.PV.Common.Harvest.LookupHarvest, LookupHarvestView, Lanlavik.PV.Common.Harvest.HarvestKinds>("HarvestKind");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.Harvest.HarvestKinds HarvestKind
        {
            get
            {
                return this.GetValue(HarvestKindProperty);

            }

            set
            {
                this.SetValue(HarvestKindProperty, value);

            }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Harvest.LookupHarvest, LookupHarvestView, global::System.String> HarvestKindNameProperty = new EntityValueProperty<Lanlavik.PV.Common.Harvest.LookupHarvest, LookupHarvestView, global::System.String>("HarvestKindName");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.String HarvestKindName
        {
            get
            {
                return this.GetValue(HarvestKindNameProperty);

            }

            set
            {
                this.SetValue(HarvestKindNameProperty, value);

            }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Harvest.LookupHarvest, LookupHarvestView, global::System.Nullable<global::System.Int32>> BotanicalSpeciesIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Harvest.LookupHarvest, LookupHarvestView, global::System.Nullable<global::System.Int32>>("BotanicalSpeciesId");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<global::System.Int32> BotanicalSpeciesId
        {
            get
            {
                return this.GetValue(BotanicalSpeciesIdProperty);

            }

            set
            {
                this.SetValue(BotanicalSpeciesIdProperty, value);

            }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Harvest.LookupHarvest, LookupHarvestView, global::System.Nullable<global::System.Int16>> IsVisibleProperty = new EntityValueProperty<Lanlavik.PV.Common.Harvest.LookupHarvest, LookupHarvestView, global::System.Nullable<global::System.Int16>>("IsVisible");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<global::System.Int16> IsVisible
        {
            get
            {
                return this.GetValue(IsVisibleProperty);

            }

            set
            {
                this.SetValue(IsVisibleProperty, value);

            }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Harvest.LookupHarvest, LookupHarvestView, global::System.Nullable<global::System.Int16>> IsUsedProperty = new EntityValueProperty<Lanlavik.PV.Common.Harvest.LookupHarvest, LookupHarvestView, global::System.Nullable<global::System.Int16>>("IsUsed");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<global::System.Int16> IsUsed
        {
            get
            {
                return this.GetValue(IsUsedProperty);

            }

            set
            {
                this.SetValue(IsUsedProperty, value);

            }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Harvest.LookupHarvest, LookupHarvestView, Lanlavik.PV.Common.Harvest.HarvestOriginKind> HarvestOriginKindProperty = new EntityValueProperty<Lanlavik.PV.Common.Harvest.LookupHarvest, LookupHarvestView, Lanlavik.PV.Common.Harvest.HarvestOriginKind>("HarvestOriginKind");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.Harvest.HarvestOriginKind HarvestOriginKind
        {
            get
            {
                return this.GetValue(HarvestOriginKindProperty);

            }

            set
            {
                this.SetValue(HarvestOriginKindProperty, value);

            }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Harvest.LookupHarvest, LookupHarvestView, global::System.String> VegetalProductNameProperty = new EntityValueProperty<Lanlavik.PV.Common.Harvest.LookupHarvest, LookupHarvestView, global::System.String>("VegetalProductName");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.String VegetalProductName
        {
            get
            {
                return this.GetValue(VegetalProductNameProperty);

            }

            set
            {
                this.SetValue(VegetalProductNameProperty, value);

            }
        }
    }
}
