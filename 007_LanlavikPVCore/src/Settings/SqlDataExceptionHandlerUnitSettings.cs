using Lanlavik.Data;
using Lanlavik.Data.SqlClient;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.DatabaseConstraint;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Settings
{
	/// <summary>
	/// Gestion des exceptions d'accès aux données pour l'entité UnitSettings.
	/// </summary>
	public class SqlDataExceptionHandlerUnitSettings : SqlDataExceptionHandler<UnitSettings>
	{
		/// <summary>
		/// Gestion des exceptions de contraintes.
		/// </summary>
		/// <param name="err">Erreur sous-jacente.</param>
		/// <param name="entity">Entité qui pose le problème.</param>
		/// <param name="businessResult">Contexte où renseigner l'erreur.</param>
		public override void ForeignKeyAnalysis(SqlBusinessViolation err, UnitSettings entity, BusinessResult businessResult)
		{
		}
	}
}
