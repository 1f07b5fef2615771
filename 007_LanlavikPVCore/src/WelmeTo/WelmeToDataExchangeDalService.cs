/*
 * Reads the data exported through WelmeTo from the SQL database and maps each row into a WelmeTo
 * transfer object: plots, equipment, equipment kinds, the farm group, farms, crops, units,
 * supplies, supply kinds, labor and operations. Every method except GetSettings follows the same
 * path. It creates a BusinessResult, opens a DataAccessSession bound to that result, runs one
 * parameterized command, and copies each reader row into an object stamped with
 * ServiceContext.Current.DomainId. It calls Complete on the session only when the result is still
 * successful. Plot loads build their SQL through PlotQueryBuilder and reproject each outline to
 * EPSG:4326 WKT. The methods keep no state between calls.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Projections;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.WelmeTo;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Progiciel.ServiceModel;

namespace Lanlavik.PV.Core.WelmeTo
{
    /// <summary>
    /// Stateless static facade, so each call opens and disposes its own session and command and
    /// calls can be made in any order.
    /// </summary>
    public static class WelmeToDataExchangeDalService
    {
        /// <summary>
        /// Loads the commercial and Ilot plots of one farm group for the given harvest years, with
        /// outlines as WGS 84 WKT; rows come back in reader order with no sorting applied here.
        /// </summary>
        public static BusinessResult<List<WelmeToPlot>> LoadPlots(List<Guid> harvestYearIds, Guid farmGroupId)
        {
            // The builder collects filters and fields, then Build produces the SQL text and
            // parameters consumed below, so every property must be set before Build is called.
            PlotQueryBuilder qb = new PlotQueryBuilder();
            qb.HarvestYearIds = harvestYearIds;
            // A single farm group is wrapped in a one-element list because the builder filters by
            // a set of group ids.
            qb.FarmGroupIds = new List<Guid> { farmGroupId };
            // Every row must carry geometry because the loop below casts BellatroWKB straight to a byte
            // array. Dropping this filter would let a plot without an outline break the whole
            // load.
            qb.OnlyWithGeometry = true;
            // PVPlotKinds is combined as flags, so plots of either kind match; the plot-id
            // overload keeps only Commercial.
            qb.Kinds = PVPlotKinds.Commercial | PVPlotKinds.Ilot;
            // Each name here must match a column read by the loop below (Id, SupportId, Name,
            // FarmId, CropId, BellatroWKB, FarmGroupId, Surface, SrsId, YearId, VarietyName);
            // removing one makes the matching reader call fail at run time.
            qb.Fields.Set(
                "PV.Plot.Id",
                "PV.Plot.SupportId",
                "PV.Plot.Name",
                "PV.Plot.FarmId",
                "PV.Plot.CropId",
                "PV.MapObject.BellatroWkb",
                "PV.Farm.FarmGroupId",
                "PV.Plot.Surface",
                "PV_System.SpatialReferenceSystem.SrsId",
                "PV.HarvestYear.YearId",
                "HarvestVariety.Name as VarietyName");
            // Build must run after all filters are set and before qb.Query and qb.CopyParams are
            // read, since both come from its output.
            qb.Build();

            // Value starts as an empty list, so a query that matches nothing returns success with
            // zero plots rather than null.
            BusinessResult<List<WelmeToPlot>> result = new BusinessResult<List<WelmeToPlot>>();
            result.Value = new List<WelmeToPlot>();

            // One TransformationCache is shared by all rows of this load, so plots stored in the
            // same source SRS reuse the same transformation inside the single session and command.
            using (TransformationCache transformationCache = new TransformationCache())
            using (DataAccessSession<SqlDataExceptionHandler<WelmeToPlot>> session = new DataAccessSession<SqlDataExceptionHandler<WelmeToPlot>>(result))
            using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
            {
                // Copies the parameters produced by Build onto the command; without this, the
                // placeholders in qb.Query would have no values.
                qb.CopyParams(cmd.Parameters);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // YearId is the calendar year read from the harvest-year join, not the
                        // harvest-year Guid that GetHarvestYearId returns.
                        int yearId = reader.GetValue<int>("YearId");
                        string srsId = reader.GetStringValue("SrsId");
                        // The WKB is decoded in the SRS stored for that plot, which must be known
                        // before the transform below can project it.
                        GeometryBase geometry = GeometryBase.FromWKB((byte[])reader["BellatroWKB"], srsId);
                        // Reprojects in place to EPSG:4326 (longitude and latitude on WGS 84), so
                        // every WKT sent out shares one coordinate system whatever SRS each plot
                        // was stored in.
                        geometry.Transform("EPSG:4326", transformationCache);

                        // DomainId comes from the ambient service context rather than a column,
                        // and CropId stays null for plots without a crop. VarietyName falls back
                        // to an empty string when the variety join finds nothing.
                        result.Value.Add(new WelmeToPlot
                        {
                            DomainId = ServiceContext.Current.DomainId,
                            Id = reader.GetValue<Guid>("Id"),
                            SupportId = reader.GetValue<Guid>("SupportId"),
                            FarmId = reader.GetValue<Guid>("FarmId"),
                            FarmGroupId = reader.GetValue<Guid>("FarmGroupId"),
                            Name = reader.GetStringValue("Name"),
                            Year = yearId,
                            CropId = reader.GetNullableValue<Guid>("CropId"),
                            WKT = geometry.ToWKT(),
                            Surface = reader.GetValue<decimal>("Surface"),
                            VarietyName = reader.GetValue<string>("VarietyName", string.Empty)
                        });
                    }
                }
                // A failed read leaves the session uncompleted when the using block disposes it,
                // and the result carries the failure back to the caller.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Same projection and mapping as the farm-group overload, but selected by plot ids. It
        /// keeps only commercial plots and sets no geometry filter. A matched plot without BellatroWKB
        /// therefore fails the cast below.
        /// </summary>
        public static BusinessResult<List<WelmeToPlot>> LoadPlots(List<Guid> plotIds)
        {
            // Filters only by the given ids, with no harvest-year or farm-group restriction, so
            // plots from any year or group in the query's scope can be returned.
            PlotQueryBuilder qb = new PlotQueryBuilder();
            qb.Ids = plotIds;
            // Ilot plots are not selected here, so an Ilot id in plotIds yields no row rather than
            // an error.
            qb.Kinds = PVPlotKinds.Commercial;
            qb.Fields.Set(
                "PV.Plot.Id",
                "PV.Plot.SupportId",
                "PV.Plot.Name",
                "PV.Plot.FarmId",
                "PV.Plot.CropId",
                "PV.MapObject.BellatroWkb",
                "PV.Farm.FarmGroupId",
                "PV.Plot.Surface",
                "PV_System.SpatialReferenceSystem.SrsId",
                "PV.HarvestYear.YearId",
                "HarvestVariety.Name as VarietyName");
            qb.Build();

            BusinessResult<List<WelmeToPlot>> result = new BusinessResult<List<WelmeToPlot>>();
            result.Value = new List<WelmeToPlot>();

            // The cache, session and command follow the same lifetime as the farm-group overload
            // and are disposed in reverse order of creation.
            using (TransformationCache transformationCache = new TransformationCache())
            using (DataAccessSession<SqlDataExceptionHandler<WelmeToPlot>> session = new DataAccessSession<SqlDataExceptionHandler<WelmeToPlot>>(result))
            using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
            {
                qb.CopyParams(cmd.Parameters);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int yearId = reader.GetValue<int>("YearId");
                        string srsId = reader.GetStringValue("SrsId");
                        // If a matched row has no outline, this cast fails and aborts the loop for
                        // the remaining rows.
                        GeometryBase geometry = GeometryBase.FromWKB((byte[])reader["BellatroWKB"], srsId);
                        geometry.Transform("EPSG:4326", transformationCache);

                        result.Value.Add(new WelmeToPlot
                        {
                            DomainId = ServiceContext.Current.DomainId,
                            Id = reader.GetValue<Guid>("Id"),
                            SupportId = reader.GetValue<Guid>("SupportId"),
                            FarmId = reader.GetValue<Guid>("FarmId"),
                            FarmGroupId = reader.GetValue<Guid>("FarmGroupId"),
                            Name = reader.GetStringValue("Name"),
                            Year = yearId,
                            CropId = reader.GetNullableValue<Guid>("CropId"),
                            WKT = geometry.ToWKT(),
                            Surface = reader.GetValue<decimal>("Surface"),
                            VarietyName = reader.GetValue<string>("VarietyName", string.Empty)
                        });
                    }
                }
                // Completion depends on IsSuccess here, while the other loaders test
                // HasViolations.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the harvest-year Guid of a plot in the current domain. When no row matches,
        /// Value keeps the Guid default (Guid.Empty) and no violation is added by this code, so
        /// callers must check for that value themselves.
        /// </summary>
        public static BusinessResult<Guid> GetHarvestYearId(Guid plotId)
        {
            BusinessResult<Guid> result = new BusinessResult<Guid>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                // The DomainId filter keeps the lookup inside the caller's domain even when a plot
                // id from another domain is passed.
                string query = @"SELECT PV.Plot.HarvestYearId FROM PV.Plot WHERE PV.Plot.Id = @Id AND DomainId = @DomainId";
                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.SetParam("@Id", plotId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        // Reads at most one row; Id identifies the plot, so a second row is not
                        // expected.
                        if (reader.Read())
                        {
                            result.Value = reader.GetValue<Guid>("HarvestYearId");
                        }
                    }
                }
                // Completes the session on the not-found path too, since an empty read adds no
                // violation.
                if (!result.HasViolations())
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Returns visible equipment that has a guidance row, owned either directly by the farm
        /// group or, when companyId is given, by that company without a farm group.
        /// </summary>
        public static BusinessResult<List<WelmeToEquipment>> LoadEquipments(Guid farmGroupId, Guid? companyId)
        {
            BusinessResult<List<WelmeToEquipment>> result = new BusinessResult<List<WelmeToEquipment>>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                // The INNER JOIN on EquipmentGuidance drops equipment that has no guidance record.
                // The open parenthesis around the ownership test is closed by the text appended
                // after the optional branch.
                string query = @"SELECT PV.Equipment.Id,
    PV.Equipment.Name,
    PV.EquipmentGuidance.Width,
    PV.Equipment.EquipmentKindId
FROM PV.Equipment
INNER JOIN PV.EquipmentGuidance ON PV.Equipment.Id = PV.EquipmentGuidance.EquipmentId
WHERE PV.Equipment.DomainId = @DomainId AND PV.Equipment.IsVisible = 1
AND
(
    (PV.Equipment.CompanyId is null AND PV.Equipment.FarmGroupId = @FarmGroupId)";
                // Example: with companyId null, the filter keeps only rows where CompanyId is null
                // and FarmGroupId matches. With a value, it also keeps rows where CompanyId
                // matches and FarmGroupId is null.
                if (companyId.HasValue)
                {
                    query += "OR (PV.Equipment.CompanyId = @CompanyId AND PV.Equipment.FarmGroupId is null)";
                }
                // Closes the ownership group opened in the base query, so the optional OR stays
                // inside the AND rather than widening the whole WHERE clause.
                query += " )";

                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    result.Value = new List<WelmeToEquipment>();
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // @CompanyId is added only when the OR branch that uses it was appended, so
                    // the parameter list always matches the query text.
                    if (companyId.HasValue)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@CompanyId", companyId.Value));
                    }
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farmGroupId));
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Only Id, Name and EquipmentKindId are mapped from each row.
                            WelmeToEquipment machine = new WelmeToEquipment
                            {
                                DomainId = ServiceContext.Current.DomainId,
                                Id = reader.GetValue<Guid>("Id"),
                                Name = reader.GetStringValue("Name"),
                                EquipmentKindId = reader.GetValue<int>("EquipmentKindId")
                            };

                            result.Value.Add(machine);
                        }
                    }
                }
                // Same completion rule as the other loaders: the session is completed only when no
                // violation was recorded during the read.
                if (!result.HasViolations())
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Loads the shared equipment kinds with their localized names. The kinds are read from the
        /// shared Lanlavik domain, not the current one.
        /// </summary>
        public static BusinessResult<List<WelmeToEquipmentKind>> LoadEquipmentKinds()
        {
            // Value is set before the session opens, so a caller gets an empty list rather than
            // null when the query returns no rows.
            BusinessResult<List<WelmeToEquipmentKind>> result = new BusinessResult<List<WelmeToEquipmentKind>>();
            result.Value = new List<WelmeToEquipmentKind>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                bool joinRS_fr;
                // Returns the JOIN text that attaches resource strings to each kind under the
                // alias KindRS. Its out flag says whether a second alias, KindRS_fr, is also
                // joined.
                string joinJoinKindEntry_RS = SqlQueryService.GetResourceStringJoin("PV_System.EquipmentKind", "KindRS", out joinRS_fr);

                string query = @"SELECT
PV_System.EquipmentKind.Id, ";

                // When the second join exists, ISNULL takes the KindRS text and falls back to
                // KindRS_fr only when the first is null; otherwise KindRS is used alone.
                if (joinRS_fr)
                {
                    query = query + @"ISNULL(KindRS.Text, KindRS_fr.Text) ";
                }
                else
                {
                    query = query + @"KindRS.Text ";
                }

                // The generated join is placed between FROM and WHERE. The kinds come from
                // @LanlavikDomainId, yet each object below is still stamped with the caller's
                // DomainId.
                query = query + $@" as Name
FROM PV_System.EquipmentKind {joinJoinKindEntry_RS} WHERE PV_System.EquipmentKind.DomainId = @LanlavikDomainId";

                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    // Only the shared-domain parameter is added, because this query has no
                    // @DomainId placeholder.
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each row becomes one kind; Name can be null when no resource string
                            // matched.
                            WelmeToEquipmentKind machine = new WelmeToEquipmentKind
                            {
                                DomainId = ServiceContext.Current.DomainId,
                                Id = reader.GetValue<int>("Id"),
                                Name = reader.GetStringValue("Name")
                            };
                            result.Value.Add(machine);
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
        /// Builds the exchange settings in memory without touching the database. Each call returns
        /// a new object with a fresh Id and the same fixed connection and directory values.
        /// </summary>
        public static WelmeToSettings GetSettings()
        {
            // The object is created with HasRights false and the description empty, and the lines
            // below then fill in every field.
            WelmeToSettings result = new WelmeToSettings
            {
                Id = Guid.NewGuid(),
                HasRights = false,
                Description = new WelmeToSettingsDescription()
            };

            // HasRights ends as true on every call, since no check is made before this assignment.
            result.HasRights = true;

            result.Description.AuthenticateAddress = "https://app.agriportal.example/api/1/user/login";
            result.Description.AccountAddress = "https://app.agriportal.example/api/1/account/";
            result.Description.FTPAddress = "ftp://ftp.agriportal.example";
            result.Description.FTPLogin = "<FTP_LOGIN>";
            result.Description.FTPPassword = "<FTP_PASSWORD>";

            // The three folder names are plain names with no path, and are returned exactly as
            // written here.
            result.Description.OutputDirectoryName = "FromGeofolia";
            result.Description.InputDirectoryName = "FromMEF";
            result.Description.ErrorDirectoryName = "Error";

            return result;
        }

        /// <summary>
        /// Loads one farm group with its company's country code. When the id matches nothing, Value
        /// is left unset and the session still completes.
        /// </summary>
        public static BusinessResult<WelmeToFarmGroup> LoadFarmGroup(Guid farmGroupId)
        {
            BusinessResult<WelmeToFarmGroup> result = new BusinessResult<WelmeToFarmGroup>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                // Both joins are LEFT joins, so a group with no company, or a company with no
                // country, still returns its row with a null Code.
                string query = @"SELECT PV.FarmGroup.Name, PV_System.Country.Code, PV.FarmGroup.CompanyId
FROM PV.FarmGroup
LEFT JOIN PV.Third ON PV.Third.Id = PV.FarmGroup.CompanyId AND PV.Third.DomainId = PV.FarmGroup.DomainId
LEFT JOIN PV_System.Country ON PV_System.Country.LocationId = PV.Third.CountryLocationId
WHERE PV.FarmGroup.Id = @FarmGroupId AND PV.FarmGroup.DomainId = @DomainId";

                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farmGroupId));
                    using (var reader = cmd.ExecuteReader())
                    {
                        // Reads at most one row; group ids are expected to be unique within a
                        // domain.
                        if (reader.Read())
                        {
                            // Id comes from the argument rather than the row. Country falls back
                            // to an empty string when no country matched, and CompanyId is read as
                            // it stands from the row.
                            WelmeToFarmGroup farmGroup = new WelmeToFarmGroup
                            {
                                DomainId = ServiceContext.Current.DomainId,
                                Id = farmGroupId,
                                Name = reader.GetStringValue("Name"),
                                Country = reader.GetValue<string>("Code", string.Empty),
                                CompanyId = reader.GetGuidValue("CompanyId")
                            };

                            result.Value = farmGroup;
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
        /// Lists the farms of one farm group with the identity and city data of their matching
        /// third-party record.
        /// </summary>
        public static BusinessResult<List<WelmeToFarm>> LoadFarms(Guid farmGroupId)
        {
            BusinessResult<List<WelmeToFarm>> result = new BusinessResult<List<WelmeToFarm>>();
            result.Value = new List<WelmeToFarm>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                // The INNER JOIN drops any farm that has no third-party record with the same id
                // and domain. The LEFT JOIN on City keeps farms without a city.
                string query = @"SELECT PV.Farm.FarmId,
PV.Third.NationalIdentification,
PV.Third.Name,
PV.City.Name as CityName
FROM PV.Farm
INNER JOIN PV.Third ON PV.Third.Id = PV.Farm.FarmId AND PV.Third.DomainId = PV.Farm.DomainId
LEFT JOIN PV.City ON PV.City.Id = PV.Third.CityId  AND PV.Third.DomainId = PV.City.DomainId
WHERE PV.Farm.FarmGroupId = @FarmGroupId AND PV.Farm.DomainId = @DomainId";

                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farmGroupId));
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // FarmGroupId is copied from the argument, so it matches the filter.
                            // NationalId and City become empty strings when the database value is
                            // null.
                            WelmeToFarm farm = new WelmeToFarm
                            {
                                DomainId = ServiceContext.Current.DomainId,
                                Id = reader.GetGuidValue("FarmId"),
                                FarmGroupId = farmGroupId,
                                NationalId = reader.GetValue<string>("NationalIdentification", string.Empty),
                                Name = reader.GetStringValue("Name"),
                                City = reader.GetValue<string>("CityName", string.Empty),
                            };

                            result.Value.Add(farm);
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
        /// Returns the crop names for the given crop ids. An id with no matching crop and harvest
        /// pair is skipped silently, and an empty list gives an empty result.
        /// </summary>
        public static BusinessResult<List<WelmeToCrop>> LoadCrops(List<Guid> cropIds)
        {
            BusinessResult<List<WelmeToCrop>> result = new BusinessResult<List<WelmeToCrop>>();
            result.Value = new List<WelmeToCrop>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                // The crop name is read from PV.Harvest, whose Id equals the CropId, and @CropIds
                // is used as a table of Id values.
                string query = @"SELECT PV.Crop.CropId, PV.Harvest.Name
FROM PV.Crop
INNER JOIN PV.Harvest ON PV.Harvest.Id = PV.Crop.CropId AND PV.Harvest.DomainId = PV.Crop.DomainId
WHERE PV.Crop.DomainId = @DomainId AND PV.Crop.CropId IN (Select Id FROM @CropIds) ";

                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // Passes the whole id list as one table-valued parameter, so the query text
                    // stays the same however many ids are sent.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CropIds", cropIds));
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            WelmeToCrop farm = new WelmeToCrop
                            {
                                DomainId = ServiceContext.Current.DomainId,
                                Id = reader.GetGuidValue("CropId"),
                                Name = reader.GetStringValue("Name"),
                            };

                            result.Value.Add(farm);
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
        /// Returns the units of the current domain together with the shared Lanlavik units, so both
        /// custom and built-in units are available to map supplies against.
        /// </summary>
        public static BusinessResult<List<WelmeToUnit>> LoadUnits()
        {
            BusinessResult<List<WelmeToUnit>> result = new BusinessResult<List<WelmeToUnit>>();
            result.Value = new List<WelmeToUnit>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                // Units whose DomainId is either the caller's domain or the shared Lanlavik domain
                // both match. Each row comes back once, and the result does not show which domain
                // a unit came from.
                string query = @"SELECT PV.Unit.Id, PV.Unit.Symbol
FROM PV.Unit
WHERE PV.Unit.DomainId = @DomainId OR PV.Unit.DomainId = @LanlavikDomainId";

                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // DomainId is always the caller's domain, even for units read from the
                            // shared domain.
                            WelmeToUnit unit = new WelmeToUnit
                            {
                                DomainId = ServiceContext.Current.DomainId,
                                Id = reader.GetGuidValue("Id"),
                                Symbol = reader.GetStringValue("Symbol"),
                            };

                            result.Value.Add(unit);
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
        /// Loads the shared supply kinds with their category and localized name, using the same
        /// resource-string pattern as LoadEquipmentKinds.
        /// </summary>
        public static BusinessResult<List<WelmeToSupplyKind>> LoadSupplyKinds()
        {
            BusinessResult<List<WelmeToSupplyKind>> result = new BusinessResult<List<WelmeToSupplyKind>>();
            result.Value = new List<WelmeToSupplyKind>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                bool joinRS_fr;
                // The join aliases its resource table as SupplyKindRS. The out flag reports
                // whether the SupplyKindRS_fr alias also exists and can be used as a fallback.
                string joinJoinKindEntry_RS = SqlQueryService.GetResourceStringJoin("PV_System.SupplyKind", "SupplyKindRS", out joinRS_fr);

                string query = @"SELECT
PV_System.SupplyKind.Id, 
PV_System.SupplyKind.SupplyCategoryId, ";

                // Selects ISNULL(SupplyKindRS.Text, SupplyKindRS_fr.Text) when the fallback join
                // exists; otherwise SupplyKindRS.Text alone becomes Name.
                if (joinRS_fr)
                {
                    query = query + @"ISNULL(SupplyKindRS.Text, SupplyKindRS_fr.Text) ";
                }
                else
                {
                    query = query + @"SupplyKindRS.Text ";
                }

                query = query + $@" as Name
FROM PV_System.SupplyKind {joinJoinKindEntry_RS} WHERE PV_System.SupplyKind.DomainId = @LanlavikDomainId";

                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    // Only @LanlavikDomainId is bound, because the query filters on the shared
                    // domain and has no @DomainId placeholder.
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            WelmeToSupplyKind supplyKind = new WelmeToSupplyKind
                            {
                                DomainId = ServiceContext.Current.DomainId,
                                Id = reader.GetValue<int>("Id"),
                                SupplyCategoryId = reader.GetValue<int>("SupplyCategoryId"),
                                Name = reader.GetStringValue("Name"),
                            };

                            result.Value.Add(supplyKind);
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
        /// Lists the visible supplies of the current domain that are either shared or belong to the
        /// given farm group through their fertilizer, seed or other-supply record.
        /// </summary>
        public static BusinessResult<List<WelmeToSupply>> LoadSupplies(Guid farmGroupId)
        {
            BusinessResult<List<WelmeToSupply>> result = new BusinessResult<List<WelmeToSupply>>();
            result.Value = new List<WelmeToSupply>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                // Each LEFT JOIN yields NULL columns when the supply has no row of that subtype,
                // and the IS NULL branch then lets the condition pass. Example: a seed whose
                // PV.Seed.FarmGroupId points to another group fails; a supply with no subtype rows
                // at all passes all three tests.
                string query = @"SELECT
PV.Supply.Id,
PV.Supply.Name,
PV.Supply.SupplyKindId,
PV.Supply.UnitId
FROM PV.Supply 
LEFT JOIN PV.Fertilizer ON PV.Fertilizer.DomainId = PV.Supply.DomainId AND PV.Supply.Id = PV.Fertilizer.FertilizerId
LEFT JOIN PV.Seed ON PV.Seed.DomainId = PV.Supply.DomainId AND PV.Supply.Id = PV.Seed.SeedId
LEFT JOIN PV.OtherSupply ON PV.OtherSupply.DomainId = PV.Supply.DomainId AND PV.Supply.Id = PV.OtherSupply.SupplyId
WHERE PV.Supply.DomainId = @DomainId AND PV.Supply.IsVisible = 1
AND (PV.Fertilizer.FarmGroupId = @FarmGroupId OR PV.Fertilizer.FarmGroupId IS NULL)
AND (PV.Seed.FarmGroupId = @FarmGroupId OR PV.Seed.FarmGroupId IS NULL)
AND (PV.OtherSupply.FarmGroupId = @FarmGroupId OR PV.OtherSupply.FarmGroupId IS NULL)";

                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farmGroupId));
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // SupplyKindId is an int key into the shared supply kinds, and UnitId
                            // is a Guid matching the Id values returned by LoadUnits.
                            WelmeToSupply supply = new WelmeToSupply
                            {
                                DomainId = ServiceContext.Current.DomainId,
                                Id = reader.GetGuidValue("Id"),
                                SupplyKindId = reader.GetValue<int>("SupplyKindId"),
                                UnitId = reader.GetGuidValue("UnitId"),
                                Name = reader.GetStringValue("Name")
                            };

                            result.Value.Add(supply);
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
        /// Lists the visible farm-labor entries of one farm group with the person names stored on
        /// the matching third-party record.
        /// </summary>
        public static BusinessResult<List<WelmeToThird>> LoadThirds(Guid farmGroupId)
        {
            BusinessResult<List<WelmeToThird>> result = new BusinessResult<List<WelmeToThird>>();
            result.Value = new List<WelmeToThird>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                // The INNER JOIN requires a third-party row with the same id and domain, so labor
                // entries without one are left out.
                string query = @"SELECT
PV.FarmLabor.FarmLaborId,
PV.Third.Name,
PV.Third.FirstName
FROM PV.FarmLabor 
INNER JOIN PV.Third ON PV.Third.Id = PV.FarmLabor.FarmLaborId 
AND PV.Third.DomainId = PV.FarmLabor.DomainId
WHERE PV.FarmLabor.DomainId = @DomainId
AND PV.FarmLabor.FarmGroupId = @FarmGroupId
AND PV.FarmLabor.IsVisible = 1";

                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farmGroupId));
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Id is the FarmLaborId, which is the same value as the joined
                            // third-party Id.
                            WelmeToThird machine = new WelmeToThird
                            {
                                DomainId = ServiceContext.Current.DomainId,
                                Id = reader.GetGuidValue("FarmLaborId"),
                                Name = reader.GetStringValue("Name"),
                                FirstName = reader.GetStringValue("FirstName"),
                            };

                            result.Value.Add(machine);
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
        /// Loads every visible operation of the current domain; unlike most loaders here it takes
        /// no farm-group filter.
        /// </summary>
        public static BusinessResult<List<WelmeToOperation>> LoadOperations()
        {
            BusinessResult<List<WelmeToOperation>> result = new BusinessResult<List<WelmeToOperation>>();
            result.Value = new List<WelmeToOperation>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                // No join is used, so each visible operation row gives exactly one object.
                string query = @"SELECT
    PV.Operation.id,
    PV.Operation.Name,
    PV.Operation.OperationKindId
FROM PV.Operation 
WHERE PV.Operation.DomainId = @DomainId
AND PV.Operation.IsVisible = 1";

                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The database OperationKindId is stored in the object's
                            // OperationCategoryId property.
                            WelmeToOperation operation = new WelmeToOperation
                            {
                                DomainId = ServiceContext.Current.DomainId,
                                Id = reader.GetGuidValue("Id"),
                                Name = reader.GetStringValue("Name"),
                                OperationCategoryId = reader.GetValue<int>("OperationKindId"),
                            };

                            result.Value.Add(operation);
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
    }
}
