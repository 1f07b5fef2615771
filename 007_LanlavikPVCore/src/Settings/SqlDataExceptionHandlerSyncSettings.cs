using Lanlavik.Data;
using Lanlavik.Data.SqlClient;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.DatabaseConstraint;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Settings
{
	/// <summary>
	/// Gestion des exceptions d'accès aux données pour l'entité SyncSettings.
	/// </summary>
	public class SqlDataExceptionHandlerSyncSettings : SqlDataExceptionHandler<SyncSettings>
	{
		/// <summary>
		/// Classe de gestion des exceptions.
		/// </summary>
		public SqlDataExceptionHandlerSyncSettings()
		{
		}
	}
}
