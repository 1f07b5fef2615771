/*
 * Loads the update settings when constructed and falls back to a new entity if none is returned.
 * On each save it sends the entity to the settings service and refreshes SettingsManager.
 */
using System;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Data;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Settings {
	public class InputUpdatesSettingsModule : UIItemModule<UpdatesSettings, InputUpdatesSettings.UpdatesSettingsView> {

		public InputUpdatesSettingsModule() {
			LoadData();
			Manager.SaveExecuted += new EventHandler<ExecutedEventArgs>(Manager_SaveExecuted);
		}

		#region Datas
		public void LoadData() {
			BusinessResult businessResult;
			CurrentEntity = ServiceProviderHelper<ISettingsService>.Instance.LoadUpdates(out businessResult);
			if (CurrentEntity == null) {
				CurrentEntity = new UpdatesSettings();
			}
			ThrowBusinessResult(businessResult);
		}

		private void Manager_SaveExecuted(object sender, ExecutedEventArgs e) {
			BusinessResult businessResult;
			ServiceProviderHelper<ISettingsService>.Instance.SaveUpdates(CurrentEntity, out businessResult);
			// SettingsManager is updated before the save result is thrown, so it gets the entity
			// even when the service reported errors.
			SettingsManager.UpdateSettings(CurrentEntity);
			ThrowBusinessResult(businessResult);
		}
		#endregion
	}
}
