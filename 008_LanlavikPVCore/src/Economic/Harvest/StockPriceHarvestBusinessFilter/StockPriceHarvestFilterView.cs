using Lanlavik.PV.Common.Economic.Harvest;
using Lanlavik.PV.Core.BusinessFilter;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Economic.Harvest.StockPriceHarvestBusinessFilter
{
	public class StockPriceHarvestFilterView : FilterBaseView<StockPriceHarvestFilter>
	{
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<StockPriceHarvestFilter, StockPriceHarvestFilterView> StockPriceHarvestFilterViewInstance = new EntityInstanceProperty<StockPriceHarvestFilter, StockPriceHarvestFilterView>();

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListPrimitiveProperty<StockPriceHarvestFilter, StockPriceHarvestFilterView, Guid> HarvestIdsProperty = new EntityListPrimitiveProperty<StockPriceHarvestFilter, StockPriceHarvestFilterView, Guid>("HarvestIds");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public IList<Guid> HarvestIds {
			get {
				return base.GetValue<IList<Guid>>(HarvestIdsProperty);
			}
			set {
				base.SetValue<IList<Guid>>(HarvestIdsProperty, value);
			}
		}
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<StockPriceHarvestFilter, StockPriceHarvestFilterView, StockPriceHarvestFilterSettings, StockPriceHarvestFilterSettingsView> StockPriceHarvestFilterSettingsProperty = new EntityReferenceProperty<StockPriceHarvestFilter, StockPriceHarvestFilterView, StockPriceHarvestFilterSettings, StockPriceHarvestFilterSettingsView>("StockPriceHarvestFilterSettings");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public StockPriceHarvestFilterSettingsView StockPriceHarvestFilterSettings {
			get {
				return base.GetValue<StockPriceHarvestFilterSettingsView>(StockPriceHarvestFilterSettingsProperty);
			}
		}
	}
}
