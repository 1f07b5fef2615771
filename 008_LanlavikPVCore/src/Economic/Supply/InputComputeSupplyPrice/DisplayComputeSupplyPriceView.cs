namespace Lanlavik.PV.Core.Economic.Supply.InputComputeSupplyPrice {
    
    
    /// <summary>
    ///  the code you write will be modified (very slightly) by the Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator assembly:
    ///  Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator.DisplayComputeSupplyPriceView
    /// </summary>
    public class DisplayComputeSupplyPriceView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Economic.Supply.DisplayComputeSupplyPrice> {
        
        /// <summary>
        ///  Gets or sets HasRecoveries exposed property
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> HasRecoveries {
            get {
                return base.GetValue<System.Nullable<bool>>(HasRecoveriesProperty);
            }
            set {
                base.SetValue<System.Nullable<bool>>(HasRecoveriesProperty, value);
            }
        }
        
        /// <summary>
        ///  Gets or sets HasEnoughtEntriesToCompute exposed property
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> HasEnoughtEntriesToCompute {
            get {
                return base.GetValue<System.Nullable<bool>>(HasEnoughtEntriesToComputeProperty);
            }
            set {
                base.SetValue<System.Nullable<bool>>(HasEnoughtEntriesToComputeProperty, value);
            }
        }
        
        /// <summary>
        ///  Gets Movements exposed property
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.Windows.Data.ListView<ItemDisplayComputeSupplyPriceView> Movements {
            get {
                return base.GetValue<Lanlavik.Windows.Data.ListView<ItemDisplayComputeSupplyPriceView>>(MovementsProperty);
            }
        }
        
        /// <summary>
        ///  Gets or sets HasEntry exposed property
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> HasEntry {
            get {
                return base.GetValue<System.Nullable<bool>>(HasEntryProperty);
            }
            set {
                base.SetValue<System.Nullable<bool>>(HasEntryProperty, value);
            }
        }
        
        /// <summary>
        ///  exposed instance of the associated entity
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Economic.Supply.DisplayComputeSupplyPrice, DisplayComputeSupplyPriceView> DisplayComputeSupplyPriceViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Economic.Supply.DisplayComputeSupplyPrice, DisplayComputeSupplyPriceView>();
        
        /// <summary>
        ///  exposed HasRecoveries entity property
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.DisplayComputeSupplyPrice, DisplayComputeSupplyPriceView, System.Nullable<bool>> HasRecoveriesProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.DisplayComputeSupplyPrice, DisplayComputeSupplyPriceView, System.Nullable<bool>>("HasRecoveries");
        
        /// <summary>
        ///  exposed HasEnoughtEntriesToCompute entity property
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.DisplayComputeSupplyPrice, DisplayComputeSupplyPriceView, System.Nullable<bool>> HasEnoughtEntriesToComputeProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.DisplayComputeSupplyPrice, DisplayComputeSupplyPriceView, System.Nullable<bool>>("HasEnoughtEntriesToCompute");
        
        /// <summary>
        ///  exposed Movements entity property
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Economic.Supply.DisplayComputeSupplyPrice, DisplayComputeSupplyPriceView, Lanlavik.PV.Common.Economic.Supply.ItemDisplayComputeSupplyPrice, ItemDisplayComputeSupplyPriceView> MovementsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Economic.Supply.DisplayComputeSupplyPrice, DisplayComputeSupplyPriceView, Lanlavik.PV.Common.Economic.Supply.ItemDisplayComputeSupplyPrice, ItemDisplayComputeSupplyPriceView>("Movements");
        
        /// <summary>
        ///  exposed HasEntry entity property
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.DisplayComputeSupplyPrice, DisplayComputeSupplyPriceView, System.Nullable<bool>> HasEntryProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.DisplayComputeSupplyPrice, DisplayComputeSupplyPriceView, System.Nullable<bool>>("HasEntry");
    }
}
