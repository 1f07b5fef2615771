using Lanlavik.PV.Common.Settings;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Lanlavik.PV.Core.Settings
{
	/// <summary>
	/// Formulaire de saisie des paramètres de diagnostic.
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Classe générée des les versions précédentes.")]
	public partial class InputDiagnosisSettingsForm : UIForm
	{
		/// <summary>
		/// Crée puis initialise le formulaire de saisie des paramètres de diagnostic.
		/// </summary>
		public InputDiagnosisSettingsForm()
		{
			InitializeComponent();

			// ****** Module ******
			InitializeModule();

			this.Loaded += InputDiagnosisSettingsForm_Loaded;
		}

		/// <summary>
		/// The ZNT flag is read from the plot settings each time the form loads, so it follows the
		/// current settings rather than those at construction.
		/// </summary>
		private void InputDiagnosisSettingsForm_Loaded(object sender, RoutedEventArgs e)
		{
			Module.IsZNTManaged = SettingsManager.GetSettings<PlotSettings>().IsZNTManaged;
		}


        #region Module Management

        /// <summary>
        /// Créer un nouveau module.
        /// </summary>
        private void InitializeModule()
		{
			// The module is stored through InternalModule, and the Module property casts it back,
			// so only an InputDiagnosisSettingsModule should ever be assigned.
			Module = new InputDiagnosisSettingsModule();
		}

		#endregion

		#region Module

		/// <summary>
		/// Module.
		/// </summary>
		public InputDiagnosisSettingsModule Module
		{
			get { return (InputDiagnosisSettingsModule)InternalModule; }
			set { InternalModule = value; }
		}

		#endregion
	}
}
