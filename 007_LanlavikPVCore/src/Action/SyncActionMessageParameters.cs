using System;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Action;

namespace Lanlavik.PV.Core.Action
{
	/// <summary>
	/// Classe contenant les paramètres utilisés pour construire un message de synchronisation concernant les actions.
	/// </summary>
	/// <remarks>
	/// creation : 23/05/2013
	/// </remarks>
	public class SyncActionMessageParameters : SyncMessageParameters
	{
		/// <summary>
		/// Indique si dans le message de synchronisation on va aussi ajouter l'information de l'opération
		/// </summary>
		/// <remarks>
		/// creation : 23/05/2013
		/// </remarks>
		public bool IsOperationShowing{ get; set; }

		/// <summary>
		/// Indique s'il faut ajouter dans le message de synchronisation les données supprimées associées à l'action.
		/// </summary>
		/// <remarks>
		/// creation : 23/05/2013
		/// </remarks>
		public ActionParts ActionParts { get; set; }
	}
}
