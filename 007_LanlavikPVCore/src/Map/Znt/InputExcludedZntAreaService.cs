/*
 * Runs load, add and delete of excluded ZNT areas through ExcludedZntAreaDalService, with one
 * session per call. Each method creates a fresh BusinessResult and opens a DataAccessSession on
 * it. It then gives the session's connection and that result to a new DAL service and makes one
 * call. The session is completed only if the result is still successful, and the result is then
 * returned to the caller.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Znt;

namespace Lanlavik.PV.Core.Map.Znt
{
    public class InputExcludedZntAreaService : IInputExcludedZntAreaService
    {
        public BusinessResult<List<ExcludedZntArea>> Load(ExcludedZntAreaFilter filter)
        {
            var br = new BusinessResult<List<ExcludedZntArea>>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var service = new ExcludedZntAreaDalService();
                service.Connect = session.Connection;
                service.Br = br;

                // The list is created before Load because Load appends into the list it receives.
                // The caller gets this list back whether or not loading succeeded.
                br.Value = new List<ExcludedZntArea>();
                service.Load(filter, br.Value);

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }

        public BusinessResult Add(IList<ExcludedZntAreaMapObject> areas)
        {
            var br = new BusinessResult();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var service = new ExcludedZntAreaDalService();
                service.Connect = session.Connection;
                service.Br = br;

                service.Add(areas);

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }

        public BusinessResult Delete(ExcludedZntAreaFilter filter)
        {
            var br = new BusinessResult();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var service = new ExcludedZntAreaDalService();
                service.Connect = session.Connection;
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
