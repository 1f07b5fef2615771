using System.CodeDom.Compiler;
using System.Collections.Generic;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Harvest.HarvestBusinessFilter
{
	#region HarvestFilterViewBase

	/// <summary>
	/// Modèle de présentation du filtre sur la récolte
	/// </summary>
	public class HarvestFilterView : FilterBaseView<HarvestFilter>
	{
		#region Metadata

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<HarvestFilter, HarvestFilterView> HarvestFilterViewInstance = new EntityInstanceProperty<HarvestFilter, HarvestFilterView>();
		
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<HarvestFilter, HarvestFilterView, Lanlavik.PV.Common.Harvest.HarvestInfoLevels> InfoLevelsProperty = new EntityValueProperty<HarvestFilter, HarvestFilterView, Lanlavik.PV.Common.Harvest.HarvestInfoLevels>("InfoLevels");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<HarvestFilter, HarvestFilterView, bool?> DisplayOnlyCustomHarvestProperty = new EntityValueProperty<HarvestFilter, HarvestFilterView, bool?>("DisplayOnlyCustomHarvest");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<HarvestFilter, HarvestFilterView, HarvestFilterSettings, HarvestFilterSettingsView> HarvestFilterSettingsProperty = new EntityReferenceProperty<HarvestFilter, HarvestFilterView, HarvestFilterSettings, HarvestFilterSettingsView>("HarvestFilterSettings");

		#endregion

		#region Properties

		#region InfoLevels

		/// <summary>
		/// Niveaux d'information souhaités.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.PV.Common.Harvest.HarvestInfoLevels InfoLevels
		{
			get { return this.GetValue<Lanlavik.PV.Common.Harvest.HarvestInfoLevels>(InfoLevelsProperty); }
			set { this.SetValue<Lanlavik.PV.Common.Harvest.HarvestInfoLevels>(InfoLevelsProperty, value); }
		}

		#endregion

		#region DisplayOnlyCustomHarvest

		/// <summary>
		/// Afficher uniquement les cultures récoltables personnalisées
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<bool> DisplayOnlyCustomHarvest
		{
			get { return this.GetValue<System.Nullable<bool>>(DisplayOnlyCustomHarvestProperty); }
			set { this.SetValue<System.Nullable<bool>>(DisplayOnlyCustomHarvestProperty, value); }
		}

		#endregion

		#region HarvestFilterSettings

[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public HarvestFilterSettingsView HarvestFilterSettings
		{
			get { return this.GetValue<HarvestFilterSettingsView>(HarvestFilterSettingsProperty); }
		}

		#endregion

		#endregion
	}

	#endregion

	#region HarvestFilterSettingsViewBase

	/// <summary>
	/// Modèle de présentation des saisies sur le filtre de recherche principal - Culture récoltée
	/// </summary>
	public class HarvestFilterSettingsView : SettingsBaseView<HarvestFilterSettings>
	{
		#region Metadata

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<HarvestFilterSettings, HarvestFilterSettingsView> HarvestFilterSettingsViewInstance = new EntityInstanceProperty<HarvestFilterSettings, HarvestFilterSettingsView>();
		
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListPrimitiveProperty<HarvestFilterSettings, HarvestFilterSettingsView, int> BotanicalSpeciesIdsProperty = new EntityListPrimitiveProperty<HarvestFilterSettings, HarvestFilterSettingsView, int>("BotanicalSpeciesIds");

		#endregion

		#region Properties

		#region BotanicalSpeciesIds

		/// <summary>
		/// Identifiants des espèces botaniques sur lesquelles filtrer les cultures récoltables
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public IList<int> BotanicalSpeciesIds
		{
			get { return this.GetValue<IList<int>>(BotanicalSpeciesIdsProperty); }
			set { this.SetValue<IList<int>>(BotanicalSpeciesIdsProperty, value); }
		}

		#endregion

		#endregion
	}

	#endregion
}
