/*
 * Window for the update settings: the constructor builds the XAML components, then creates the
 * module, whose own constructor loads the settings.
 */
using System.Windows;
using System.Windows.Controls;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Progiciel.Windows;
using Lanlavik.ServiceModel;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Settings {
	/// <summary>
	/// Interaction logic for InputUpdatesSettingsForm.xaml
	/// </summary>
	public partial class InputUpdatesSettingsForm {
		private void InitializeModule() {
			Module = new InputUpdatesSettingsModule();
		}

		/// <summary>
		/// Exposes InternalModule typed as InputUpdatesSettingsModule.
		/// </summary>
		public new InputUpdatesSettingsModule Module
		{
			get { return (InputUpdatesSettingsModule)base.InternalModule; }
			set { base.InternalModule = value; }
		}

		public InputUpdatesSettingsForm() {
			this.InitializeComponent();
			this.InitializeModule();
		}
	}
}
