/*
 * Edits the application-level botanical species settings and ties each species' unit to a unit
 * lookup. LoadData fetches the settings, keeps a deep-copied snapshot of the species and fills the
 * shared unit provider before exposing the entity. The lookup's initialize handler and the footer
 * notifier handler let the user pick or create a unit for the selected species. On save, the
 * settings are persisted and only species whose unit kind differs from the snapshot are broadcast
 * to other listeners.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Settings.InputBotanicalSpeciesSettings;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using InputCrop = Lanlavik.PV.Core.List.Crop.InputCrop;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Settings
{
	public class InputBotanicalSpeciesSettingsModule : UIItemModule<BotanicalSpeciesSettings, BotanicalSpeciesSettingsView>
	{
		#region Attributes
		/// <summary>
		/// Species as loaded by LoadData, deep-copied so later edits to CurrentEntity do not change
		/// it; Manager_SaveExecuted compares units against it, so LoadData must run before a save.
		/// </summary>
		private BotanicalSpeciesCollection _oldBotanicalSpecies;
		#endregion

		/// <summary>
		/// Prépare le module
		/// </summary>
		public InputBotanicalSpeciesSettingsModule()
		{
			// Subscriptions are made once per module instance: save, the lookup bound to the
			// species UnitId property, and the shared unit footer notifier.
			Manager.SaveExecuted += Manager_SaveExecuted;
			LookupUnitModule.LookupEvents[InputCrop.BotanicalSpeciesView.UnitIdProperty].Initialize += InputBotanicalSpeciesSettingsModule_Initialize;
			InstanceFor<UINotifier<UnitFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.UnitFooterNotifierDescription).Notified += InputBotanicalSpeciesSettingsModule_Notified;
		}

		#region EventHandlers
		/// <summary>
		/// Initialise les paramètres de recherche des unités
		/// </summary>
		/// <param name="sender">Déclencheur de l'événement</param>
		/// <param name="e">Arguments associés à l'événement</param>
		private void InputBotanicalSpeciesSettingsModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupUnitFilter> e)
		{
			// Offered units are restricted to area-per-kg, kg and volume-per-kg kinds, private
			// ones used for application data.
			e.Params.UnitKinds = UnitKinds.AreaKg | UnitKinds.Kg | UnitKinds.VolumeKg;
			e.Params.UnitUsageKinds = UnitUsageKinds.ApplicationData;
			e.Params.UnitVisibility = UnitVisibilityKind.Private;
			e.Params.HasFooterNotifier = true;
			// Preselects the unit already set on the selected species so the lookup opens on it; a
			// null or empty id leaves the selection unset.
			if (CurrentItem.BotanicalSpecies.CurrentItem != null && !GuidHelper.IsNullOrEmpty(CurrentItem.BotanicalSpecies.CurrentItem.UnitId))
			{
				e.Params.SelectedKeys = new HashSet<Guid>() { CurrentItem.BotanicalSpecies.CurrentItem.UnitId };
			}
			// Typed filter criteria trigger a property-level search on their text; a plain
			// activation loads full entities; any other trigger keeps the existing loading level.
			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.Properties;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
			}
			else if (e.CurrentTrigger == InitializeTrigger.Activate)
			{
				e.Params.LoadingLevel = LoadingLevel.Entities;
			}
		}

		/// <summary>
		/// Traite les notifications du pied de liste des unités
		/// </summary>
		/// <param name="sender">Déclencheur de l'événement</param>
		/// <param name="e">Arguments associés à l'événement</param>
		private void InputBotanicalSpeciesSettingsModule_Notified(object sender, UnitFooterNotifierEventArgs e)
		{
			// A null notification or the ButtonSinEnabled level is ignored.
			if (e == null || e.NotifierLevel == FooterNotifierLevel.ButtonSinEnabled)
			{
				return;
			}
			switch (e.NotifierLevel)
			{
				case FooterNotifierLevel.ButtonEnabled:
					// Allows the footer's button to run.
					e.CanExecute = true;
					break;
				case FooterNotifierLevel.AddedEntity:
					// A unit just created from the footer becomes the selected species' unit.
					AddUnit(e.AddedEntityId);
					break;
				default:
					break;
			}
		}
		#endregion

		#region Functions
		/// <summary>
		/// Ajoute une unité
		/// </summary>
		/// <param name="unitId">Identifiant de l'unité</param>
		private void AddUnit(Guid unitId)
		{
			if (CurrentItem.BotanicalSpecies?.CurrentItem != null)
			{
				// The cache is invalidated and reloaded so a unit created moments ago can be found
				// by GetEntity.
				InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).Invalidate();
				BusinessResult businessResult;
				InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntities(new LookupUnitFilter(), out businessResult);
				ThrowBusinessResult(businessResult);
				// The unit is assigned only when the reloaded provider knows its id, and BeginEdit
				// is called first so the change goes through the item's edit cycle.
				if (InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(unitId) != null)
				{
					CurrentItem.BotanicalSpecies.CurrentItem.BeginEdit();
					CurrentItem.BotanicalSpecies.CurrentItem.UnitId = unitId;
				}
			}
		}
		#endregion

		#region Traitement Sauvegarde
		/// <summary>
		/// Evenement de sauvegarde
		/// </summary>
		/// <param name="sender">Emetteur de l'événement</param>
		/// <param name="e">Arguments associés à l'événement</param>
		private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
		{
			BusinessResult businessResult;
			ServiceProviderHelper<ISettingsService>.Instance.SaveBotanicalSpecies(CurrentEntity, PVContextLevel.PVApplication, out businessResult);
			// Cached settings are updated even when the service reports violations.
			SettingsManager.UpdateSettings(CurrentEntity);
			if (businessResult.HasViolations())
			{
				ThrowBusinessResult(businessResult);
				// Marks the save as failed so the manager can react.
				e.Success = false;
			}
			else
			{
				// The copy is filtered for the notification, leaving CurrentEntity untouched.
				BotanicalSpeciesSettings settingsToNotify = CloneableManager.DeepCopy(CurrentEntity);
				List<int> botanicalSpeciesIds = new List<int>();
				foreach (BotanicalSpecies item in _oldBotanicalSpecies)
				{
					LookupUnit oldUnit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(item.UnitId);
					// First throws if no current species shares the snapshot species' Id.
					LookupUnit newUnit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity((CurrentEntity.BotanicalSpecies.Where(item1 => item1.Id == item.Id).Select(item1 => item1.UnitId)).First());
					// List<int>.Find returns 0 when nothing matches, so the id is added at most
					// once. Example: species 5 moved from a Kg unit to an AreaKg unit, the kinds
					// differ, and 5 is added; a change between two Kg units adds nothing.
					if (oldUnit.UnitKinds != newUnit.UnitKinds && botanicalSpeciesIds.Find(id => id == item.Id) == 0)
					{
						botanicalSpeciesIds.Add(item.Id);
					}
				}
				// Only species whose unit kind changed are sent; the list may be empty.
				settingsToNotify.BotanicalSpecies = new BotanicalSpeciesCollection(settingsToNotify.BotanicalSpecies.Where(item => botanicalSpeciesIds.Contains(item.Id)));
				var settingsEventArgs = new BotanicalSpeciesSettingsNotifierEventArgs() { Settings = settingsToNotify };
				InstanceFor<UINotifier<BotanicalSpeciesSettingsNotifierEventArgs>>(SettingsNotifierDescriptions.BotanicalSpeciesSettingsNotifierDescription).Notify(settingsEventArgs);
			}
		}
		#endregion

		#region Traitement Chargement
		/// <summary>
		/// Charge les données
		/// </summary>
		public void LoadData()
		{
			BusinessResult businessResult;
			BotanicalSpeciesSettings entity = ServiceProviderHelper<ISettingsService>.Instance.LoadBotanicalSpecies(PVContextLevel.PVApplication, out businessResult);
			if (!businessResult.HasViolations())
			{
				// Cached settings are refreshed only when loading raised no violations, yet the
				// snapshot below is taken either way.
				SettingsManager.UpdateSettings(entity);
			}
			_oldBotanicalSpecies = CloneableManager.DeepCopy(entity.BotanicalSpecies);
			var provider = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
			var filter = new LookupUnitFilter() { UnitUsageKinds = UnitUsageKinds.All, UnitVisibility = UnitVisibilityKind.Public, UnitKinds = UnitKinds.All, LoadingLevel = LoadingLevel.Entities };
			// Fills the shared provider with every public unit of all kinds and usages at entity
			// loading level.
			provider.GetEntities(filter, out businessResult);
			if (!businessResult.HasViolations())
			{
				// The entity is shown only if the unit load succeeded; otherwise CurrentEntity
				// keeps its previous value.
				CurrentEntity = entity;
			}
		}
		#endregion
	}
}
