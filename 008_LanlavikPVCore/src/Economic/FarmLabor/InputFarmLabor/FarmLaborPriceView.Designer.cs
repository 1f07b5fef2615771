using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.Economic.FarmLabor.InputFarmLabor
{
    public partial class FarmLaborPriceView
    {
        /// <summary>
        /// FarmLaborPriceViewInstance Instance Property
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<global::Lanlavik.PV.Common.Economic.FarmLabor.FarmLaborPrice, FarmLaborPriceView> FarmLaborPriceViewInstance =
            new EntityInstanceProperty<global::Lanlavik.PV.Common.Economic.FarmLabor.FarmLaborPrice, FarmLaborPriceView>();

        /// <summary>
        /// ThirdId Property
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Economic.FarmLabor.FarmLaborPrice, FarmLaborPriceView, System.Guid> ThirdIdProperty =
                new EntityValueProperty<global::Lanlavik.PV.Common.Economic.FarmLabor.FarmLaborPrice, FarmLaborPriceView, System.Guid>(
                    "ThirdId");

        /// <summary>
        /// Gets or sets ThirdId
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid ThirdId
        {
            get
            {
                return GetValue<System.Guid>(ThirdIdProperty);
            }
            set
            {
                SetValue<System.Guid>(ThirdIdProperty, value);
            }
        }

        /// <summary>
        /// FarmLaborKindName Property
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Economic.FarmLabor.FarmLaborPrice, FarmLaborPriceView, string> FarmLaborKindNameProperty =
                new EntityValueProperty<global::Lanlavik.PV.Common.Economic.FarmLabor.FarmLaborPrice, FarmLaborPriceView, string>(
                    "FarmLaborKindName");

        /// <summary>
        /// Gets or sets FarmLaborKindName
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string FarmLaborKindName
        {
            get
            {
                return GetValue<string>(FarmLaborKindNameProperty);
            }
            set
            {
                SetValue<string>(FarmLaborKindNameProperty, value);
            }
        }

        /// <summary>
        /// FarmLaborName Property
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Economic.FarmLabor.FarmLaborPrice, FarmLaborPriceView, string> FarmLaborNameProperty =
                new EntityValueProperty<global::Lanlavik.PV.Common.Economic.FarmLabor.FarmLaborPrice, FarmLaborPriceView, string>(
                    "FarmLaborName");

        /// <summary>
        /// Gets or sets FarmLaborName
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string FarmLaborName
        {
            get
            {
                return GetValue<string>(FarmLaborNameProperty);
            }
            set
            {
                SetValue<string>(FarmLaborNameProperty, value);
            }
        }

        /// <summary>
        /// FarmLaborFirstName Property
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Economic.FarmLabor.FarmLaborPrice, FarmLaborPriceView, string> FarmLaborFirstNameProperty =
                new EntityValueProperty<global::Lanlavik.PV.Common.Economic.FarmLabor.FarmLaborPrice, FarmLaborPriceView, string>(
                    "FarmLaborFirstName");

        /// <summary>
        /// Gets or sets FarmLaborFirstName
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string FarmLaborFirstName
        {
            get
            {
                return GetValue<string>(FarmLaborFirstNameProperty);
            }
            set
            {
                SetValue<string>(FarmLaborFirstNameProperty, value);
            }
        }

        /// <summary>
        /// FarmGroupName Property
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Economic.FarmLabor.FarmLaborPrice, FarmLaborPriceView, string> FarmGroupNameProperty =
                new EntityValueProperty<global::Lanlavik.PV.Common.Economic.FarmLabor.FarmLaborPrice, FarmLaborPriceView, string>(
                    "FarmGroupName");

        /// <summary>
        /// Gets or sets FarmGroupName
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string FarmGroupName
        {
            get
            {
                return GetValue<string>(FarmGroupNameProperty);
            }
            set
            {
                SetValue<string>(FarmGroupNameProperty, value);
            }
        }

        /// <summary>
        /// FarmGroupId Property
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Economic.FarmLabor.FarmLaborPrice, FarmLaborPriceView, System.Guid> FarmGroupIdProperty =
                new EntityValueProperty<global::Lanlavik.PV.Common.Economic.FarmLabor.FarmLaborPrice, FarmLaborPriceView, System.Guid>(
                    "FarmGroupId");

        /// <summary>
        /// Gets or sets FarmGroupId
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid FarmGroupId
        {
            get
            {
                return GetValue<System.Guid>(FarmGroupIdProperty);
            }
            set
            {
                SetValue<System.Guid>(FarmGroupIdProperty, value);
            }
        }

        /// <summary>
        /// FarmLaborPrices Property
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<global::Lanlavik.PV.Common.Economic.FarmLabor.FarmLaborPrice, FarmLaborPriceView, global::Lanlavik.PV.Common.Economic.FarmLabor.ItemFarmLaborPrice, ItemFarmLaborPriceView> FarmLaborPricesProperty =
            new EntityListProperty<global::Lanlavik.PV.Common.Economic.FarmLabor.FarmLaborPrice, FarmLaborPriceView, global::Lanlavik.PV.Common.Economic.FarmLabor.ItemFarmLaborPrice, ItemFarmLaborPriceView>(
                "FarmLaborPrices");

        /// <summary>
        /// Gets FarmLaborPrices
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<ItemFarmLaborPriceView> FarmLaborPrices
        {
            get
            {
                return GetValue<ListView<ItemFarmLaborPriceView>>(FarmLaborPricesProperty);
            }
        }

        /// <summary>
        /// EconomicItemId Property
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Economic.FarmLabor.FarmLaborPrice, FarmLaborPriceView, System.Guid> EconomicItemIdProperty =
                new EntityValueProperty<global::Lanlavik.PV.Common.Economic.FarmLabor.FarmLaborPrice, FarmLaborPriceView, System.Guid>(
                    "EconomicItemId");

        /// <summary>
        /// Gets or sets EconomicItemId
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid EconomicItemId
        {
            get
            {
                return GetValue<System.Guid>(EconomicItemIdProperty);
            }
            set
            {
                SetValue<System.Guid>(EconomicItemIdProperty, value);
            }
        }
    }
}
