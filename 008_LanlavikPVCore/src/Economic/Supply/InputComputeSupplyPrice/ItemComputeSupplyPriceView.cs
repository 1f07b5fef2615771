namespace Lanlavik.PV.Core.Economic.Supply.InputComputeSupplyPrice {
    
    
    /// <summary>
    ///  the code you write will be modified (very slightly) by the Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator assembly:
    ///  Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator.ItemComputeSupplyPriceView
    /// </summary>
    public class ItemComputeSupplyPriceView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Economic.Supply.ItemComputeSupplyPrice> {
        
        /// <summary>
        ///  Gets or sets ItemId exposed property
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid ItemId {
            get {
                return base.GetValue<System.Guid>(ItemIdProperty);
            }
            set {
                base.SetValue<System.Guid>(ItemIdProperty, value);
            }
        }
        
        /// <summary>
        ///  Gets or sets SupplyId exposed property
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid SupplyId {
            get {
                return base.GetValue<System.Guid>(SupplyIdProperty);
            }
            set {
                base.SetValue<System.Guid>(SupplyIdProperty, value);
            }
        }
        
        /// <summary>
        ///  Gets or sets ItemDate exposed property
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> ItemDate {
            get {
                return base.GetValue<System.Nullable<System.DateTime>>(ItemDateProperty);
            }
            set {
                base.SetValue<System.Nullable<System.DateTime>>(ItemDateProperty, value);
            }
        }
        
        /// <summary>
        ///  Gets or sets Quantity exposed property
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> Quantity {
            get {
                return base.GetValue<System.Nullable<decimal>>(QuantityProperty);
            }
            set {
                base.SetValue<System.Nullable<decimal>>(QuantityProperty, value);
            }
        }
        
        /// <summary>
        ///  Gets or sets HarvestYearId exposed property
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid HarvestYearId {
            get {
                return base.GetValue<System.Guid>(HarvestYearIdProperty);
            }
            set {
                base.SetValue<System.Guid>(HarvestYearIdProperty, value);
            }
        }
        
        /// <summary>
        ///  Gets or sets ItemKind exposed property
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.Economic.Supply.ItemKind ItemKind {
            get {
                return base.GetValue<Lanlavik.PV.Common.Economic.Supply.ItemKind>(ItemKindProperty);
            }
            set {
                base.SetValue<Lanlavik.PV.Common.Economic.Supply.ItemKind>(ItemKindProperty, value);
            }
        }
        
        /// <summary>
        ///  Gets or sets Price exposed property
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> Price {
            get {
                return base.GetValue<System.Nullable<decimal>>(PriceProperty);
            }
            set {
                base.SetValue<System.Nullable<decimal>>(PriceProperty, value);
            }
        }
        
        /// <summary>
        ///  Gets or sets YearId exposed property
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> YearId {
            get {
                return base.GetValue<System.Nullable<int>>(YearIdProperty);
            }
            set {
                base.SetValue<System.Nullable<int>>(YearIdProperty, value);
            }
        }
        
        /// <summary>
        ///  exposed instance of the associated entity
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Economic.Supply.ItemComputeSupplyPrice, ItemComputeSupplyPriceView> ItemComputeSupplyPriceViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Economic.Supply.ItemComputeSupplyPrice, ItemComputeSupplyPriceView>();
        
        /// <summary>
        ///  exposed ItemId entity property
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemComputeSupplyPrice, ItemComputeSupplyPriceView, System.Guid> ItemIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemComputeSupplyPrice, ItemComputeSupplyPriceView, System.Guid>("ItemId");
        
        /// <summary>
        ///  exposed SupplyId entity property
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemComputeSupplyPrice, ItemComputeSupplyPriceView, System.Guid> SupplyIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemComputeSupplyPrice, ItemComputeSupplyPriceView, System.Guid>("SupplyId");
        
        /// <summary>
        ///  exposed ItemDate entity property
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemComputeSupplyPrice, ItemComputeSupplyPriceView, System.Nullable<System.DateTime>> ItemDateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemComputeSupplyPrice, ItemComputeSupplyPriceView, System.Nullable<System.DateTime>>("ItemDate");
        
        /// <summary>
        ///  exposed Quantity entity property
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemComputeSupplyPrice, ItemComputeSupplyPriceView, System.Nullable<decimal>> QuantityProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemComputeSupplyPrice, ItemComputeSupplyPriceView, System.Nullable<decimal>>("Quantity");
        
        /// <summary>
        ///  exposed HarvestYearId entity property
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemComputeSupplyPrice, ItemComputeSupplyPriceView, System.Guid> HarvestYearIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemComputeSupplyPrice, ItemComputeSupplyPriceView, System.Guid>("HarvestYearId");
        
        /// <summary>
        ///  exposed ItemKind entity property
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemComputeSupplyPrice, ItemComputeSupplyPriceView, Lanlavik.PV.Common.Economic.Supply.ItemKind> ItemKindProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemComputeSupplyPrice, ItemComputeSupplyPriceView, Lanlavik.PV.Common.Economic.Supply.ItemKind>("ItemKind");
        
        /// <summary>
        ///  exposed Price entity property
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemComputeSupplyPrice, ItemComputeSupplyPriceView, System.Nullable<decimal>> PriceProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemComputeSupplyPrice, ItemComputeSupplyPriceView, System.Nullable<decimal>>("Price");
        
        /// <summary>
        ///  exposed YearId entity property
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemComputeSupplyPrice, ItemComputeSupplyPriceView, System.Nullable<int>> YearIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.ItemComputeSupplyPrice, ItemComputeSupplyPriceView, System.Nullable<int>>("YearId");
    }
}
