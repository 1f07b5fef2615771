/*
 * Module and settings entity behind the update form. Load replaces the current entity with a new
 * settings object that holds the harvest year and the SNA choice, and the view exposes both values
 * as entity properties.
 */
using System;
using Lanlavik.PV.Core;
using Lanlavik.PV.Core.Map;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Map.Spreading
{
	/// <summary>
	/// Définit un module pour l'affichage du formulaire du choix sur les parcelles déjà spécifiées
	/// </summary>
	public class UpdatePlotSpeToolModule : UIItemModule<UpdatePlotSpeToolSettings, UpdatePlotSpeToolSettingsView>
	{
		public UpdatePlotSpeToolModule() : base(UIModuleBaseOptions.ReadOnly)
		{
		}

		/// <summary>
		/// Any earlier settings entity is discarded, so the form starts from exactly the values
		/// passed in.
		/// </summary>
		public void Load(Guid harvestYearId, bool handleSna)
		{
			this.CurrentEntity = new UpdatePlotSpeToolSettings
			{
				HandleSna = handleSna,
				HarvestYearId = harvestYearId
			};
		}
	}

	public class UpdatePlotSpeToolSettings
	{
		public bool HandleSna { get; set; }
		public Guid HarvestYearId { get; set; }
	}

	public class UpdatePlotSpeToolSettingsView : EntityViewBase<UpdatePlotSpeToolSettings>
	{
		/// <summary>
		/// Each descriptor names the UpdatePlotSpeToolSettings property that its view property gets
		/// and sets.
		/// </summary>
		public static readonly EntityValueProperty<UpdatePlotSpeToolSettings, UpdatePlotSpeToolSettingsView, bool> HandleSnaProperty = new EntityValueProperty<UpdatePlotSpeToolSettings, UpdatePlotSpeToolSettingsView, bool>("HandleSna");
		public static readonly EntityValueProperty<UpdatePlotSpeToolSettings, UpdatePlotSpeToolSettingsView, Guid> HarvestYearIdProperty = new EntityValueProperty<UpdatePlotSpeToolSettings, UpdatePlotSpeToolSettingsView, Guid>("HarvestYearId");
		public bool HandleSna { get => this.GetValue<bool>(HandleSnaProperty); set => this.SetValue<bool>(HandleSnaProperty, value); }
		public Guid HarvestYearId { get => this.GetValue<Guid>(HarvestYearIdProperty); set => this.SetValue<Guid>(HarvestYearIdProperty, value); }
	}
}
