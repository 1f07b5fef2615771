using System.Collections.Generic;

using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

using Lanlavik.PV.Common.Settings;

using Lanlavik.PV.Core.BusinessFilter;

namespace Lanlavik.PV.Core.Supply.Seed.SeedBusinessFilter
{
	/// <summary>
	/// Classe utilisée pour la couche présentation des classes de paramètres de filtres de semis
	/// </summary>
	public class SeedFilterSettingsView : SettingsBaseView<Common.Supply.Seed.SeedFilterSettings>
	{
		
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListPrimitiveProperty<Common.Supply.Seed.SeedFilterSettings, SeedFilterSettingsView, int> BotanicalSpeciesIdsProperty = new EntityListPrimitiveProperty<Common.Supply.Seed.SeedFilterSettings, SeedFilterSettingsView, int>("BotanicalSpeciesIds");
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public IList<int> BotanicalSpeciesIds
		{
			get
			{
				return this.GetValue<IList<int>>(BotanicalSpeciesIdsProperty);
			}
			set
			{
				this.SetValue<IList<int>>(BotanicalSpeciesIdsProperty, value);
			}
		}
		
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Common.Supply.Seed.SeedFilterSettings, SeedFilterSettingsView, global::System.Guid> ThirdIdProperty = new EntityValueProperty<Common.Supply.Seed.SeedFilterSettings, SeedFilterSettingsView, global::System.Guid>("ThirdId");
		
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Guid ThirdId
		{
			get
			{
				return this.GetValue<global::System.Guid>(ThirdIdProperty);
			}
			set
			{
				this.SetValue<global::System.Guid>(ThirdIdProperty, value);
			}
		}
		
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Common.Supply.Seed.SeedFilterSettings, SeedFilterSettingsView, string> NameFilteringProperty = new EntityValueProperty<Common.Supply.Seed.SeedFilterSettings, SeedFilterSettingsView, string>("NameFiltering");
		
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string NameFiltering
		{
			get
			{
				return this.GetValue<string>(NameFilteringProperty);
			}
			set
			{
				this.SetValue<string>(NameFilteringProperty, value);
			}
		}
		
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<Common.Supply.Seed.SeedFilterSettings, SeedFilterSettingsView> SeedFilterSettingsViewInstance = new EntityInstanceProperty<Common.Supply.Seed.SeedFilterSettings, SeedFilterSettingsView>();
		
	}
}
