using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.ServiceModel;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Service concernant les zones d'exclusion en mode saisie.
    /// </summary>
    public class InputExclusionSPZoneService : ServiceBase, IInputExclusionSPZoneService
    {
        /// <summary>
        /// Obtient la liste des zones.
        /// </summary>
        /// <param name="filter">Filtre.</param>
        /// <returns>Liste des zones.</returns>
        public BusinessResult<List<ExclusionSPZone>> Load(ExclusionSPZoneFilter filter)
        {
            // The result is shared with the DAL service, so a failure recorded there leaves the
            // session uncommitted.
            BusinessResult<List<ExclusionSPZone>> br = new BusinessResult<List<ExclusionSPZone>>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var service = new ExclusionSPZoneDalService();
                service.Connect = session.Connection as Connect;
                service.Br = br;

                br.Value = service.Load(filter);

                if (br.IsSuccess)
                {
                    // The session is completed only when every DAL call succeeded; otherwise it is
                    // disposed without completing.
                    session.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// Ajoute les zones.
        /// </summary>
        /// <param name="zones">Liste des zones avec leurs géomètries.</param>        
        /// <returns>Code retour du traitement.</returns>
        public BusinessResult Add(IList<ExclusionSPZoneMapObject> zones)
        {
            BusinessResult br = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var service = new ExclusionSPZoneDalService();
                service.Connect = session.Connection as Connect;
                service.Br = br;
                // All zones are added within one session, so a failure on any of them leaves the
                // whole batch uncompleted.
                service.Add(zones);

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// Met à jour les informations.
        /// </summary>
        /// <param name="zones">Liste des zones avec leurs géomètries.</param>        
        /// <returns>Code retour du traitement.</returns>
        public BusinessResult Update(IList<ExclusionSPZoneMapObject> zones)
        {
            BusinessResult br = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var service = new ExclusionSPZoneDalService();
                service.Connect = session.Connection as Connect;
                service.Br = br;
                service.Update(zones);

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// Supprime les zones.
        /// </summary>
        /// <param name="filter">Filtre.</param>
        /// <returns>Code retour du traitement.</returns>
        public BusinessResult Delete(ExclusionSPZoneFilter filter)
        {
            BusinessResult br = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var busAdminContext = new ExclusionSPZoneDalService();
                busAdminContext.Connect = session.Connection as Connect;
                busAdminContext.Br = br;
                // Deletion goes by filter, so an empty filter's scope is decided by the DAL
                // service.
                busAdminContext.Delete(filter);

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// Met à jour les informations.
        /// </summary>
        /// <param name="added">Liste des zones à ajouter.</param>
        /// <param name="updated">Liste des zones à modifier.</param>
        /// <param name="deleted">Liste des zones à supprimer.</param>
        /// <returns>Code retour du traitement.</returns>
        public BusinessResult Update(IList<ExclusionSPZoneMapObject> added, IList<ExclusionSPZoneMapObject> updated, IList<Guid> deleted)
        {
            BusinessResult br = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var service = new ExclusionSPZoneDalService();
                service.Connect = session.Connection as Connect;
                service.Br = br;
                // Deletes run first, then adds, then updates, all in one session; any failure
                // leaves the whole set uncommitted.
                service.Delete(deleted);
                service.Add(added);
                service.Update(updated);

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }
    }
}
