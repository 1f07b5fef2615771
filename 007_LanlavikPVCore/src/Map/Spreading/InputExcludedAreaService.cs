using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.DalTools;

// <summary>
// Services d'acces aux données des surfaces d'exclusions "Intrants" (zones d'exclusions monoparcelaires) 
// </summary>
namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Services d'acces aux données des zones d'exclusions monoparcelaires
    /// </summary>
    public class InputExcludedAreaService : IInputExcludedAreaService
    {
        /// <summary>
        /// Charger les zones d'exclusions monoparcelaires
        /// </summary>
        /// <param name="filter">Filtre de chargement</param>
        /// <returns>Zones d'exclusions monoparcelaires chargées</returns>
        public BusinessResult<List<ExcludedArea>> Load(ExcludedAreaFilter filter)
        {
            // Opens its own session and gives its connection to the data access service, so
            // loading runs in one session that is only committed when br is still successful.
            var br = new BusinessResult<List<ExcludedArea>>();

            // Connexion à la base de données
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var service = new ExcludedAreaDalService();
                service.Connect = session.Connection;
                service.Br = br;

                // The list is created before the call because the service fills the list it is
                // given rather than returning one.
                br.Value = new List<ExcludedArea>();
                service.Load(filter, br.Value);

                if (br.IsSuccess)
                    session.Complete();
            }

            return br;
        }

        /// <summary>
        /// Ajouter des zones d'exclusions monoparcelaires
        /// </summary>
        /// <param name="areas">Zones d'exclusions monoparcelaires à ajouter</param>
        /// <returns>Résultat de l'opération</returns>
        public BusinessResult Add(IList<ExcludedAreaMapObject> areas)
        {
            // Items are added in the session opened here; a failure reported through br leaves the
            // session uncommitted.
            var br = new BusinessResult();

            // Connexion à la base de données
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var service = new ExcludedAreaDalService();
                service.Connect = session.Connection;
                service.Br = br;

                service.Add(areas);

                if (br.IsSuccess)
                    session.Complete();
            }

            return br;
        }

        /// <summary>
        /// Supprimer des zones d'exclusions monoparcelaires
        /// </summary>
        /// <param name="filter">Filtre des zones d'exclusions monoparcelaires à supprimer</param>
        /// <returns>Résultat de l'opération</returns>
        public BusinessResult Delete(ExcludedAreaFilter filter)
        {
            // Deletion runs in the session opened here and is only committed when br is still
            // successful.
            var br = new BusinessResult();

            // Connexion à la base de données
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var service = new ExcludedAreaDalService();
                service.Connect = session.Connection;
                service.Br = br;

                service.Delete(filter);

                if (br.IsSuccess)
                    session.Complete();
            }

            return br;
        }
    }
}
