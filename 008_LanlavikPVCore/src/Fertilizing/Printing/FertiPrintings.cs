namespace Lanlavik.PV.Core.Fertilizing.Printing
{
	/// <summary>
	/// Types d'impression pour l'édition des conseils de fertilisation
	/// </summary>
	public enum FertiPrintings
	{
		/// <summary>
		/// Impression du plan de fertilisation d'une FertiPlot
		/// </summary>
		FertilizingScheme = 0,
		/// <summary>
		/// Impression du bilan de fertilisation en mode réalisé dynamique d'une Ferme / SO
		/// </summary>
		TotalNBalancePlanned = 1,
		/// <summary>
		/// Impression du résumé des plan de fertilisation d'une FertiPlot
		/// </summary>
		FertiPlotFertilizerSummary = 2,
		/// <summary>
		/// Impression de la moyenne des rendements objectifs par culture d'une Ferme / SO (onglet "Traitements" & colonne "Rdt Obj.")
		/// </summary>
		AverageObjectifYieldByCrop = 3
	}	//end of enum FertiPrintings
}
