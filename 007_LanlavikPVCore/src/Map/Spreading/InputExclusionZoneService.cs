namespace Lanlavik.PV.Core.Map.Spreading
{
    using System;
    using System.Collections.Generic;

    using Lanlavik.Data;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Map.Spreading;
    using Lanlavik.ServiceModel;

    /// <summary>
    /// Gestion des zones d'épandage
    /// </summary>
    public class InputExclusionZoneService : ServiceBase, IInputExclusionZoneService
    {
        /// <summary>
        /// Retourne la liste des zones d'épandage
        /// </summary>
        /// <param name="filter">Critères de filtre</param>
        /// <returns>liste des zones d'épandage</returns>
        public BusinessResult<List<ExclusionZone>> Load(ExclusionZoneFilter filter)
        {
            BusinessResult<List<ExclusionZone>> businessResult = new BusinessResult<List<ExclusionZone>>();

            // Each public method opens its own session and commits only if the shared
            // BusinessResult is still successful.
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                ExclusionZoneDalService dalService = new ExclusionZoneDalService();
                dalService.Connect = dataAccessSession.Connection as Connect;
                dalService.Br = businessResult;
                // The DAL reports into businessResult itself, so its errors decide whether the
                // session commits.
                businessResult.Value = dalService.Load(filter);

                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Création de zones d'épandage multiples
        /// </summary>
        /// <param name="zones">Zones à ajouter</param>
        /// <returns>Résultat de la méthode</returns>
        public BusinessResult Add(IList<ExclusionZoneMapObject> zones)
        {
            BusinessResult businessResult = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession =
                new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                ExclusionZoneDalService dalService = new ExclusionZoneDalService() { Connect = dataAccessSession.Connection as Connect, Br = businessResult };
                // All zones go in one session: if any fails, the whole batch is rolled back.
                dalService.Add(zones);

                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Mise à jour de zones d'épandage
        /// </summary>
        /// <param name="zones">Zones d'épandage à mettre à jour</param>
        /// <returns>Résultat de la méthode</returns>
        public BusinessResult Update(IList<ExclusionZoneMapObject> zones)
        {
            BusinessResult businessResult = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession =
                new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                ExclusionZoneDalService dalService = new ExclusionZoneDalService() { Connect = dataAccessSession.Connection as Connect, Br = businessResult };
                dalService.Update(zones);

                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Suppression de zones d'épandage
        /// </summary>
        /// <param name="filter">Critères de filtre</param>
        /// <returns>Résultat de la méthode</returns>
        public BusinessResult Delete(ExclusionZoneFilter filter)
        {
            BusinessResult businessResult = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession =
                new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                ExclusionZoneDalService dalService = new ExclusionZoneDalService() { Connect = dataAccessSession.Connection as Connect, Br = businessResult };
                dalService.Delete(filter);

                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Mise à jour d'un tableau de zones d'épandage Ajouts, Mise à jour et Suppression groupée
        /// </summary>
        /// <param name="added">Zones à ajouter</param>
        /// <param name="updated">Zones à modifier</param>
        /// <param name="deleted">Zones à supprimer</param>
        /// <returns>Résultat de la méthode</returns>
        public BusinessResult Update(
            IList<ExclusionZoneMapObject> added, 
            IList<ExclusionZoneMapObject> updated, 
            IList<Guid> deleted)
        {
            BusinessResult businessResult = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession =
                new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                ExclusionZoneDalService dalService = new ExclusionZoneDalService() { Connect = dataAccessSession.Connection as Connect, Br = businessResult };
                // Deletes, adds and updates run in one session and commit or roll back together;
                // they are not skipped after an earlier failure, only left uncommitted.
                dalService.Delete(deleted);
                dalService.Add(added);
                dalService.Update(updated);

                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return businessResult;
        }
    }
}
