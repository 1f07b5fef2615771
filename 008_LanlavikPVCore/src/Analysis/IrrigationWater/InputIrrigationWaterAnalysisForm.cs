using System;
using System.Windows;

using Lanlavik;
using Lanlavik.ComponentModel;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis.IrrigationWater;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Analysis.IrrigationWater
{
	/// <summary>
	/// Interaction logic for InputIrrigationWaterAnalysisForm.xaml
	/// </summary>
	public partial class InputIrrigationWaterAnalysisForm : UIEntityForm.UIEntityForm
	{
		#region Champs privés
		/// <summary>
		/// Horodatage UTC d'ouverture du dialogue.
		/// </summary>
		private DateTime _openTimestamp;
		#endregion

		#region Module
		private void InitializeModule()
		{
			Module = new InputIrrigationWaterAnalysisModule();
		}

		public new InputIrrigationWaterAnalysisModule Module
		{
			get { return (InputIrrigationWaterAnalysisModule)InternalModule; }

			private set
			{
				InternalPVModule = value;
				// Map mode is turned off for every module assigned to this form.
				InternalPVModule.IsModeMapAllowed = false;
        base.InternalModule = value;
      }
		}
		#endregion

		/// <summary>
		/// Constructeur.
		/// </summary>
		public InputIrrigationWaterAnalysisForm()
		{
			InitializeComponent();
			InitializeModule();

			xIrrigationWaterAnalysisList.PreviousDataValueCopying += this.XIrrigationWaterAnalysisList_PreviousDataValueCopying;

			Loaded += InputIrrigationWaterAnalysisForm_Loaded;
			Closed += InputIrrigationWaterAnalysisForm_Closed;
		}

		#region Gestion des événements d'UI
		/// <summary>
		/// Gérer le controle de la copie des valeurs dans la grille des analyses d'eau d'irrigation.
		/// </summary>
		/// <param name="sender"><see cref="Object"/></param>
		/// <param name="e">Les arguments de l'évènement <see cref="Lanlavik.Windows.Controls.PreviousDataValueCopyingEventArgs"/>.</param>
		private void XIrrigationWaterAnalysisList_PreviousDataValueCopying(object sender, Lanlavik.Windows.Controls.PreviousDataValueCopyingEventArgs e)
		{
			// Only the laboratory column is checked here. Values in other columns are copied
			// without restriction.
			if (Windows.Controls.DataGridColumnHelper.GetBindingPath(e.CurrentColumn) == "Description.LaboratoryId")
			{
				var previousDataRow = e.PreviousItem as InputIrrigationWaterAnalysis.IrrigationWaterAnalysisView;
				// Setting Handled to true blocks the copy. Nothing is copied when the previous row
				// is missing or has no laboratory.
				if ((previousDataRow == null) || (previousDataRow.Description.LaboratoryId.HasValue == false))
				{
					e.Handled = true;
					return;
				}

				var currentDataRow = e.CurrentItem as InputIrrigationWaterAnalysis.IrrigationWaterAnalysisView;
				// A row without a farm group cannot receive a laboratory, because membership
				// cannot be checked.
				if (GuidHelper.IsNullOrEmpty(currentDataRow.Description.FarmGroupId))
				{
					e.Handled = true;
					return;
				}

        // The laboratory is copied only if it belongs to the current row's farm group.
        if ((currentDataRow.Module as InputIrrigationWaterAnalysisModule).IsLaboratoryInFarmGroup(previousDataRow.Description.LaboratoryId.Value, currentDataRow.Description.FarmGroupId) == false)
				{
					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// Lors de l'ouverture de la fenêtre.
		/// </summary>
		/// <param name="sender"><see cref="Object"/></param>
		/// <param name="e">Les arguments de l'évènement <see cref="RoutedEventArgs"/>.</param>
		private void InputIrrigationWaterAnalysisForm_Loaded(object sender, RoutedEventArgs e)
		{
			// UTC is used so the recorded times do not depend on the local time zone or clock
			// changes.
			_openTimestamp = DateTime.UtcNow;
		}

		/// <summary>
		/// Lors de la fermeture du module.
		/// </summary>
		/// <param name="sender">Le composant à l'origine de l'évènement.</param>
		/// <param name="e">Les arguments de l'évènement <see cref="EventArgs"/>.</param>
		private void InputIrrigationWaterAnalysisForm_Closed(object sender, EventArgs e)
		{
			var closeTimestamp = DateTime.UtcNow;

			var eventParams = new TraceEventParameters();
			// The "O" round-trip format keeps full precision and the UTC marker for both
			// timestamps.
			eventParams.SetProperty("OpenTimestamp", _openTimestamp.ToString("O"));
			eventParams.SetProperty("CloseTimestamp", closeTimestamp.ToString("O"));

			// The open time stays at its default value if the form closes without ever raising
			// Loaded.
			Trace.TrackEvent("Lanlavik.PV.Core.Analysis.IrrigationWaterAnalysis.InputIrrigationWaterAnalysisForm.InputIrrigationWaterAnalysisForm_Closed", eventParams);
		}
    #endregion

    #region Overrides
    /// <summary>
    /// Chargement initial des données.
    /// </summary>
    /// <returns>Retourner true si le chargement a réussi, sinon retourner false.</returns>
    protected override bool LoadData()
    {
      return Module.LoadData();
    }
    #endregion
  }
}
