/*
 * Exposes load, add and delete of exclusion zones by running ExclusionZntZoneDalService inside its
 * own session for each call. Each method builds a BusinessResult and opens a DataAccessSession on
 * it. It gives the DAL service the session's connection, cast to Progiciel Connect, along with
 * that result. The session is completed only when the result stays successful, and callers read
 * success or failure from the returned result.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Znt;

namespace Lanlavik.PV.Core.Map.Znt
{
    public class InputExclusionZntZoneService : IInputExclusionZntZoneService
    {
        public BusinessResult<List<ExclusionZntZone>> Load(ExclusionZntZoneFilter filter)
        {
            var br = new BusinessResult<List<ExclusionZntZone>>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var service = new ExclusionZntZoneDalService();
                // The as cast yields null when the session connection is not a
                // Lanlavik.Progiciel.Data.Connect.
                service.Connect = session.Connection as Lanlavik.Progiciel.Data.Connect;
                service.Br = br;
                // The list must exist before Load, because the DAL service appends rows into it.
                br.Value = new List<ExclusionZntZone>();
                service.Load(filter, br.Value);

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }

        #region Add
        public BusinessResult Add(IList<ExclusionZntZoneMapObject> zones)
        {
            var br = new BusinessResult();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var service = new ExclusionZntZoneDalService();
                service.Connect = session.Connection as Lanlavik.Progiciel.Data.Connect;
                service.Br = br;

                // The DAL service writes the map objects before the zones, and it returns without
                // writing anything on null or empty input.
                service.Add(zones);

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
            return br;
        }
        #endregion
        /// <summary>
        /// supprimer une liste de zone d'excusion
        /// </summary>
        /// <param name="filter">list filtre de zone d'exclusion a supprimer.</param>
        /// <returns>status d'opération.</returns>
        public BusinessResult Delete(ExclusionZntZoneFilter filter)
        {
            // This result is shared with the DAL service, so failures recorded during the delete
            // are visible to the check below.
            var br = new BusinessResult();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var service = new ExclusionZntZoneDalService();
                service.Connect = session.Connection as Lanlavik.Progiciel.Data.Connect;
                service.Br = br;

                service.Delete(filter);

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
            return br;
        }
    }
}
