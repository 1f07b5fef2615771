using System;
using System.CodeDom.Compiler;

using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Parcels.Plot.Synthesis
{
	// Entity View generated from the entity 'HarvestCockpitItemPriceDetail'.
	public class HarvestCockpitItemPriceDetailView : EntityViewBase<HarvestCockpitItemPriceDetail>
	{
		#region View Initialization

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<HarvestCockpitItemPriceDetail, HarvestCockpitItemPriceDetailView> HarvestCockpitItemPriceDetailViewInstance = new EntityInstanceProperty<HarvestCockpitItemPriceDetail, HarvestCockpitItemPriceDetailView>();

		#region Public Properties

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> AveragePrice
		{
			get
			{ 
				return GetValue((IInputPropertyDescriptor<System.Nullable<decimal>>)AveragePriceProperty); 
			}
			set
			{ 
				SetValue((IInputPropertyDescriptor<System.Nullable<decimal>>)AveragePriceProperty, value); 
			}
		}
		
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> PreviousAveragePrice
		{
			get
			{ 
				return GetValue((IInputPropertyDescriptor<System.Nullable<decimal>>)PreviousAveragePriceProperty); 
			}
			set
			{ 
				SetValue((IInputPropertyDescriptor<System.Nullable<decimal>>)PreviousAveragePriceProperty, value); 
			}
		}
		
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> AverageUnitPrice
		{
			get
			{ 
				return GetValue((IInputPropertyDescriptor<System.Nullable<decimal>>)AverageUnitPriceProperty); 
			}
			set
			{ 
				SetValue((IInputPropertyDescriptor<System.Nullable<decimal>>)AverageUnitPriceProperty, value); 
			}
		}

		#endregion

		#region Properties Description

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<HarvestCockpitItemPriceDetail, HarvestCockpitItemPriceDetailView, System.Nullable<decimal>> AveragePriceProperty = new EntityValueProperty<HarvestCockpitItemPriceDetail, HarvestCockpitItemPriceDetailView, System.Nullable<decimal>>("AveragePrice");
		
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<HarvestCockpitItemPriceDetail, HarvestCockpitItemPriceDetailView, System.Nullable<decimal>> PreviousAveragePriceProperty = new EntityValueProperty<HarvestCockpitItemPriceDetail, HarvestCockpitItemPriceDetailView, System.Nullable<decimal>>("PreviousAveragePrice");
		
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<HarvestCockpitItemPriceDetail, HarvestCockpitItemPriceDetailView, System.Nullable<decimal>> AverageUnitPriceProperty = new EntityValueProperty<HarvestCockpitItemPriceDetail, HarvestCockpitItemPriceDetailView, System.Nullable<decimal>>("AverageUnitPrice");

		#endregion

		#endregion
	}
}
