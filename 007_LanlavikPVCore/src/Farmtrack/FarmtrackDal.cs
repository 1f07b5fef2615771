/*
 * Reads and writes Farmtrack settings for the current domain: one settings row per farm in
 * PV.FarmtrackSettings and, per harvest year, a row in PV.FarmtrackSettings_HarvestYear holding
 * the last import date. Every method follows the same shape: open a DataAccessSession bound to a
 * fresh BusinessResult, run one SQL batch with the domain Id parameter, and call Complete only
 * when the result holds no violations. Loading returns a default object with a fresh Id when no
 * row exists, so saving that object later takes the insert branch. Every delete that touches both
 * tables removes the harvest-year rows before the settings rows they belong to.
 */
#region using

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;

using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;
#endregion

namespace Lanlavik.PV.Core.Farmtrack
{
    public static class FarmtrackDal
    {
        #region Settings

        /// <summary>
        /// Returns the settings for a farm together with the last import date of the given harvest
        /// year. The LEFT JOIN keeps the settings row even when that year has no row, and
        /// LastImportDate is then null.
        /// </summary>
        public static BusinessResult<FarmtrackSettings> LoadSettings(Guid farmId, Guid harvestYearId)
        {
            BusinessResult<FarmtrackSettings> businessResult = new BusinessResult<FarmtrackSettings>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                const string sqlCommandText = @"
SELECT
    FS.Id,
    FS.FarmId,
    FS.Token,
    FS.ResourceId,
    FS.GeofenceThreshold,
	FSH.FarmtrackSettingsId,
    FSH.LastImportDate
FROM PV.FarmtrackSettings FS
LEFT JOIN PV.FarmtrackSettings_HarvestYear FSH ON FSH.FarmtrackSettingsId = FS.Id AND FSH.DomainId = FS.DomainId AND FSH.HarvestYearId = @HarvestYearId
WHERE FS.DomainId = @DomainId AND FS.FarmId = @FarmId ;";

                using (DataAccessCommand cmd = session.CreateSqlCommand(sqlCommandText))
                {
                    // This object is built before the query so that a farm without settings still
                    // gets a value. It has a new random Id, the farm and the year filled in, and
                    // Token, ResourceId and the optional fields left at their defaults. Saving it
                    // unchanged creates the settings row.
                    businessResult.Value = new FarmtrackSettings
                    {
                        Id = Guid.NewGuid(),
                        FarmId = farmId,
                        HarvestYearId = harvestYearId
                    };
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));


                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        // Only the first row is read, and if none comes back the defaults set
                        // above are kept. ResourceId is read as a non-nullable int, while
                        // GeofenceThreshold and LastImportDate may come back null.
                        if (reader.Read())
                        {
                            businessResult.Value.Id = reader.GetValue<Guid>("Id");
                            businessResult.Value.Token = reader.GetStringValue("Token");
                            businessResult.Value.ResourceId = reader.GetValue<int>("ResourceId");
                            businessResult.Value.LastImportDate = reader.GetNullableValue<DateTime>("LastImportDate");
                            businessResult.Value.GeofenceThreshold = reader.GetNullableValue<int>("GeofenceThreshold");
                        }
                    }
                }

                // Complete is reached only when businessResult holds no violation; otherwise the
                // session is disposed without it.
                if (!businessResult.HasViolations())
                {
                    session.Complete();
                }

                return businessResult;
            }
        }

        public static BusinessResult SaveSettings(FarmtrackSettings settings, bool withLastImportDate)
        {
            BusinessResult businessResult = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                string sqlCommandText = @"
UPDATE PV.FarmtrackSettings
SET
    FarmId = @FarmId, 
    Token = @Token, 
    ResourceId = @ResourceId,
    GeofenceThreshold = @GeofenceThreshold
WHERE Id = @Id AND DomainId = @DomainId ;
IF @@ROWCOUNT = 0
BEGIN
    INSERT INTO PV.FarmtrackSettings (Id, DomainId, FarmId, Token, ResourceId, GeofenceThreshold)
    VALUES(@Id, @DomainId, @FarmId , @Token, @ResourceId, @GeofenceThreshold);";
                // The batch is closed differently for each flag value. Without the import date,
                // only END closes the IF block, so no harvest-year statement runs and neither
                // @HarvestYearId nor @LastImportDate is referenced. That is why those two
                // parameters are added only under the same flag below.
                if (withLastImportDate)
                {
                    sqlCommandText += @"
    INSERT INTO PV.FarmtrackSettings_HarvestYear (FarmtrackSettingsId, HarvestYearId, DomainId, LastImportDate)
    VALUES(@Id, @HarvestYearId, @DomainId , @LastImportDate);
END
ELSE
BEGIN
    UPDATE PV.FarmtrackSettings_HarvestYear
    SET LastImportDate = @LastImportDate
    WHERE FarmtrackSettingsId = @Id AND HarvestYearId = @HarvestYearId AND DomainId = @DomainId ;
    IF @@ROWCOUNT = 0
        INSERT INTO PV.FarmtrackSettings_HarvestYear (FarmtrackSettingsId, HarvestYearId, DomainId, LastImportDate)
        VALUES(@Id, @HarvestYearId, @DomainId , @LastImportDate);
END ;";
                }
                else
                {
                    sqlCommandText += @"
END ;";
                }

                using (DataAccessCommand cmd = session.CreateSqlCommand(sqlCommandText))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", settings.Id));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", settings.FarmId));
                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Token", settings.Token, false));
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ResourceId", settings.ResourceId));
                    cmd.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@GeofenceThreshold", settings.GeofenceThreshold));
                    if (withLastImportDate)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", settings.HarvestYearId));
                        cmd.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@LastImportDate", settings.LastImportDate));
                    }
                    cmd.ExecuteNonQuery();
                }

                if (!businessResult.HasViolations())
                {
                    session.Complete();
                }

                return businessResult;
            }
        }

        /// <summary>
        /// Removes the settings of the listed farms, passed as a Guid table parameter. The
        /// harvest-year rows go first because they are found through the join on FarmtrackSettings;
        /// deleting the parent rows first would leave that join nothing to match. An empty list
        /// deletes nothing.
        /// </summary>
        public static BusinessResult DeleteSettingsFromFarm(List<Guid> farmIds)
        {
            BusinessResult businessResult = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                const string sqlCommandText = @"
DELETE FSH
FROM PV.FarmtrackSettings_HarvestYear FSH
INNER JOIN PV.FarmtrackSettings FS ON FSH.FarmtrackSettingsId = FS.Id AND FSH.DomainId = FS.DomainId
WHERE FS.FarmId IN (SELECT Id FROM @FarmIds) AND FS.DomainId = @DomainId ;

DELETE PV.FarmtrackSettings 
WHERE FarmId IN (SELECT Id FROM @FarmIds) AND DomainId = @DomainId ;";

                using (DataAccessCommand cmd = session.CreateSqlCommand(sqlCommandText))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
                    cmd.ExecuteNonQuery();
                }

                if (!businessResult.HasViolations())
                {
                    session.Complete();
                }

                return businessResult;
            }
        }

        /// <summary>
        /// Removes only the harvest-year rows of the listed years and keeps the farm settings rows.
        /// Unlike the other methods, the session is built from the caller's connect object rather
        /// than on its own.
        /// </summary>
        public static BusinessResult DeleteSettingsFromHarvestYear(List<Guid> harvestYearIds, ConnectBase connect)
        {
            BusinessResult businessResult = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                const string sqlCommandText = @"
DELETE PV.FarmtrackSettings_HarvestYear 
WHERE HarvestYearId IN (SELECT Id FROM @HarvestYearIds) AND DomainId = @DomainId ;";

                using (DataAccessCommand cmd = session.CreateSqlCommand(sqlCommandText))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));
                    cmd.ExecuteNonQuery();
                }


                if (!businessResult.HasViolations())
                {
                    session.Complete();
                }

                return businessResult;
            }
        }

        /// <summary>
        /// Wipes all Farmtrack settings of the current domain, harvest-year rows first, then
        /// settings rows.
        /// </summary>
        public static BusinessResult DeleteSettings()
        {
            BusinessResult businessResult = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                const string sqlCommandText = @"
DELETE PV.FarmtrackSettings_HarvestYear 
WHERE DomainId = @DomainId ;
DELETE PV.FarmtrackSettings 
WHERE DomainId = @DomainId ;";

                using (DataAccessCommand cmd = session.CreateSqlCommand(sqlCommandText))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.ExecuteNonQuery();
                }

                if (!businessResult.HasViolations())
                {
                    session.Complete();
                }

                return businessResult;
            }
        }

        /// <summary>
        /// Maps each requested plot name to the set of codes of the plots in that farm and harvest
        /// year that bear that name. Names that match no plot get no key.
        /// </summary>
        public static BusinessResult<Dictionary<string, HashSet<string>>> LoadPlotCodes(Guid farmId, Guid harvestYearId, HashSet<string> plotNames)
        {
            BusinessResult<Dictionary<string, HashSet<string>>> businessResult = new BusinessResult<Dictionary<string, HashSet<string>>>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                // The collation makes the name match case-sensitive but accent-insensitive. Asked
                // for "Pre", it finds a plot named "Pré" but not one named "pre", and the
                // dictionary key is then the stored name "Pré", not the requested one.
                const string sqlCommandText = @"
SELECT P.Name, P.Code   
FROM PV.Plot P
WHERE P.DomainId = @DomainId AND P.FarmId = @FarmId AND P.HarvestYearId = @HarvestYearId AND P.Name IN (SELECT Code COLLATE Latin1_General_CS_AI FROM @PlotNames);
";

                using (DataAccessCommand cmd = session.CreateSqlCommand(sqlCommandText))
                {
                    businessResult.Value = new Dictionary<string, HashSet<string>>();

                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                    cmd.Parameters.Add(SqlQueryService.CreateStringTableParameter("@PlotNames", plotNames));

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        // Several plots can share a name, so codes accumulate per name. Rows
                        // (North, A1), (North, A2) and (South, B1) give {North: {A1, A2}, South:
                        // {B1}}, and a code repeated under one name is kept once.
                        while (reader.Read())
                        {
                            string name = reader.GetStringValue("Name");

                            if (!businessResult.Value.ContainsKey(name))
                            {
                                businessResult.Value.Add(name, new HashSet<string>());
                            }

                            businessResult.Value[name].Add(reader.GetStringValue("Code"));
                        }
                    }
                }

                if (!businessResult.HasViolations())
                {
                    session.Complete();
                }

                return businessResult;
            }
        }

        #endregion
    }
}
