/*
 * Reads farm data for exports and records export history in SQL tables. Each method opens its own
 * data-access session on the given connection and limits the query to the current domain. The two
 * readers copy every result row into an in-memory DataTable and return a reader over that table,
 * so the database reader is closed before the caller reads anything. The two writers insert an
 * export history row and its farm links. They share the exportHistoryId supplied by the caller,
 * which is what ties the links to the history row. In all four methods the session is completed
 * only while businessResult still reports success.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Helpers;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace Lanlavik.PV.Engine.DataAccess
{
    public class ExportDalService : IExportDalService
    {
        /// <summary>
        /// Clock source. It stays null when the parameterless constructor is used, until
        /// DateTimeHelper first reads it.
        /// </summary>
        private IDateTimeHelper _dateTimeHelper;

        public ExportDalService()
        {
        }

        public ExportDalService(IDateTimeHelper dateTimeHelper) : this()
        {
            _dateTimeHelper = dateTimeHelper;
        }

        /// <summary>
        /// Creates a default DateTimeHelper the first time it is read if none was injected, so
        /// objects built with either constructor get a usable clock. Later reads reuse that same
        /// instance.
        /// </summary>
        private IDateTimeHelper DateTimeHelper
        {
            get
            {
                if (_dateTimeHelper is null)
                {
                    _dateTimeHelper = new DateTimeHelper();
                }
                return _dateTimeHelper;
            }
        }

        /// <summary>
        /// Returns one row per preventive measure id stored for the farm in the current domain. If
        /// the farm has none, the reader is empty but still has the single id column.
        /// </summary>
        public IDataReader LoadCuadernoFarmPreventiveMesasureInfos(Guid farmId, ConnectBase connect, BusinessResult businessResult)
        {
            DataTable DT = new DataTable { Locale = CultureInfo.CurrentCulture };


            using (DataTable m_DataTable = DT)
            {
                // The column is declared before any rows are read, so that the returned reader has
                // a schema even when the query yields no rows.
                m_DataTable.Columns.Add(SqlQueryService.KEY_PREVENTIVE_MEASURE_ID, typeof(int));

                string query = $@"SELECT PreventiveMeasureId as {SqlQueryService.KEY_PREVENTIVE_MEASURE_ID}
                     FROM PV.PreventiveMeasureInfo
                     WHERE CuadernoFarmId = @FarmId
                     AND DomainId = @DomainId;";


                using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
                {
                    using (DataAccessCommand command = session.CreateSqlCommand(query))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                        using (var reader = command.ExecuteReader())
                        {
                            // Each database row is copied into a new DataRow, so the returned
                            // reader does not depend on the SQL reader, which is disposed at the
                            // end of this block.
                            while (reader.Read())
                            {
                                DataRow drNews = m_DataTable.NewRow();
                                drNews[SqlQueryService.KEY_PREVENTIVE_MEASURE_ID] = reader.GetValue<short>(SqlQueryService.KEY_PREVENTIVE_MEASURE_ID);
                                m_DataTable.Rows.Add(drNews);
                            }
                        }
                    }
                    // Complete is skipped when an error has been recorded in businessResult during
                    // the query. The caller then gets the rows gathered so far together with a
                    // failed result.
                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }

                return m_DataTable.CreateDataReader();
            }
        }

        /// <summary>
        /// Static, unlike the other members. It lists the name and identification of each farm
        /// labor entry linked to the farm. The Third join supplies the name, the FarmLabor join
        /// supplies the identification, and both joins match on DomainId.
        /// </summary>
        public static IDataReader LoadFarmLaborNamesAndIdentifications(Guid farmId, ConnectBase connect, BusinessResult businessResult)
        {
            DataTable DT = new DataTable { Locale = CultureInfo.CurrentCulture };


            using (DataTable m_DataTable = DT)
            {
                m_DataTable.Columns.Add(SqlQueryService.KEY_FARMLABOR_NAME, typeof(string));
                m_DataTable.Columns.Add(SqlQueryService.KEY_FARMLABOR_NUM_INSEE, typeof(string));

                string query = $@"SELECT PV.Third.Name as {SqlQueryService.KEY_FARMLABOR_NAME},
                                PV.FarmLabor.Identification as {SqlQueryService.KEY_FARMLABOR_NUM_INSEE}
                         FROM PV.Farm_FarmLabor
                         INNER JOIN PV.Third ON Third.Id = PV.Farm_FarmLabor.FarmLaborId AND PV.Farm_FarmLabor.DomainId = PV.Third.DomainId
                         INNER JOIN PV.FarmLabor ON PV.FarmLabor.FarmLaborId = PV.Farm_FarmLabor.FarmLaborId AND PV.FarmLabor.DomainId = PV.Farm_FarmLabor.DomainId
                         WHERE PV.Farm_FarmLabor.FarmId = @FarmId 
                         AND PV.Farm_FarmLabor.DomainId = @DomainId;";


                using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
                {
                    using (DataAccessCommand command = session.CreateSqlCommand(query))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                DataRow drNews = m_DataTable.NewRow();
                                drNews[SqlQueryService.KEY_FARMLABOR_NAME] = reader.GetStringValue(SqlQueryService.KEY_FARMLABOR_NAME);
                                drNews[SqlQueryService.KEY_FARMLABOR_NUM_INSEE] = reader.GetStringValue(SqlQueryService.KEY_FARMLABOR_NUM_INSEE);
                                m_DataTable.Rows.Add(drNews);
                            }
                        }
                    }
                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }

                return m_DataTable.CreateDataReader();
            }
        }

        /// <summary>
        /// Writes one export history row, stamped with the current UTC time and the current third.
        /// The result is a fresh BusinessResult that the session fills in, and it is returned to
        /// the caller instead of being passed in.
        /// </summary>
        public BusinessResult AddExportHitoryData(ExportKind exportKind, Guid harvestYearId, Guid exportHistoryId, ConnectBase connect)
        {
            BusinessResult businessResult = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandler<List<Guid>>> session = new DataAccessSession<SqlDataExceptionHandler<List<Guid>>>(connect, businessResult))
            {
                string query = $@"
                        INSERT INTO PV.ExportHistory (Id, Date, DomainId, ThirdId, HarvestYearId, ExportKindId)
                        VALUES (@ExportHistoryId, @ExportDate, @DomainId, @ThirdId, @HarvestYearId, @ExportKind); ";

                // The session's connection is cast to Connect, so a session whose connection is a
                // different ConnectBase type throws InvalidCastException here.
                Guid thirdId = Lanlavik.PV.Common.PVContextService.GetCurrentThird((Connect)session.Connection, businessResult);

                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ExportHistoryId", exportHistoryId));
                    // The stored date comes from DateTimeHelper, so an injected helper controls
                    // the recorded export time.
                    command.Parameters.Add(SqlQueryService.CreateDateParameter("@ExportDate", DateTimeHelper.GetDateTimeUTCNow()));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                    // The enum is stored as its underlying integer. For example, a kind whose
                    // value is 2 is written as 2.
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@ExportKind", (int)exportKind));
                    command.ExecuteNonQuery();
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Links farms to an existing history id with one set-based INSERT…SELECT, producing one
        /// row per entry in farmsId. An empty list inserts nothing and still leaves the result
        /// successful.
        /// </summary>
        public BusinessResult AddExportHistoryFarmDatas(List<Guid> farmsId, Guid exportHistoryId, ConnectBase connect)
        {
            var businessResult = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandler<List<Guid>>> session = new DataAccessSession<SqlDataExceptionHandler<List<Guid>>>(connect, businessResult))
            {

                string query = $@"
                        INSERT INTO PV.ExportHistory_Farm(FarmId, ExportHistoryId, DomainId)
                        SELECT Id, @ExportHistoryId, @DomainId
                        FROM @FarmIds; ";

                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ExportHistoryId", exportHistoryId));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The list is sent as a table-valued parameter, and the query reads its Id
                    // column.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmsId));
                    command.ExecuteNonQuery();
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }

            }

            return businessResult;
        }
    }
}
