using System;

using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Economic.Supply;

namespace Lanlavik.PV.Core.Economic.Supply.InputComputeSupplyPrice
{
public partial class ItemDisplayComputeSupplyPriceView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Economic.Supply.ItemDisplayComputeSupplyPrice>
{


    public ItemDisplayComputeSupplyPriceView()
    {
    }


    //<CodeGenerated>
    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Economic.Supply.ItemDisplayComputeSupplyPrice, ItemDisplayComputeSupplyPriceView> ItemDisplayComputeSupplyPriceViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Economic.Supply.ItemDisplayComputeSupplyPrice, ItemDisplayComputeSupplyPriceView>();
    //</CodeGenerated>

    //<CodeGenerated>
    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemDisplayComputeSupplyPrice, ItemDisplayComputeSupplyPriceView, System.DateTime?> OutputDateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemDisplayComputeSupplyPrice, ItemDisplayComputeSupplyPriceView, System.DateTime?>("OutputDate");
    //</CodeGenerated>

    //<CodeGenerated>
    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public System.DateTime? OutputDate
    {
        get
        {
            return GetValue<System.DateTime?>(OutputDateProperty);
        }
        set
        {
            SetValue<System.DateTime?>(OutputDateProperty, value);
        }
    }
    //</CodeGenerated>

    //<CodeGenerated>
    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemDisplayComputeSupplyPrice, ItemDisplayComputeSupplyPriceView, System.DateTime?> RealOutputDateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemDisplayComputeSupplyPrice, ItemDisplayComputeSupplyPriceView, System.DateTime?>("RealOutputDate");
    //</CodeGenerated>

    //<CodeGenerated>
    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public System.DateTime? RealOutputDate
    {
        get
        {
            return GetValue<System.DateTime?>(RealOutputDateProperty);
        }
        set
        {
            SetValue<System.DateTime?>(RealOutputDateProperty, value);
        }
    }
    //</CodeGenerated>

    //<CodeGenerated>
    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemDisplayComputeSupplyPrice, ItemDisplayComputeSupplyPriceView, Lanlavik.PV.Common.Economic.Supply.ItemKind> OutputKindProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemDisplayComputeSupplyPrice, ItemDisplayComputeSupplyPriceView, Lanlavik.PV.Common.Economic.Supply.ItemKind>("OutputKind");
    //</CodeGenerated>

    //<CodeGenerated>
    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public Lanlavik.PV.Common.Economic.Supply.ItemKind OutputKind
    {
        get
        {
            return GetValue<Lanlavik.PV.Common.Economic.Supply.ItemKind>(OutputKindProperty);
        }
        set
        {
            SetValue<Lanlavik.PV.Common.Economic.Supply.ItemKind>(OutputKindProperty, value);
        }
    }
    //</CodeGenerated>

    //<CodeGenerated>
    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemDisplayComputeSupplyPrice, ItemDisplayComputeSupplyPriceView, global::System.Nullable<System.Decimal>> OutputQuantityProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemDisplayComputeSupplyPrice, ItemDisplayComputeSupplyPriceView, global::System.Nullable<System.Decimal>>("OutputQuantity");
    //</CodeGenerated>

    //<CodeGenerated>
    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public decimal? OutputQuantity
    {
        get
        {
            return GetValue<global::System.Nullable<System.Decimal>>(OutputQuantityProperty);
        }
        set
        {
            SetValue<global::System.Nullable<System.Decimal>>(OutputQuantityProperty, value);
        }
    }
    //</CodeGenerated>

    //<CodeGenerated>
    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemDisplayComputeSupplyPrice, ItemDisplayComputeSupplyPriceView, System.DateTime?> InputDateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemDisplayComputeSupplyPrice, ItemDisplayComputeSupplyPriceView, System.DateTime?>("InputDate");
    //</CodeGenerated>

    //<CodeGenerated>
    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public System.DateTime? InputDate
    {
        get
        {
            return GetValue<System.DateTime?>(InputDateProperty);
        }
        set
        {
            SetValue<System.DateTime?>(InputDateProperty, value);
        }
    }
    //</CodeGenerated>

    //<CodeGenerated>
    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemDisplayComputeSupplyPrice, ItemDisplayComputeSupplyPriceView, Lanlavik.PV.Common.Economic.Supply.ItemKind> InputKindProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemDisplayComputeSupplyPrice, ItemDisplayComputeSupplyPriceView, Lanlavik.PV.Common.Economic.Supply.ItemKind>("InputKind");
    //</CodeGenerated>

    //<CodeGenerated>
    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public Lanlavik.PV.Common.Economic.Supply.ItemKind InputKind
    {
        get
        {
            return GetValue<Lanlavik.PV.Common.Economic.Supply.ItemKind>(InputKindProperty);
        }
        set
        {
            SetValue<Lanlavik.PV.Common.Economic.Supply.ItemKind>(InputKindProperty, value);
        }
    }
    //</CodeGenerated>

    //<CodeGenerated>
    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemDisplayComputeSupplyPrice, ItemDisplayComputeSupplyPriceView, System.String> InputHarvestYearNameProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemDisplayComputeSupplyPrice, ItemDisplayComputeSupplyPriceView, System.String>("InputHarvestYearName");
    //</CodeGenerated>

    //<CodeGenerated>
    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public System.String InputHarvestYearName
    {
        get
        {
            return GetValue<System.String>(InputHarvestYearNameProperty);
        }
        set
        {
            SetValue<System.String>(InputHarvestYearNameProperty, value);
        }
    }
    //</CodeGenerated>

    //<CodeGenerated>
    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemDisplayComputeSupplyPrice, ItemDisplayComputeSupplyPriceView, global::System.Nullable<System.Decimal>> InputQuantityProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemDisplayComputeSupplyPrice, ItemDisplayComputeSupplyPriceView, global::System.Nullable<System.Decimal>>("InputQuantity");
    //</CodeGenerated>

    //<CodeGenerated>
    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public decimal? InputQuantity
    {
        get
        {
            return GetValue<global::System.Nullable<System.Decimal>>(InputQuantityProperty);
        }
        set
        {
            SetValue<global::System.Nullable<System.Decimal>>(InputQuantityProperty, value);
        }
    }
    //</CodeGenerated>

    //<CodeGenerated>
    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemDisplayComputeSupplyPrice, ItemDisplayComputeSupplyPriceView, global::System.Nullable<System.Decimal>> InputPriceProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemDisplayComputeSupplyPrice, ItemDisplayComputeSupplyPriceView, global::System.Nullable<System.Decimal>>("InputPrice");
    //</CodeGenerated>

    //<CodeGenerated>
    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public decimal? InputPrice
    {
        get
        {
            return GetValue<global::System.Nullable<System.Decimal>>(InputPriceProperty);
        }
        set
        {
            SetValue<global::System.Nullable<System.Decimal>>(InputPriceProperty, value);
        }
    }
    //</CodeGenerated>

    //<CodeGenerated>
    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemDisplayComputeSupplyPrice, ItemDisplayComputeSupplyPriceView, global::System.Nullable<System.Decimal>> ConversionProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemDisplayComputeSupplyPrice, ItemDisplayComputeSupplyPriceView, global::System.Nullable<System.Decimal>>("Conversion");
    //</CodeGenerated>

    //<CodeGenerated>
    [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public decimal? Conversion
    {
        get
        {
            return GetValue<global::System.Nullable<System.Decimal>>(ConversionProperty);
        }
        set
        {
            SetValue<global::System.Nullable<System.Decimal>>(ConversionProperty, value);
        }
    }
    //</CodeGenerated>

}
}
