using Lanlavik.Data;
using Lanlavik.Data.SqlClient;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.DatabaseConstraint;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Settings
{
	/// <summary>
	/// Gestion des exceptions d'accès aux données pour l'entité ActionDomainSettings.
	/// </summary>
	public class SqlDataExceptionHandlerActionDomainSettings : SqlDataExceptionHandler<ActionDomainSettings>
	{
		/// <summary>
		/// Classe de gestion des exceptions.
		/// </summary>
		public SqlDataExceptionHandlerActionDomainSettings()
		{
		}
	}
}
