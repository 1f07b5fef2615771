namespace Lanlavik.PV.Common.Spotifarm.Biomass
{
	/// <summary>
	/// Etat des données de biomasse d'une parcelle
	/// </summary>
	public enum PlotBiomassStatus
	{
		/// <summary>
		/// Values are explicit, so reordering members keeps their numbers.
		/// </summary>
		FullData = 0,
		PartialData = 1,
		Identical = 2,
		Error = 3
	}
}
