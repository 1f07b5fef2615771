using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.List.Crop;

using Lanlavik.PV.Core.BusinessFilter;

namespace Lanlavik.PV.Core.Supply.Seed.SeedBusinessFilter
{
	/// <summary>
	/// Classe utilisée pour la couche présentation des classes de filtres de semis
	/// </summary>
	public class SeedFilterView : FilterBaseView<Common.Supply.Seed.SeedFilter>
	{
		
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<Common.Supply.Seed.SeedFilter, SeedFilterView, Common.Supply.Seed.SeedFilterSettings, SeedFilterSettingsView> SeedFilterSettingsProperty = new EntityReferenceProperty<Common.Supply.Seed.SeedFilter, SeedFilterView, Common.Supply.Seed.SeedFilterSettings, SeedFilterSettingsView>("SeedFilterSettings");
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public SeedFilterSettingsView SeedFilterSettings
		{
			get
			{
				return this.GetValue<SeedFilterSettingsView>(SeedFilterSettingsProperty);
			}
		}
		
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Common.Supply.Seed.SeedFilter, SeedFilterView, global::System.Guid> VarietyIdProperty = new EntityValueProperty<Common.Supply.Seed.SeedFilter, SeedFilterView, global::System.Guid>("VarietyId");
		
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Guid VarietyId
		{
			get
			{
				return this.GetValue<global::System.Guid>(VarietyIdProperty);
			}
			set
			{
				this.SetValue<global::System.Guid>(VarietyIdProperty, value);
			}
		}
		
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<Common.Supply.Seed.SeedFilter, SeedFilterView> SeedFilterViewInstance = new EntityInstanceProperty<Common.Supply.Seed.SeedFilter, SeedFilterView>();
		
	}
}
