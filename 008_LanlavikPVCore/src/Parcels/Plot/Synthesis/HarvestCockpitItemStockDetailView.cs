using System;
using System.CodeDom.Compiler;

using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Parcels.Plot.Synthesis
{
	// Entity View generated from the entity 'HarvestCockpitItemStockDetail'.
	public class HarvestCockpitItemStockDetailView : EntityViewBase<HarvestCockpitItemStockDetail>
	{
		#region View Initialization

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<HarvestCockpitItemStockDetail, HarvestCockpitItemStockDetailView> HarvestCockpitItemStockDetailViewInstance = new EntityInstanceProperty<HarvestCockpitItemStockDetail, HarvestCockpitItemStockDetailView>();

		#region Public Properties

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> EndingStock
		{
			get
			{ 
				return GetValue((IInputPropertyDescriptor<System.Nullable<decimal>>)EndingStockProperty); 
			}
			set
			{ 
				SetValue((IInputPropertyDescriptor<System.Nullable<decimal>>)EndingStockProperty, value); 
			}
		}
		
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> BeginStock
		{
			get
			{ 
				return GetValue((IInputPropertyDescriptor<System.Nullable<decimal>>)BeginStockProperty); 
			}
			set
			{ 
				SetValue((IInputPropertyDescriptor<System.Nullable<decimal>>)BeginStockProperty, value); 
			}
		}
		
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> DeliveredAction
		{
			get
			{ 
				return GetValue((IInputPropertyDescriptor<System.Nullable<decimal>>)DeliveredActionProperty); 
			}
			set
			{ 
				SetValue((IInputPropertyDescriptor<System.Nullable<decimal>>)DeliveredActionProperty, value); 
			}
		}
		
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> StockedAction
		{
			get
			{ 
				return GetValue((IInputPropertyDescriptor<System.Nullable<decimal>>)StockedActionProperty); 
			}
			set
			{ 
				SetValue((IInputPropertyDescriptor<System.Nullable<decimal>>)StockedActionProperty, value); 
			}
		}
		
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> DeliveredInvoice
		{
			get
			{ 
				return GetValue((IInputPropertyDescriptor<System.Nullable<decimal>>)DeliveredInvoiceProperty); 
			}
			set
			{ 
				SetValue((IInputPropertyDescriptor<System.Nullable<decimal>>)DeliveredInvoiceProperty, value); 
			}
		}
		
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> StockedInvoice
		{
			get
			{ 
				return GetValue((IInputPropertyDescriptor<System.Nullable<decimal>>)StockedInvoiceProperty); 
			}
			set
			{ 
				SetValue((IInputPropertyDescriptor<System.Nullable<decimal>>)StockedInvoiceProperty, value); 
			}
		}
		
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> PickedInvoice
		{
			get
			{ 
				return GetValue((IInputPropertyDescriptor<System.Nullable<decimal>>)PickedInvoiceProperty); 
			}
			set
			{ 
				SetValue((IInputPropertyDescriptor<System.Nullable<decimal>>)PickedInvoiceProperty, value); 
			}
		}
		
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> AutoConsumedInvoice
		{
			get
			{ 
				return GetValue((IInputPropertyDescriptor<System.Nullable<decimal>>)AutoConsumedInvoiceProperty); 
			}
			set
			{ 
				SetValue((IInputPropertyDescriptor<System.Nullable<decimal>>)AutoConsumedInvoiceProperty, value); 
			}
		}

		#endregion

		#region Properties Description

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<HarvestCockpitItemStockDetail, HarvestCockpitItemStockDetailView, System.Nullable<decimal>> EndingStockProperty = new EntityValueProperty<HarvestCockpitItemStockDetail, HarvestCockpitItemStockDetailView, System.Nullable<decimal>>("EndingStock");
		
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<HarvestCockpitItemStockDetail, HarvestCockpitItemStockDetailView, System.Nullable<decimal>> BeginStockProperty = new EntityValueProperty<HarvestCockpitItemStockDetail, HarvestCockpitItemStockDetailView, System.Nullable<decimal>>("BeginStock");
		
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<HarvestCockpitItemStockDetail, HarvestCockpitItemStockDetailView, System.Nullable<decimal>> DeliveredActionProperty = new EntityValueProperty<HarvestCockpitItemStockDetail, HarvestCockpitItemStockDetailView, System.Nullable<decimal>>("DeliveredAction");
		
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<HarvestCockpitItemStockDetail, HarvestCockpitItemStockDetailView, System.Nullable<decimal>> StockedActionProperty = new EntityValueProperty<HarvestCockpitItemStockDetail, HarvestCockpitItemStockDetailView, System.Nullable<decimal>>("StockedAction");
		
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<HarvestCockpitItemStockDetail, HarvestCockpitItemStockDetailView, System.Nullable<decimal>> DeliveredInvoiceProperty = new EntityValueProperty<HarvestCockpitItemStockDetail, HarvestCockpitItemStockDetailView, System.Nullable<decimal>>("DeliveredInvoice");
		
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<HarvestCockpitItemStockDetail, HarvestCockpitItemStockDetailView, System.Nullable<decimal>> StockedInvoiceProperty = new EntityValueProperty<HarvestCockpitItemStockDetail, HarvestCockpitItemStockDetailView, System.Nullable<decimal>>("StockedInvoice");
		
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<HarvestCockpitItemStockDetail, HarvestCockpitItemStockDetailView, System.Nullable<decimal>> PickedInvoiceProperty = new EntityValueProperty<HarvestCockpitItemStockDetail, HarvestCockpitItemStockDetailView, System.Nullable<decimal>>("PickedInvoice");
		
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<HarvestCockpitItemStockDetail, HarvestCockpitItemStockDetailView, System.Nullable<decimal>> AutoConsumedInvoiceProperty = new EntityValueProperty<HarvestCockpitItemStockDetail, HarvestCockpitItemStockDetailView, System.Nullable<decimal>>("AutoConsumedInvoice");

		#endregion

		#endregion
	}
}
