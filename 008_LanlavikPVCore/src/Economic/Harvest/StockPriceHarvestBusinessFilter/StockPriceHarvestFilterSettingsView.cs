using Lanlavik.PV.Common.Economic.Harvest;
using Lanlavik.PV.Core.BusinessFilter;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Economic.Harvest.StockPriceHarvestBusinessFilter
{
	public class StockPriceHarvestFilterSettingsView : SettingsBaseView<StockPriceHarvestFilterSettings>
	{
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<StockPriceHarvestFilterSettings, StockPriceHarvestFilterSettingsView> StockPriceHarvestFilterSettingsViewInstance = new EntityInstanceProperty<StockPriceHarvestFilterSettings, StockPriceHarvestFilterSettingsView>();

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<StockPriceHarvestFilterSettings, StockPriceHarvestFilterSettingsView, bool?> IsOnlyHarvestUsedProperty = new EntityValueProperty<StockPriceHarvestFilterSettings, StockPriceHarvestFilterSettingsView, bool?>("IsOnlyHarvestUsed");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public bool? IsOnlyHarvestUsed {
			get {
				return base.GetValue<bool?>(IsOnlyHarvestUsedProperty);
			}
			set {
				base.SetValue<bool?>(IsOnlyHarvestUsedProperty, value);
			}
		}
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListPrimitiveProperty<StockPriceHarvestFilterSettings, StockPriceHarvestFilterSettingsView, int> BotanicalSpeciesIdsProperty = new EntityListPrimitiveProperty<StockPriceHarvestFilterSettings, StockPriceHarvestFilterSettingsView, int>("BotanicalSpeciesIds");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public IList<int> BotanicalSpeciesIds {
			get {
				return base.GetValue<IList<int>>(BotanicalSpeciesIdsProperty);
			}
			set {
				base.SetValue<IList<int>>(BotanicalSpeciesIdsProperty, value);
			}
		}
	}
}
