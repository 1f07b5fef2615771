using System;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.FarmLabor;

namespace Lanlavik.PV.Core.Third
{
	/// <summary>
	/// Gestion du fournisseur de données des notifieurs du pied de page de la liste des mains d'oeuvre.
	/// </summary>
	public class FarmLaborFooterNotifierEventArgs : FooterNotifierEventArgs
	{
		#region Variables membres
		/// <summary>
		/// Plain flags written by notifier listeners and read back by the sender after Notify
		/// returns.
		/// </summary>
		bool _cancelAdd;
		bool _lockFarmLaborKinds;
		bool _lockFarmGroup;
		#endregion
		
		#region Propriétés
		/// <summary>
		/// Obtient et spécifie l'exploitation des mains d'oeuvre à mettre à jour
		/// </summary>
		public Guid FarmGroupId
		{
			get;
			set;
		}
		
		/// <summary>
		/// Obtient et spécifie le type de maind'oeuvre à modifier
		/// </summary>
		public FarmLaborKinds FarmLaborKind
		{
			get;
			set;
		}
		
		/// <summary>
		/// Obtient ou définit si on doit annuler l'ajout lors du check si un BC existe
		/// </summary>
		public bool CancelAdd
		{
			// A listener sets this to true to stop an add when a check on an existing BC fails.
			get
			{
				return _cancelAdd;
			}
			set
			{
				_cancelAdd = value;
			}
		}
		
		/// <summary>
		/// Obtient ou définit si on doit lock les checkbox des types de main d'oeuvre
		/// </summary>
		/// <remarks>Le lock ne dépend pas directement de la valeur booléenne de cette propriété mais bien de son écoute par les autres modules/controls</remarks>
		public bool LockFarmLaborKinds
		{
			// Only signals intent; locking the checkboxes happens in whichever modules or controls
			// listen for it.
			get
			{
				return _lockFarmLaborKinds;
			}
			set
			{
				_lockFarmLaborKinds = value;
			}
		}
		
		/// <summary>
		/// Obtient ou définit si on doit lock le contrôle des exploitations
		/// </summary>
		public bool LockFarmGroup
		{
			get
			{
				return _lockFarmGroup;
			}
			set
			{
				_lockFarmGroup = value;
			}
		}
		#endregion

	}
}
