/*
 * Keeps one stock-movement row of a harvest-invoice line in step with its edits, holding quantity,
 * unit price, total price, characteristics and one destination. A static constructor hooks
 * handlers once for the whole type, and each handler finds its row through e.EntityView. Changes
 * to this row push recalculations up to the parent StockHarvestInvoiceLineView and then to that
 * view's own parent. Destination edits go through Changing handlers that can refuse a value, then
 * through Changed handlers that refresh the line's destination summaries. Every handler acts only
 * on changes whose trigger is PropertyChangeTrigger.View.
 */
namespace Lanlavik.PV.Core.Economic.Harvest.InputHarvestInvoice
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Globalization;
	using Lanlavik.Windows.Data;
	using Lanlavik.Data;
	using Lanlavik.Windows.Data.PropertyDescription;
	using Lanlavik.ComponentModel;
	using Lanlavik.PV.Core.List.Unit;
	using Lanlavik.PV.Common;
	using Lanlavik.PV.Common.List.Unit;
	using Lanlavik.PV.Common.Harvest.Characteristic;
	using Lanlavik.PV.Core.Harvest.Characteristic.InputCharacteristic;
	using Lanlavik.PV.Core.Action;
	using Lanlavik.PV.Core.Harvest;
	using Lanlavik.PV.Core.Supply;
	using Lanlavik.Rights;
	using System.ComponentModel;

	public class MovementStockView : EntityViewBase<MovementStock>
	{
		public static readonly EntityInstanceProperty<MovementStock, MovementStockView> MovementStockViewInstance = new EntityInstanceProperty<MovementStock, MovementStockView>();

		public static readonly EntityValueProperty<MovementStock, MovementStockView, System.Guid> IdProperty = new EntityValueProperty<MovementStock, MovementStockView, System.Guid>("Id");
		public static readonly EntityValueProperty<MovementStock, MovementStockView, System.Guid> MovementIdProperty = new EntityValueProperty<MovementStock, MovementStockView, System.Guid>("MovementId");
		public static readonly EntityValueProperty<MovementStock, MovementStockView, string> PlotNameProperty = new EntityValueProperty<MovementStock, MovementStockView, string>("PlotName");
		public static readonly EntityValueProperty<MovementStock, MovementStockView, decimal> QuantityProperty = new EntityValueProperty<MovementStock, MovementStockView, decimal>("Quantity");
		public static readonly EntityValueProperty<MovementStock, MovementStockView, decimal> UnitPriceProperty = new EntityValueProperty<MovementStock, MovementStockView, decimal>("UnitPrice");
		public static readonly ViewValueProperty<MovementStockView, decimal> TotalPriceProperty = new ViewValueProperty<MovementStockView, decimal>("TotalPrice");
		public static readonly EntityListProperty<MovementStock, MovementStockView, MovementCharacteristic, MovementCharacteristicView> CharacteristicsProperty = new EntityListProperty<MovementStock, MovementStockView, MovementCharacteristic, MovementCharacteristicView>("Characteristics");
		public static readonly EntityReferenceProperty<MovementStock, MovementStockView, MovementStockDestination, MovementStockDestinationView> DestinationProperty = new EntityReferenceProperty<MovementStock, MovementStockView, MovementStockDestination, MovementStockDestinationView>("Destination");

		public StockHarvestInvoiceLineView Parent { get { return this.ParentView as StockHarvestInvoiceLineView;	}	}
		
		/// <summary>
		/// Handlers sit on the static property descriptors, so they are shared by every instance.
		/// Those on MovementStockDestinationView properties reach this row through the destination
		/// view's Parent.
		/// </summary>
		static MovementStockView() 
		{
			QuantityProperty.Changed += QuantityProperty_Changed;
			UnitPriceProperty.Changed += UnitPriceProperty_Changed;
			TotalPriceProperty.Changed += TotalPriceProperty_Changed;
			MovementStockViewInstance.Initialized += MovementStockViewInstance_Initialized;
			MovementStockDestinationView.SupplyIdProperty.Changed += Destination_SupplyIdProperty_Changed;
			MovementStockDestinationView.SupplyIdProperty.Changing += Destination_SupplyIdProperty_Changing;
			MovementStockDestinationView.QuantityProperty.Changed += Destination_QuantityProperty_Changed;
			MovementStockDestinationView.UnitIdProperty.Changed += Destination_UnitIdProperty_Changed;
			MovementStockDestinationView.FarmIdProperty.Changed += Destination_FarmIdProperty_Changed;
			MovementStockDestinationView.UnitIdProperty.Changing += Destination_UnitIdProperty_Changing;
			MovementStockDestinationView.FarmIdProperty.Changing += FarmIdProperty_Changing;
		}

		/// <summary>
		/// Refuses a supply whose unit kind differs from the unit kind of any other movement on the
		/// same line that already has a supply. The proposed supply's unit is its PurchaseUnitId
		/// when set, else its UnitId. Clearing the supply (no value) is never refused here.
		/// </summary>
		private static void Destination_SupplyIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<MovementStockDestination, MovementStockDestinationView, Guid?> e)
		{
			if(e.PropertyChangeTrigger == PropertyChangeTrigger.View)
			{
				if(e.ProposedValue.HasValue)
				{
					LookupUnitDataProvider unitDataProvider = e.EntityView.Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
					Lanlavik.PV.Common.Supply.LookupSupply supply = e.EntityView.Module.InstanceFor<Lanlavik.PV.Core.Supply.LookupSupplyDataProvider>(Lanlavik.PV.Core.Supply.LookupSupplyDataProvider.Description).GetEntity(e.ProposedValue.Value);
					Guid proposedSupplyUnitId = supply.PurchaseUnitId.HasValue ? supply.PurchaseUnitId.Value : supply.UnitId;
					LookupUnit proposedSupplyUnit = unitDataProvider.GetEntity(proposedSupplyUnitId);
					// Other movements are reached through the line's Movements, and the row being
					// edited is skipped by comparing MovementId. The check reads
					// m.Destination.UnitId.Value, so every movement with a supply must also hold a
					// unit.
					if (e.EntityView.Parent.Parent.Movements.Any(m => m.Destination.SupplyId.HasValue && m.MovementId != e.EntityView.Parent.MovementId &&
						unitDataProvider.GetEntity(m.Destination.UnitId.Value).UnitKinds != proposedSupplyUnit.UnitKinds))
					{
						e.CancelValue = true;
					}
				}
			}
		}

		/// <summary>
		/// An empty farm id typed in the view is rejected, so a destination keeps a real farm once
		/// one is set.
		/// </summary>
		private static void FarmIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<MovementStockDestination, MovementStockDestinationView, Guid> e)
		{
			if(e.PropertyChangeTrigger == PropertyChangeTrigger.View && e.ProposedValue == Guid.Empty)
			{
				e.CancelValue = true;
			}
		}

		/// <summary>
		/// Blocking a null unit from the view is what lets Destination_UnitIdProperty_Changed
		/// safely read OldValue.Value and CurrentValue.Value.
		/// </summary>
		private static void Destination_UnitIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<MovementStockDestination, MovementStockDestinationView, Guid?> e)
		{
			if(e.PropertyChangeTrigger == PropertyChangeTrigger.View)
			{
				if(!e.ProposedValue.HasValue)
				{
					e.CancelValue = true;
				}
			}
		}

		private static void Destination_FarmIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<MovementStockDestination, MovementStockDestinationView, Guid> e)
		{
			if(e.PropertyChangeTrigger == PropertyChangeTrigger.View)
			{
				e.EntityView.Parent.Parent.UpdateDestinationFarm();
			}
		}

		/// <summary>
		/// Destination cells are writable only while the row moves a positive quantity. A row with
		/// quantity 0 or less gets RightType.None.
		/// </summary>
		[DependOn("Quantity")]
		public RightType EnableDestinationColumnsHasQuantityRightType
		{
			get
			{
				return Quantity > 0 ? RightType.ReadWrite : RightType.None;
			}
		}
		/// <summary>
		/// A second gate for destination cells. They stay locked until a supply is chosen, and a
		/// null or empty SupplyId gives RightType.None.
		/// </summary>
		[DependOn("Destination.SupplyId")]
		public RightType EnableDestinationColumnsHasSupplyRightType
		{
			get
			{
				return Destination.SupplyId.IsNullOrEmpty() ? RightType.None : RightType.ReadWrite;
			}
		}


		/// <summary>
		/// Keeps the destination's amount in the same physical measure when its unit changes. The
		/// module converts the current quantity from the old unit to the new one, inside
		/// BeginEdit/EndEdit, before the line refreshes its unit and quantity summaries.
		/// </summary>
		private static void Destination_UnitIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<MovementStockDestination, MovementStockDestinationView, Guid?> e)
		{
			if(e.PropertyChangeTrigger == PropertyChangeTrigger.View)
			{
				e.EntityView.BeginEdit();

				e.EntityView.Quantity = (e.EntityView.Module as InputHarvestInvoiceModule).ConvertQuantity(e.EntityView.Quantity, e.OldValue.Value, e.CurrentValue.Value);

				e.EntityView.EndEdit();

				StockHarvestInvoiceLineView lineView = e.EntityView.Parent.Parent;

				lineView.UpdateDestinationUnit();
				lineView.UpdateDestinationQuantity();
			}
		}

		/// <summary>
		/// A manual edit to the destination quantity changes the line's aggregated destination unit
		/// and quantity, so both are recomputed.
		/// </summary>
		private static void Destination_QuantityProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<MovementStockDestination, MovementStockDestinationView, decimal> e)
		{
			if(e.PropertyChangeTrigger == PropertyChangeTrigger.View)
			{
				e.EntityView.Parent.Parent.UpdateDestinationUnit();
				e.EntityView.Parent.Parent.UpdateDestinationQuantity();
			}
		}

		
		/// <summary>
		/// Handles three cases. If the supply is cleared, the whole destination is reset and all
		/// four line summaries are refreshed. If one supply replaces another, only the supply id
		/// changes and the existing quantity, unit and farm are kept. If a supply is chosen for the
		/// first time, the destination is filled in from it.
		/// </summary>
		private static void Destination_SupplyIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<MovementStockDestination, MovementStockDestinationView, Guid?> e)
		{
			if (e.PropertyChangeTrigger != PropertyChangeTrigger.View)
				return;

			StockHarvestInvoiceLineView lineView = e.EntityView.Parent.Parent;
			MovementStockView movementView = e.EntityView.Parent;

			if (e.CurrentValue.IsNullOrEmpty())
			{
				movementView.Destination.Clear();

				lineView.UpdateDestinationUnit();
				lineView.UpdateDestinationQuantity();
				lineView.UpdateDestinationFarm();
				lineView.UpdateDestinationSupply();

				return;
			}

			if (e.OldValue.HasValue)
			{
				lineView.UpdateDestinationSupply();
			}
			else
			{
				// First choice of a supply. The row's quantity, held in the harvest's unit, is
				// converted to the supply's purchase unit (or its stock unit if none is set). For
				// example, ConvertQuantity(2000, harvest.UnitId, supplyUnitId) fills
				// Destination.Quantity with the same amount expressed in the supply's unit. The
				// farm comes from the line parent's description.
				InputHarvestInvoiceModule module = e.EntityView.Module as InputHarvestInvoiceModule;
				Lanlavik.PV.Common.Harvest.LookupHarvest harvest = module.InstanceFor<Lanlavik.PV.Core.Harvest.LookupHarvestDataProvider>(Lanlavik.PV.Core.Harvest.LookupHarvestDataProvider.Description).GetEntity(lineView.HarvestId);
				Lanlavik.PV.Common.Supply.LookupSupply supply = module.InstanceFor<Lanlavik.PV.Core.Supply.LookupSupplyDataProvider>(Lanlavik.PV.Core.Supply.LookupSupplyDataProvider.Description).GetEntity(e.CurrentValue.Value);
				Guid supplyUnitId = supply.PurchaseUnitId.HasValue ? supply.PurchaseUnitId.Value : supply.UnitId;

				// SupplyId is assigned again inside the edit block so it is committed together
				// with the derived quantity, unit and farm.
				movementView.Destination.BeginEdit();
				movementView.Destination.SupplyId = e.CurrentValue.Value;
				movementView.Destination.Quantity = module.ConvertQuantity(movementView.Quantity, harvest.UnitId, supplyUnitId);
				movementView.Destination.UnitId = supplyUnitId;
				movementView.Destination.FarmId = lineView.Parent.Description.FarmId;
				movementView.Destination.EndEdit();
			}

			// Runs after every branch except the cleared-supply one, which has already returned.
			lineView.UpdateDestinationSupply();
			lineView.UpdateDestinationUnit();
			lineView.UpdateDestinationQuantity();
			lineView.UpdateDestinationFarm();
		}

		/// <summary>
		/// A freshly loaded row gets TotalPrice = Quantity * UnitPrice, so the stored total is not
		/// trusted as given.
		/// </summary>
		private static void MovementStockViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<MovementStock, MovementStockView> e)
		{
			e.EntityView.UpdateTotalPrice();
		}

		public Guid Id
		{
			get
			{
				return base.GetValue<Guid>(IdProperty); 
			}	
			set
			{
				base.SetValue(IdProperty, value);
			}
		}
		public Guid MovementId
		{
			get
			{
				return base.GetValue<Guid>(MovementIdProperty); 
			}	
			set
			{
				base.SetValue(MovementIdProperty, value);
			}
		}
		public string PlotName
		{
			get
			{
				return base.GetValue<string>(PlotNameProperty); 
			}	
			set
			{
				base.SetValue(PlotNameProperty, value);
			}
		}
		public decimal Quantity
		{
			get
			{
				return base.GetValue<decimal>(QuantityProperty); 
			}	
			set
			{
				base.SetValue(QuantityProperty, value);
			}
		}
		public decimal UnitPrice
		{
			get
			{
				return base.GetValue<decimal>(UnitPriceProperty); 
			}	
			set
			{
				base.SetValue(UnitPriceProperty, value);
			}
		}
		public decimal TotalPrice
		{
			get
			{
				return base.GetValue<decimal>(TotalPriceProperty); 
			}	
			set
			{
				base.SetValue(TotalPriceProperty, value);
			}
		}
		public ListView<MovementCharacteristicView> Characteristics
		{
			get
			{
				return base.GetValue<ListView<MovementCharacteristicView>>(CharacteristicsProperty); 
			}	
		}
		public MovementStockDestinationView Destination
		{
			get
			{
				return base.GetValue<MovementStockDestinationView>(DestinationProperty); 
			}	
			set
			{
				base.SetValue(DestinationProperty, value);
			}
		}

		/// <summary>
		/// Tooltip text is rebuilt whenever any characteristic's Value changes, using the module's
		/// shared summary formatter.
		/// </summary>
		[DependOn("Characteristics[AnyItems].Value")]
		public string CharactInfosToolType
		{
			get
			{
				return InputHarvestInvoiceModule.CharacteristicsSummary(this.Characteristics);
			}
		}

		/// <summary>
		/// Label depends on PlotName, so raising PlotName also redraws the remaining-quantity part.
		/// It shows the plot and the movement's remaining quantity divided by the harvest unit's
		/// Conversion. For example, RemainingQuantity 1500 with Conversion 1000 and Symbol "t"
		/// gives "North (1.50 t)".
		/// </summary>
		[DependOn("MovementId")]
		[DependOn("PlotName")]
		public string Label
		{
			get
			{
				// A view not yet attached to a module cannot reach the lookup providers, so it
				// shows an empty label.
				if (this.Module == null)
				{
					return string.Empty;
				}

				Lanlavik.PV.Common.Action.LookupHarvestMovement movement = this.Module.InstanceFor<LookupHarvestMovementDataProvider>(LookupHarvestMovementDataProvider.Description).GetEntity(MovementId);
				Lanlavik.PV.Common.Harvest.LookupHarvest harvest = this.Module.InstanceFor<Lanlavik.PV.Core.Harvest.LookupHarvestDataProvider>(Lanlavik.PV.Core.Harvest.LookupHarvestDataProvider.Description).GetEntity(movement.HarvestId);
				Lanlavik.PV.Common.List.Unit.LookupUnit harvestUnit = this.Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(harvest.UnitId);

				return string.Format(CultureInfo.InvariantCulture, "{0} ({1:0.00} {2})", PlotName, movement.RemainingQuantity / harvestUnit.Conversion, harvestUnit.Symbol);
			}
		}

		[DependOn("MovementId")]
		public string Code
		{
			get
			{
				if (this.Module == null)
				{
					return string.Empty;
				}

				Lanlavik.PV.Common.Action.LookupHarvestMovement movement = this.Module.InstanceFor<LookupHarvestMovementDataProvider>(LookupHarvestMovementDataProvider.Description).GetEntity(MovementId);

				// An unknown movement id gives an empty code rather than null.
				return movement?.Code ?? string.Empty;
			}
		}

		/// <summary>
		/// Moving away from zero seeds UnitPrice with the line's AverageUnitPrice, and its Changed
		/// handler may then fire too. Returning to zero clears the destination, which also locks
		/// its cells through EnableDestinationColumnsHasQuantityRightType. The calls that follow
		/// refresh this row's total, the line's totals and destination summaries, and the
		/// grandparent's total.
		/// </summary>
		private static void QuantityProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<MovementStock, MovementStockView, decimal> e)
		{
			if(e.PropertyChangeTrigger == PropertyChangeTrigger.View)
			{
				if (e.OldValue == 0)
				{
					e.EntityView.UnitPrice = e.EntityView.Parent.AverageUnitPrice;
				}

				if (e.CurrentValue == 0)
				{
					e.EntityView.Destination.Clear();
				}

				e.EntityView.UpdateTotalPrice();
				e.EntityView.Parent.UpdateTotalQuantity();
				e.EntityView.Parent.UpdateTotalPrice();
				e.EntityView.Parent.UpdateDestinationUnit();
				e.EntityView.Parent.UpdateDestinationSupply();
				e.EntityView.Parent.UpdateDestinationQuantity();
				e.EntityView.Parent.Parent.UpdateTotalPrice();
			}
		}

		/// <summary>
		/// A unit price edit changes this row's total and, through it, the line's average price and
		/// totals all the way up.
		/// </summary>
		private static void UnitPriceProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<MovementStock, MovementStockView, decimal> e)
		{
			if(e.PropertyChangeTrigger == PropertyChangeTrigger.View)
			{
				e.EntityView.UpdateTotalPrice();
				e.EntityView.Parent.UpdateAverageUnitPrice();
				e.EntityView.Parent.UpdateTotalPrice();
				e.EntityView.Parent.Parent.UpdateTotalPrice();
			}
		}

		/// <summary>
		/// Editing the total works backwards: the unit price is derived from it, then the line's
		/// average and the totals are refreshed.
		/// </summary>
		private static void TotalPriceProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<MovementStock, MovementStockView, decimal> e)
		{
			if(e.PropertyChangeTrigger == PropertyChangeTrigger.View)
			{
				e.EntityView.UpdateUnitPrice();
				e.EntityView.Parent.UpdateAverageUnitPrice();
				e.EntityView.Parent.UpdateTotalPrice();
				e.EntityView.Parent.Parent.UpdateTotalPrice();
			}
		}

		public void UpdateTotalPrice()
		{
			decimal totalPrice = this.ComputeTotalPrice();
			this.TotalPrice = totalPrice;
		}

		/// <summary>
		/// For example, Quantity 4 and UnitPrice 12.5 give 50.
		/// </summary>
		private decimal ComputeTotalPrice()
		{
			return Quantity * UnitPrice;
		}

		public void UpdateUnitPrice()
		{
			decimal unitPrice = this.ComputeUnitPrice();
			this.BeginEdit();
			this.UnitPrice = unitPrice;
		}

		/// <summary>
		/// A zero quantity returns 0 instead of dividing. For example, TotalPrice 150 over Quantity
		/// 60 gives 2.5.
		/// </summary>
		private decimal ComputeUnitPrice()
		{
			if (Quantity == 0)
			{
				return 0;
			}

			return TotalPrice / Quantity;
		}

		/// <summary>
		/// Raises a change on PlotName, not on a quantity property, so that Label, which depends on
		/// it, re-reads the movement's RemainingQuantity.
		/// </summary>
		public void InvalidateRemainingQuantity()
		{
			this.RaisePropertyChanged("PlotName");
		}
	}
}
