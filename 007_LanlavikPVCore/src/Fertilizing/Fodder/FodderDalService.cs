/*
 * Reads and writes fodder rows in the PV.Fodder table, and every statement is limited to the
 * current domain through the DomainId parameter. Each method opens its own DataAccessSession
 * around a new BusinessResult and runs one parameterized command. It calls Complete on the session
 * only while that result still reports success, then returns the result. LoadFodders builds its
 * query from the constants at the end of the class and appends harvest year and farm clauses on
 * demand. AddFodder and UpdateFodder take the harvest year and farm from the filter rather than
 * from the fodder, and DeleteFodders passes an optional ConnectBase to its session.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing.Fodder;

namespace Lanlavik.PV.Core.Fertilizing.Fodder
{
    ///<summary>
    /// Classe Fourrage
    ///</summary>
    public static class FodderDalService
    {
        /// <summary>
        /// Charge les fourrages existants
        /// </summary>
        /// <param name="filter">Filtre de chargement</param>
        public static BusinessResult<FodderCollection> LoadFodders(FodderFilter filter)
        {
            // The session is given this result, and IsSuccess is read after the query to decide
            // whether to publish the collection and complete the session.
            BusinessResult<FodderCollection> businessResult = new BusinessResult<FodderCollection>();
            // Value is assigned from this variable only on success, so a failed load leaves Value
            // unassigned here.
            FodderCollection fodders = null;
            // The generic SqlDataExceptionHandler<object> is used here, not an entity-specific
            // handler like the fertilizer delivery ones.
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataSession = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                string sql = SQL_LOAD_FODDERS;

                // A null filter throws NullReferenceException on this line. An unset or empty Guid
                // leaves its clause out, so the query is not narrowed on that column. Example:
                // HarvestYearId set and FarmId null gives "... WHERE DomainId = @DomainId AND
                // HarvestYearId = @HarvestYearId ".
                if (
                    filter.HarvestYearId != null
                    && filter.HarvestYearId != Guid.Empty
                   )
                { sql += SQL_LOAD_FODDERS_HARVEST_YEAR_ID; }

                if (
                    filter.FarmId != null
                    && filter.FarmId != Guid.Empty
                   )
                { sql += SQL_LOAD_FODDERS_FARM_ID; }

                using (DataAccessCommand cmd = dataSession.CreateSqlCommand(sql))
                {
                    // These tests repeat the ones used to build the SQL text so that each
                    // placeholder gets exactly one parameter. If one set of tests changes without
                    // the other, the command ends up with an undeclared or an unused parameter.
                    if (
                        filter.HarvestYearId != null
                        && filter.HarvestYearId != Guid.Empty
                       )
                    { cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.HarvestYearId.Value)); }

                    if (
                        filter.FarmId != null
                        && filter.FarmId != Guid.Empty
                       )
                    { cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", filter.FarmId.Value)); }

                    // @DomainId is always added because the base query always filters on it.
                    // CreateDomainIdParameter takes no argument, so the domain value comes from
                    // SqlQueryService itself.
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    using (var drResult = cmd.ExecuteReader())
                    {
                        // The collection is created only once the reader has opened, so a query
                        // with no matching rows still yields an empty collection rather than null.
                        fodders = new FodderCollection();
                        while (drResult.Read() == true)
                        {
                            // FodderCodeId is stored as an int and cast to FodderCode. Surface, N,
                            // P and StandardYield use the nullable readers so that a SQL NULL
                            // becomes a null property.
                            var fodder = new Common.Fertilizing.Fodder.Fodder()
                            {
                                Id = SqlQueryService.GetGuidFromDataReader(drResult, "Id"),
                                FodderKindId = SqlQueryService.GetGuidFromDataReader(drResult, "FodderKindId"),
                                DryMatter = SqlQueryService.GetDecimalFromDataReader(drResult, "DryMatter"),
                                Quantity = SqlQueryService.GetDecimalFromDataReader(drResult, "Quantity"),
                                FodderCodeId = (FodderCode)SqlQueryService.GetInt32FromDataReader(drResult, "FodderCodeId"),

                                Surface = SqlQueryService.GetNullableDecimalFromDataReader(drResult, "Surface"),
                                N = SqlQueryService.GetNullableDecimalFromDataReader(drResult, "N"),
                                P = SqlQueryService.GetNullableDecimalFromDataReader(drResult, "P"),
                                StandardYield = SqlQueryService.GetNullableIntFromDataReader(drResult, "StandardYield")
                            };

                            fodders.Add(fodder);
                        }
                    }
                }

                // When the result reports failure, Complete is skipped, the session is disposed
                // without it, and the collection is not published.
                if (businessResult.IsSuccess)
                {
                    businessResult.Value = fodders;
                    dataSession.Complete();
                }
            }

            return businessResult;
        }

        public static BusinessResult AddFodder(FodderFilter filter, Common.Fertilizing.Fodder.Fodder fodder)
        {
            // Only fodder is checked here; filter is dereferenced further down without a check.
            ParameterHelper.CheckNullParameter(fodder, nameof(fodder));

            BusinessResult businessResult = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataSession = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                //Le fourrage est dans la table des fourrage en cours d’édition : PV.Fodder
                string sql = @"INSERT INTO PV.Fodder ( PV.Fodder.Id
                                                                , PV.Fodder.DomainId
                                                                , PV.Fodder.FodderKindId
                                                                , PV.Fodder.Quantity
                                                                , PV.Fodder.DryMatter
                                                                , PV.Fodder.FodderCodeId
                                                                , PV.Fodder.Surface
                                                                , PV.Fodder.N
                                                                , PV.Fodder.P
                                                                , PV.Fodder.StandardYield
                                                                , PV.Fodder.HarvestYearId
                                                                , PV.Fodder.FarmId)
                                        VALUES (@Id
                                                , @DomainId
                                                , @FodderKindId
                                                , @Quantity
                                                , @DryMatter
                                                , @FodderCodeId
                                                , @Surface
                                                , @N
                                                , @P
                                                , @StandardYield
                                                , @HarvestYearId
                                                , @FarmId);";

                using (DataAccessCommand cmd = dataSession.CreateSqlCommand(sql))
                {
                    // Id comes from the fodder, so the caller chooses the primary key.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", fodder.Id));
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FodderKindId", fodder.FodderKindId));
                    cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Quantity", fodder.Quantity));
                    cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@DryMatter", fodder.DryMatter));
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@FodderCodeId", (int)fodder.FodderCodeId));

                    cmd.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@Surface", fodder.Surface));
                    cmd.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@N", fodder.N));
                    cmd.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@P", fodder.P));
                    cmd.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@StandardYield", fodder.StandardYield));
                    // HarvestYearId.Value and FarmId.Value throw InvalidOperationException when
                    // the filter leaves them null, so callers must set both. These two columns are
                    // filled from the filter, not from the fodder.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.HarvestYearId.Value));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", filter.FarmId.Value));


                    // The returned row count is ignored; success is judged only by businessResult
                    // below.
                    cmd.ExecuteNonQuery();
                }

                if (businessResult.IsSuccess)
                {
                    dataSession.Complete();
                }
            }

            return businessResult;

        }

        public static BusinessResult UpdateFodder(FodderFilter filter, Common.Fertilizing.Fodder.Fodder fodder)
        {
            // As in AddFodder, filter is not checked, and its HarvestYearId and FarmId must both
            // be set.
            ParameterHelper.CheckNullParameter(fodder, nameof(fodder));

            BusinessResult businessResult = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataSession = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                // The WHERE clause matches domain, id, harvest year and farm together, so a fodder
                // stored under another year or farm than the filter's is left unchanged.
                // HarvestYearId and FarmId are never rewritten by this statement.
                string sql = @"UPDATE PV.Fodder
                                            SET PV.Fodder.FodderKindId = @FodderKindId
                                                , PV.Fodder.Quantity = @Quantity
                                                , PV.Fodder.DryMatter = @DryMatter
                                                , PV.Fodder.FodderCodeId = @FodderCodeId
                                                , PV.Fodder.Surface = @Surface
                                                , PV.Fodder.N = @N
                                                , PV.Fodder.P = @P
                                                , PV.Fodder.StandardYield = @StandardYield
                                            WHERE PV.Fodder.DomainId = @DomainId
                                                AND PV.Fodder.Id = @Id
                                                AND PV.Fodder.HarvestYearId = @HarvestYearId
                                                AND PV.Fodder.FarmId = @FarmId";

                using (DataAccessCommand cmd = dataSession.CreateSqlCommand(sql))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", fodder.Id));
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FodderKindId", fodder.FodderKindId));
                    cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Quantity", fodder.Quantity));
                    cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@DryMatter", fodder.DryMatter));
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@FodderCodeId", (int)fodder.FodderCodeId));

                    cmd.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@Surface", fodder.Surface));
                    cmd.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@N", fodder.N));
                    cmd.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@P", fodder.P));
                    cmd.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@StandardYield", fodder.StandardYield));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.HarvestYearId.Value));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", filter.FarmId.Value));

                    // The affected row count is discarded, so this method itself does not treat an
                    // update that matched no row as an error.
                    cmd.ExecuteNonQuery();
                }

                if (businessResult.IsSuccess)
                {
                    dataSession.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Ids that are unknown or belong to another domain are skipped by the WHERE clause, and an
        /// empty sequence deletes nothing.
        /// </summary>
        public static BusinessResult DeleteFodders(IEnumerable<Guid> fodderIds, ConnectBase connect = null)
        {
            ParameterHelper.CheckNullParameter(fodderIds, nameof(fodderIds));

            BusinessResult businessResult = new BusinessResult();

            // connect goes to the session constructor; the other methods use the overload without
            // it.
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                string sql = @"DELETE FROM PV.Fodder
                                            WHERE PV.Fodder.DomainId = @DomainId
                                                AND PV.Fodder.Id IN (SELECT Id FROM @FodderIds)";

                using (DataAccessCommand cmd = dataSession.CreateSqlCommand(sql))
                {
                    // The ids travel as one table-valued parameter read by the subquery, so the
                    // statement text stays the same whatever the number of ids. A duplicate id
                    // still matches its row only once.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FodderIds", fodderIds));
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    cmd.ExecuteNonQuery();
                }

                if (businessResult.IsSuccess)
                {
                    dataSession.Complete();
                }
            }

            return businessResult;
        }

        #region Fields
        /// <summary>
        /// The domain condition is always present, so the optional clauses can start with AND. The
        /// trailing space lets them be appended directly.
        /// </summary>
        private const string SQL_LOAD_FODDERS
                            = @"SELECT  Id
                                        , FodderKindId
                                        , DryMatter
                                        , Quantity
                                        , FodderCodeId
                                        , Surface
                                        , N
                                        , P
                                        , StandardYield
                                FROM PV.Fodder
                                WHERE DomainId = @DomainId ";

        /// <summary>
        /// Appended only when the filter's HarvestYearId is set and not Guid.Empty; it ends with a
        /// space so the farm clause can follow.
        /// </summary>
        private const string SQL_LOAD_FODDERS_HARVEST_YEAR_ID
                            = @"AND HarvestYearId = @HarvestYearId ";

        /// <summary>
        /// Appended after the harvest year clause when both are used, and only when FarmId is set
        /// and not Guid.Empty.
        /// </summary>
        private const string SQL_LOAD_FODDERS_FARM_ID
                            = @"AND FarmId = @FarmId ";


        #endregion
    }
}
