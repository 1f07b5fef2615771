using System;
using System.Diagnostics;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.Progiciel.Windows;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings.InputAttractionSettings;
using Lanlavik.PV.Core.UI;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.PV.Core.Settings
{
	/// <summary>
	/// Module with all data process of <see cref="InputAttractionSettingsForm" />.
	/// </summary>
	public class InputAttractionSettingsModule : UIItemModule<AttractionSettings, AttractionSettingsView>
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="InputAttractionSettingsModule"/> class.
		/// </summary>
		public InputAttractionSettingsModule()
		{
			// Loads before subscribing to SaveExecuted, so CurrentEntity is set before any save.
			LoadData();
			Manager.SaveExecuted += new EventHandler<ExecutedEventArgs>(Manager_SaveExecuted);
		}

		#endregion Constructors

		#region Data process

		/// <summary>
		/// Loads data from base.
		/// </summary>
		public void LoadData()
		{
            BusinessResult result;
            CurrentEntity = ServiceProviderHelper<ISettingsService>.Instance.LoadAttraction(PVContextManager.CurrentSettingMode, out result);
            // When the service returns nothing, a default AttractionSettings is used so the form
            // always has an entity to bind.
            if (CurrentEntity == null)
            {
                CurrentEntity = new AttractionSettings();
            }

            // Reported after the fallback, so the entity is set even when loading failed.
            ThrowBusinessResult(result);
		}

		#endregion Data Process

		#region Actions handlers

		/// <summary>
		/// Handles <see cref="UIModuleManager.SaveExecuted"/> event.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event arguments.</param>
		private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
		{
			BusinessResult result;
			ServiceProviderHelper<ISettingsService>.Instance.SaveAttraction(CurrentEntity, PVContextManager.CurrentSettingMode, out result);

			// Thrown first, so a failed save neither updates the cache nor notifies listeners.
			ThrowBusinessResult(result);

            InputAttractionSettingsNotifierEventArgs args = new InputAttractionSettingsNotifierEventArgs { Settings = CurrentEntity };

			//EA 65653
			SettingsManager.UpdateSettings(CurrentEntity);

            InstanceFor<UINotifier<InputAttractionSettingsNotifierEventArgs>>(
				SettingsNotifierDescriptions.InputAttractionSettingsNotifierDescription).
				Notify(args);
		}

		#endregion Actions handlers
	}
}
