#region Using Directives

using System;

#endregion

namespace Lanlavik.PV.Common.Task
{
	/// <summary>
	/// Classe de règle permettant l'accès aux données de la table des types de tache.
	/// </summary>
	public sealed class TaskPVRule
	{
		//Pré-synchronisation.
		private static Guid _prePostSyncId = new Guid("1B82204A-8906-47E6-8116-404B3A177656");

		//Post-synchronisation.
		private static Guid _postSyncId = new Guid("F9B04E5D-F62E-4352-8527-A35E101E859D");

		// Pré-synchronisation des référentiels.
		private static Guid _preReferentialSyncId = new Guid("3A27DC0B-D04E-4534-833B-2020EA44A7A2");

		// Synchronisation des référentiels.
		private static Guid _referentialSyncId = new Guid("D28DB1C7-F6C2-4452-8C4F-B30AFF72314A");

		// Diagnostique Geofolink.
		private static Guid _geofolinkDiagId = new Guid("9D7151E3-37EB-40B1-98C2-F1A1BFAEA6C5");

		/// <summary>
		/// Initializes a new instance of the <see cref="TaskPVRule"/> class.
		/// </summary>
		private TaskPVRule()
		{
		}

		#region Public Properties

		/// <summary>
		/// These fixed ids identify task types across installations, so changing one detaches it
		/// from stored or synchronised tasks.
		/// </summary>
		public static Guid PrePostSyncId
		{
			get
			{
				return _prePostSyncId;
			}
		}

		public static Guid PostSyncId
		{
			get
			{
				return _postSyncId;
			}
		}

		public static Guid PreReferentialSyncId
		{
			get
			{
				return _preReferentialSyncId;
			}
		}

		public static Guid ReferentialSyncId
		{
			get
			{
				return _referentialSyncId;
			}
		}

		public static Guid GeofolinkDiagId
		{
			get
			{
				return _geofolinkDiagId;
			}
		}

		#endregion
	}
}
