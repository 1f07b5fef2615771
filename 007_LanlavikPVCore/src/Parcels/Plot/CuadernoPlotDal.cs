/*
 * Persists the per-plot Cuaderno record and its list of cover kinds for the current domain. Merge
 * loads the plots that carry a CuadernoPlot into a temp table on the session's connection and
 * upserts them into PV.CuadernoPlot with a single MERGE. It then replaces cover kinds by deleting
 * the rows of every passed plot and inserting the current ones. Delete removes cover kinds before
 * the plot rows, and LoadCoverKinds reads them back grouped by plot on a connection of its own.
 * Each write step opens its own DataAccessSession and completes it only while the BusinessResult
 * still reports success.
 */
using System.Linq;
using System.Collections.Generic;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public static class CuadernoPlotDal
    {
        /// <summary>
        /// One row per plot; GetTempTable re-binds the parameters for each plot, so this statement
        /// runs once per row on a reused command.
        /// </summary>
        private const string _populateTempTableQuery = @"
INSERT INTO #CP
(PlotId, DomainId, AgriculturalActivityDetailId, SustainableManagement, CuadernoCropKindId)
VALUES (@PlotId, @DomainId, @AgriculturalActivityDetailId, @SustainableManagement, @CuadernoCropKindId);";

        /// <summary>
        /// Upsert keyed on DomainId plus PlotId: unknown pairs are inserted and known ones get
        /// their three data columns overwritten. HOLDLOCK holds the key-range locks until the
        /// transaction ends, so two concurrent merges cannot both take the insert branch for the
        /// same key.
        /// </summary>
        private const string _mergeQuery = @"
MERGE INTO PV.CuadernoPlot WITH (HOLDLOCK) CuadernoPlot
USING #CP AS SOURCE
ON (SOURCE.DomainId = CuadernoPlot.DomainId AND SOURCE.PlotId = CuadernoPlot.PlotId)
WHEN NOT MATCHED BY TARGET THEN
    INSERT (PlotId, DomainId, AgriculturalActivityDetailId, SustainableManagement, CuadernoCropKindId)
    VALUES (PlotId, DomainId, AgriculturalActivityDetailId, SustainableManagement, CuadernoCropKindId)
WHEN MATCHED THEN
    UPDATE SET
    AgriculturalActivityDetailId = SOURCE.AgriculturalActivityDetailId,
    SustainableManagement = SOURCE.SustainableManagement,
    CuadernoCropKindId = SOURCE.CuadernoCropKindId
;";

        private const string _deleteQuery = @"
DELETE FROM PV.CuadernoPlot
WHERE PlotId IN (SELECT Id FROM @PlotIds)
    AND DomainId = @DomainId;";

        private const string _deleteCoverKindQuery = @"
DELETE FROM PV.CuadernoPlot_CoverKind
WHERE PlotId IN (SELECT Id FROM @PlotIds)
    AND DomainId = @DomainId;";

        /// <summary>
        /// Inserts a single cover kind link; AddCoverKinds runs it once per plot and cover kind
        /// pair.
        /// </summary>
        private const string _addCoverKindsQuery = @"
INSERT INTO PV.CuadernoPlot_CoverKind (PlotId, CoverKindId, DomainId)
VALUES (@PlotId, @CoverKindId, @DomainId)";

        /// <summary>
        /// Plots without a CuadernoPlot are left out of the merge, but their ids still go to
        /// DeleteCoverKinds. Example: with plot A (with CuadernoPlot) and plot B (without), only A
        /// is merged, the cover kinds of both A and B are deleted, and only A's are inserted again.
        /// </summary>
        public static void Merge(IEnumerable<Common.Parcels.Plot.Plot> plots, Lanlavik.Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            // When no plot carries a CuadernoPlot, nothing is written, not even the cover-kind
            // deletion.
            if (!plots.Any(item => item.CuadernoPlot != null))
            {
                return;
            }

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                // The temp table exists only on this session's connection, so the MERGE must run
                // in the same session and before the using block disposes the table.
                using (TempTable tmpTable = GetTempTable(session, plots))
                {
                    using (DataAccessCommand command = session.CreateSqlCommand(_mergeQuery))
                    {
                        command.ExecuteNonQuery();
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            // Cover kinds are replaced wholesale: a delete for every passed id, then an insert of
            // the current lists. Each call uses its own session and checks businessResult itself.
            DeleteCoverKinds(plots.Select(p => p.Id), connect, businessResult);
            AddCoverKinds(plots, connect, businessResult);
        }

        internal static void AddCoverKinds(IEnumerable<Common.Parcels.Plot.Plot> plots, ConnectBase connectLocal, BusinessResult businessResult)
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connectLocal, businessResult))
            {
                // The null-conditional chain skips plots whose CuadernoPlot or CoverKindIds is
                // null, and plots whose list is empty. No de-duplication happens here, so an id
                // that appears twice is inserted twice.
                foreach (var plot in plots.Where(p => p.CuadernoPlot?.CoverKindIds?.Count > 0))
                {
                    foreach (var coverKindId in plot.CuadernoPlot.CoverKindIds)
                    {
                        // A fresh command per pair keeps the parameters of different rows apart.
                        using (DataAccessCommand command = session.CreateSqlCommand(_addCoverKindsQuery))
                        {
                            command.SetParam("@PlotId", plot.Id);
                            // Cover kind ids are sent as int, while LoadCoverKinds reads the
                            // column back as short.
                            command.SetParam("@CoverKindId", (int)coverKindId);
                            command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            command.ExecuteNonQuery();
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        internal static void DeleteCoverKinds(IEnumerable<System.Guid> plotIds, ConnectBase connectLocal, BusinessResult businessResult)
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connectLocal, businessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(_deleteCoverKindQuery))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.ExecuteNonQuery();
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        internal static void Delete(HashSet<System.Guid> plotIds, ConnectBase connectLocal, BusinessResult businessResult)
        {
            // Nothing is deleted if an earlier step has already failed.
            if (!businessResult.IsSuccess)
            {
                return;
            }

            // Cover kinds go first, in their own session. The CuadernoPlot delete below still runs
            // after a failure there, but its session is then not completed.
            DeleteCoverKinds(plotIds, connectLocal, businessResult);

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connectLocal, businessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(_deleteQuery))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.ExecuteNonQuery();
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        public static Dictionary<System.Guid, List<short>> LoadCoverKinds(IEnumerable<System.Guid> plotIds, ConnectBase connect, BusinessResult businessResult)
        {
            var result = new Dictionary<System.Guid, List<short>>();

            // For input that IsNullOrEmpty rejects, an empty dictionary is returned and no query
            // is sent.
            if(plotIds.IsNullOrEmpty())
            {
                return result;
            }

            // Every requested id first gets an empty list, so ids without cover kinds still appear
            // in the result. A repeated id makes Dictionary.Add throw ArgumentException.
            foreach(var id in plotIds)
            {
                result.Add(id, new List<short>());
            }

            // The $ prefix interpolates nothing here; @DomainId and @PlotIds are bound as
            // parameters further down.
            string query = $@"
                            SELECT 
                                CP_CK.PlotId, 
                                CP_CK.CoverKindId
                            FROM 
                                PV.CuadernoPlot_CoverKind CP_CK
                            WHERE 
                                CP_CK.DomainId = @DomainId
                            AND CP_CK.PlotId IN (SELECT Id FROM @PlotIds);";

            // On force la création d'une nouvelle connexion. L'objet connect passé à la méthode est ouverte et fermé dans la transaction.
            // Cela provoque un problème lors de la lecture de la requête
            using (TransactionScope txScope = new TransactionScope(TransactionScopeOption.Suppress))
            {
                // With the ambient transaction suppressed, the connection opened here is not
                // enlisted in a TransactionScope the caller may have open.
                using(Lanlavik.Progiciel.Data.Connect connectLocal = new Lanlavik.Progiciel.Data.Connect())
                {
                    connectLocal.Open();

                    using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connectLocal, businessResult))
                    {
                        using (DataAccessCommand command = session.CreateSqlCommand(query))
                        {
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));

                            using (DataAccessReaderResult dataReader = command.ExecuteReader())
                            {
                                while(dataReader.Read())
                                {
                                    var plotId = dataReader.GetValue<System.Guid>("PlotId");
                                    var coverKindId = dataReader.GetValue<short>("CoverKindId");

                                    // Rows for ids that were not requested are ignored. Example:
                                    // for ids {A, B} and rows (A, 2) and (A, 5), the result is A
                                    // -> [2, 5] and B -> [].
                                    if(result.ContainsKey(plotId))
                                    {
                                        result[plotId].Add(coverKindId);
                                    }
                                }
                            }
                            if (businessResult.IsSuccess)
                            {
                                session.Complete();
                            }
                        }
                    }
                }
            }

            return result;
        }

        private static TempTable GetTempTable(DataAccessSession<SqlDataExceptionHandler<object>> session, IEnumerable<Common.Parcels.Plot.Plot> plots)
        {
            // The column types match the parameters bound below: SMALLINT for both ids and BIT for
            // the flag. The caller owns the returned table and must dispose it after the MERGE.
            TempTable tmpTable = new TempTable(session.Connection, "#CP",
@"
PlotId UNIQUEIDENTIFIER,
DomainId INT,
AgriculturalActivityDetailId SMALLINT, 
SustainableManagement BIT,
CuadernoCropKindId SMALLINT");

            using (DataAccessCommand command = session.CreateSqlCommand(_populateTempTableQuery))
            {
                foreach (var plot in plots.Where(item => item.CuadernoPlot != null))
                {
                    // The command is reused across plots, so the parameters of the previous row
                    // are cleared before binding.
                    command.ClearParams();
                    command.SetParam("@PlotId", plot.Id);
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@AgriculturalActivityDetailId", plot.CuadernoPlot.AgriculturalActivityDetailId);
                    command.SetParam("@SustainableManagement", plot.CuadernoPlot.SustainableManagement);
                    // NotSet is stored as NULL; any other value is written as its numeric enum
                    // value narrowed to short.
                    short? CuadernoCropKindId = null;
                    if (plot.CuadernoPlot.CuadernoCropKind != CuadernoCropKind.NotSet)
                    {
                        CuadernoCropKindId = (short)EnumHelper.GetNumericValue(plot.CuadernoPlot.CuadernoCropKind);
                    }
                    command.SetParam("@CuadernoCropKindId", CuadernoCropKindId);
                    command.ExecuteNonQuery();
                }
            }
            return tmpTable;
        }
    }
}
