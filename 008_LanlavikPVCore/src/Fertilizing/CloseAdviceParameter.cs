using System;

namespace Lanlavik.PV.Core.Fertilizing
{
	/// <summary>
	/// Action à entreprendre sur la cloture du conseil de fertilisation d'une FertiPlot lors des opération de clotures de conseils
	/// </summary>
	public enum CloseAdviceParameter
	{
		/// <summary>
		/// Paramètre non défini
		/// </summary>
		Undefined = 0,

		/// <summary>
		/// Cloturer le nouveau conseil pour cette fertiplot
		/// </summary>
		CloseAdvice,
		/// <summary>
		/// Cloturer le conseil précédent ( l'avant dernier)
		/// </summary>
		ClosePreviousAdvice,
		/// <summary>
		/// Décloturer le dernier conseil
		/// </summary>
		UncloseAdvice
	}	//end of enum	CloseAdviceParameter
}
