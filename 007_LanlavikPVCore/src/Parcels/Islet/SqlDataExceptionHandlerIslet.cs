using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Islet;
using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.Parcels.Islet
{
	/// <summary>
	/// Gestionnaire des exceptions liées aux îlots.
	///     Lorsqu'une exception se produit pendant un appel aux méthodes spécifiées, 
	///     la méthode   <see cref="SqlDataExceptionHandler{TEntity}.Analyze(Lanlavik.Data.SqlClient.SqlBusinessViolation,TEntity,Lanlavik.Data.BusinessResult)" />  correspondante est appelée.
	/// </summary>
	public class SqlDataExceptionHandlerIslet : SqlDataExceptionHandler<Common.Parcels.Islet.Islet>
	{
		/// <summary>
		///     Méthode appelée pour analyser les violations sur les contraintes d'intégrité de la base.
		/// </summary>
		/// <param name="err">L'exception levée par le moteur de la base de donnée</param>
		/// <param name="entity">entité en cours d'insertion ou de mise jour</param>
		/// <param name="businessResult">Le résultat de l'exécution dans lequel seront ajoutées les violations</param>
		public override void ForeignKeyAnalysis(SqlBusinessViolation err, Common.Parcels.Islet.Islet entity, BusinessResult businessResult)
		{
			if (err.ConstraintName == DatabaseConstraint.Islet.FK_Islet_Farm_FarmId)
			{
				if (entity != null)
				{
					businessResult.EntitiesRef[entity].PropertiesRef["FarmId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.UserError, "Core.Parcels.Islet.Message.IsletDalFKFarm");
				}
				else
				{
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.UserError, "Core.Parcels.Islet.Message.IsletDalFKFarm");
				}
			}
			if (err.ConstraintName == DatabaseConstraint.Islet.FK_Islet_City_CityId)
			{
				if (entity != null)
				{
					businessResult.AddError(() => entity.CityId, BusinessErrorKindsPV.SQL.FKViolation, "Core.Parcels.Islet.Message.IsletDalFKCity");
				}
				else
				{
					businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, "Core.Parcels.Islet.Message.IsletDalFKCity");
				}
			}
		}
	}
}
