using System;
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
    public class InputExcludedSPAreaService : IInputExcludedSPAreaService
    {
        /// <summary>
        /// Récupérer le nombre de zones d'exclusions monoparcelaires
        /// </summary>
        /// <param name="filter">Filtre de chargement</param>
        /// <returns>Nombre de zones d'exclusions monoparcelaires</returns>
        public BusinessResult<int> Count(ExcludedSPAreaFilter filter)
        {
            // Counting only reads, so this session is never completed.
            BusinessResult<int> br = new BusinessResult<int>();

            // Connexion à la base de données
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var service = new ExcludedSPAreaDalService();
                // The connection is cast with "as", so a session connection of another type leaves
                // Connect null.
                service.Connect = session.Connection as Progiciel.Data.Connect;
                service.Br = br;

                br.Value = service.Count(filter);
            }

            return br;
        }

        /// <summary>
        /// Charger les zones d'exclusions monoparcelaires
        /// </summary>
        /// <param name="filter">Filtre de chargement</param>
        /// <returns>Zones d'exclusions monoparcelaires chargées</returns>
        public BusinessResult<List<ExcludedSPArea>> Load(ExcludedSPAreaFilter filter)
        {
            // The data access service fills the list passed in, so it is created and set on br
            // before loading.
            BusinessResult<List<ExcludedSPArea>> br = new BusinessResult<List<ExcludedSPArea>>();

            // Connexion à la base de données
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var service = new ExcludedSPAreaDalService();
                service.Connect = session.Connection as Progiciel.Data.Connect;
                service.Br = br;

                br.Value = new List<ExcludedSPArea>();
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
        public BusinessResult Add(IList<ExcludedSPAreaMapObject> areas)
        {
            // Items are added on the session connection, and nothing is committed when br reports
            // an error.
            var br = new BusinessResult();

            // Connexion à la base de données
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var service = new ExcludedSPAreaDalService();
                service.Connect = session.Connection as Progiciel.Data.Connect;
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
        public BusinessResult Delete(ExcludedSPAreaFilter filter)
        {
            // Deletion uses the session connection and is committed only if br is still
            // successful.
            var br = new BusinessResult();

            // Connexion à la base de données
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var service = new ExcludedSPAreaDalService();
                service.Connect = session.Connection as Progiciel.Data.Connect;
                service.Br = br;

                service.Delete(filter);

                if (br.IsSuccess)
                    session.Complete();
            }

            return br;
        }
    }
}
