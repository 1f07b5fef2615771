namespace Lanlavik.PV.Core.Fertilizing
{
	/// <summary>
	/// Portée du calcul des pâtures
	/// </summary>
	public enum PastureCalculatorRange
	{
		/// <summary>
		/// Undefined is 0, which is also the value of an unset field.
		/// </summary>
		Undefined = 0,
		CurrentFertiPlot = 1,
		AllAdviceFertiPlots = 2
	}
}
