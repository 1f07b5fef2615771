namespace Lanlavik.PV.Core.Import
{
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;

    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Import;

    /// <summary>
    /// Classe pour personnaliser les erreurs sql pour la mise à jour des IESettings.
    /// </summary>
    public class SqlDataExceptionHandlerIESettings : SqlDataExceptionHandler<IESettings>
    {
        /// <summary>
        /// Analyse des erreur de contraintes de clé étrangères de type INSERT et UPDATE.
        /// </summary>
        /// <param name="err">L'erreur de base de données.</param>
        /// <param name="entity">L'entité sauvegardée.</param>
        /// <param name="businessResult">Le résultat attachée à la violation.</param>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, IESettings entity, BusinessResult businessResult)
        {
            // Foreign-key violations get no handling specific to IESettings yet. The shared
            // analysis from SqlDataExceptionHandler fills businessResult; removing this call would
            // leave such violations without any recorded result.
            base.ForeignKeyAnalysis(err, entity, businessResult);
        }
    }
}
