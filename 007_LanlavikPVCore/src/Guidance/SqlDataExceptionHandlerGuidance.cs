using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Guidance;

namespace Lanlavik.PV.Core.Guidance
{
    using Guidance = Lanlavik.PV.Common.Guidance.Guidance;

        /// <summary>
        /// Classe permettant de gérer les erreurs SQL pour les entités de type Lanlavik.PV.Common.Guidance.Guidance
        /// </summary>
    public class SqlDataExceptionHandlerGuidance : SqlDataExceptionHandler<Guidance>
    {
        /// <summary>
        ///  Méthode permettant d'analyser l'exception liée à une clé étrangère
        /// </summary>
        /// <param name="err">L'erreur SQL remontée par Lanlavik.Data.SqlClient.SqlBusinessViolation</param>
        /// <param name="entity">L'entité de type Lanlavik.PV.Common.Guidance.Guidance</param>
        /// <param name="businessResult">Objet permettant de remonter les résultats de l'exécution du service</param>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, Guidance entity, BusinessResult businessResult)
        {
            // This only defers to the base handler, so Guidance foreign-key errors are handled
            // exactly like those of any other entity. It is the place for Guidance-specific
            // analysis.
            base.ForeignKeyAnalysis(err, entity, businessResult);
        }
    }
}
