/*
 * Loads four year-filtered lookup lists from PV_System tables: orchard planting dates, hemp
 * cultivation destinations, interplanting covers and ploughing periods. Each method opens a
 * DataAccessSession over Connect and the shared BusinessResult, and runs a two-statement batch.
 * The batch first resolves the harvest year's YearId within @DomainId. It then selects the
 * @LanlavikDomainId rows whose StartingYear/EndingYear range contains that year. Every row becomes
 * an Id/Name lookup, and the session is completed only when BusinessResult reports success.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.PACList;
using Lanlavik.PV.Common.Parcels.Plot;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.List.PACList
{
    public class LoadPACListDalService
    {
        #region LoadOrchardPlantingDate
        /// <summary>
        /// Created on first read when nothing was assigned, so the load methods always have a
        /// result to record into. LoadPACListService assigns its own typed result here so that
        /// errors land in the object it returns.
        /// </summary>
        private BusinessResult _businessResult;
        public BusinessResult BusinessResult
        {
            get
            {
                if (_businessResult == null)
                    _businessResult = new BusinessResult();
                return _businessResult;
            }
            set
            {
                _businessResult = value;
            }
        }
        /// <summary>
        /// Handed to every DataAccessSession as is; this class neither sets nor checks it.
        /// </summary>
        public ConnectBase Connect { get; set; }

        private const string LoadOrchardPlantingDatesQuery = @"
DECLARE @CurrentYear INT;

SELECT @CurrentYear = HY.YearId
FROM PV.HarvestYear HY
WHERE HY.DomainId = @DomainId
AND HY.Id = @HarvestYearId;
        
SELECT OPD.Id, OPD.Name
FROM PV_System.OrchardPlantingDate OPD
WHERE OPD.DomainId = @LanlavikDomainId
AND OPD.StartingYear <= @CurrentYear
AND (OPD.EndingYear IS NULL OR OPD.EndingYear >= @CurrentYear)
ORDER BY OPD.Name ASC;";
        #endregion

        /// <summary>
        /// An unknown harvest year for the current domain yields an empty list rather than an
        /// error, as the query explains.
        /// </summary>
        public List<LookupOrchardPlantingDate> LoadOrchardPlantingDates(Guid harvestYearId)
        {
            var list = new List<LookupOrchardPlantingDate>();

            // BusinessResult is read through the property, so a result exists even if none was
            // assigned, and the session gets the same object that the IsSuccess check reads below.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<LookupOrchardPlantingDate>>(Connect, BusinessResult))
            {
                using (var command = session.CreateSqlCommand(LoadOrchardPlantingDatesQuery))
                {
                    // The batch needs both domain parameters: @DomainId only locates the harvest
                    // year, while @LanlavikDomainId filters the lookup rows.
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    command.SetParam("@HarvestYearId", harvestYearId);

                    // The first statement only assigns a variable and returns no result set, so
                    // the reader sees the lookup rows directly.
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var item = new LookupOrchardPlantingDate();
                            // Id is read as short, so the column value must fit that type.
                            item.Id = reader.GetValue<short>("Id");
                            item.Name = reader.GetStringValue("Name");
                            list.Add(item);
                        }
                    }
                }

                // Complete is skipped whenever BusinessResult holds a failure, including one
                // recorded by an earlier call that shares the same result object.
                if (BusinessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return list;
        }

        #region LoadHempCultivationDestination
        /// <summary>
        /// Same batch shape as the orchard query, but over HempCultivationDestination and ordered
        /// by Code; Code is used only for sorting and is not read.
        /// </summary>
        private const string LoadHempCultivationDestinationsQuery = @"
DECLARE @CurrentYear INT;

SELECT @CurrentYear = HY.YearId
FROM PV.HarvestYear HY
WHERE HY.DomainId = @DomainId
AND HY.Id = @HarvestYearId;
        
SELECT HCD.Id, HCD.Name
FROM PV_System.HempCultivationDestination HCD
WHERE HCD.DomainId = @LanlavikDomainId
AND HCD.StartingYear <= @CurrentYear
AND (HCD.EndingYear IS NULL OR HCD.EndingYear >= @CurrentYear)
ORDER BY HCD.Code ASC;";
        #endregion
        /// <summary>
        /// Follows the same flow as LoadOrchardPlantingDates and differs only in the query text and
        /// the item type built per row.
        /// </summary>
        public List<LookupHempCultivationDestination> LoadHempCultivationDestinations(Guid harvestYearId)
        {
            var list = new List<LookupHempCultivationDestination>();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<LookupOrchardPlantingDate>>(Connect, BusinessResult))
            {
                using (var command = session.CreateSqlCommand(LoadHempCultivationDestinationsQuery))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    command.SetParam("@HarvestYearId", harvestYearId);

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var item = new LookupHempCultivationDestination();
                            item.Id = reader.GetValue<short>("Id");
                            item.Name = reader.GetStringValue("Name");
                            list.Add(item);
                        }
                    }
                }

                if (BusinessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return list;
        }

        #region LoadInterplantingCover
        /// <summary>
        /// Same year-window filter over InterplantingCover, ordered by Code.
        /// </summary>
        private const string loadInterplantingCoverQuery = @"
                                DECLARE @CurrentYear INT; SELECT @CurrentYear = HY.YearId
                                FROM PV.HarvestYear HY
                                WHERE HY.DomainId = @DomainId
                                AND HY.Id = @HarvestYearId;

                                SELECT InterplantingCover.Id, InterplantingCover.Name
                                FROM PV_System.InterplantingCover InterplantingCover
                                WHERE InterplantingCover.DomainId = @LanlavikDomainId
                                AND InterplantingCover.StartingYear <= @CurrentYear
                                AND (InterplantingCover.EndingYear IS NULL OR InterplantingCover.EndingYear >= @CurrentYear)
                                ORDER BY InterplantingCover.Code ASC;";
        #endregion

        public List<LookupInterplantingCover> LoadInterplantingCover(LookupInterplantingCoverFilter filter)
        {
            var lookups = new List<LookupInterplantingCover>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<LookupInterplantingCover>>(Connect, BusinessResult))
            {
                using (var command = session.CreateSqlCommand(loadInterplantingCoverQuery))
                {
                    command.SetParam("@HarvestYearId", filter.HarvestYearId);
                    // Set by name in lower case while the SQL uses @LanlavikDomainId; this relies
                    // on parameter names matching without regard to case.
                    command.SetParam("@lanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    using (var dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var lookup = new LookupInterplantingCover()
                            {
                                Id = dr.GetValue<short>("Id"),
                                Name = dr.GetStringValue("Name")
                            };
                            lookups.Add(lookup);
                        }
                    }
                }

                if (BusinessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            return lookups;
        }

        #region LoadPloughingPeriod
        /// <summary>
        /// Same year-window filter over PloughingPeriod, ordered by Code; an unknown harvest year
        /// again yields no rows.
        /// </summary>
        private const string loadPloughingPeriodsQuery = @"
                                                            DECLARE @CurrentYear INT;

                                                            SELECT @CurrentYear = HY.YearId
                                                            FROM PV.HarvestYear HY
                                                            WHERE HY.DomainId = @DomainId
                                                            AND HY.Id = @HarvestYearId;
        
                                                            SELECT ploughingPeriod.Id, ploughingPeriod.Name
                                                            FROM PV_System.PloughingPeriod ploughingPeriod
                                                            WHERE ploughingPeriod.DomainId = @LanlavikDomainId
                                                            AND ploughingPeriod.StartingYear <= @CurrentYear
                                                            AND (ploughingPeriod.EndingYear IS NULL OR ploughingPeriod.EndingYear >= @CurrentYear)
                                                            ORDER BY ploughingPeriod.Code ASC;";
        #endregion

        public List<LookupPloughingPeriod> LoadPloughingPeriod(LookupPloughingPeriodFilter filter)
        {
            var lookups = new List<LookupPloughingPeriod>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<LookupPloughingPeriod>>(Connect, BusinessResult))
            {
                using (var command = session.CreateSqlCommand(loadPloughingPeriodsQuery))
                {
                    command.SetParam("@HarvestYearId", filter.HarvestYearId);
                    command.SetParam("@lanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    using (var dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var lookup = new LookupPloughingPeriod()
                            {
                                Id = dr.GetValue<short>("Id"),
                                Name = dr.GetStringValue("Name")
                            };
                            lookups.Add(lookup);
                        }
                    }
                }

                if (BusinessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            return lookups;
        }
    }
}
