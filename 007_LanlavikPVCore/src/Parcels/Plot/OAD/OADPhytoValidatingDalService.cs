/*
 * Reads and writes the domain-scoped rows of PV.OADPhytoValidating, which record per farm, harvest
 * year and kind whether a validation was given, and keeps the link table PV.OADPhytoKind_Farm in
 * step. Each public method opens its own data-access session on the given connection, runs
 * parameterized SQL that always filters on the current DomainId, and completes the session only
 * while the BusinessResult still reports success. Add and Update write rows one at a time through
 * a reused command, then pass the validated rows to InitFarmURL, which merges missing farm/kind
 * pairs into the link table that LoadOADPhytoUrl later turns into URLs. The remaining methods
 * invalidate rows by plot, gather export, mail and prescriber data, delete rows, and switch the
 * scheduled export tasks of given kinds on or off.
 */
namespace Lanlavik.PV.Core.Parcels.Plot.OAD
{
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Import;
    using Lanlavik.PV.Common.Parcels.Plot.OAD;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.PV.Common.Third.Farm;
    using Lanlavik.PV.Common.UserDirectory;
    using Lanlavik.PV.Core.Import;
    using Lanlavik.PV.Core.Rules;
    using Lanlavik.Rights;
    using Lanlavik.ServiceModel;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public static class OADPhytoValidatingDalService
    {
        /// <summary>
        /// Sync concept passed to SyncSqlQueryService by Update, Add, Delete and
        /// InvalidateFarmsByPlotIds, so that their writes carry the sync context of this table.
        /// </summary>
        public static SyncConcept SyncConcept
        {
            get { return SyncConcept.OADPhytoValidating; }
        }

        /// <summary>
        /// Charge les elements du filtre
        /// </summary>
        /// <param name="filter">Filtre de la liste des elements à charger</param>
        /// <param name="connect">Connexion à appliquer</param>
        /// <param name="br">BusinessResult associe</param>
        public static System.Collections.Generic.List<OADPhytoValidating> Load(OADPhytoValidatingFilter filter, Lanlavik.Data.ConnectBase connect, BusinessResult br)
        {
            System.Collections.Generic.List<OADPhytoValidating> result = new System.Collections.Generic.List<OADPhytoValidating>();
            // Read once before the loop; it decides for every row whether only the Id or the full
            // record is materialized.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            // The @SELECT, @FROM and @WHERE markers are not plain SQL; before execution the
            // command goes through SqlQueryService.CompleteQuery in CompleteLoadQueryParameters,
            // which receives the table name, the Id column and the filter.
            string query =
            " @SELECT\r\n" +
            "    PV.OADPhytoValidating.Id\r\n" +
            "    ,ValidationDate\r\n" +
            "    ,IsValidated\r\n" +
            "    ,PV.OADPhytoValidating.FarmId\r\n" +
            "    ,HarvestYearId\r\n" +
            "    ,OADPhytoKindId\r\n" +
            "    ,PrescriberId\r\n" +
            "    ,TechnicianId\r\n" +
            "    ,MeteusEmail\r\n" +
            "    ,MileosOrganismName\r\n" +
            "@FROM PV.OADPhytoValidating ";

            // PV.Farm is joined only in this case because the FarmGroupId condition added below
            // reads PV.Farm.FarmGroupId; both conditions must keep selecting the same case or the
            // query references an unjoined table.
            if (filter.FilterInfoLevels == FilterInfoLevels.Production && filter.SyncFilter.FarmGroupIds != null && filter.SyncFilter.FarmGroupIds.Any())
            {
                query += " INNER JOIN PV.Farm ON PV.Farm.FarmId = PV.OADPhytoValidating.FarmId ";
            }

            // The domain restriction is always present, so rows of other domains are never
            // returned, whatever the filter holds.
            query += " @WHERE PV.OADPhytoValidating.DomainId = @DomainId";


            // Only the Production information level applies the farm-group and harvest-year lists
            // carried by the sync filter; at any other level those lists are ignored.
            if (filter.FilterInfoLevels == FilterInfoLevels.Production)
            {
                if (filter.SyncFilter.FarmGroupIds.IsNotNullOrEmpty())
                {
                    query += " AND PV.Farm.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)";
                }

                if (filter.SyncFilter.HarvestYearIds.IsNotNullOrEmpty())
                {
                    query += " AND PV.OADPhytoValidating.HarvestYearId IN (SELECT Id FROM @HarvestYearIds)";
                }
            }

            // Every optional clause built here has a twin in CompleteLoadQueryParameters guarded
            // by the same test; a clause added without its parameter would fail when the command
            // runs.
            if (filter.FarmIds.IsNotNullOrEmpty())
            {
                query += " AND PV.OADPhytoValidating.FarmId IN (SELECT Id FROM @FarmIds) ";
            }

            if (filter.HarvestYearId.HasValue)
            {
                query += " AND PV.OADPhytoValidating.HarvestYearId = @HarvestYearId ";
            }

            if (filter.OADPhytoKind.HasValue)
            {
                query += " AND PV.OADPhytoValidating.OADPhytoKindId = @OADPhytoKindId ";
            }

            using (DataAccessSession<SqlDataExceptionHandler<OADPhytoValidating>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<OADPhytoValidating>>(connect, br))
            {
                using (DataAccessCommand cmd = dataAccessSession.CreateSqlCommand(query))
                {
                    // Parameters are attached only after the SQL text is final, since their
                    // presence mirrors the clauses that were appended.
                    CompleteLoadQueryParameters(cmd, filter);
                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            OADPhytoValidating item = new OADPhytoValidating();
                            item.Id = reader.GetEntityId("Id");
                            // With SyncAction.UpdateDatabase the result items carry only their Id
                            // and every other property keeps its default value.
                            if (syncAction != SyncAction.UpdateDatabase)
                            {
                                item.ValidationDate = reader.GetValue<System.DateTime>("ValidationDate");
                                // The column is read as a 16-bit integer and turned into a bool: 0
                                // gives false, while 1 or any other non-zero value gives true.
                                item.IsOADValidated = reader.GetValue<Int16>("IsValidated") != 0;
                                item.FarmId = reader.GetValue<Guid>("FarmId");
                                item.HarvestYearId = reader.GetValue<Guid>("HarvestYearId");
                                item.OADPhytoKindId = reader.GetValue<int>("OADPhytoKindId");
                                // Prescriber and technician are optional, so a database NULL
                                // becomes a null Guid? instead of failing the read.
                                item.PrescriberId = reader.GetNullableValue<Guid>("PrescriberId");
                                item.TechnicianId = reader.GetNullableValue<Guid>("TechnicianId");
                                item.MeteusEmail = reader.GetStringValue("MeteusEmail");
                                item.MileosOrganismName = reader.GetStringValue("MileosOrganismName");
                            }
                            result.Add(item);
                        }
                    }
                }

                // The session is completed only when no error was recorded in br during the read.
                if (br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
            return result;
        }

        private static void CompleteLoadQueryParameters(DataAccessCommand cmd, OADPhytoValidatingFilter filter)
        {
            if (filter.FarmIds.IsNotNullOrEmpty())
            {
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", filter.FarmIds));
            }

            if (filter.HarvestYearId.HasValue)
            {
                cmd.SetParam("@HarvestYearId", filter.HarvestYearId);
            }

            if (filter.OADPhytoKind.HasValue)
            {
                cmd.SetParam("@OADPhytoKindId", (int)filter.OADPhytoKind);
            }

            cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

            // Receives the table name, its Id column and the filter, after the filter's own
            // parameters are in place.
            SqlQueryService.CompleteQuery(cmd, "PV.OADPhytoValidating", "Id", null, filter);
            if (filter.FilterInfoLevels == FilterInfoLevels.Production)
            {
                if (filter.SyncFilter.FarmGroupIds.IsNotNullOrEmpty())
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", filter.SyncFilter.FarmGroupIds));
                }

                if (filter.SyncFilter.HarvestYearIds.IsNotNullOrEmpty())
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", filter.SyncFilter.HarvestYearIds));
                }
            }
        }

        /// <summary>
        /// A null or empty list returns at once, so neither the table nor the link table is
        /// touched. Rows are matched on Id and current DomainId; a row of another domain is left
        /// unchanged.
        /// </summary>
        public static void Update(List<OADPhytoValidating> oads, Lanlavik.Data.ConnectBase connect, BusinessResult br)
        {
            if (oads.IsNullOrEmpty())
            {
                return;
            }

            using (DataAccessSession<SqlDataExceptionHandler<OADPhytoValidating>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<OADPhytoValidating>>(connect, br))
            {
                // non : Id, DomainId
                string query =
                    "UPDATE PV.OADPhytoValidating\r\n" +
                    "SET\r\n" +
                    "    ValidationDate = @ValidationDate,\r\n" +
                    "    IsValidated = @IsValidated, \r\n" +
                    "    FarmId = @FarmId,\r\n" +
                    "    HarvestYearId = @HarvestYearId, \r\n" +
                    "    OADPhytoKindId = @OADPhytoKindId,\r\n" +
                    "    PrescriberId = @PrescriberId,\r\n" +
                    "    TechnicianId = @TechnicianId,\r\n" +
                    "    MeteusEmail = @MeteusEmail,\r\n" +
                    "    MileosOrganismName = @MileosOrganismName\r\n" +
                    " WHERE Id = @Id\r\n" +
                    "AND DomainId = @DomainId\r\n";

                // The domain id is fetched once and reused for every row of the batch.
                int domainId = SqlQueryService.GetCurrentDomainId();
                using (DataAccessCommand cmd = dataAccessSession.CreateSqlCommand(query))
                {
                    // Applied once to the shared command before the loop; the context parameter
                    // itself is re-added per row below.
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);
                    foreach (OADPhytoValidating oad in oads)
                    {
                        // ClearParams drops the previous row's values together with the context
                        // parameter, which is why AddContextParameter is called again on every
                        // iteration.
                        cmd.ClearParams();
                        SyncSqlQueryService.AddContextParameter(SyncConcept, cmd);

                        cmd.SetParam("@Id", oad.Id);
                        cmd.SetParam("@DomainId", domainId);
                        cmd.SetParam("@ValidationDate", oad.ValidationDate);
                        // The flag is written as 1 or 0, matching the integer read back in Load.
                        cmd.SetParam("@IsValidated", oad.IsOADValidated ? 1 : 0);
                        cmd.SetParam("@FarmId", oad.FarmId);
                        cmd.SetParam("@HarvestYearId", oad.HarvestYearId);
                        cmd.SetParam("@OADPhytoKindId", oad.OADPhytoKindId);
                        cmd.SetParam("@PrescriberId", oad.PrescriberId);
                        cmd.SetParam("@TechnicianId", oad.TechnicianId);
                        cmd.SetParam("@MeteusEmail", oad.MeteusEmail);
                        cmd.SetParam("@MileosOrganismName", oad.MileosOrganismName);

                        cmd.ExecuteNonQuery();
                    }
                }

                if (br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            // Runs in a session of its own after this one is disposed, with only the rows now
            // marked validated; unvalidated rows never remove existing farm/kind links.
            InitFarmURL(oads.Where(item => item.IsOADValidated).ToList(), connect, br);
        }

        /// <summary>
        /// The MERGE inserts one PV.OADPhytoKind_Farm row for each distinct farm and kind among the
        /// given ids that is not yet linked, and never updates or deletes links. Example: two
        /// validated rows for the same farm and kind in different harvest years collapse through
        /// GROUP BY into one source row, giving at most one insert.
        /// </summary>
        private static void InitFarmURL(List<OADPhytoValidating> oads, Lanlavik.Data.ConnectBase connect, BusinessResult br)
        {
            using (DataAccessSession<SqlDataExceptionHandler<OADPhytoValidating>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<OADPhytoValidating>>(connect, br))
            {
                // HOLDLOCK keeps the match-then-insert of MERGE under a range lock, so concurrent
                // calls do not insert the same farm/kind pair twice; the inner join restricts
                // sources to kinds present in PV_system.OADPhytoKind.
                string query =
                @"
MERGE INTO PV.OADPhytoKind_Farm WITH (HOLDLOCK) AS target
USING 
    (SELECT FarmId, PV.OADPhytoValidating.DomainId, OADPhytoKindId from PV.OADPhytoValidating 
    INNER JOIN PV_system.OADPhytoKind 
    ON  PV.OADPhytoValidating.OADPhytoKindId = PV_system.OADPhytoKind.Id
    WHERE PV.OADPhytoValidating.Id IN (SELECT Id FROM @Ids)
        AND PV.OADPhytoValidating.DomainId = @DomainId
    GROUP BY FarmId, PV.OADPhytoValidating.DomainId, OADPhytoKindId) as source 
ON target.FarmId = source.FarmId
AND target.OADPhytoKindId = source.OADPhytoKindId
WHEN NOT MATCHED BY TARGET THEN
    INSERT (FarmId, OADPhytoKindId, DomainId)
    VALUES (source.FarmId, source.OADPhytoKindId, source.DomainId);
";

                using (DataAccessCommand cmd = dataAccessSession.CreateSqlCommand(query))
                {
                    cmd.ClearParams();
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // The list is filtered on IsOADValidated again here, so only validated ids
                    // reach the MERGE whatever the caller passes.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", oads.Where(item => item.IsOADValidated).Select(item => item.Id)));
                    cmd.ExecuteNonQuery();
                }

                if (br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
        }

        /// <summary>
        /// Ajoute la liste des valorisations d'OAD
        /// </summary>
        /// <param name="oads">Records a ajouter</param>
        /// <param name="connect">Connexion à appliquer</param>
        /// <param name="br">BusinessResult associe</param>
        public static void Add(List<OADPhytoValidating> oads, Lanlavik.Data.ConnectBase connect, BusinessResult br)
        {
            if (oads.IsNullOrEmpty())
            {
                return;
            }

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<OADPhytoValidating>>(connect, br))
            {
                var query =
                @"
INSERT INTO PV.OADPhytoValidating
           (Id
           ,ValidationDate
           ,IsValidated
           ,DomainId
           ,FarmId
           ,HarvestYearId
           ,OADPhytoKindId
           ,PrescriberId
           ,TechnicianId
           ,MeteusEmail
           ,MileosOrganismName)
     VALUES
           (@Id
           ,@ValidationDate
           ,@IsValidated
           ,@DomainId
           ,@FarmId
           ,@HarvestYearId
           ,@OADPhytoKindId
           ,@PrescriberId
           ,@TechnicianId
           ,@MeteusEmail
           ,@MileosOrganismName)
";
                // One domain id is stamped on every inserted row; the Id comes from each item.
                int domainId = SqlQueryService.GetCurrentDomainId();
                using (var cmd = dataAccessSession.CreateSqlCommand(query))
                {
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);
                    foreach (OADPhytoValidating oad in oads)
                    {
                        cmd.ClearParams();
                        SyncSqlQueryService.AddContextParameter(SyncConcept, cmd);

                        cmd.SetParam("@Id", oad.Id);
                        cmd.SetParam("@ValidationDate", oad.ValidationDate);
                        // Unlike Update, the bool is handed to the parameter as is instead of
                        // being converted to 1 or 0.
                        cmd.SetParam("@IsValidated", oad.IsOADValidated);
                        cmd.SetParam("@DomainId", domainId);
                        cmd.SetParam("@FarmId", oad.FarmId);
                        cmd.SetParam("@HarvestYearId", oad.HarvestYearId);
                        cmd.SetParam("@OADPhytoKindId", oad.OADPhytoKindId);
                        cmd.SetParam("@PrescriberId", oad.PrescriberId);
                        cmd.SetParam("@TechnicianId", oad.TechnicianId);
                        cmd.SetParam("@MeteusEmail", oad.MeteusEmail);
                        cmd.SetParam("@MileosOrganismName", oad.MileosOrganismName);

                        cmd.ExecuteNonQuery();
                    }
                }

                if (br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            // Links for newly inserted validated rows are merged in a separate session once the
            // inserts are done.
            InitFarmURL(oads.Where(item => item.IsOADValidated).ToList(), connect, br);
        }

        /// <summary>
        /// Supprime les valorisations d'OAD avec les Id passés en parametre
        /// </summary>
        /// <param name="ids">Id des records a supprimer</param>
        /// <param name="connect">Connexion à appliquer</param>
        /// <param name="br">BusinessResult associe</param>
        public static void Delete(List<Guid> ids, Lanlavik.Data.ConnectBase connect, BusinessResult br)
        {
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<OADPhytoValidating>>(connect, br))
            {
                var query =
                @"DELETE                                
    PV.OADPhytoValidating
WHERE
        PV.OADPhytoValidating.Id IN (SELECT Id FROM @Ids) 
    AND PV.OADPhytoValidating.DomainId = @DomainId ";

                using (var cmd = dataAccessSession.CreateSqlCommand(query))
                {
                    cmd.ClearParams();
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));

                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                    cmd.ExecuteNonQuery();
                }

                if (br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
        }

        /// <summary>
        /// Sets IsValidated to 0 on the validations of the given kind and harvest year whose farm
        /// owns at least one of the given plots in that year. Example: plot P belongs to farm F in
        /// year Y, so F's validation for that kind in Y becomes unvalidated, while F's rows for
        /// other kinds or years keep their flag.
        /// </summary>
        public static void InvalidateFarmsByPlotIds(HashSet<Guid> ids, Guid harvestYearId, Common.Parcels.Plot.OADPhytoKind oad, Lanlavik.Data.ConnectBase connect, BusinessResult br)
        {
            using (DataAccessSession<SqlDataExceptionHandler<OADPhytoValidating>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<OADPhytoValidating>>(connect, br))
            {
                // A farm with several listed plots matches several times through the join, but
                // each validation row is still only set to 0.
                string query = @"UPDATE oad SET IsValidated = 0 
    FROM PV.OADPhytoValidating as oad
    INNER JOIN PV.Plot ON PV.Plot.FarmId = oad.FarmId AND PV.Plot.HarvestYearId = oad.HarvestYearId AND PV.Plot.DomainId = oad.DomainId
        WHERE PV.Plot.Id IN (SELECT Id From @PlotIds)
        AND oad.DomainId = @DomainId
        AND oad.HarvestYearId = @HarvestYearId
        AND oad.OADPhytoKindId = @oad;";

                using (DataAccessCommand cmd = dataAccessSession.CreateSqlCommand(query))
                {
                    cmd.ClearParams();
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@HarvestYearId", harvestYearId);
                    cmd.SetParam("@oad", (int)oad);
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", ids));

                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                    cmd.ExecuteNonQuery();
                }

                if (br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
        }

        /// <summary>
        /// Returns export data for the farms that own the given plots, keyed by technician id. The
        /// GROUP BY collapses several plots of one farm into a single row per technician and farm,
        /// and the ORDER BY makes each list come out in farm-name order.
        /// </summary>
        public static Dictionary<Guid, List<Lanlavik.PV.Common.Export.OADPhyto.OADPhytoValidatingExportInfos>> LoadExportInfos(HashSet<Guid> ids, Guid harvestYearId, Common.Parcels.Plot.OADPhytoKind oad, Lanlavik.Data.ConnectBase connect, BusinessResult br)
        {
            var result = new Dictionary<Guid, List<Lanlavik.PV.Common.Export.OADPhyto.OADPhytoValidatingExportInfos>>();

            // The technician is left-joined, so farms without one still appear, while the inner
            // joins on PV.Third and PV.City drop farms lacking either record.
            string query =
                @"
SELECT	Tech.Id,Tech.Name as NomTechnicien,Tech.FirstName as PrenomTechnicien, 
        Farm.NationalIdentification as SiretExploit,Farm.Name as NomExploit,
        Farm.PostalCode as CPExploit,FarmCity.Name as CityExploit, PV.Plot.FarmId
    FROM PV.OADPhytoValidating oad
        INNER JOIN PV.Plot ON PV.Plot.FarmId = oad.FarmId AND PV.Plot.HarvestYearId = oad.HarvestYearId AND PV.Plot.DomainId = oad.DomainId
        INNER JOIN PV.Third as Farm ON Farm.Id = oad.FarmId AND Farm.DomainId = oad.DomainId
        LEFT OUTER JOIN PV.Third as Tech ON Oad.TechnicianId = Tech.Id AND Tech.DomainId = oad.DomainId
        INNER JOIN PV.City  as FarmCity ON FarmCity.Id = Farm.CityId AND FarmCity.DomainId = oad.DomainId
            WHERE oad.DomainId = @DomainId
                AND PV.Plot.Id IN (SELECT Id From @PlotIds)
                AND oad.HarvestYearId = @HarvestYearId
                AND oad.OADPhytoKindId = @oad
          GROUP BY Tech.Id,Tech.Name,Tech.FirstName,Farm.NationalIdentification,Farm.Name,Farm.PostalCode,FarmCity.Name,PV.Plot.FarmId
          ORDER BY Tech.Name ASC , Farm.Name ASC;";

            using (DataAccessSession<SqlDataExceptionHandler<OADPhytoValidating>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<OADPhytoValidating>>(connect, br))
            {
                using (DataAccessCommand cmd = dataAccessSession.CreateSqlCommand(query))
                {
                    cmd.ClearParams();
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@HarvestYearId", harvestYearId);
                    cmd.SetParam("@oad", (int)oad);
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", ids));

                    using (Lanlavik.Data.SqlClient.DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Lanlavik.PV.Common.Export.OADPhyto.OADPhytoValidatingExportInfos item = new Lanlavik.PV.Common.Export.OADPhyto.OADPhytoValidatingExportInfos();
                            // Built as last name, a space, then first name.
                            item.TechnicianName = reader.GetStringValue("NomTechnicien") + " " + reader.GetStringValue("PrenomTechnicien");
                            // A missing technician reads as Guid.Empty, so all farms without a
                            // technician are grouped under that single key.
                            item.TechnicianId = reader.GetValue<Guid>("Id", Guid.Empty);
                            item.FarmCity = reader.GetStringValue("CityExploit");
                            item.FarmName = reader.GetStringValue("NomExploit");
                            item.FarmPostalCode = reader.GetStringValue("CPExploit");
                            item.FarmSiret = reader.GetStringValue("SiretExploit");
                            item.FarmId = reader.GetGuidValue("FarmId");
                            // Grows the list of an existing technician key or starts a new
                            // one-element list.
                            if (result.ContainsKey(item.TechnicianId))
                            {
                                result[item.TechnicianId].Add(item);
                            }
                            else
                            {
                                result.Add(item.TechnicianId, new List<Lanlavik.PV.Common.Export.OADPhyto.OADPhytoValidatingExportInfos>() { item });
                            }
                        }
                    }
                }

                if (br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Enables or disables the scheduled export of each given kind. The session uses
        /// TransactionScopeOption.RequiresNew, so its work commits or rolls back apart from any
        /// ambient transaction. Only FOADPhyto, LOADPhyto and ZNT have an export kind; any other
        /// value maps to Empty and is skipped.
        /// </summary>
        public static void UpdateScheduledTask(List<Common.Parcels.Plot.OADPhytoKind> oads, bool isActive, Lanlavik.Data.ConnectBase connect, BusinessResult br)
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, System.Transactions.TransactionScopeOption.RequiresNew, br))
            {
                foreach (var oad in oads)
                {
                    Lanlavik.PV.Common.Export.IeExportKind exportKind;

                    switch (oad)
                    {
                        case Common.Parcels.Plot.OADPhytoKind.FOADPhyto:
                            exportKind = Common.Export.IeExportKind.FOADPhyto;
                            break;
                        case Common.Parcels.Plot.OADPhytoKind.LOADPhyto:
                            exportKind = Common.Export.IeExportKind.LOADPhyto;
                            break;
                        case Common.Parcels.Plot.OADPhytoKind.ZNT:
                            exportKind = Common.Export.IeExportKind.ZNT;
                            break;
                        default:
                            exportKind = Common.Export.IeExportKind.Empty;
                            break;
                    }

                    if (exportKind != Common.Export.IeExportKind.Empty)
                    {
                        // The session's connection is handed over as a
                        // Lanlavik.Progiciel.Data.Connect so that the settings and planification
                        // loads and saves share it.
                        CompleteAndSaveExportParameter(exportKind, isActive, br, dataAccessSession.Connection as Lanlavik.Progiciel.Data.Connect);
                        // The first failing kind ends the loop and returns before Complete, so
                        // none of the changes made in this session are committed.
                        if (!br.IsSuccess)
                        {
                            return;
                        }
                    }
                }

                if (br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
        }

        /// <summary>
        /// Loads the export parameters for the kind, with their settings and planification, sets
        /// auto-launch, the launching third and the next run time, then saves settings and
        /// planification. Every step's result is merged into businessResult, and the method stops
        /// before saving when a load fails or returns no value.
        /// </summary>
        private static void CompleteAndSaveExportParameter(Common.Export.IeExportKind exportKind, bool isActive, BusinessResult businessResult, Lanlavik.Progiciel.Data.Connect connect)
        {
            // Recuperation des params dernieres synchro
            var parameters = IEDalService.LoadExportParameter(new Guid(exportKind.GetDataValue()), new IEFilter(), new FunctionManager());

            businessResult.Merge(parameters);

            if (!businessResult.IsSuccess || parameters.Value == null)
            {
                return;
            }

            // The value of this load is not used directly; a failure it reports is caught by the
            // IsSuccess check after the planification load.
            businessResult.Merge(IEDalService.LoadIESettingsWithoutPlanif(parameters.Value, connect));

            var planif = IEDalService.LoadIEPlanification(parameters.Value, connect);
            businessResult.Merge(planif);

            if (!businessResult.IsSuccess || planif.Value == null)
            {
                return;
            }

            // isActive decides whether the task launches automatically; the rest of the schedule
            // is rewritten either way.
            parameters.Value.IsAutoLaunch = isActive;

            // On recupere le téchnicien admin id 1
            var firstAdmin = PVUserDirectoryService.GetFirstAdminUserId(connect, null);
            businessResult.Merge(firstAdmin);
            // Returns early without saving when the lookup fails.
            if (!businessResult.IsSuccess)
            {
                return;
            }

            // The admin lookup result is indexed by "ThirdId", and that id becomes the third that
            // launches the task.
            parameters.Value.IESettings.LaunchingThirdId = firstAdmin.Value["ThirdId"];

            DateTime now = DateTime.Now;
            string providerClientId = null;

            // Each kind gets its own run time based on the current local time, and only ZNT and
            // LOADPhyto pass the installed licence's provider client id to the planification save;
            // for FOADPhyto it stays null.
            switch (exportKind)
            {
                case Common.Export.IeExportKind.ZNT:
                    parameters.Value.ScheduleTaskSettingHour = new DateTime(now.Year, now.Month, now.Day, 21, 30, 0);
                    providerClientId = Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.InstalledLicence.ProviderClientId;
                    break;
                case Common.Export.IeExportKind.FOADPhyto:
                    // Always the next day at 01:30: a call at 15:00 or at 00:10 both give 01:30 on
                    // the following date.
                    parameters.Value.ScheduleTaskSettingHour = now.Date.AddDays(1).AddHours(1).AddMinutes(30);
                    break;
                case Common.Export.IeExportKind.LOADPhyto:
                    parameters.Value.ScheduleTaskSettingHour = new DateTime(now.Year, now.Month, now.Day, 22, 0, 0);
                    // A date from the end of August through September, compared on date only,
                    // pushes the run to October 1 at 22:00 of the same year; a call in
                    // mid-September therefore gives October 1 at 22:00 instead of 22:00 that day.
                    if (parameters.Value.ScheduleTaskSettingHour.IsBetween(new DateTime(now.Year, 08, 31), new DateTime(now.Year, 09, 30), DateComparisonType.DateOnly))
                    {
                        parameters.Value.ScheduleTaskSettingHour = new DateTime(now.Year, 10, 1, 22, 0, 0);
                    }
                    providerClientId = Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.InstalledLicence.ProviderClientId;
                    break;
                default:
                    break;
            }

            // Both saves are attempted and their outcomes merged into businessResult for the
            // caller.
            businessResult.Merge(IEDalService.SaveIESettings(parameters.Value, connect));
            businessResult.Merge(IEDalService.SaveIEPlanification(parameters.Value, new IEFilter(), connect, providerClientId));
        }

        /// <summary>
        /// Builds a ';'-separated list of the distinct e-mail addresses of technicians tied to
        /// non-validated rows of the given kind and harvest year. With no matching rows the result
        /// is an empty string.
        /// </summary>
        public static string GetMailRecipientLogError(Common.Parcels.Plot.OADPhytoKind oad, Guid harvestYearId, BusinessResult businessResult)
        {
            var result = string.Empty;
            var sb = new StringBuilder();

            string query =
            @" SELECT PV.Third.EmailAddress 
FROM PV.OADPhytoValidating
INNER JOIN PV.Third ON PV.OADPhytoValidating.TechnicianId = PV.Third.Id AND PV.Third.DomainId = PV.OADPhytoValidating.DomainId
WHERE PV.OADPhytoValidating.DomainId = @DomainId
AND PV.OADPhytoValidating.IsValidated = 0
AND PV.OADPhytoValidating.HarvestYearId = @HarvestYearId
AND PV.OADPhytoValidating.OADPhytoKindId = @OAD
GROUP BY EmailAddress";

            // This session is opened without an explicit connection, unlike the other methods.
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                using (DataAccessCommand cmd = dataAccessSession.CreateSqlCommand(query))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@HarvestYearId", harvestYearId);
                    cmd.SetParam("@OAD", (int)oad);

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each address is appended with a trailing ';', so the built string
                            // always ends with a separator before ReplaceLast is applied.
                            sb.Append(reader.GetStringValue("EmailAddress") + ";");
                        }
                    }
                }

                result = sb.ToString().ReplaceLast(";", " ");

                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Returns, for each requested farm that has links in PV.OADPhytoKind_Farm, the list of its
        /// linked kinds with a URL for each. Farms without links are absent from the dictionary
        /// rather than mapped to an empty list.
        /// </summary>
        public static Dictionary<Guid, List<OADPhytoKindFarm>> LoadOADPhytoUrl(List<Guid> farmIds, BusinessResult businessResult, ConnectBase connection)
        {
            var query =
                @"SELECT PV.OADPhytoKind_Farm.FarmId
,PV.OADPhytoKind_Farm.OADPhytoKindId 
FROM PV.OADPhytoKind_Farm
WHERE PV.OADPhytoKind_Farm.DomainId = @DomainId
AND PV.OADPhytoKind_Farm.FarmId IN (SELECT Id FROM @FarmIds)";

            var result = new Dictionary<Guid, List<OADPhytoKindFarm>>();
            var resultList = new List<OADPhytoKindFarm>();
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connection, businessResult))
            {
                using (var cmd = dataAccessSession.CreateSqlCommand(query))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The first row seen for a farm creates its list; later rows for that
                            // farm append to it.
                            Guid key = reader.GetValue<Guid>("FarmId");

                            if (!result.ContainsKey(key))
                            {
                                result[key] = new List<OADPhytoKindFarm>();
                            }

                            Common.Parcels.Plot.OADPhytoKind kind = (Common.Parcels.Plot.OADPhytoKind)reader.GetValue<int>("OADPhytoKindId");
                            // The URL depends on the kind and on the current service context's
                            // country and two-letter language code, so the same link can give
                            // different URLs in different contexts.
                            string url = OADPhytoRule.GetUrl(kind, Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.Country, Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.Language.TwoLetterISOLanguageName);

                            var item = new OADPhytoKindFarm()
                            {
                                Kind = kind,
                                Url = url,
                                FarmId = key
                            };

                            result[key].Add(item);

                            if (kind == Common.Parcels.Plot.OADPhytoKind.FOADPhyto)
                            {
                                resultList.Add(item);
                            }
                        }
                    }

                    if (businessResult.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the national identification of the prescriber on the row for this farm, harvest
        /// year and kind. With no matching row, or no prescriber, the result stays the empty
        /// string; if several rows match, the last one read wins.
        /// </summary>
        public static string GetNationalIdentificationPrescriber(Guid farmId
            , Guid harvestYearId
            , Common.Parcels.Plot.OADPhytoKind kind
            , BusinessResult businessResult
            , Lanlavik.Data.ConnectBase connection)
        {
            string result = string.Empty;

            string query = @"
SELECT 
PV.Third.NationalIdentification
FROM PV.Third
INNER JOIN PV.OADPhytoValidating ON PV.Third.Id = PV.OADPhytoValidating.PrescriberId
    AND PV.Third.DomainId = PV.OADPhytoValidating.DomainId
WHERE PV.OADPhytoValidating.DomainId = @DomainId
AND PV.OADPhytoValidating.FarmId = @FarmId
AND PV.OADPhytoValidating.HarvestYearId = @HarvestYearId
AND PV.OADPhytoValidating.OADPhytoKindId = @OADPhytoKindId";

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connection, businessResult))
            {
                using (var cmd = dataAccessSession.CreateSqlCommand(query))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@FarmId", farmId);
                    cmd.SetParam("@HarvestYearId", harvestYearId);
                    cmd.SetParam("@OADPhytoKindId", (int)kind);

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result = reader.GetStringValue("NationalIdentification");
                        }
                    }

                    if (businessResult.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes every farm/kind link of the listed farms in the current domain, regardless of
        /// kind; the validation rows themselves are not touched.
        /// </summary>
        public static void DeleteOADPhytoKindFarm(List<Guid> farmIds, Lanlavik.Data.ConnectBase connect, BusinessResult br)
        {
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<OADPhytoValidating>>(connect, br))
            {
                var query =
                @"DELETE                                
    PV.OADPhytoKind_Farm
WHERE
        PV.OADPhytoKind_Farm.FarmId IN (SELECT Id FROM @FarmIds) 
    AND PV.OADPhytoKind_Farm.DomainId = @DomainId ";

                using (var cmd = dataAccessSession.CreateSqlCommand(query))
                {
                    cmd.ClearParams();
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));

                    cmd.ExecuteNonQuery();
                }

                if (br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
        }

        /// <summary>
        /// Deletes all validation rows of the listed harvest years in the current domain. The list
        /// is checked with ParameterHelper.CheckNullParameter before any session opens, and the
        /// method creates and returns its own BusinessResult instead of receiving one.
        /// </summary>
        public static BusinessResult DeleteOADPhytoValidatingsFromHarvestYears(List<Guid> harvestYearIds
            , Lanlavik.Data.ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(harvestYearIds, "harvestYearIds");

            BusinessResult result = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandler<OADPhytoValidating>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<OADPhytoValidating>>(connect, result))
            {

                // Only PV.OADPhytoValidating is cleared; links in PV.OADPhytoKind_Farm are not
                // harvest-year specific and stay in place.
                string query =
                    @"DELETE PV.OADPhytoValidating
                            WHERE PV.OADPhytoValidating.HarvestYearId IN (SELECT Id FROM @HarvestYearIds)
                              AND PV.OADPhytoValidating.DomainId = @DomainId;";

                using (var cmd = dataAccessSession.CreateSqlCommand(query))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));

                    cmd.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
            return result;
        }
    }
}
