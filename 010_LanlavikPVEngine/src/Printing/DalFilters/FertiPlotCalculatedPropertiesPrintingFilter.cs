using System;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Use to dispatch parameters to FertiPlotCalculatedPropertiesPrintingFilter print.
	/// </summary>
	public class FertiPlotCalculatedPropertiesPrintingFilter : PrintingFilterBase {
		#region Properties

		#region Parameters

		#region FertiPlot

		/// <summary>
		/// Identifiant de la fiche parcelle engrais.
		/// </summary>
		public Guid FertiPlotId { get; set; }

		/// <summary>
		/// Identifiant de l'année culturale.
		/// Permet de filtrer certaines valeurs.
		/// </summary>
		public Guid? HarvestYearId { get; set; }

		#endregion

		#endregion

		#endregion
	}
}
