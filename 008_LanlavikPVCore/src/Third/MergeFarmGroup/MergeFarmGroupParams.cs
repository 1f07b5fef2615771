using System;
using System.Collections.Generic;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Third.MergeFarmGroup
{
    /// <summary>
    /// Paramètres de l'écran pour le merge des groupes d'exploitations
    /// </summary>
    public class MergeFarmGroupParams
    {
		#region Variables privées

		/// <summary>
		/// Identifiants des exploitations sélectionnées pour la fusion
		/// </summary>
		private HashSet<Guid> _farmIds;

		/// <summary>
		/// Identifiants des groupes d'exploitations sélectionnés pour la fusion
		/// </summary>
		private HashSet<Guid> _farmGroupIds;

		/// <summary>
		/// Module de l'écran de l'exploitation d'où a été appelée le formulaire
		/// </summary>
		private InputFarmModule _inputFarmModule;

		/// <summary>
		/// Identifiant de la société associée à l'exploitation
		/// </summary>
		private Guid _company;

		#endregion Variables privées

		#region Propriétés

		/// <summary>
		/// Identifiants des exploitations sélectionnées pour la fusion
		/// </summary>
		public HashSet<Guid> FarmIds { get { return this._farmIds; } set { this._farmIds = value; } }

		/// <summary>
		/// Identifiants des groupes d'exploitations sélectionnés pour la fusion
		/// </summary>
		public HashSet<Guid> FarmGroupIds { get { return this._farmGroupIds; } set { this._farmGroupIds = value; } }

		/// <summary>
		/// InputFarmModule de l'écran de l'exploitation
		/// </summary>
		public InputFarmModule InputFarmModule { get { return this._inputFarmModule; } set { this._inputFarmModule = value; } }

		/// <summary>
		/// Identifiant de la société associée à l'exploitation
		/// </summary>
		public Guid Company { get { return this._company; } set { this._company = value; } }

		#endregion Propriétés
	}
}
