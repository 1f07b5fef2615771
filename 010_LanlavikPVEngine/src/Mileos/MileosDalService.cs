/*
 * Reads and writes the SQL data behind the Mileos* types: plot descriptions, treatments,
 * irrigations, rain corrections, farmers, advisors, stored result indices and technicians. Most
 * methods open their own DataAccessSession, some on a caller-supplied connection, and build
 * parameterized SQL that filters on domain-id parameters and table-valued id lists. Rows are
 * mapped into parameter objects by private Read* helpers, and each session is completed only when
 * its BusinessResult reports success or no violations. The four loaders that take a
 * Dictionary<Guid, int> fit the plot-to-MileosPlotId map that LoadMileosPlotsIds returns, and they
 * look rows up by the map's values. The save methods either replace result rows per plot and date
 * or merge them on a composite key.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.KeyVault;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Mileos;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Notification;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Engine.Mileos.Entities;
using Lanlavik.Progiciel.Data.SqlClient;
using Lanlavik.Progiciel.ServiceModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Engine.Mileos
{
    public static class MileosDalService
    {
        /// <summary>
        /// Builds the API credentials from three key-vault secrets: the user name, the password and
        /// a base URL. ServiceContextPV.IsProdEnvironment chooses between the production and
        /// pre-production URL secret. No database access happens here, and nothing is merged into
        /// the returned result beyond the three values.
        /// </summary>
        public static BusinessResult<MileosLoginParam> LoadAPILoginInfo(ConnectBase connect)
        {
            BusinessResult<MileosLoginParam> result = new ()
            {
                Value = new MileosLoginParam()
                {
                    UserName = KeyVaultProvider.Instance.GetSecret(KeyVaultConstants.MILEOS_LOGIN_NAME),
                    Password = KeyVaultProvider.Instance.GetSecret(KeyVaultConstants.MILEOS_SECRET_NAME),
                    Url = KeyVaultProvider.Instance.GetSecret(ServiceContextPV.IsProdEnvironment
                        ? KeyVaultConstants.MILEOS_PROD_URL
                        : KeyVaultConstants.MILEOS_PREPROD_URL)
                }
            };

            return result;
        }

        /// <summary>
        /// Loads one MileosPlotParam per plot of the harvest year. A plot is kept only if it has a
        /// PlotMileos row, a PlotDescription row, a city, a farm third and a FungusPest
        /// OADPhytoValidating entry for its farm and year, because the inner joins drop any plot
        /// missing one of these. Variety and harvest names come through left joins and may be null.
        /// A null plotIds loads the whole year. A non-null empty set still adds the IN filter on an
        /// empty table and so yields an empty list.
        /// </summary>
        public static BusinessResult<List<MileosPlotParam>> LoadMileosPlots(Guid harvestYearId, HashSet<Guid> plotIds, ConnectBase conn)
        {
            BusinessResult<List<MileosPlotParam>> result = new BusinessResult<List<MileosPlotParam>>();

            // The ton unit is fetched first because every HarvestYield is divided by its
            // Conversion. If the lookup fails, its messages are merged and the method returns
            // before touching the plot tables, leaving Value null.
            BusinessResult<Unit> ruSBusinessResult = LoadUnitService.GetTonUnit(conn);
            result.Merge(ruSBusinessResult);
            if (!result.IsSuccess)
            {
                return result;
            }

            // A missing ton unit falls back to a factor of 1, so yields then pass through
            // unchanged instead of failing the load.
            decimal tonToUnitConversion = ruSBusinessResult.Value is null ? 1 : ruSBusinessResult.Value.Conversion;
            using (DataAccessSession session = new (conn, result))
            {
                string sql = @"
SELECT
    P.Id Id,
    P.FarmId,
    PM.MileosPlotId MileosPlotId,
	P.Name Name,
	C.Name City,
	C.PostalCode Zipcode,
	H.Name Variety,
	V.Code VarietyCode,
	P.SowingDate Plantation,
	PM.Raising30PercentDate Raising30PercentDate,
	PM.ActiveGrowthDate ActiveGrowthDate,
	PM.StabilizedGrowthDate StabilizedGrowthDate, 
	PM.HaulmStrippingDate HaulmStrippingDate,
	PM.HaulmSenescenceDate HaulmSenescenceDate,
	P.HarvestingDate HarvestDate,
	P.RealizedYield HarvestYield,
	TF.Name Farmer,
	TF.NationalIdentification NationalIdentification,
	OPV.MileosOrganismName Organism,
	PM.WeatherStationConstructor Constructor,
	PM.StationConstructorCode DeviceCode,
    HY.YearId YearId,
    PD.XCoordinate Longitude,
    PD.YCoordinate Latitude,
    PM.ObservationDate ObservationDate,
    P.Surface Surface
FROM PV.Plot P
INNER JOIN PV.PlotMileos PM ON PM.PlotId = P.Id AND PM.DomainId = P.DomainId
INNER JOIN PV.PlotDescription PD ON PD.PlotId = P.Id AND PD.DomainId = P.DomainId
INNER JOIN PV.HarvestYear HY ON HY.Id = P.HarvestYearId AND HY.DomainId = P.DomainId
INNER JOIN PV.City C ON C.Id = P.CityId AND C.DomainId = P.DomainId
INNER JOIN PV.Third TF ON TF.Id = P.FarmId AND TF.DomainId = P.DomainId
INNER JOIN PV.OADPhytoValidating OPV ON OPV.FarmId = P.FarmId AND OPV.HarvestYearId = P.HarvestYearId AND OPV.DomainId = P.DomainId AND OPV.OADPhytoKindId = @OADPhytoKindId
LEFT JOIN PV.Variety V ON V.VarietyId = P.VarietyId AND V.DomainId = P.DomainId
LEFT JOIN pv.Harvest H ON H.Id = V.VarietyId AND H.DomainId = V.DomainId
WHERE P.DomainId = @DomainId AND P.HarvestYearId = @HarvestYearId  
";
                // The IN clause and the @PlotIds table parameter are added under the same null
                // test. Keep them paired, or the command text will reference a parameter that was
                // never supplied.
                if (plotIds != null)
                {
                    sql += @" AND P.Id IN (SELECT Id FROM @PlotIds) ";
                }
                sql += " ; ";
                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                    // Only the OADPhytoValidating row of the FungusPest kind qualifies a plot; the
                    // SQL compares its integer enum value.
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@OADPhytoKindId", (int)OADPhytoKind.FungusPest));
                    if (plotIds != null)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                    }

                    using (DataAccessReaderResult dataReader = cmd.ExecuteReader())
                    {
                        // The list is created before the first read, so a successful query with no
                        // rows returns an empty list rather than null.
                        result.Value = new List<MileosPlotParam>();
                        while (dataReader.Read())
                        {
                            MileosPlotParam mileosPlotParam = ReadPlotParam(dataReader, tonToUnitConversion);

                            result.Value.Add(mileosPlotParam);
                        }
                    }
                }

                if (!result.HasViolations())
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Maps one reader row into a MileosPlotParam. Farmer code, plot code and contract label
        /// are built through MileosHelper, yield and surface are rescaled, and six growth-phase
        /// entries plus an optional observation are added. Column names must match the aliases of
        /// the LoadMileosPlots query.
        /// </summary>
        private static MileosPlotParam ReadPlotParam(DataAccessReaderResult dataReader, decimal tonConversion)
        {
            // Surface is divided by this factor further down, so a stored 25000 becomes 2.5.
            const int HECTARE_CONVERSION = 10000;

            Guid id = dataReader.GetValue<Guid>("Id");

            // Zipcode goes through Convert.ToInt32, so the city postal code must be a numeric
            // string: a code with letters throws FormatException, and a leading zero is dropped
            // ("07000" becomes 7000). Contract formats MileosHelper.Contract with the harvest
            // year's YearId. Country is a fixed MileosHelper value, not a column.
            MileosPlotParam mp = new MileosPlotParam
            {
                PlotId = id,
                FarmId = dataReader.GetValue<Guid>("FarmId"),
                Farmer = MileosHelper.FormatFarmerCode(dataReader.GetStringValue("NationalIdentification"), dataReader.GetStringValue("Farmer")),
                MileosPlotId = dataReader.GetNullableValue<int>("MileosPlotId"),
                Name = dataReader.GetStringValue("Name"),
                Country = MileosHelper.Country,
                City = dataReader.GetStringValue("City"),
                Zipcode = Convert.ToInt32(dataReader.GetStringValue("Zipcode")),
                Variety = dataReader.GetStringValue("Variety"),
                VarietyCode = dataReader.GetStringValue("VarietyCode"),
                Harvest = new MileosPlotHarvestParam
                {
                    Datetime = MileosHelper.FormatMileosDate(dataReader.GetNullableValue<DateTime>("HarvestDate"))
                },
                PlotCode = MileosHelper.FormatPlotCode(id),
                Organism = dataReader.GetStringValue("Organism"),
                Contract = string.Format(MileosHelper.Contract, dataReader.GetValue<int>("YearId")),
                DeviceIot = new MileosDeviceIot
                {
                    Constructor = dataReader.GetStringValue("Constructor"),
                    DeviceCode = dataReader.GetStringValue("DeviceCode")
                },
                Phases = new List<MileosPlotPhaseParam>(),
                Treatments = new List<MileosTreatment>()
            };

            // Yield stays null when RealizedYield is null; otherwise it is divided by the ton
            // conversion. For example, 45000 with a conversion of 1000 gives 45.
            decimal? harvestYield = dataReader.GetNullableValue<decimal>("HarvestYield");
            mp.Harvest.Yield = harvestYield is null ? null : harvestYield / tonConversion;

            // Longitude and latitude come from PlotDescription's XCoordinate and YCoordinate and
            // may be null. The six phases that follow are always added, in the fixed order
            // Plantation to HaulmSenescence, even when a date is null; each date goes through
            // FormatMileosDate.
            mp.Longitude = dataReader.GetNullableValue<decimal>("Longitude");
            mp.Latitude = dataReader.GetNullableValue<decimal>("Latitude");

            //Plantation
            mp.Phases.Add(new ()
            {
                Name = MileosPhaseName.Plantation,
                Date = MileosHelper.FormatMileosDate(dataReader.GetNullableValue<DateTime>("Plantation"))
            });
            //Raising30Percent
            mp.Phases.Add(new ()
            {
                Name = MileosPhaseName.Raising30Percent,
                Date = MileosHelper.FormatMileosDate(dataReader.GetNullableValue<DateTime>("Raising30PercentDate"))
            });
            //ActiveGrowth
            mp.Phases.Add(new ()
            {
                Name = MileosPhaseName.ActiveGrowth,
                Date = MileosHelper.FormatMileosDate(dataReader.GetNullableValue<DateTime>("ActiveGrowthDate"))
            });
            //StabilizedGrowth
            mp.Phases.Add(new ()
            {
                Name = MileosPhaseName.StabilizedGrowth,
                Date = MileosHelper.FormatMileosDate(dataReader.GetNullableValue<DateTime>("StabilizedGrowthDate"))
            });
            //HaulmStripping
            mp.Phases.Add(new ()
            {
                Name = MileosPhaseName.HaulmStripping,
                Date = MileosHelper.FormatMileosDate(dataReader.GetNullableValue<DateTime>("HaulmStrippingDate"))
            });
            //HaulmSenescence
            mp.Phases.Add(new ()
            {
                Name = MileosPhaseName.HaulmSenescence,
                Date = MileosHelper.FormatMileosDate(dataReader.GetNullableValue<DateTime>("HaulmSenescenceDate"))
            });
            //Observation
            var observationDate = dataReader.GetNullableValue<DateTime>("ObservationDate");
            // Observations is never null: it holds one formatted date when ObservationDate is set
            // and is empty otherwise.
            mp.Observations = new List<string>();
            if (observationDate is not null)
                mp.Observations.Add(MileosHelper.FormatMileosDate(observationDate));

            // A present surface is scaled by HECTARE_CONVERSION; a null surface stays null.
            mp.Surface = dataReader.GetNullableValue<decimal>("Surface");
            if (mp.Surface is not null)
                mp.Surface = mp.Surface / HECTARE_CONVERSION;

            return mp;
        }

        public static BusinessResult UpdateMileosPlotIds(List<Tuple<Guid, int>> mileosPlotIdByPlotId)
        {
            BusinessResult result = new BusinessResult();

            if (mileosPlotIdByPlotId == null || mileosPlotIdByPlotId.Count == 0)
            {
                return result;
            }

            using (DataAccessSession session = new (result))
            {
                string sql = @"
UPDATE PM
SET
    MileosPlotId = I.Value2
FROM PV.PlotMileos PM 
INNER JOIN @Ids I ON I.Value1 = PM.PlotId
WHERE PM.DomainId = @DomainId ; 
";
                // CommandResult receives the affected-row count. It stays 0 when no PlotMileos row
                // matched, and in that case no sync locks are taken.
                int commandResult = 0;
                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@Ids", mileosPlotIdByPlotId));

                    using (DataAccessNonQueryResult nonQueryResult = cmd.ExecuteNonQuery())
                    {
                        commandResult = nonQueryResult.CommandResult;
                    }
                }

                // After a successful update, every plot in the input, not only the rows actually
                // updated, is locked with the Plot sync context. The lock uses the session's own
                // connection, so it runs inside the same session as the update. The loop stops at
                // the first failing lock, and the merged messages then decide, through
                // HasViolations, whether the session is completed.
                if (result.IsSuccess && commandResult > 0)
                {
                    foreach (Tuple<Guid, int> item in mileosPlotIdByPlotId)
                    {
                        // Each lock targets PV.Plot through its Id column, with the plot Guid
                        // passed as a string key value.
                        result.Merge(SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept.Plot, "PV.Plot", new List<TableKeyColumn>() { new ()
                        {
                            Name = "Id",
                            Value = item.Item1.ToString()
                        } }, session.Connection));
                        if (!result.IsSuccess) break;
                    }
                }

                if (!result.HasViolations())
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Replaces stored result indices. Every MileosIndices is packed into one DataTable; rows
        /// that share plot, domain and ResultDate with a new row are deleted; then all table rows
        /// are inserted. Both statements reuse the same table-valued parameter, so a plot's results
        /// for dates absent from the batch are kept. Null or empty input returns at once.
        /// </summary>
        public static BusinessResult SaveMileosPlotResults(Dictionary<Guid, List<MileosIndices>> indicesByPlots)
        {
            BusinessResult result = new BusinessResult();
            if (indicesByPlots.IsNullOrEmpty())
            {
                return result;
            }

            using (DataAccessSession session = new (result))
            {
                using (DataTable dataTable = PlotMileosResultDataTable.Create())
                {
                    // The current domain id is stamped on each table row. This keeps the delete
                    // join on DomainId and the inserted rows inside the caller's domain.
                    int currentDomainId = SqlQueryService.GetCurrentDomainId();
                    foreach (KeyValuePair<Guid, List<MileosIndices>> item in indicesByPlots)
                    {
                        PlotMileosResultDataTable.Insert(dataTable, currentDomainId, item.Key, item.Value);
                    }

                    // The delete must run before the insert, so that a date sent again replaces
                    // its earlier row instead of being inserted beside it.
                    string deleteQuery = @"
DELETE PMR
FROM PV.PlotMileosResult PMR
JOIN @PlotMileosResults T ON T.PlotId = PMR.PlotId AND T.DomainId = PMR.DomainId AND T.ResultDate = PMR.ResultDate;";
                    using (DataAccessCommand cmd = session.CreateSqlCommand(deleteQuery))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@PlotMileosResults", "PV.PlotMileosResultTableType", dataTable));
                        // The delete's row count is not needed; a date with no stored row simply
                        // deletes nothing.
                        cmd.ExecuteNonQuery();
                    }

                    string query = @"
INSERT INTO PV.PlotMileosResult 
(
    Id,
    PlotId,
    DomainId,
    ResultDate,
    ContaminationIndex,
    SporulationPotential,
    ProducedSpores,
    SporulationIndex,
    Protection,
    Rain,
    RemainingRainfastness,
    Risk,
    Advice,
    TypeProductAdviced,
    TreatmentDateAdviced,
    CumulativeContaminationWeight,
    MileosResultOriginId,
    UpdateAt,
    Status,
    IsFromScheduledTask
)
SELECT
    Id,
    PlotId,
    DomainId,
    ResultDate,
    ContaminationIndex,
    SporulationPotential,
    ProducedSpores,
    SporulationIndex,
    Protection,
    Rain,
    RemainingRainfastness,
    Risk,
    Advice,
    TypeProductAdviced,
    TreatmentDateAdviced,
    CumulativeContaminationWeight,
    MileosResultOriginId,
    UpdateAt,
    Status,
    IsFromScheduledTask
FROM @PlotMileosResults;";
                    using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@PlotMileosResults", "PV.PlotMileosResultTableType", dataTable));
                        cmd.ExecuteNonQuery();
                    }

                    // Completion here depends on IsSuccess, whereas the loaders above test
                    // HasViolations.
                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns stored result indices grouped by plot id. Value starts as an empty dictionary,
        /// so null or empty plotIds, or plots with no stored results, produce no entry rather than
        /// a null. The join on PV.Plot keeps only results whose plot still exists in the domain.
        /// </summary>
        public static BusinessResult<Dictionary<Guid, List<MileosIndices>>> GetMileosPlotResults(HashSet<Guid> plotIds)
        {
            BusinessResult<Dictionary<Guid, List<MileosIndices>>> result = new BusinessResult<Dictionary<Guid, List<MileosIndices>>>();
            result.Value = new Dictionary<Guid, List<MileosIndices>>();

            if (plotIds.IsNullOrEmpty())
            {
                return result;
            }
            
            using (DataAccessSession session = new (result))
            {
                string sql = @"
SELECT 
    PMR.PlotId,
    PMR.ResultDate,
    PMR.ContaminationIndex,
    PMR.SporulationPotential,
    PMR.ProducedSpores,
    PMR.SporulationIndex,
    PMR.Protection,
    PMR.Rain,
    PMR.RemainingRainfastness,
    PMR.Risk,
    PMR.Advice,
    PMR.TypeProductAdviced,
    PMR.TreatmentDateAdviced,
    PMR.CumulativeContaminationWeight,
    PMR.MileosResultOriginId,
    PMR.UpdateAt,
    PMR.Status,
    PMR.IsFromScheduledTask
FROM PV.PlotMileosResult PMR
    JOIN PV.Plot P ON P.Id = PMR.PlotId AND P.DomainId = PMR.DomainId
WHERE PMR.DomainId = @DomainId AND PMR.PlotId IN (SELECT Id FROM @PlotIds); ";

                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));

                    using (DataAccessReaderResult dataReader = cmd.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            Guid plotId = dataReader.GetGuidValue("PlotId");
                            // The first row seen for a plot creates its list and later rows append
                            // to it. There is no ORDER BY, so the order of indices within a list
                            // follows the order in which the server returns rows.
                            if (!result.Value.ContainsKey(plotId))
                            {
                                result.Value.Add(plotId, new List<MileosIndices>());
                            }

                            MileosIndices mileosIndices = ReadMileosIndices(dataReader);
                            result.Value[plotId].Add(mileosIndices);
                        }
                    }
                }

                if (!result.HasViolations())
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Maps one PV.PlotMileosResult row. ResultDate and IsFromScheduledTask are read as
        /// non-nullable values, so they must not be null in the table, while the numeric indices
        /// and the two other dates may be null. MileosResultOriginId is converted to the
        /// MileosResultOrigin enum.
        /// </summary>
        private static MileosIndices ReadMileosIndices(DataAccessReaderResult dataReader)
        {
            return new MileosIndices()
            {
                Advice = dataReader.GetStringValue("Advice"),
                ContaminationIndex = dataReader.GetNullableValue<decimal>("ContaminationIndex"),
                CumulativeContaminationWeight = dataReader.GetNullableValue<decimal>("CumulativeContaminationWeight"),
                Date = dataReader.GetValue<DateTime>("ResultDate"),
                Origin = dataReader.GetEnumValue<MileosResultOrigin>("MileosResultOriginId"),
                ProducedSpores = dataReader.GetNullableValue<decimal>("ProducedSpores"),
                Protection = dataReader.GetNullableValue<int>("Protection"),
                Rain = dataReader.GetNullableValue<decimal>("Rain"),
                RemainingRainfastness = dataReader.GetNullableValue<decimal>("RemainingRainfastness"),
                Risk = dataReader.GetNullableValue<int>("Risk"),
                SporulationIndex = dataReader.GetNullableValue<decimal>("SporulationIndex"),
                SporulationPotential = dataReader.GetNullableValue<decimal>("SporulationPotential"),
                Status = dataReader.GetStringValue("Status"),
                TreatmentDateAdviced = dataReader.GetNullableValue<DateTime>("TreatmentDateAdviced"),
                TypeProductAdviced = dataReader.GetStringValue("TypeProductAdviced"),
                UpdatedAt = dataReader.GetNullableValue<DateTime>("UpdateAt"),
                IsFromScheduledTask = dataReader.GetValue<bool>("IsFromScheduledTask")
            };
        }

        /// <summary>
        /// Returns plot id to MileosPlotId for the given plots that already have an external id.
        /// Rows with a null MileosPlotId are filtered out in SQL, so those plots are absent from
        /// the map. Null or empty input returns an empty dictionary without a query. Dictionary.Add
        /// throws if a plot has more than one PlotMileos row in the domain.
        /// </summary>
        public static BusinessResult<Dictionary<Guid, int>> LoadMileosPlotsIds(HashSet<Guid> plotIds, ConnectBase connect)
        {
            BusinessResult<Dictionary<Guid, int>> result = new BusinessResult<Dictionary<Guid, int>>();
            if (plotIds == null || plotIds.Count == 0)
            {
                result.Value = new Dictionary<Guid, int>();
                return result;
            }

            using (DataAccessSession session = new (connect, result))
            {
                string sql = @"
SELECT PM.PlotId, PM.MileosPlotId
FROM PV.PlotMileos PM
WHERE PM.DomainId = @DomainId AND PM.PlotId IN (SELECT Id FROM @PlotIds) AND PM.MileosPlotId IS NOT NULL ; ";

                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));

                    using (DataAccessReaderResult dataReader = cmd.ExecuteReader())
                    {
                        result.Value = new Dictionary<Guid, int>();
                        while (dataReader.Read())
                        {
                            result.Value.Add(dataReader.GetGuidValue("PlotId"), dataReader.GetValue<int>("MileosPlotId"));
                        }
                    }
                }

                if (!result.HasViolations())
                {
                    session.Complete();
                }
            }

            return result;
        }

        public static BusinessResult<List<MileosPlotAdvisors>> LoadMileosPlotAdvisors(Dictionary<Guid, int> mileosPlotIdByPlotId, ConnectBase conn)
        {
            BusinessResult<List<MileosPlotAdvisors>> result = new BusinessResult<List<MileosPlotAdvisors>>();
            using (DataAccessSession session = new (conn, result))
            {
                // The support technician is looked up once and repeated on every row. It is the
                // InternalId of a technician in the @LanlavikDomainId domain with Kind SUPPORT and
                // Society LANLAVIK. Technicians are joined on that domain, while the plot rows use
                // the current domain.
                string sql = @"
DECLARE @SupportTechnicianId INT = (SELECT TOP 1 InternalId FROM PV.MileosTechnician WHERE DomainId = @LanlavikDomainId AND Kind = @Kind AND Society = @Society);

SELECT 
    PM.PlotId AS PlotId,
    PM.MileosPlotId AS MileosPlotId,
    HY.YearId AS YearId,
    MT.InternalId AS AdvisorTechnicianId,
    @SupportTechnicianId AS SupportTechnicianId
FROM PV.PlotMileos PM
    INNER JOIN PV.Plot P ON P.Id = PM.PlotId AND P.DomainId = PM.DomainId
    INNER JOIN PV.HarvestYear HY ON HY.Id = P.HarvestYearId AND HY.DomainId = P.DomainId
    INNER JOIN PV.MileosTechnician MT ON MT.Id = PM.MileosTechnicianId AND MT.DomainId = @LanlavikDomainId
WHERE 
    PM.DomainId = @DomainId
    AND PM.MileosPlotId IN (SELECT Id FROM @MileosPlotIds);";

                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    // Only the external ids, the map values, are sent as the int table parameter.
                    cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@MileosPlotIds", mileosPlotIdByPlotId.Select(x => x.Value)));
                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Kind", "SUPPORT", false));
                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Society", "LANLAVIK", false));

                    using (DataAccessReaderResult dataReader = cmd.ExecuteReader())
                    {
                        result.Value = new List<MileosPlotAdvisors>();
                        while (dataReader.Read())
                        {
                            result.Value.Add(ReadMileosPlotAdvisors(dataReader));
                        }
                    }

                }

                if (!result.HasViolations())
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Produces exactly two advisor entries per row, the plot's own technician first and the
        /// support technician second. Both share the begin and end dates that MileosHelper derives
        /// from the harvest YearId.
        /// </summary>
        private static MileosPlotAdvisors ReadMileosPlotAdvisors(DataAccessReaderResult dataReader)
        {
            int year = dataReader.GetValue<int>("YearId");
            DateTime beginDate = MileosHelper.BeginDateForPlotAdvisor(year);
            DateTime endDate = MileosHelper.EndDateForPlotAdvisor(year);

            MileosPlotAdvisors plotAdvisors = new MileosPlotAdvisors()
            {
                PlotId = dataReader.GetValue<Guid>("PlotId"),
                MileosPlotId = dataReader.GetValue<int>("MileosPlotId"),
                Advisors = new List<MileosPlotAdvisorParam>()
            };

            plotAdvisors.Advisors.Add(new MileosPlotAdvisorParam()
            {
                AdvisorId = dataReader.GetValue<int>("AdvisorTechnicianId"),
                BeginDate = beginDate,
                EndDate = endDate
            });

            plotAdvisors.Advisors.Add(new MileosPlotAdvisorParam()
            {
                AdvisorId = dataReader.GetValue<int>("SupportTechnicianId"),
                BeginDate = beginDate,
                EndDate = endDate
            });

            return plotAdvisors;
        }

        /// <summary>
        /// Loads uses of Phyto-category supplies per plot. A MileosPlotTreatments entry is created
        /// for every map key before the query runs, so plots with no treatment still appear, with
        /// an empty list. The PlotId of each row must be a key of that map, otherwise the indexer
        /// throws KeyNotFoundException.
        /// </summary>
        public static BusinessResult<List<MileosPlotTreatments>> LoadMileosTreatments(Dictionary<Guid, int> mileosPlotIdByPlotId, ConnectBase conn)
        {
            BusinessResult<List<MileosPlotTreatments>> result = new BusinessResult<List<MileosPlotTreatments>>();
            var treatmentsByPlot = mileosPlotIdByPlotId.ToDictionary(
                x => x.Key,
                x => new MileosPlotTreatments
                {
                    PlotId = x.Key,
                    MileosPlotId = x.Value,
                    Treatments = new List<MileosTreatment>()
                }
            );

            using (DataAccessSession session = new (conn, result))
            {
                // The start time is the action date at midnight plus StartTime minutes, read in
                // 'Romance Standard Time' and converted to UTC. A StartTime of 540 gives 09:00
                // local, which becomes 08:00 UTC in winter or 07:00 in summer. Without StartTime,
                // midnight is labelled UTC as is. The dose is scaled with the 10000 factor:
                // Quantity 3 over a WorkedSurface of 15000 gives 3 / 15000 * 10000 = 2, and '/ha'
                // is appended to the unit symbol.
                string sql = @"
SELECT 
    P.Id AS PlotId,
    CASE 
        WHEN A.StartTime is not null THEN
            DATEADD(minute, A.StartTime, cast(cast(A.StartingDate as date) as datetime2)) at time zone 'Romance Standard Time' at time zone 'UTC'
        ELSE
            cast(cast(A.StartingDate as date) as datetime2) at time zone 'UTC'
        END as StartingDateTimeUTC,
    S.Name AS ProductName,
    S.Code AS ProductAmm,
    ASS.Quantity / ASu.WorkedSurface * 10000 AS Dose, 
    CONCAT(U.Symbol, '/ha') AS DoseUnit,
    ASS.Persistence AS Persistence
FROM PV.Action A
    INNER JOIN PV.ActionSupport ASu ON ASu.ActionId = A.Id AND ASu.DomainId = A.DomainId
    INNER JOIN PV.ActionSupport_Supply ASS ON ASu.ActionId = ASS.ActionId AND ASu.SupportId = ASS.SupportId AND ASS.DomainId = ASu.DomainId
    INNER JOIN PV.Supply S ON ASS.SupplyId = S.Id AND ASS.DomainId = S.DomainId
    INNER JOIN PV.Unit U ON U.Id = S.UnitId AND U.DomainId IN (@LanlavikDomainId, @DomainId)
    INNER JOIN PV_System.SupplyKind SK ON S.SupplyKindId = SK.Id AND SK.DomainId = @LanlavikDomainId
    INNER JOIN PV_System.SupplyCategory SC ON SK.SupplyCategoryId = SC.Id AND SK.DomainId = SC.DomainId
    INNER JOIN PV.Plot P ON P.SupportId = ASS.SupportId AND P.DomainId = ASS.DomainId
    INNER JOIN PV.PlotMileos PM ON PM.PlotId = P.Id AND PM.DomainId = P.DomainId 
WHERE 
    A.ActionStatusId = @ActionStatusId
    AND SC.Id = @PhytoCategoryId
    AND PM.DomainId = @DomainId
    AND PM.MileosPlotId IN (SELECT Id FROM @MileosPlotIds);";

                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@MileosPlotIds", mileosPlotIdByPlotId.Select(x => x.Value)));
                    // The category id is the string value attached to SupplyCategories.Phyto,
                    // parsed as an invariant-culture integer. ActionStatusId is fixed at 1.
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PhytoCategoryId", Convert.ToInt32(EnumHelperPV.StringValueOf(SupplyCategories.Phyto), CultureInfo.InvariantCulture)));
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", 1));

                    using (DataAccessReaderResult dataReader = cmd.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            Guid plotId = dataReader.GetValue<Guid>("PlotId");
                            MileosTreatment treatment = ReadMileosTreatment(dataReader);

                            treatmentsByPlot[plotId].Treatments.Add(treatment);
                        }
                    }

                    // Value is built from the pre-seeded map after reading, so it holds one entry
                    // per input plot, in the map's enumeration order, whatever rows the query
                    // returned.
                    result.Value = treatmentsByPlot.Select(x => x.Value).ToList();
                }

                if (!result.HasViolations())
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// StartingDateTimeUTC comes back from AT TIME ZONE as a datetimeoffset, so it is read as
        /// DateTimeOffset, and UtcDateTime turns it into a DateTime of kind Utc. The decimal dose
        /// is converted to double and rounded to four places, so 2.123456 becomes 2.1235.
        /// </summary>
        private static MileosTreatment ReadMileosTreatment(DataAccessReaderResult dataReader)
        {
            return new MileosTreatment()
            {
                DoseUnit = dataReader.GetStringValue("DoseUnit"),
                ProductAmm = dataReader.GetStringValue("ProductAmm"),
                ProductDose = Math.Round(Math.RoundKind.Commercial, Convert.ToDouble(dataReader.GetValue<decimal>("Dose")), 4),
                TreatedAt = dataReader.GetValue<DateTimeOffset>("StartingDateTimeUTC").UtcDateTime,
                ProductName = dataReader.GetStringValue("ProductName"),
                Persistence = dataReader.GetNullableValue<int>("Persistence")
            };
        }

        /// <summary>
        /// Follows the same pattern as LoadMileosTreatments but selects supplies of the Water
        /// supply kind in a VOLUME unit. For each action it returns begin and end times and the
        /// water dose. Every map key is pre-seeded with an empty list, and the PlotId of each row
        /// must be one of those keys.
        /// </summary>
        public static BusinessResult<List<MileosPlotIrrigations>> LoadMileosIrrigations(Dictionary<Guid, int> mileosPlotIdByPlotId, ConnectBase conn)
        {
            BusinessResult<List<MileosPlotIrrigations>> result = new BusinessResult<List<MileosPlotIrrigations>>();
            var irrigationsByPlot = mileosPlotIdByPlotId.ToDictionary(
                x => x.Key,
                x => new MileosPlotIrrigations
                {
                    PlotId = x.Key,
                    MileosPlotId = x.Value,
                    Irrigations = new List<MileosIrrigation>()
                }
            );

            using (DataAccessSession session = new (conn, result))
            {
                // The end time adds FinishTime minutes to EndingDate, with the same local-to-UTC
                // conversion as the start. When FinishTime is null, the end falls back to 23:00 on
                // EndingDate, taken as UTC. The dose is Quantity / WorkedSurface with a fixed 'MM'
                // unit and no 10000 factor, so 300 over 10000 gives 0.03. WorkedSurface is
                // returned alongside it.
                string sql = @"
SELECT 
    P.Id AS PlotId,
    CASE 
        WHEN A.StartTime is not null THEN
            DATEADD(minute, A.StartTime, cast(cast(A.StartingDate as date) as datetime2)) at time zone 'Romance Standard Time' at time zone 'UTC'
        ELSE   
            cast(cast(A.StartingDate as date) as datetime2) at time zone 'UTC'
        END as StartingDateTimeUTC,
    CASE 
        WHEN A.FinishTime is not null THEN
            DATEADD(minute, A.FinishTime, cast(cast(A.EndingDate as date) as datetime2)) at time zone 'Romance Standard Time' at time zone 'UTC'
        ELSE   
            DATEADD(hour, 23, cast(cast(A.EndingDate as date) as datetime2)) at time zone 'UTC'
        END as EndingDateTimeUTC,
    Quantity / WorkedSurface AS Dose,
    'MM' AS DoseUnit,
    ASu.WorkedSurface
FROM PV.Action A
    INNER JOIN PV.ActionSupport ASu ON ASu.ActionId = A.Id AND A.DomainId = ASu.DomainId
    INNER JOIN PV.ActionSupport_Supply ASS ON ASu.ActionId = ASS.ActionId AND ASu.SupportId = ASS.SupportId AND ASS.DomainId = ASu.DomainId
    INNER JOIN PV.Supply S ON ASS.SupplyId = S.Id AND ASS.DomainId = S.DomainId
    INNER JOIN PV_System.SupplyKind SK ON S.SupplyKindId = SK.Id AND SK.DomainId = @LanlavikDomainId
    INNER JOIN PV.Unit U ON S.UnitId = U.Id AND U.DomainId IN (@LanlavikDomainId, @DomainId)
    INNER JOIN PV.Plot P ON P.SupportId = ASS.SupportId AND P.DomainId = ASS.DomainId
    INNER JOIN PV.PlotMileos PM ON PM.PlotId = P.Id AND PM.DomainId = P.DomainId 
WHERE 
    A.ActionStatusId = @ActionStatusId
    AND SK.Id = @WaterSupplyKindId
    AND U.UnitKindCode = 'VOLUME'
    AND PM.DomainId = @DomainId
    AND PM.MileosPlotId IN (SELECT Id FROM @MileosPlotIds);";

                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@MileosPlotIds", mileosPlotIdByPlotId.Select(x => x.Value)));
                    // @WaterSupplyKindId is parsed from the string value of SupplyKinds.Water, the
                    // same way the Phyto category id is parsed for treatments.
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@WaterSupplyKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(SupplyKinds.Water), CultureInfo.InvariantCulture)));
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", 1));

                    using (DataAccessReaderResult dataReader = cmd.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            Guid plotId = dataReader.GetValue<Guid>("PlotId");
                            MileosIrrigation irrigation = ReadMileosIrrigation(dataReader);

                            irrigationsByPlot[plotId].Irrigations.Add(irrigation);
                        }
                    }

                    result.Value = irrigationsByPlot.Select(x => x.Value).ToList();
                }

                if (!result.HasViolations())
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Both times are read as DateTimeOffset and reduced to UTC DateTime values. The dose is
        /// rounded to four decimals through double, while WorkedSurface keeps its decimal value
        /// unrounded.
        /// </summary>
        private static MileosIrrigation ReadMileosIrrigation(DataAccessReaderResult dataReader)
        {
            return new MileosIrrigation()
            {
                BeginAt = dataReader.GetValue<DateTimeOffset>("StartingDateTimeUTC").UtcDateTime,
                EndAt = dataReader.GetValue<DateTimeOffset>("EndingDateTimeUTC").UtcDateTime,
                WaterDose = Math.Round(Math.RoundKind.Commercial, Convert.ToDouble(dataReader.GetValue<decimal>("Dose")), 4),
                DoseUnit = dataReader.GetStringValue("DoseUnit"),
                WorkedSurface = dataReader.GetValue<decimal>("WorkedSurface")
            };
        }

        /// <summary>
        /// Loads stored rain corrections per plot. An empty list is pre-seeded for each map key, so
        /// plots without corrections still appear. Rows are selected by MileosPlotId and then
        /// placed under their plot id, which must be a key of the map.
        /// </summary>
        public static BusinessResult<List<MileosPlotRainCorrections>> LoadMileosRainCorrections(Dictionary<Guid, int> mileosPlotIdByPlotId, ConnectBase conn)
        {
            BusinessResult<List<MileosPlotRainCorrections>> result = new BusinessResult<List<MileosPlotRainCorrections>>();
            var rainCorrectionsByPlot = mileosPlotIdByPlotId.ToDictionary(
                x => x.Key,
                x => new MileosPlotRainCorrections
                {
                    PlotId = x.Key,
                    MileosPlotId = x.Value,
                    Corrections = new List<MileosRainCorrection>()
                }
            );

            using (DataAccessSession session = new (conn, result))
            {
                string sql = @"
SELECT 
    P.Id AS PlotId,
    PMRC.CorrectionDate,
    PMRC.BeforeTreatment,
    PMRC.AfterTreatment
FROM PV.PlotMileosRainCorrection PMRC
    INNER JOIN PV.Plot P ON P.Id = PMRC.PlotId AND P.DomainId = PMRC.DomainId
    INNER JOIN PV.PlotMileos PM ON PM.PlotId = P.Id AND PM.DomainId = P.DomainId 
WHERE PM.DomainId = @DomainId
    AND PM.MileosPlotId IN (SELECT Id FROM @MileosPlotIds);";

                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@MileosPlotIds", mileosPlotIdByPlotId.Select(x => x.Value)));


                    using (DataAccessReaderResult dataReader = cmd.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            Guid plotId = dataReader.GetValue<Guid>("PlotId");

                            // A missing before- or after-treatment amount becomes 0, so every
                            // correction carries two numbers.
                            decimal? beforeTreatment = dataReader.GetNullableValue<decimal>("BeforeTreatment");
                            decimal? afterTreatment = dataReader.GetNullableValue<decimal>("AfterTreatment");

                            MileosRainCorrection rainCorrection = new MileosRainCorrection()
                            {
                                Date = dataReader.GetValue<DateTime>("CorrectionDate"),
                                BeforeTreatment = beforeTreatment is not null ? beforeTreatment : 0,
                                AfterTreatment = afterTreatment is not null ? afterTreatment : 0
                            };

                            rainCorrectionsByPlot[plotId].Corrections.Add(rainCorrection);
                        }
                    }

                    result.Value = rainCorrectionsByPlot.Select(x => x.Value).ToList();
                }

                if (!result.HasViolations())
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Loads the contact data of each given farm as a MileosFarmer. Value is an empty list from
        /// the start, so null or empty farmIds return it without a query.
        /// </summary>
        public static BusinessResult<List<MileosFarmer>> LoadMileosFarmers(HashSet<Guid> farmIds, ConnectBase conn)
        {
            BusinessResult<List<MileosFarmer>> result = new BusinessResult<List<MileosFarmer>>()
            {
                Value = new List<MileosFarmer>()
            };

            if (farmIds.IsNullOrEmpty())
            {
                return result;
            }

            using (DataAccessSession session = new (conn, result))
            {
                // The CTE keeps only farms linked to exactly one farm-labor third, and only those
                // farms get a person name through the left joins. Any other farm, with zero or
                // several links, reports '-' for both names, and so does an empty or null name.
                // The phone number is the mobile number if it is non-empty, else the fixed line,
                // else NULL.
                string sql = @"
WITH CTE AS
(
	SELECT FarmId, DomainId
	FROM PV.Farm_FarmLabor
	WHERE DomainId = @DomainId AND FarmId IN (SELECT Id FROM @FarmIds)
	GROUP BY DomainId, FarmId
	HAVING COUNT(1) = 1
)
SELECT
    F.FarmId,
	TF.Name Society,
	TF.NationalIdentification NationalIdentification,
	CASE WHEN ISNULL(MO.Name, '') <> '' THEN MO.Name ELSE '-' END AS LastName,
	CASE WHEN ISNULL(MO.FirstName, '') <> '' THEN MO.FirstName ELSE '-' END AS FirstName,
	TF.EmailAddress,
	CASE WHEN ISNULL(TF.MobilePhone, '') <> '' THEN TF.MobilePhone WHEN ISNULL(TF.Telephone, '') <> '' THEN TF.Telephone END AS PhoneNumber,
	TF.Address,
	TF.PostalCode,
	C.Name AS City
FROM PV.Farm F
INNER JOIN PV.Third TF ON TF.Id = F.FarmId AND TF.DomainId = F.DomainId
INNER JOIN PV.City C ON C.Id = TF.CityId AND C.DomainId = TF.DomainId
LEFT JOIN CTE ON CTE.FarmId = F.FarmId AND CTE.DomainId = F.DomainId
LEFT JOIN PV.Farm_FarmLabor FFL ON CTE.FarmId = FFL.FarmId AND CTE.DomainId = FFL.DomainId
LEFT JOIN PV.Third MO ON MO.Id = FFL.FarmLaborId AND MO.DomainId = FFL.DomainId
WHERE F.DomainId = @DomainId AND F.FarmId IN (SELECT Id FROM @FarmIds); ";

                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));

                    using (DataAccessReaderResult dataReader = cmd.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            string society = dataReader.GetStringValue("Society");
                            string nationalIdentification = dataReader.GetStringValue("NationalIdentification");
                            string phoneNumber = dataReader.GetStringValue("PhoneNumber");

                            // Phone numbers longer than MileosHelper.MaxPhoneNumberLenght are cut
                            // to that length by a range slice; null or empty values pass through
                            // unchanged.
                            if (phoneNumber.IsNotNullOrEmpty() && phoneNumber.Length > MileosHelper.MaxPhoneNumberLenght)
                            {
                                phoneNumber = phoneNumber[..MileosHelper.MaxPhoneNumberLenght];
                            }

                            // FarmerCode comes from the same MileosHelper.FormatFarmerCode call
                            // that ReadPlotParam makes, fed with the same third's national
                            // identification and name. A farmer and the farmer's plots are
                            // therefore coded from the same inputs.
                            MileosFarmer mileosFarmer = new()
                            {
                                FarmId = dataReader.GetGuidValue("FarmId"),
                                FarmerCode = MileosHelper.FormatFarmerCode(nationalIdentification, society),
                                LastName = dataReader.GetStringValue("LastName"),
                                FirstName = dataReader.GetStringValue("FirstName"),
                                Society = society,
                                Email = dataReader.GetStringValue("EmailAddress"),
                                PhoneNumber = phoneNumber,
                                Address = dataReader.GetStringValue("Address"),
                                ZipCode = dataReader.GetStringValue("PostalCode"),
                                City = dataReader.GetStringValue("City"),
                            };

                            result.Value.Add(mileosFarmer);
                        }
                    }
                }

                if (!result.HasViolations())
                {
                    session.Complete();
                }
            }

            return result;
        }
            
        /// <summary>
        /// Lists plots for the filter's harvest year that have a PlotMileos row and whose farm is
        /// validated for the FungusPest kind that year. Optional plot, farm and farm-group lists
        /// narrow the set further. Each entry's Infos is a label made of the plot name and its
        /// surface in the plot's own unit.
        /// </summary>
        public static BusinessResult<List<DetailsByPlot>> LoadPlotDatasToSend(PlotForMileosFilter filter, ConnectBase conn)
        {
            BusinessResult<List<DetailsByPlot>> result = new BusinessResult<List<DetailsByPlot>>();
            using (DataAccessSession session = new (conn, result))
            {
                // Surface is divided by the conversion of the plot's SurfaceUnit, and that unit
                // may belong either to the @LanlavikDomainId domain or to the current one.
                string sql = @"
SELECT
    P.Id Id,
    P.Name Name,
    P.Surface / U.Conversion Surface,
    U.Symbol UnitSymbol,
    P.FarmId FarmId,
    T.Name FarmName
FROM PV.Plot P
INNER JOIN PV.PlotMileos PM ON PM.PlotId = P.Id AND PM.DomainId = P.DomainId
INNER JOIN PV.HarvestYear HY ON HY.Id = P.HarvestYearId AND HY.DomainId = P.DomainId
INNER JOIN PV.OADPhytoValidating OPV ON OPV.FarmId = P.FarmId AND OPV.HarvestYearId = P.HarvestYearId AND OPV.DomainId = P.DomainId AND OPV.OADPhytoKindId = @OADPhytoKindId
INNER JOIN PV.Unit U ON U.Id = P.SurfaceUnitId AND U.DomainId IN (@LanlavikDomainId, @DomainId)
INNER JOIN PV.Third T ON T.Id = P.FarmId AND T.DomainId = P.DomainId ";

                // The PV.Farm join is appended only when farm groups are filtered, because only
                // that WHERE clause refers to alias F. The join text must come before the WHERE,
                // so the order of these appends matters.
                if (filter.FarmGroupIds.IsNotNullOrEmpty())
                {
                    sql += @"
INNER JOIN PV.Farm F ON T.Id = F.FarmId AND T.DomainId = F.DomainId ";
                }

                sql += @"
WHERE P.DomainId = @DomainId AND P.HarvestYearId = @HarvestYearId ";

                // Each optional filter appears twice under the same IsNotNullOrEmpty test, once
                // for its SQL clause and once for its parameter. An empty list here means no
                // restriction, unlike LoadMileosPlots, where an empty set matches nothing.
                if (filter.PlotIds.IsNotNullOrEmpty())
                {
                    sql += @"
AND P.Id IN (SELECT Id FROM @PlotIds) ";
                }

                if (filter.FarmIds.IsNotNullOrEmpty())
                {
                    sql += @"
AND P.FarmId IN (SELECT Id FROM @FarmIds)  ";
                }

                if (filter.FarmGroupIds.IsNotNullOrEmpty())
                {
                    sql += @"
AND F.FarmGroupId IN (SELECT Id FROM @FarmGroupIds) ";
                }

                sql += " ; ";
                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.HarvestYearId));
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@OADPhytoKindId", (int)OADPhytoKind.FungusPest));

                    if (filter.PlotIds.IsNotNullOrEmpty())
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", filter.PlotIds));
                    }

                    if (filter.FarmIds.IsNotNullOrEmpty())
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", filter.FarmIds));
                    }

                    if (filter.FarmGroupIds.IsNotNullOrEmpty())
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", filter.FarmGroupIds));
                    }

                    using (DataAccessReaderResult dataReader = cmd.ExecuteReader())
                    {
                        result.Value = new List<DetailsByPlot>();
                        while (dataReader.Read())
                        {
                            // Infos reads like "Plot A (12.35 ha)": a surface of 12.3456 after
                            // conversion is rounded to two places before the unit symbol.
                            result.Value.Add(new DetailsByPlot()
                            {
                                Id = dataReader.GetValue<Guid>("Id"),
                                Infos = $"{dataReader.GetStringValue("Name")} ({Math.Round(Math.RoundKind.Commercial, Convert.ToDouble(dataReader.GetValue<decimal>("Surface")), 2)} {dataReader.GetStringValue("UnitSymbol")})",
                                FarmId = dataReader.GetValue<Guid>("FarmId"),
                                FarmName = dataReader.GetStringValue("FarmName")
                            });
                        }
                    }
                }

                if (!result.HasViolations())
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Lists the actions with status id 1 that use a Water supply in a VOLUME unit on the
        /// supports of the given plots, each labelled by its start date and time. Unlike the
        /// treatment and irrigation queries, the start is not converted to UTC here; StartTime
        /// minutes are added to the stored date as is.
        /// </summary>
        public static BusinessResult<List<DetailsByAction>> LoadActionDatasToSend(HashSet<Guid> plotIds, ConnectBase conn)
        {
            BusinessResult<List<DetailsByAction>> result = new BusinessResult<List<DetailsByAction>>();
            using (DataAccessSession session = new (conn, result))
            {
                // The inner query goes from the plot ids to their supports and then to the
                // supplies used on them, keeping only water supplies in a volume unit. The outer
                // join to PV.Action applies the status filter. An action reached through several
                // plots or supplies comes back once per path.
                string sql = @"SELECT A.Id AS ActionId,
CASE WHEN A.StartTime is not null THEN
   DATEADD(minute, A.StartTime, cast(cast(A.StartingDate as date) as datetime2))
ELSE
   A.StartingDate
END as StartingDate
FROM (
   SELECT ASS.ActionId, ASS.DomainId
   FROM @PlotIds PIds
         INNER JOIN PV.Plot P ON P.Id = PIds.Id
         INNER JOIN PV.ActionSupport_Supply ASS ON ASS.SupportId = P.SupportId AND ASS.DomainId = P.DomainId
         INNER JOIN PV.Supply S ON ASS.SupplyId = S.Id AND ASS.DomainId = S.DomainId
         INNER JOIN PV_System.SupplyKind SK ON S.SupplyKindId = SK.Id AND SK.DomainId = @LanlavikDomainId
         INNER JOIN PV_System.SupplyCategory SC ON SK.SupplyCategoryId = SC.Id AND SK.DomainId = SC.DomainId
         INNER JOIN PV.Unit U ON S.UnitId = U.Id AND U.DomainId IN (@LanlavikDomainId, @DomainId)
   WHERE 
         /* Seules les interventions avec de l'eau nous intéresse, par rapport au diag MILEO28 */
         SK.Id = @WaterSupplyKindId
         AND U.UnitKindCode = 'VOLUME'
         AND P.DomainId = @DomainId) ActionsDatas
INNER JOIN PV.Action A ON A.Id = ActionsDatas.ActionId AND A.DomainId = ActionsDatas.DomainId
   WHERE A.ActionStatusId = @ActionStatusId
";

                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@WaterSupplyKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(SupplyKinds.Water), CultureInfo.InvariantCulture)));
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", 1));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                    using (DataAccessReaderResult dataReader = cmd.ExecuteReader())
                    {
                        result.Value = new List<DetailsByAction>();
                        // Duplicates from the multi-path join are dropped by remembering ids
                        // already added, so each action keeps the label of its first row.
                        // List.Contains scans the whole list on each call.
                        List<Guid> addedActionIds = new List<Guid>();
                        while (dataReader.Read())
                        {
                            Guid actionId = dataReader.GetValue<Guid>("ActionId");
                            if (!addedActionIds.Contains(actionId))
                            {
                                addedActionIds.Add(actionId);
                                // The label uses the custom format dd/MM/yyyy HH:mm: two-digit day
                                // and month, four-digit year and 24-hour time.
                                string infos = dataReader.GetValue<DateTime>("StartingDate").ToString("dd/MM/yyyy HH:mm");
                                result.Value.Add(new DetailsByAction()
                                {
                                    Id = actionId,
                                    Infos = infos
                                });
                            }
                        }
                    }
                }
                if (!result.HasViolations())
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes the current domain's results whose origin is Estimated and whose ResultDate
        /// falls before today's UTC date, and returns the number of rows removed. Results of other
        /// origins, and those dated today or later, are kept.
        /// </summary>
        public static BusinessResult<int> PurgeMileosPlotResult()
        {
            BusinessResult<int> result = new BusinessResult<int>();
            using (DataAccessSession session = new (result))
            {
                string sql = @"DELETE FROM PV.PlotMileosResult WHERE DomainId = @DomainId AND MileosResultOriginId = @Estimated AND ResultDate < @DateNow ";
                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {
                    // These parameters come from SqlParameterHelper, with the domain id taken from
                    // ServiceContext.Current, instead of the SqlQueryService helpers used
                    // elsewhere.
                    cmd.Parameters.Add(SqlParameterHelper.GetParameter("@DomainId", ServiceContext.Current.DomainId));
                    cmd.Parameters.Add(SqlParameterHelper.GetParameter("@Estimated", (int)MileosResultOrigin.Estimated));
                    cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@DateNow", DateTime.UtcNow.Date));

                    // The non-query's CommandResult becomes Value, so a purge that finds nothing
                    // still succeeds and returns 0.
                    result.Value = cmd.ExecuteNonQuery().CommandResult;
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Upserts result indices and reports how the advice changed. Rows are matched on domain,
        /// plot, ResultDate, origin and the scheduled-task flag, so the same date with another
        /// origin or flag is stored as a separate row. Matched rows have every value column
        /// overwritten, and new rows are inserted with the Id from their table row. Null or empty
        /// input returns an empty list without opening a session.
        /// </summary>
        public static BusinessResult<List<MileosPlotResultEvolution>> SaveMileosPlotResults2(Dictionary<Guid, List<MileosIndices>> indicesByPlots, Progiciel.Data.Connect connect)
        {
            BusinessResult<List<MileosPlotResultEvolution>> result = new BusinessResult<List<MileosPlotResultEvolution>>();
            result.Value = new List<MileosPlotResultEvolution>();

            if (indicesByPlots.IsNullOrEmpty())
            {
                return result;
            }

            using (DataAccessSession session = new(connect, result))
            {
                using (DataTable dataTable = PlotMileosResultDataTable.Create())
                {
                    int currentDomainId = SqlQueryService.GetCurrentDomainId();
                    foreach (KeyValuePair<Guid, List<MileosIndices>> item in indicesByPlots)
                    {
                        PlotMileosResultDataTable.Insert(dataTable, currentDomainId, item.Key, item.Value);
                    }

                    // OUTPUT emits one row per merged source row: the action, the plot id at
                    // ordinal 1, the previous advice and the new advice with its origin id. The
                    // previous advice is NULL for inserts, since deleted has no row then.
                    string query = @"
MERGE INTO PV.PlotMileosResult AS Dst
USING @PlotMileosResults AS Src
    ON (Dst.DomainId = Src.DomainId AND Dst.PlotId = Src.PlotId AND Dst.ResultDate = Src.ResultDate AND Dst.MileosResultOriginId = Src.MileosResultOriginId AND Dst.IsFromScheduledTask = Src.IsFromScheduledTask)
WHEN NOT MATCHED THEN
    INSERT (Id, PlotId, DomainId, ResultDate, ContaminationIndex, SporulationPotential, ProducedSpores, SporulationIndex, Protection, Rain, RemainingRainfastness, Risk,
    Advice, TypeProductAdviced, TreatmentDateAdviced, CumulativeContaminationWeight, MileosResultOriginId, UpdateAt, Status, IsFromScheduledTask) 
    VALUES (Src.Id, Src.PlotId, Src.DomainId, Src.ResultDate, Src.ContaminationIndex, Src.SporulationPotential, Src.ProducedSpores, Src.SporulationIndex, Src.Protection, Src.Rain, Src.RemainingRainfastness, Src.Risk,
    Src.Advice, Src.TypeProductAdviced, Src.TreatmentDateAdviced, Src.CumulativeContaminationWeight, Src.MileosResultOriginId, Src.UpdateAt, Src.Status, Src.IsFromScheduledTask)
WHEN MATCHED THEN 
    UPDATE SET 
       Dst.ResultDate = Src.ResultDate,
       Dst.ContaminationIndex = Src.ContaminationIndex,
       Dst.SporulationPotential = Src.SporulationPotential,
       Dst.ProducedSpores = Src.ProducedSpores,
       Dst.SporulationIndex = Src.SporulationIndex,
       Dst.Protection = Src.Protection,
       Dst.Rain = Src.Rain,
       Dst.RemainingRainfastness = Src.RemainingRainfastness,
       Dst.Risk = Src.Risk,
       Dst.Advice = Src.Advice,
       Dst.TypeProductAdviced = Src.TypeProductAdviced,
       Dst.TreatmentDateAdviced = Src.TreatmentDateAdviced,
       Dst.CumulativeContaminationWeight = Src.CumulativeContaminationWeight,
       Dst.MileosResultOriginId = Src.MileosResultOriginId,
       Dst.UpdateAt = Src.UpdateAt,
       Dst.Status = Src.Status,
       Dst.IsFromScheduledTask = Src.IsFromScheduledTask
OUTPUT $action, inserted.PlotId, deleted.Advice as oldAdvice, inserted.Advice as newAdvice, inserted.MileosResultOriginId as MileosResultOriginId;
";
                    using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@PlotMileosResults", "PV.PlotMileosResultTableType", dataTable));
                        using DataAccessReaderResult dataReader = cmd.ExecuteReader();
                        // OldAdvice is null for each inserted row, so comparing OldAdvice with
                        // NewAdvice treats a new row with advice as a change.
                        while (dataReader.Read())
                        {
                            var oldAdvice = SqlQueryService.GetStringFromDataReader(dataReader, "oldAdvice");
                            var newAdvice = SqlQueryService.GetStringFromDataReader(dataReader, "newAdvice");
                            var originId = SqlQueryService.GetIntFromDataReader(dataReader, "MileosResultOriginId");

                            // PlotId is read by ordinal because inserted.PlotId has no alias in
                            // the OUTPUT list; reordering that list would shift index 1.
                            result.Value.Add(new MileosPlotResultEvolution()
                            {
                                PlotId = dataReader.GetGuid(1),
                                OldAdvice = oldAdvice,
                                NewAdvice = newAdvice,
                                OriginId = originId
                            });
                        }
                    }
                }
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the distinct farm-group ids of the farms that own the given plots, in the
        /// current domain. It writes into the caller's BusinessResult instead of creating its own,
        /// and completes only while that result is successful. An earlier failure already recorded
        /// by the caller therefore also skips completion.
        /// </summary>
        public static List<Guid> LoadFarmGroups(IEnumerable<Guid> plotIds, ConnectBase connect, BusinessResult businessResult)
        {
            using DataAccessSession session = new (connect, businessResult);
            string sql = @"
SELECT DISTINCT F.FarmgroupId FROM PV.Farm F
INNER JOIN PV.Plot P ON P.DomainId = F.DomainId AND P.FarmId = F.FarmId
WHERE P.Id IN (SELECT Id FROM @plotIds) AND P.DomainId = @DomainId
";

            List<Guid> farmGroupIds = new List<Guid>();
            using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@plotIds", plotIds));
                using DataAccessReaderResult dataReader = cmd.ExecuteReader();
                while (dataReader.Read())
                {
                    // DISTINCT in the query means each farm group is added once.
                    farmGroupIds.Add(SqlQueryService.GetGuidFromDataReader(dataReader, "FarmgroupId"));
                }
            }

            if (businessResult.IsSuccess)
            {
                session.Complete();
            }
            return farmGroupIds;
        }

        /// <summary>
        /// Returns plot id to MileosPlotId for every plot of the current domain that has an
        /// external id and whose harvest year's YearId equals the current UTC calendar year.
        /// Because the year comes from DateTime.UtcNow, a call just after the turn of the year
        /// switches to the new year's plots.
        /// </summary>
        public static BusinessResult<Dictionary<Guid, int>> LoadMileosPlotsIds(ConnectBase connect)
        {
            BusinessResult<Dictionary<Guid, int>> result = new BusinessResult<Dictionary<Guid, int>>();

            using (DataAccessSession session = new (result))
            {
                string sql = @"SELECT P.Id as PlotId, PM.MileosPlotId as MileosPlotId
FROM PV.Plot P
INNER JOIN PV.PlotMileos PM ON PM.PlotId = P.Id AND PM.DomainId = P.DomainId
INNER JOIN PV.HarvestYear HY ON HY.DomainId = P.DomainId AND HY.Id = P.HarvestYearId
WHERE HY.YearId = @YearId
AND P.DomainId = @DomainId
AND PM.MileosPlotId IS NOT NULL
;";

                using (DataAccessCommand command = session.CreateSqlCommand(sql))
                {
                    command.Parameters.Add(SqlParameterHelper.GetParameter("@DomainId", ServiceContext.Current.DomainId));
                    command.Parameters.Add(SqlParameterHelper.GetParameter("@YearId", DateTime.UtcNow.Year));
                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        result.Value = new Dictionary<Guid, int>();
                        while (dataReader.Read())
                        {
                            result.Value.Add(dataReader.GetGuidValue("PlotId"), dataReader.GetValue<int>("MileosPlotId"));
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Returns a date read from plot comments of the form 'DateMileos:' followed by
        /// day/month/year. When no given plot carries such a comment, it returns the current UTC
        /// date and time. Its BusinessResult is local and never returned, so query failures do not
        /// reach the caller.
        /// </summary>
        public static DateTime LoadSchedulableIndicesMileosDate(List<Guid> plotIds)
        {
            BusinessResult result = new BusinessResult();
            DateTime indicesRefreshMileosDate = DateTime.UtcNow;
            using (DataAccessSession session = new(result))
            {
                string query = @"SELECT P.Comment as Comment FROM PV.Plot P WHERE P.DomainId = @DomainId AND P.Comment IS NOT NULL AND P.Id IN (SELECT Id FROM @PlotIds);";

                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@plotIds", plotIds));
                    using (DataAccessReaderResult dataReader = cmd.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            string commentField = SqlQueryService.GetStringFromDataReader(dataReader, "Comment");
                            // Substring(11) drops the 11-character prefix, and the rest is split
                            // on '/' into day, month and year, in that order. Each piece must
                            // parse as an integer and form a valid date, or int.Parse or the
                            // DateTime constructor throws. With several matching plots the last
                            // row read wins, and without an ORDER BY that row is not fixed.
                            if (commentField.StartsWith("DateMileos:"))
                            {
                                var dateField = commentField.Substring(11).Split('/');
                                var day = int.Parse(dateField[0]);
                                var month = int.Parse(dateField[1]);
                                var year = int.Parse(dateField[2]);
                                // A parsed date has no time part and Kind Unspecified, unlike the
                                // UtcNow default.
                                indicesRefreshMileosDate = new DateTime(year, month, day);
                            }
                        }
                    }
                }
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return indicesRefreshMileosDate;
        }

        /// <summary>
        /// Technicians are stored in the shared Lanlavik domain and keyed by InternalId.
        /// </summary>
        public static BusinessResult SaveTechnicians(List<MileosTechnician> technicians, bool isManagedVisibility)
        {
            // Upserts technicians keyed on InternalId and domain. Existing ones get their names,
            // society, kind, visibility and update date refreshed; unknown ones are inserted with
            // the Id from their table row. Null or empty input returns without opening a session.
            BusinessResult result = new BusinessResult();
            if (technicians.IsNullOrEmpty())
            {
                return result;
            }

            using (DataAccessSession session = new (result))
            {
                string sql = @"
MERGE INTO PV.MileosTechnician AS Dst
USING @MileosTechnicians AS Src ON (Dst.InternalId = Src.InternalId AND Dst.DomainId = Src.DomainId)
WHEN MATCHED THEN 
    UPDATE SET 
        Dst.Lastname = Src.Lastname,
        Dst.Firstname = Src.Firstname,
        Dst.Society = Src.Society,
        Dst.Kind = Src.Kind,
        Dst.IsVisible = Src.IsVisible,
        Dst.UpdatedUTCDate = Src.UpdatedUTCDate
WHEN NOT MATCHED BY TARGET THEN
    INSERT (Id, InternalId, DomainId, Lastname, Firstname, Society, Kind, IsVisible, UpdatedUTCDate) 
    VALUES (Src.Id, Src.InternalId, Src.DomainId, Src.Lastname, Src.Firstname, Src.Society, Src.Kind, Src.IsVisible, Src.UpdatedUTCDate) ";

                // With isManagedVisibility, every technician row absent from the batch and not
                // already hidden is set to IsVisible = false through @IsVisible, so the batch must
                // be the full list or the rest become hidden. A MERGE statement must end with a
                // semicolon, and both branches supply one.
                if (isManagedVisibility)
                {
                    sql += @"
WHEN NOT MATCHED BY SOURCE AND Dst.IsVisible <> @IsVisible THEN
    UPDATE SET
        Dst.IsVisible = @IsVisible ;";
                }
                else
                {
                    sql += @";"; 
                }

                using (DataTable dataTable = MileosTechnicianDataTable.Create())
                {
                    // Table rows are stamped with the GetLanlavikDomainId value, which the ON
                    // clause compares against Dst.DomainId.
                    int lanlavikDomainId = SqlQueryService.GetLanlavikDomainId();
                    MileosTechnicianDataTable.Insert(dataTable, lanlavikDomainId, technicians);

                    using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@MileosTechnicians", "PV.MileosTechnicianTableType", dataTable));
                        cmd.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsVisible", false));

                        // The command is passed to UseContextInQueryWithLanlavikDomainId with the
                        // MileosTechnician sync concept before it runs, as DeleteTechnicians also
                        // does.
                        SyncSqlQueryService.UseContextInQueryWithLanlavikDomainId(SyncConcept.MileosTechnician, cmd);

                        cmd.ExecuteNonQuery();
                    }
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Reads technicians either as a synchronization read or as an ordinary one. The filter
        /// must be non-null, and CheckSyncNullParameter is told whether this is a sync read.
        /// GetSyncAction decides how much of each row is read: for a Delete sync action only Id is
        /// filled.
        /// </summary>
        public static BusinessResult<List<MileosTechnician>> LoadTechnicians(FilterBase filter)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.SynchronizationInformation);
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            BusinessResult<List<MileosTechnician>> result = new BusinessResult<List<MileosTechnician>>();
            // Sync reads are capped by the sending threshold. Other reads are unlimited and
            // restricted to the Lanlavik domain.
            int thresholdValue = (int)ThresholdValues.NoLimit;
            if (filter.FilterInfoLevels == FilterInfoLevels.SynchronizationInformation)
            {
                BusinessResult thresholdResult = new BusinessResult();
                // The threshold comes from the SynchronizationSendingCounter concept. Its result
                // is merged before the session opens, so a failure counts toward the final
                // IsSuccess check.
                thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.SynchronizationSendingCounter, null, thresholdResult);
                result.Merge(thresholdResult);
            }

            using (DataAccessSession session = new (result))
            {
                string sql = @"
@SELECT
    MT.Id,
    MT.InternalId,
    MT.Lastname,
    MT.Firstname,
    MT.Society,
    MT.Kind,
    MT.IsVisible,
    MT.UpdatedUTCDate
@FROM PV.MileosTechnician MT ";
                // The domain clause and its parameter are added only for non-sync reads; a sync
                // read runs without this domain clause.
                if (filter.FilterInfoLevels != FilterInfoLevels.SynchronizationInformation)
                {
                    sql += @"
@WHERE MT.DomainId = @LanlavikDomainId ";
                }
                sql += ";";

                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {
                    if (filter.FilterInfoLevels != FilterInfoLevels.SynchronizationInformation)
                    {
                        cmd.Parameters.Add(SqlParameterHelper.GetParameter("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId()));
                    }

                    // CompleteQuery receives the command with the table name, alias, key column,
                    // threshold and filter before execution, so the rows returned also depend on
                    // it.
                    SqlQueryService.CompleteQuery(cmd, "PV.MileosTechnician", "MT", "Id", thresholdValue, filter);

                    using (DataAccessReaderResult dataReader = cmd.ExecuteReader())
                    {
                        result.Value = new List<MileosTechnician>();

                        while (dataReader.Read())
                        {
                            MileosTechnician technician = new MileosTechnician();

                            technician.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                            // For a Delete sync action the other properties keep their defaults.
                            if (syncAction != SyncAction.Delete)
                            {
                                technician.InternalId = SqlQueryService.GetIntFromDataReader(dataReader, "InternalId");
                                technician.Firstname = SqlQueryService.GetStringFromDataReader(dataReader, "Firstname");
                                technician.Lastname = SqlQueryService.GetStringFromDataReader(dataReader, "Lastname");
                                technician.Society = SqlQueryService.GetStringFromDataReader(dataReader, "Society");
                                technician.Kind = SqlQueryService.GetStringFromDataReader(dataReader, "Kind");
                                technician.IsVisible = SqlQueryService.GetBoolFromDataReader(dataReader, "IsVisible");
                                technician.UpdatedUTCDate = SqlQueryService.GetDateFromDataReader(dataReader, "UpdatedUTCDate", DateTimeKind.Unspecified);
                            }

                            result.Value.Add(technician);
                        }

                        if (filter.FilterInfoLevels == FilterInfoLevels.SynchronizationInformation)
                        {
                            // After a sync read, the batch and the threshold are passed to
                            // SaveLastEntityId, keyed by each technician's Id.
                            SyncSqlQueryService.SaveLastEntityId(result.Value, item => item.Id, thresholdValue);
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes technicians by Id within the GetLanlavikDomainId domain only; ids of rows in any
        /// other domain delete nothing. Null or empty input returns without opening a session.
        /// </summary>
        public static BusinessResult DeleteTechnicians(List<Guid> technicianIds)
        {
            BusinessResult result = new BusinessResult();
            if (technicianIds.IsNullOrEmpty())
            {
                return result;
            }

            using (DataAccessSession session = new (result))
            {
                string sql = @"
DELETE PV.MileosTechnician
WHERE DomainId = @LanlavikDomainId AND Id IN (SELECT Id FROM @Ids) ;";

                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId()));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", technicianIds));

                    SyncSqlQueryService.UseContextInQueryWithLanlavikDomainId(SyncConcept.MileosTechnician, cmd);

                    cmd.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the latest UpdatedUTCDate among the technicians of the GetLanlavikDomainId
        /// domain. MAX always yields one row, NULL when there are no technicians, so Value is null
        /// for an empty set. A date that is found is read with Kind Unspecified.
        /// </summary>
        public static BusinessResult<DateTime?> GetTechniciansLastUpdatedDate()
        {
            BusinessResult<DateTime?> result = new BusinessResult<DateTime?>();
            using (DataAccessSession session = new (result))
            {
                string sql = @"
SELECT MAX(UpdatedUTCDate) AS LastUpdatedDate
FROM PV.MileosTechnician
WHERE DomainId = @LanlavikDomainId ;";

                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {
                    cmd.Parameters.Add(SqlParameterHelper.GetParameter("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId()));
                    using (DataAccessReaderResult dataReader = cmd.ExecuteReader())
                    {
                        if (dataReader.Read())
                        {
                            result.Value = SqlQueryService.GetNullableDateFromDataReader(dataReader, "LastUpdatedDate", DateTimeKind.Unspecified);
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }
    }
}
