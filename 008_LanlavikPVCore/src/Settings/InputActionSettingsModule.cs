using System;
using System.Diagnostics;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.Progiciel.Windows;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings.InputActionSettings;
using Lanlavik.PV.Core.UI;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.PV.Core.Settings
{
	/// <summary>
	/// Module with all data process of <see cref="InputActionSettingsForm" />.
	/// </summary>
	public class InputActionSettingsModule : UIItemModule<ActionSettings, ActionSettingsView>
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="InputActionSettingsModule"/> class.
		/// </summary>
		public InputActionSettingsModule()
		{
			// Load before subscribing so that a save never sees a null CurrentEntity.
			LoadData();
			Manager.SaveExecuted += new EventHandler<ExecutedEventArgs>(Manager_SaveExecuted);
		}

		#endregion Constructors

		#region Actions handlers

		/// <summary>
		/// Handles <see cref="UIModuleManager.SaveExecuted"/> event.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event arguments.</param>
		private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
		{
			BusinessResult result;
			// Saved for the current setting mode; result is filled by the service.
			ServiceProviderHelper<ISettingsService>.Instance.SaveAction(
				CurrentEntity,
				PVContextManager.CurrentSettingMode,
				out result);
			
			// The settings cache is updated only below, after a save without violations.
			if (result.HasViolations())
			{
				ThrowBusinessResult(result);
				// Marks the save as failed, and returning skips notifying listeners.
				e.Success = false;
				return;
			}

			//EA 65653
			SettingsManager.UpdateSettings(CurrentEntity);

			ActionSettingsNotifierEventArgs args = new ActionSettingsNotifierEventArgs { Settings = CurrentEntity };

			// Listeners are told only after a save without violations.
			InstanceFor<UINotifier<ActionSettingsNotifierEventArgs>>(SettingsNotifierDescriptions.ActionSettingsNotifierDescription).Notify(args);
		}

		#endregion Actions handlers

		#region Data process

		/// <summary>
		/// Loads data from the current action settings.
		/// </summary>
		public void LoadData()
		{
			CurrentEntity = SettingsManager.GetSettings<ActionSettings>();
		}

		#endregion Data Process
	}
}
