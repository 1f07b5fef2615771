namespace Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost
{
    using System;
    using System.Linq;
    using Lanlavik.Windows;
    using Lanlavik.Windows.Data;
    using Lanlavik.Data;




    public partial class OtherCreditCostView
    {
        public static readonly global::Lanlavik.Windows.Data.Internal.ViewBase<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost>.ViewValueProperty<global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView, global::System.Nullable<global::System.Decimal>> AmountPerSurfaceProperty;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView> OtherCreditCostViewInstance;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView, global::System.Guid> IdProperty;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView, global::System.Nullable<global::System.Guid>> ThirdIdProperty;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView, global::System.Guid> FarmIdProperty;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView, global::System.Guid> EconomicItemIdProperty;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView, global::System.Guid> HarvestYearIdProperty;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView, global::System.String> DescriptionProperty;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView, global::System.Nullable<System.DateTime>> InputDateProperty;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView, global::System.Nullable<global::System.Decimal>> TotalAmountProperty;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView, global::System.Nullable<global::System.Decimal>> TotalSurfaceProperty;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView, global::System.Nullable<System.DateTime>> OrderDateProperty;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView, global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCostSupport, OtherCreditCostSupportView> OtherCreditCostSupportsProperty;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Guid Id
        {
            get
            {
                return this.GetValue<global::System.Guid>(IdProperty);
            }
            set
            {
                this.SetValue<global::System.Guid>(IdProperty, value);
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<global::System.Guid> ThirdId
        {
            get
            {
                return this.GetValue<global::System.Nullable<global::System.Guid>>(ThirdIdProperty);
            }
            set
            {
                this.SetValue<global::System.Nullable<global::System.Guid>>(ThirdIdProperty, value);
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Guid FarmId
        {
            get
            {
                return this.GetValue<global::System.Guid>(FarmIdProperty);
            }
            set
            {
                this.SetValue<global::System.Guid>(FarmIdProperty, value);
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Guid EconomicItemId
        {
            get
            {
                return this.GetValue<global::System.Guid>(EconomicItemIdProperty);
            }
            set
            {
                this.SetValue<global::System.Guid>(EconomicItemIdProperty, value);
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Guid HarvestYearId
        {
            get
            {
                return this.GetValue<global::System.Guid>(HarvestYearIdProperty);
            }
            set
            {
                this.SetValue<global::System.Guid>(HarvestYearIdProperty, value);
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.String Description
        {
            get
            {
                return this.GetValue<global::System.String>(DescriptionProperty);
            }
            set
            {
                this.SetValue<global::System.String>(DescriptionProperty, value);
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<System.DateTime> InputDate
        {
            get
            {
                return this.GetValue<global::System.Nullable<System.DateTime>>(InputDateProperty);
            }
            set
            {
                this.SetValue<global::System.Nullable<System.DateTime>>(InputDateProperty, value);
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<global::System.Decimal> TotalAmount
        {
            get
            {
                return this.GetValue<global::System.Nullable<global::System.Decimal>>(TotalAmountProperty);
            }
            set
            {
                this.SetValue<global::System.Nullable<global::System.Decimal>>(TotalAmountProperty, value);
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<global::System.Decimal> TotalSurface
        {
            get
            {
                return this.GetValue<global::System.Nullable<global::System.Decimal>>(TotalSurfaceProperty);
            }
            set
            {
                this.SetValue<global::System.Nullable<global::System.Decimal>>(TotalSurfaceProperty, value);
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<System.DateTime> OrderDate
        {
            get
            {
                return this.GetValue<global::System.Nullable<System.DateTime>>(OrderDateProperty);
            }
            set
            {
                this.SetValue<global::System.Nullable<System.DateTime>>(OrderDateProperty, value);
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::Lanlavik.Windows.Data.ListView<OtherCreditCostSupportView> OtherCreditCostSupports
        {
            get
            {
                return this.GetValue<global::Lanlavik.Windows.Data.ListView<OtherCreditCostSupportView>>(OtherCreditCostSupportsProperty);
            }
        }

        static OtherCreditCostView()
        {
            // Properties created from view properties of the entity
            AmountPerSurfaceProperty = new global::Lanlavik.Windows.Data.Internal.ViewBase<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost>.ViewValueProperty<global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView, global::System.Nullable<global::System.Decimal>>("AmountPerSurface");

            // Main Object Property

            OtherCreditCostViewInstance = new global::Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView>();
            IdProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView, global::System.Guid>("Id");
            ThirdIdProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView, global::System.Nullable<global::System.Guid>>("ThirdId");
            FarmIdProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView, global::System.Guid>("FarmId");
            EconomicItemIdProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView, global::System.Guid>("EconomicItemId");
            HarvestYearIdProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView, global::System.Guid>("HarvestYearId");
            DescriptionProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView, global::System.String>("Description");
            InputDateProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView, global::System.Nullable<System.DateTime>>("InputDate");
            TotalAmountProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView, global::System.Nullable<global::System.Decimal>>("TotalAmount");
            TotalSurfaceProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView, global::System.Nullable<global::System.Decimal>>("TotalSurface");
            OrderDateProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView, global::System.Nullable<System.DateTime>>("OrderDate");
            OtherCreditCostSupportsProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView, global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCostSupport, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostSupportView>("OtherCreditCostSupports");
            ((global::Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyDescriptor<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView, global::System.Nullable<global::System.Decimal>>)TotalAmountProperty).Changed += new global::System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView, global::System.Nullable<decimal>>>(TotalAmountProperty_Changed);
            ((global::Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyDescriptor<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView, global::System.Nullable<global::System.Decimal>>)AmountPerSurfaceProperty).Changed += new global::System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView, global::System.Nullable<decimal>>>(AmountPerSurfaceProperty_Changed);
            OtherCreditCostViewInstance.Initialized += new global::System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyInitializedEventArgs<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView>>(OtherCreditCostViewInstance_Initialized);
            ((global::Lanlavik.Windows.Data.PropertyDescription.ValuePropertyDescriptor<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView, global::System.Nullable<decimal>>)TotalAmountProperty).MinValue = 0;
            ((global::Lanlavik.Windows.Data.PropertyDescription.ValuePropertyDescriptor<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView, global::System.Nullable<decimal>>)AmountPerSurfaceProperty).MinValue = 0;
            ((global::Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyDescriptor<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView, global::System.Nullable<global::System.Decimal>>)TotalSurfaceProperty).Changed += new global::System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView, global::System.Nullable<decimal>>>(TotalSurfaceProperty_Changed);
            ((global::Lanlavik.Windows.Data.PropertyDescription.ListPropertyDescriptor<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView, global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCostSupport, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostSupportView, global::Lanlavik.Windows.Data.ListView<Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostSupportView>>)OtherCreditCostSupportsProperty).DeleteItems += new global::System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.DeleteItemsEventArgs<OtherCreditCostSupportView>>(OtherCreditCostSupportsProperty_DeleteItems);
        }
    }
}
