using System;
using Lanlavik.PV.Common.Map;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.Config.SheetBusinessKind
{
	/// <summary>
	/// Contrat de la modale de sélection d'un type de calque thématique.
	/// </summary>
	public interface IInputSheetBusinessKindTypeForm
	{
		/// <summary>
		/// Ouvre la modale pour sélectionner un type de calque. Retourne le résultat de la modale, et le type de calque sélectionné.
		/// </summary>
		/// <param name="sheetBusinessKindType">Type de calque sélectionné.</param>
		Lanlavik.Windows.DialogResult ShowModal(out SheetBusinessKindType sheetBusinessKindType);
	}
}
