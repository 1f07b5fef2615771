using System;

namespace Lanlavik.PV.Core.Map.Converter
{
	/// <summary>
	/// Opérateur de la condition pour un calcul conditionnel
	/// </summary>
	public enum ConditionOperators
	{
		/// <summary>
		/// Opérateur "="
		/// </summary>
		Equal,
		/// <summary>
		/// Opérateur "!="
		/// </summary>
		NotEqual
	}	//end of enum ConditionOperators
}
