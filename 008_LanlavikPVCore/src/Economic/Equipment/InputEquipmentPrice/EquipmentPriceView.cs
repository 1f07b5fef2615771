using System;
using System.Windows;
using Lanlavik.Windows.Rights;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Economic.Equipment;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice;


namespace Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice
{
	public partial class EquipmentPriceView
	{
		/// <summary>
		///     Champ possible <see cref="Lanlavik.PV.Common.Economic.Equipment.EquipmentPriceGenerated.Id" />.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice, global::Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice.EquipmentPriceView> EquipmentPriceViewInstance =
			new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice, global::Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice.EquipmentPriceView>();


		/// <summary>
		///     Correspond à la propriété ou au champ <see cref="Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice.Id" />.
		/// </summary>
		/// <value>Valeur de la propriété.</value>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid Id
		{
			get
			{
				return GetValue(IdProperty);
			}
			set
			{
				SetValue(IdProperty, value);
			}
		}


		/// <summary>
		///     Descripteur de la propriété <see cref="Id" />.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice, global::Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice.EquipmentPriceView, System.Guid> IdProperty =
			new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice, global::Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice.EquipmentPriceView, System.Guid>("Id");


		/// <summary>
		///     Correspond à la propriété ou au champ <see cref="Lanlavik.PV.Common.Economic.Equipment.EquipmentPriceGenerated.Price" />.
		/// </summary>
		/// <value>Valeur de la propriété.</value>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> Price
		{
			get
			{
				return GetValue(PriceProperty);
			}
			set
			{
				SetValue(PriceProperty, value);
			}
		}


		/// <summary>
		///     Descripteur de la propriété <see cref="Price" />.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice, global::Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice.EquipmentPriceView, System.Nullable<decimal>> PriceProperty =
			new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice, global::Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice.EquipmentPriceView, System.Nullable<decimal>>("Price");


		/// <summary>
		///     Correspond à la propriété ou au champ <see cref="Lanlavik.PV.Common.Economic.Equipment.EquipmentPriceGenerated.IsHourUnit" />.
		/// </summary>
		/// <value>Valeur de la propriété.</value>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<bool> IsHourUnit
		{
			get
			{
				return GetValue(IsHourUnitProperty);
			}
			set
			{
				SetValue(IsHourUnitProperty, value);
			}
		}


		/// <summary>
		///     Descripteur de la propriété <see cref="IsHourUnit" />.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice, global::Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice.EquipmentPriceView, System.Nullable<bool>> IsHourUnitProperty =
			new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice, global::Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice.EquipmentPriceView, System.Nullable<bool>>("IsHourUnit");


		/// <summary>
		///     Correspond à la propriété ou au champ <see cref="Lanlavik.PV.Common.Economic.Equipment.EquipmentPriceGenerated.HarvestYearId" />.
		/// </summary>
		/// <value>Valeur de la propriété.</value>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid HarvestYearId
		{
			get
			{
				return GetValue(HarvestYearIdProperty);
			}
			set
			{
				SetValue(HarvestYearIdProperty, value);
			}
		}


		/// <summary>
		///     Descripteur de la propriété <see cref="HarvestYearId" />.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice, global::Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice.EquipmentPriceView, System.Guid> HarvestYearIdProperty =
			new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice, global::Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice.EquipmentPriceView, System.Guid>("HarvestYearId");


		/// <summary>
		///     Correspond à la propriété ou au champ <see cref="Lanlavik.PV.Common.Economic.Equipment.EquipmentPriceGenerated.EquipmentId" />.
		/// </summary>
		/// <value>Valeur de la propriété.</value>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid EquipmentId
		{
			get
			{
				return GetValue(EquipmentIdProperty);
			}
			set
			{
				SetValue(EquipmentIdProperty, value);
			}
		}


		/// <summary>
		///     Descripteur de la propriété <see cref="EquipmentId" />.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice, global::Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice.EquipmentPriceView, System.Guid> EquipmentIdProperty =
			new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice, global::Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice.EquipmentPriceView, System.Guid>("EquipmentId");


		/// <summary>
		///     Correspond à la propriété ou au champ <see cref="Lanlavik.PV.Common.Economic.Equipment.EquipmentPriceGenerated.EquipmentName" />.
		/// </summary>
		/// <value>Valeur de la propriété.</value>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string EquipmentName
		{
			get
			{
				return GetValue(EquipmentNameProperty);
			}
			set
			{
				SetValue(EquipmentNameProperty, value);
			}
		}


		/// <summary>
		///     Descripteur de la propriété <see cref="EquipmentName" />.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice, global::Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice.EquipmentPriceView, System.String> EquipmentNameProperty =
			new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice, global::Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice.EquipmentPriceView, System.String>("EquipmentName");


		/// <summary>
		///     Correspond à la propriété ou au champ <see cref="Lanlavik.PV.Common.Economic.Equipment.EquipmentPriceGenerated.EquipmentKindName" />.
		/// </summary>
		/// <value>Valeur de la propriété.</value>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string EquipmentKindName
		{
			get
			{
				return GetValue(EquipmentKindNameProperty);
			}
			set
			{
				SetValue(EquipmentKindNameProperty, value);
			}
		}


		/// <summary>
		///     Descripteur de la propriété <see cref="EquipmentKindName" />.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice, global::Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice.EquipmentPriceView, System.String> EquipmentKindNameProperty =
			new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice, global::Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice.EquipmentPriceView, System.String>("EquipmentKindName");


		/// <summary>
		///     Correspond à la propriété ou au champ <see cref="Lanlavik.PV.Common.Economic.Equipment.EquipmentPriceGenerated.FarmGroupId" />.
		/// </summary>
		/// <value>Valeur de la propriété.</value>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Guid> FarmGroupId
		{
			get
			{
				return GetValue(FarmGroupIdProperty);
			}
			set
			{
				SetValue(FarmGroupIdProperty, value);
			}
		}


		/// <summary>
		///     Descripteur de la propriété <see cref="FarmGroupId" />.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice, global::Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice.EquipmentPriceView, System.Nullable<System.Guid>> FarmGroupIdProperty =
			new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice, global::Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice.EquipmentPriceView, System.Nullable<System.Guid>>("FarmGroupId");


		/// <summary>
		///     Correspond à la propriété ou au champ <see cref="Lanlavik.PV.Common.Economic.Equipment.EquipmentPriceGenerated.FarmGroupName" />.
		/// </summary>
		/// <value>Valeur de la propriété.</value>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string FarmGroupName
		{
			get
			{
				return GetValue(FarmGroupNameProperty);
			}
			set
			{
				SetValue(FarmGroupNameProperty, value);
			}
		}


		/// <summary>
		///     Descripteur de la propriété <see cref="FarmGroupName" />.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice, global::Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice.EquipmentPriceView, System.String> FarmGroupNameProperty =
			new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice, global::Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice.EquipmentPriceView, System.String>("FarmGroupName");


		/// <summary>
		///     Correspond à la propriété ou au champ <see cref="Lanlavik.PV.Common.Economic.Equipment.EquipmentPriceGenerated.EconomicItemId" />.
		/// </summary>
		/// <value>Valeur de la propriété.</value>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid EconomicItemId
		{
			get
			{
				return GetValue(EconomicItemIdProperty);
			}
			set
			{
				SetValue(EconomicItemIdProperty, value);
			}
		}


		/// <summary>
		///     Descripteur de la propriété <see cref="EconomicItemId" />.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice, global::Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice.EquipmentPriceView, System.Guid> EconomicItemIdProperty =
			new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice, global::Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice.EquipmentPriceView, System.Guid>("EconomicItemId");


		/// <summary>
		///     Correspond à la propriété ou au champ <see cref="Lanlavik.PV.Common.Economic.Equipment.EquipmentPriceGenerated.MaintenanceDepreciation" />.
		/// </summary>
		/// <value>Valeur de la propriété.</value>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> MaintenanceDepreciation
		{
			get
			{
				return GetValue(MaintenanceDepreciationProperty);
			}
			set
			{
				SetValue(MaintenanceDepreciationProperty, value);
			}
		}


		/// <summary>
		///     Descripteur de la propriété <see cref="MaintenanceDepreciation" />.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice, global::Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice.EquipmentPriceView, System.Nullable<decimal>> MaintenanceDepreciationProperty =
			new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice, global::Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice.EquipmentPriceView, System.Nullable<decimal>>("MaintenanceDepreciation");


		/// <summary>
		///     Correspond à la propriété ou au champ <see cref="Lanlavik.PV.Common.Economic.Equipment.EquipmentPriceGenerated.MaintenanceCost" />.
		/// </summary>
		/// <value>Valeur de la propriété.</value>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> MaintenanceCost
		{
			get
			{
				return GetValue(MaintenanceCostProperty);
			}
			set
			{
				SetValue(MaintenanceCostProperty, value);
			}
		}


		/// <summary>
		///     Descripteur de la propriété <see cref="MaintenanceCost" />.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice, global::Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice.EquipmentPriceView, System.Nullable<decimal>> MaintenanceCostProperty =
			new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice, global::Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice.EquipmentPriceView, System.Nullable<decimal>>("MaintenanceCost");


		/// <summary>
		///     Correspond à la propriété ou au champ <see cref="Lanlavik.PV.Common.Economic.Equipment.EquipmentPriceGenerated.Duration" />.
		/// </summary>
		/// <value>Valeur de la propriété.</value>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> Duration
		{
			get
			{
				return GetValue(DurationProperty);
			}
			set
			{
				SetValue(DurationProperty, value);
			}
		}


		/// <summary>
		///     Descripteur de la propriété <see cref="Duration" />.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice, global::Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice.EquipmentPriceView, System.Nullable<decimal>> DurationProperty =
			new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice, global::Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice.EquipmentPriceView, System.Nullable<decimal>>("Duration");


		/// <summary>
		///     Correspond à la propriété ou au champ <see cref="Lanlavik.PV.Common.Economic.Equipment.EquipmentPriceGenerated.WorkedSurface" />.
		/// </summary>
		/// <value>Valeur de la propriété.</value>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> WorkedSurface
		{
			get
			{
				return GetValue(WorkedSurfaceProperty);
			}
			set
			{
				SetValue(WorkedSurfaceProperty, value);
			}
		}


		/// <summary>
		///     Descripteur de la propriété <see cref="WorkedSurface" />.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice, global::Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice.EquipmentPriceView, System.Nullable<decimal>> WorkedSurfaceProperty =
			new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice, global::Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice.EquipmentPriceView, System.Nullable<decimal>>("WorkedSurface");


		/// <summary>
		///     Correspond à la propriété ou au champ <see cref="Lanlavik.PV.Common.Economic.Equipment.EquipmentPriceGenerated.PurchaseDepreciation" />.
		/// </summary>
		/// <value>Valeur de la propriété.</value>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> PurchaseDepreciation
		{
			get
			{
				return GetValue(PurchaseDepreciationProperty);
			}
			set
			{
				SetValue(PurchaseDepreciationProperty, value);
			}
		}


		/// <summary>
		///     Descripteur de la propriété <see cref="PurchaseDepreciation" />.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice, global::Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice.EquipmentPriceView, System.Nullable<decimal>> PurchaseDepreciationProperty =
			new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice, global::Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice.EquipmentPriceView, System.Nullable<decimal>>("PurchaseDepreciation");
	}
}
