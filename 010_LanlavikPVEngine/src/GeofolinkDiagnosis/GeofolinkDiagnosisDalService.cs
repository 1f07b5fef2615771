using Lanlavik.Data; 
using Lanlavik.PV.Common.DalTools; 
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.GeofolinkDiagnosis
{
    /// <summary>
    /// Service d identification des elements non rattaches ou masques par le referentiel.
    /// </summary>
    public static class GeofolinkDiagnosisDalService
    {
        /// <summary>
        /// Recupere les noms des operations non rattachees au referentiel.
        /// </summary>
        public static BusinessResult<List<string>> GetOperationWithoutReferential()
        {
            // Only visible operations of the current domain without a national id are listed,
            // sorted by name; an empty list means every operation is linked.
            string strSql = @"
SELECT 
	O.Name
FROM 
	PV.Operation O
WHERE 
	O.NationalId IS NULL
	AND O.DomainId = @DomainId
	AND O.IsVisible = 1
ORDER BY O.Name;";
            // Value starts as an empty list so callers get an empty collection, not null, when no
            // row matches.
            BusinessResult<List<string>> result = new BusinessResult<List<string>>();
            result.Value = new List<string>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                using (var command = session.CreateSqlCommand(strSql))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    using (var dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            result.Value.Add(SqlQueryService.GetStringFromDataReader(dataReader, "Name"));
                        }
                    }
                }
                // Complete is reached only if reading succeeded; an exception skips it and the
                // session's handler records the failure in result.
                session.Complete();
            }

            return result;
        }

        /// <summary>
        /// Recupere les noms des cereales et des varietes non rattachees
        /// a une variete.
        /// </summary>
        public static BusinessResult<Dictionary<string, List<string>>> GetVarietyWithoutReferential()
        {
            // Species are read from the Lanlavik domain, not the current one, so the harvest's
            // species id must refer to shared reference data; harvests whose species is absent
            // there are silently left out.
            string strSql = @"
SELECT
	BS.Name as BotanicalName, H.Name as HarvestName
FROM 
	PV.Variety V
	INNER JOIN PV.Harvest H ON H.Id = V.VarietyId AND H.DomainId = V.DomainId
    INNER JOIN PV_System.BotanicalSpecies BS ON BS.Id = H.BotanicalSpeciesId AND BS.DomainId = @LanlavikDomainId
WHERE 
	V.NationalVarietyId IS NULL
	AND V.DomainId = @DomainId
	AND V.IsVisible = 1
ORDER BY BS.Name, H.Name;";
            BusinessResult<Dictionary<string, List<string>>> result =
                new BusinessResult<Dictionary<string, List<string>>>();
            // Species keys keep the query order only as insertion order; Dictionary does not
            // promise to enumerate in that order.
            result.Value = new Dictionary<string, List<string>>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session =
                new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                using (var command = session.CreateSqlCommand(strSql))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // Both parameters are required; without @LanlavikDomainId the query fails at
                    // execution.
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    using (var dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            // A null botanical name cannot occur here because the species is an
                            // inner join, but Add would throw on a null key if that join were made
                            // optional.
                            string strBotanicalName = SqlQueryService.GetStringFromDataReader(dataReader, "BotanicalName");
                            if (!result.Value.ContainsKey(strBotanicalName))
                            {
                                result.Value.Add(strBotanicalName, new List<string>());
                            }

                            // The key was ensured just above, so varieties is never null here;
                            // ContainsKey plus TryGetValue costs two lookups per row.
                            result.Value.TryGetValue(strBotanicalName, out List<string> varieties);
                            // Rows arrive ordered by species then harvest, so each species list is
                            // filled in alphabetical order; names are not deduplicated, so two
                            // varieties sharing a harvest name both appear.
                            varieties.Add(SqlQueryService.GetStringFromDataReader(dataReader, "HarvestName"));
                        }
                    }
                }
                session.Complete();
            }

            return result;
        }

        /// <summary>
        /// Recupere, par groupe d exploitations, les noms des engrais masques par le referentiel.
        /// </summary>
        public static BusinessResult<Dictionary<string, List<string>>> GetMaskedFertilizers()
        {
            // A fertilizer is masked when its supply is visible locally but the national supply it
            // points to is hidden in the Lanlavik domain. Supplies without a national link are
            // excluded by the inner join.
            string strSql = @"
SELECT
	FG.Name as FarmGroupName, S.Name as FertilizerName
FROM 
	PV.Fertilizer F
INNER JOIN PV.Supply S ON S.Id = F.FertilizerId AND S.DomainId = F.DomainId
INNER JOIN PV.Supply SRef ON S.NationalSupplyId = SRef.Id AND SRef.DomainId = @LanlavikDomainId
LEFT JOIN PV.FarmGroup FG ON FG.Id = F.FarmGroupId AND FG.DomainId = F.DomainId
WHERE 
	S.IsVisible = 1
	AND SRef.IsVisible = 0
	AND S.DomainId = @DomainId
ORDER BY FG.Name, S.Name;";
            BusinessResult<Dictionary<string, List<string>>> result =
                new BusinessResult<Dictionary<string, List<string>>>();
            result.Value = new Dictionary<string, List<string>>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session =
                new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                using (var command = session.CreateSqlCommand(strSql))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    using (var dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            string strFarmGroupName = SqlQueryService.GetStringFromDataReader(dataReader, "FarmGroupName");
                            // A left join can yield fertilizers with no farm group; their null
                            // name is keyed as "NULL" because a Dictionary rejects null keys, so
                            // these fertilizers are grouped under that text.
                            strFarmGroupName = strFarmGroupName == null ? "NULL" : strFarmGroupName;
                            if (!result.Value.ContainsKey(strFarmGroupName))
                            {
                                result.Value.Add(strFarmGroupName, new List<string>());
                            }

                            result.Value.TryGetValue(strFarmGroupName, out List<string> fertilizers);
                            fertilizers.Add(SqlQueryService.GetStringFromDataReader(dataReader, "FertilizerName"));
                        }
                    }
                }
                session.Complete();
            }

            return result;
        }

        /// <summary>
        /// Recupere les noms des cereales et des varietes masquees par le referentiel.
        /// </summary>
        public static BusinessResult<Dictionary<string, List<string>>> GetMaskedVarieties()
        {
            // A variety is masked when it is visible in the current domain but the reference
            // variety it points to, in the Lanlavik domain, is hidden. Varieties with no national
            // link drop out of the inner join and are reported by GetVarietyWithoutReferential
            // instead.
            string strSql = @"
SELECT
	BS.Name as BotanicalName, H.Name as HarvestName
FROM 
	PV.Variety V
	INNER JOIN PV.Harvest H ON H.Id = V.VarietyId AND H.DomainId = V.DomainId
	INNER JOIN PV.Variety VRef ON V.NationalVarietyId = VRef.VarietyId AND VRef.DomainId = @LanlavikDomainId
    INNER JOIN PV_System.BotanicalSpecies BS ON BS.Id = H.BotanicalSpeciesId AND BS.DomainId = @LanlavikDomainId
WHERE 
	V.IsVisible = 1
	AND VRef.IsVisible = 0
	AND V.DomainId = @DomainId
ORDER BY BS.Name, H.Name;";
            BusinessResult<Dictionary<string, List<string>>> result =
                new BusinessResult<Dictionary<string, List<string>>>();
            result.Value = new Dictionary<string, List<string>>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session =
                new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                using (var command = session.CreateSqlCommand(strSql))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    using (var dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            string strBotanicalName = SqlQueryService.GetStringFromDataReader(dataReader, "BotanicalName");
                            if (!result.Value.ContainsKey(strBotanicalName))
                            {
                                result.Value.Add(strBotanicalName, new List<string>());
                            }

                            result.Value.TryGetValue(strBotanicalName, out List<string> varieties);
                            varieties.Add(SqlQueryService.GetStringFromDataReader(dataReader, "HarvestName"));
                        }
                    }
                }
                session.Complete();
            }

            return result;
        }
    }
}
