/*
 * Loads three domain-scoped reference lists (communities, farm modes, region kinds) as Id/Name
 * pairs for lookups, each method running the same sequence on its own table. Each one creates a
 * BusinessResult holding an empty list, opens a DataAccessSession bound to that result, runs a
 * SELECT whose Name column comes from SqlQueryService.GetResourceString("NameResourceId"), and
 * fills the list row by row. The session is completed only when the result still reports success.
 * The three methods share no state, so they can be called in any order.
 */
using System.Collections.Generic;
using System.Data;

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Third.Farm.PLVH;

namespace Lanlavik.PV.Core.Third.Farm.PLVH
{
    public class LoadPLVHService : Lanlavik.ServiceModel.ServiceBase, ILoadPLVHService
    {
        public BusinessResult<List<LookupCommunity>> LoadLookupCommunities()
        {
            // The result is handed to the session below, so problems raised while the session runs
            // are reported through this same object, and IsSuccess is checked on it before
            // completing.
            BusinessResult<List<LookupCommunity>> result = new BusinessResult<List<LookupCommunity>>();
            // The list is created up front, so a caller gets an empty list, never null, when the
            // domain has no rows.
            result.Value = new List<LookupCommunity>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                // The name column expression is spliced in as text and aliased to Name, so ORDER
                // BY Name sorts on that resolved text; the domain value itself is passed as a
                // parameter, not concatenated.
                string sqlText = "SELECT Id," + SqlQueryService.GetResourceString("NameResourceId") + " As Name" + @"
                                FROM PV_System.Community WHERE DomainId = @LanlavikDomainId  ORDER BY Name;";

                using (DataAccessCommand command = session.CreateSqlCommand(sqlText))
                {
                    // Filtrage sur le domaine
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    using (DataAccessReaderResult dataAccessReaderResult = command.ExecuteReader())
                    {
                        // Each row becomes one LookupCommunity with Id read as int and Name as
                        // string, so the list keeps the query's ordering by Name.
                        while (dataAccessReaderResult.Read())
                        {
                            LookupCommunity lookupCommunity = new LookupCommunity();

                            lookupCommunity.Id = dataAccessReaderResult.GetValue<int>("Id");
                            lookupCommunity.Name = dataAccessReaderResult.GetStringValue("Name");

                            result.Value.Add(lookupCommunity);
                        }
                    }

                    // Complete is called only on success; if the result holds errors, the session
                    // is disposed without it.
                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return result;
        }
        
        public BusinessResult<List<LookupFarmMode>> LoadLookupFarmModes()
        {
            BusinessResult<List<LookupFarmMode>> result = new BusinessResult<List<LookupFarmMode>>();
            result.Value = new List<LookupFarmMode>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                // Same query shape as the community lookup, against PV_System.FarmMode, filtered
                // by the current domain and sorted by the resolved name.
                string sqlText = "SELECT Id," + SqlQueryService.GetResourceString("NameResourceId") + " As Name" + @"
                                FROM PV_System.FarmMode WHERE DomainId = @LanlavikDomainId ORDER BY Name;";

                using (DataAccessCommand command = session.CreateSqlCommand(sqlText))
                {
                    // Filtrage sur le domaine
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    using (DataAccessReaderResult dataAccessReaderResult = command.ExecuteReader())
                    {
                        while (dataAccessReaderResult.Read())
                        {
                            LookupFarmMode lookupFarmMode = new LookupFarmMode();

                            lookupFarmMode.Id = dataAccessReaderResult.GetValue<int>("Id");
                            lookupFarmMode.Name = dataAccessReaderResult.GetStringValue("Name");

                            result.Value.Add(lookupFarmMode);
                        }
                    }

                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return result;
        }
        
        public BusinessResult<List<LookupRegionKind>> LoadLookupRegionKinds()
        {
            BusinessResult<List<LookupRegionKind>> result = new BusinessResult<List<LookupRegionKind>>();
            result.Value = new List<LookupRegionKind>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                // Same query shape again, against PV_System.RegionKind; rows are mapped to
                // LookupRegionKind in the loop below.
                string sqlText = "SELECT Id," + SqlQueryService.GetResourceString("NameResourceId") + " As Name" + @"
                                FROM PV_System.RegionKind WHERE DomainId = @LanlavikDomainId ORDER BY Name;";

                using (DataAccessCommand command = session.CreateSqlCommand(sqlText))
                {
                    // Filtrage sur le domaine
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    using (DataAccessReaderResult dataAccessReaderResult = command.ExecuteReader())
                    {
                        while (dataAccessReaderResult.Read())
                        {
                            LookupRegionKind lookupRegionKind = new LookupRegionKind();

                            lookupRegionKind.Id = dataAccessReaderResult.GetValue<int>("Id");
                            lookupRegionKind.Name = dataAccessReaderResult.GetStringValue("Name");

                            result.Value.Add(lookupRegionKind);
                        }
                    }

                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return result;
        }
    }
}
