namespace Lanlavik.PV.Core.Economic
{
	/// <summary>
	/// Class that represents the view model specification of entity <see cref="ActionCostItemValue" />.<br />
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public class ActionCostItemValueView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Economic.Action.ActionCostItemValue>
	{
		#region Properties

		#region ActionCostItemValueViewInstance

		/// <summary>
		/// Property describing the instance property <see cref="ActionCostItemValue.ActionCostItemValueViewInstance" />.<br />
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Economic.Action.ActionCostItemValue, ActionCostItemValueView> ActionCostItemValueViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Economic.Action.ActionCostItemValue, ActionCostItemValueView>();
		#endregion

		#region GlobalCost

		/// <summary>
		/// Property describing the property <see cref="ActionCostItemValue.GlobalCost" />.<br />
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Economic.Action.ActionCostItemValue, ActionCostItemValueView, Lanlavik.PV.Common.Economic.CostEconomicItem, CostEconomicItemView> GlobalCostProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Economic.Action.ActionCostItemValue, ActionCostItemValueView, Lanlavik.PV.Common.Economic.CostEconomicItem, CostEconomicItemView>("GlobalCost"
		);
		/// <summary>
		/// Collection of global cost of action.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.Windows.Data.ListView<CostEconomicItemView> GlobalCost
		{
			get
			{
				return GetValue<Lanlavik.Windows.Data.ListView<CostEconomicItemView>>(GlobalCostProperty);
			}
		}
		#endregion

		#region SelectionCost

		/// <summary>
		/// Property describing the property <see cref="ActionCostItemValue.SelectionCost" />.<br />
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Economic.Action.ActionCostItemValue, ActionCostItemValueView, Lanlavik.PV.Common.Economic.CostEconomicItem, CostEconomicItemView> SelectionCostProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Economic.Action.ActionCostItemValue, ActionCostItemValueView, Lanlavik.PV.Common.Economic.CostEconomicItem, CostEconomicItemView>("SelectionCost"
		);
		/// <summary>
		/// Collection of selection cost of action.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.Windows.Data.ListView<CostEconomicItemView> SelectionCost
		{
			get
			{
				return GetValue<Lanlavik.Windows.Data.ListView<CostEconomicItemView>>(SelectionCostProperty);
			}
		}
		#endregion

		#region ActionHistoryCosts

		/// <summary>
		/// Property describing the property <see cref="ActionCostItemValue.ActionHistoryCosts" />.<br />
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Economic.Action.ActionCostItemValue, ActionCostItemValueView, Lanlavik.PV.Common.Economic.Action.ActionCostHistory, ActionCostHistoryView> ActionHistoryCostsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Economic.Action.ActionCostItemValue, ActionCostItemValueView, Lanlavik.PV.Common.Economic.Action.ActionCostHistory, ActionCostHistoryView>("ActionHistoryCosts"
		);
		/// <summary>
		/// Collection of action cost.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.Windows.Data.ListView<ActionCostHistoryView> ActionHistoryCosts
		{
			get
			{
				return GetValue<Lanlavik.Windows.Data.ListView<ActionCostHistoryView>>(ActionHistoryCostsProperty);
			}
		}
		#endregion

		#region Plots

		/// <summary>
		/// Property describing the property <see cref="ActionCostItemValue.Plots" />.<br />
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Economic.Action.ActionCostItemValue, ActionCostItemValueView, Lanlavik.PV.Common.Economic.Action.Plot, PlotView> PlotsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Economic.Action.ActionCostItemValue, ActionCostItemValueView, Lanlavik.PV.Common.Economic.Action.Plot, PlotView>("Plots"
		);
		/// <summary>
		/// Collection of cots by plot
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.Windows.Data.ListView<PlotView> Plots
		{
			get
			{
				return GetValue<Lanlavik.Windows.Data.ListView<PlotView>>(PlotsProperty);
			}
		}
		#endregion

		#region EquipmentNames

		/// <summary>
		/// Property describing the property <see cref="ActionCostItemValue.EquipmentNames" />.<br />
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Economic.Action.ActionCostItemValue, ActionCostItemValueView, System.Guid> EquipmentNamesProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Economic.Action.ActionCostItemValue, ActionCostItemValueView, System.Guid>("EquipmentNames"
		);
		/// <summary>
		/// Collection of equipment names.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Collections.Generic.IList<System.Guid> EquipmentNames
		{
			get
			{
				return GetValue<System.Collections.Generic.IList<System.Guid>>(EquipmentNamesProperty);
			}
			set
			{
				SetValue<System.Collections.Generic.IList<System.Guid>>(EquipmentNamesProperty, value);
			}
		}
		#endregion

		#region SupplyNames

		/// <summary>
		/// Property describing the property <see cref="ActionCostItemValue.SupplyNames" />.<br />
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Economic.Action.ActionCostItemValue, ActionCostItemValueView, System.Guid> SupplyNamesProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Economic.Action.ActionCostItemValue, ActionCostItemValueView, System.Guid>("SupplyNames"
		);
		/// <summary>
		/// Collection of supply names.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Collections.Generic.IList<System.Guid> SupplyNames
		{
			get
			{
				return GetValue<System.Collections.Generic.IList<System.Guid>>(SupplyNamesProperty);
			}
			set
			{
				SetValue<System.Collections.Generic.IList<System.Guid>>(SupplyNamesProperty, value);
			}
		}
		#endregion

		#region FarmLaborNames

		/// <summary>
		/// Property describing the property <see cref="ActionCostItemValue.FarmLaborNames" />.<br />
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Economic.Action.ActionCostItemValue, ActionCostItemValueView, System.Guid> FarmLaborNamesProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Economic.Action.ActionCostItemValue, ActionCostItemValueView, System.Guid>("FarmLaborNames"
		);
		/// <summary>
		/// Collection of farm labor names.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Collections.Generic.IList<System.Guid> FarmLaborNames
		{
			get
			{
				return GetValue<System.Collections.Generic.IList<System.Guid>>(FarmLaborNamesProperty);
			}
			set
			{
				SetValue<System.Collections.Generic.IList<System.Guid>>(FarmLaborNamesProperty, value);
			}
		}
		#endregion

		#region SelectionEquipmentCostDetail

		/// <summary>
		/// Property describing the property <see cref="ActionCostItemValue.SelectionEquipmentCostDetail" />.<br />
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Economic.Action.ActionCostItemValue, ActionCostItemValueView, System.Guid> SelectionEquipmentCostDetailProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Economic.Action.ActionCostItemValue, ActionCostItemValueView, System.Guid>("SelectionEquipmentCostDetail"
		);
		/// <summary>
		/// Collection of guid for CostDetail.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Collections.Generic.IList<System.Guid> SelectionEquipmentCostDetail
		{
			get
			{
				return GetValue<System.Collections.Generic.IList<System.Guid>>(SelectionEquipmentCostDetailProperty);
			}
			set
			{
				SetValue<System.Collections.Generic.IList<System.Guid>>(SelectionEquipmentCostDetailProperty, value);
			}
		}
		#endregion

		#region SelectionFarmLaborCostDetail

		/// <summary>
		/// Property describing the property <see cref="ActionCostItemValue.SelectionFarmLaborCostDetail" />.<br />
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Economic.Action.ActionCostItemValue, ActionCostItemValueView, System.Guid> SelectionFarmLaborCostDetailProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Economic.Action.ActionCostItemValue, ActionCostItemValueView, System.Guid>("SelectionFarmLaborCostDetail"
		);
		/// <summary>
		/// Label of selection detail cost of farm labor.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Collections.Generic.IList<System.Guid> SelectionFarmLaborCostDetail
		{
			get
			{
				return GetValue<System.Collections.Generic.IList<System.Guid>>(SelectionFarmLaborCostDetailProperty);
			}
			set
			{
				SetValue<System.Collections.Generic.IList<System.Guid>>(SelectionFarmLaborCostDetailProperty, value);
			}
		}
		#endregion

		#region SelectionSupplyCostDetail

		/// <summary>
		/// Property describing the property <see cref="ActionCostItemValue.SelectionSupplyCostDetail" />.<br />
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Economic.Action.ActionCostItemValue, ActionCostItemValueView, System.Guid> SelectionSupplyCostDetailProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Economic.Action.ActionCostItemValue, ActionCostItemValueView, System.Guid>("SelectionSupplyCostDetail"
		);
		/// <summary>
		/// Label of SelectionSupplyCostDetail of action.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Collections.Generic.IList<System.Guid> SelectionSupplyCostDetail
		{
			get
			{
				return GetValue<System.Collections.Generic.IList<System.Guid>>(SelectionSupplyCostDetailProperty);
			}
			set
			{
				SetValue<System.Collections.Generic.IList<System.Guid>>(SelectionSupplyCostDetailProperty, value);
			}
		}
		#endregion

		#endregion
	}
}
