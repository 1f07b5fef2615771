/*
 * Reads parcel ("field") data from SQL Server tables in the PV schema and maps the rows into
 * entity objects, mostly limited to the current domain through @DomainId. Most methods follow one
 * pattern: open a DataAccessSession tied to a BusinessResult, create a command, bind parameters,
 * read rows, and call session.Complete when the result reports success. The value is returned
 * either way, so a failed read gives null, an empty collection or a default. Field lists come from
 * one SQL builder, GetLoadFieldQuery, and each caller must bind the parameters whose clauses it
 * added. Paginated loads pair it with a count query for the total. Geometry loads decode WKB
 * shapes and reproject an interior point to EPSG:4326 through the shared TransformationCache.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Geometries.Operations;
using Lanlavik.IC.Projections;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.ParcelActivity.Activities.Enums;
using Lanlavik.PV.ParcelActivity.Fields.Entities;
using Lanlavik.PV.ParcelActivity.Fields.Interfaces;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.Progiciel.ServiceModel;
using Mapster;
using System.Data;
using SqlDataExceptionHandler = Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>;

namespace Lanlavik.PV.ParcelActivity.Fields
{
    /// <summary>
    /// Implements IFieldDataAccess with one instance field. Only the geometry methods use that
    /// field, to reproject points; everything else works from its arguments and the service
    /// context.
    /// </summary>
    internal class FieldDataAccess : IFieldDataAccess
    {
        /// <summary>
        /// Source of coordinate transformations, asked through Get(source, target) for a transform
        /// from each shape's own SrsId to EPSG:4326.
        /// </summary>
        private readonly TransformationCache _transformationCache;

        /// <summary>
        /// The cache is stored as given and not checked here. A null cache fails only when a
        /// geometry load reaches a shape and calls Get on it.
        /// </summary>
        public FieldDataAccess(TransformationCache transformationCache)
        {
            _transformationCache = transformationCache;
        }

        #region Fields

        /// <summary>
        /// Loads one page of fields for the given farms and reports the unpaged total through
        /// totalCount. The page can be narrowed by harvest year id, year number and a minimum
        /// last-modification time. The total comes from CountFieldsQuery, which runs in its own
        /// session before this method opens its session, so rows changed in between can make the
        /// count and the page disagree. farmIds must not be null, because the HashSet constructor
        /// throws on a null collection.
        /// </summary>
        public List<Field> LoadFields(List<Guid> farmIds, int? harvestYear, Guid? harvestYearId, DateTime? fromDateTime, PaginationManager<Field> paginationManager, out int totalCount, ProjectionLevel projection)
        {
            // Value starts as an empty list. If the command fails before the reader assigns Value,
            // the method returns that empty list rather than null.
            BusinessResult<List<Field>> result = new BusinessResult<List<Field>>
            {
                Value = new List<Field>()
            };

            // FieldIds, FieldKindIds and CropIds are not set here. That is why the bindings below
            // cover only the domain ids, farms, year filters, date and @ExcludedPlotKind, and
            // never @PlotIds, @FieldKindIds or @CropIds.
            var filters = new FieldsQueryFilter
            {
                HarvestYearId = harvestYearId,
                HarvestYear = harvestYear,
                FarmIds = new HashSet<Guid>(farmIds),
                FromDateTime = fromDateTime,
                ProjectionLevel = projection
            };

            // Uses the same filter object with countQuery set, so the count's WHERE clause is
            // built by the same code as the page query. If the count fails, it gives 0.
            totalCount = CountFieldsQuery(filters);

            using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(result))
            {
                // The SQL is built first and pagination is appended to that text. The parameters
                // the pagination text refers to are bound later by AddSqlParameters.
                string query = GetLoadFieldQuery(filters);

                query = paginationManager.AddPaginationToQuery(query);

                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    // @DomainId appears in the base WHERE clause and in the join conditions, so
                    // every row comes from the caller's domain.
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // Only the full projection reads @LanlavikDomainId, in its soil kind join, but
                    // the parameter is bound for both projections. An extra unused parameter does
                    // no harm to the SQL.
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                    // The farm table parameter is always bound, even for an empty list.
                    // GetLoadFieldQuery adds the IN (SELECT Id FROM @FarmIds) clause only when the
                    // set has items, so an empty list means no farm filter, not an empty page.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));

                    // The harvest year id and the year number are separate filters. When both are
                    // given, both clauses are ANDed, so they must describe the same year or the
                    // page is empty.
                    if (!GuidHelper.IsNullOrEmpty(filters.HarvestYearId))
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filters.HarvestYearId.Value));

                    // For a null HarvestYear the lifted comparison with 0 is false, and 0 or a
                    // negative year also means no year filter. GetLoadFieldQuery uses the same
                    // test to decide whether @YearId appears in the SQL.
                    if (filters.HarvestYear > 0)
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@YearId", filters.HarvestYear.Value));

                    // No kind list is set on this path, so GetLoadFieldQuery writes the exclusion
                    // form of the kind clause, and this parameter drops the DecisionHeap plot
                    // kind.
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ExcludedPlotKind", (int)PlotKind.DecisionHeap));

                    // ToUniversalTime shifts a value of Unspecified kind as if it were local time.
                    // The query compares with >= against PV.Plot.LastModificationUTCDate, so a
                    // field changed exactly at this instant is included.
                    if (fromDateTime.HasValue)
                        cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@Date", fromDateTime.Value.ToUniversalTime()));

                    // Binds the parameters for the text that AddPaginationToQuery appended. This
                    // has to happen on the same command that carries the paginated query.
                    paginationManager.AddSqlParameters(cmd);

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        // The projection picks both the SELECT list in GetLoadFieldQuery and the
                        // reader method here, and the two must stay in step. ReadField reads
                        // columns such as YearId and FieldCode that the light SELECT does not
                        // return.
                        if (projection == ProjectionLevel.Light)
                        {
                            result.Value = ReadFieldLight(reader);
                        }
                        else
                        {
                            result.Value = ReadField(reader);
                        }
                    }
                }

                // Complete runs only on success. On failure the session is disposed without it,
                // and the method still returns result.Value, which is the initial empty list if
                // reading never finished.
                if (result.IsSuccess)
                    session.Complete();
            }

            return result.Value;
        }

        /// <summary>
        /// Loads fields by id, with no pagination and no total. HarvestYearId is Guid.Empty, so the
        /// clause guarded by GuidHelper.IsNullOrEmpty is left out. FarmIds is not set, so no farm
        /// clause is added either. Unlike the farm overload, Value starts unassigned, so a failure
        /// before the reader runs returns null; LoadField allows for that. A null fieldIds makes
        /// the HashSet constructor throw.
        /// </summary>
        public List<Field> LoadFields(List<Guid> fieldIds, ProjectionLevel projection)
        {
            BusinessResult<List<Field>> result = new BusinessResult<List<Field>>();

            FieldsQueryFilter filters = new FieldsQueryFilter()
            {
                HarvestYearId = Guid.Empty,
                FieldIds = new HashSet<Guid>(fieldIds),
                ProjectionLevel = projection
            };

            // Only the SQL text depends on the filters, so building it before the session opens
            // changes nothing about the command.
            string query = GetLoadFieldQuery(filters);

            using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(result))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                    // With an empty fieldIds list, GetLoadFieldQuery adds no id clause. The result
                    // is then no longer limited to the listed ids; it is not an empty result.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", filters.FieldIds));
                    // Same kind exclusion as the farm overload. No kind list is set on this path
                    // either.
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ExcludedPlotKind", (int)PlotKind.DecisionHeap));

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        if (filters.ProjectionLevel == ProjectionLevel.Light)
                        {
                            result.Value = ReadFieldLight(reader);
                        }
                        else
                        {
                            result.Value = ReadField(reader);
                        }
                    }
                }

                if (result.IsSuccess)
                    session.Complete();
            }

            return result.Value;
        }

        /// <summary>
        /// Calls LoadFields with a one-element list and returns the first row. It returns null when
        /// the list is null after a failed read, or empty because no field has that id in the
        /// domain.
        /// </summary>
        public Field LoadField(Guid fieldId, ProjectionLevel projection)
        {
            List<Field> result = LoadFields(new List<Guid>(1) { fieldId }, projection);

            if (result?.Count > 0)
                return result[0];
            
            return null;
        }

        /// <summary>
        /// Maps rows of the Light branch of GetLoadFieldQuery, one Field per row in reader order.
        /// HarvestYear is created up front so its Id can be set, but its Name stays unset because
        /// the light query returns no YearId. The column names are that branch's aliases, so
        /// renaming one side breaks the read.
        /// </summary>
        private static List<Field> ReadFieldLight(DataAccessReaderResult reader)
        {
            var fields = new List<Field>();

            while (reader.Read())
            {
                var field = new Field() 
                {
                    HarvestYear = new HarvestYear()
                };

                field.Id = reader.GetGuidValue("Id");
                field.FarmId = reader.GetGuidValue("FarmId");
                field.HarvestYear.Id = reader.GetGuidValue("HarvestYearId");
                field.Name = reader.GetStringValue("Name");
                // CropId and CropName come from a left join on PV.Harvest. A field without a crop
                // reads a null CropId, and the crop name column is null in the row.
                field.CropId = reader.GetNullableValue<Guid>("CropId");
                field.Kind = reader.GetValue<int>("Kind");
                field.Surface = reader.GetValue<decimal>("Surface");
                field.FarmName = reader.GetStringValue("FarmName");
                field.CropName = reader.GetStringValue("CropName");

                fields.Add(field);
            }

            return fields;
        }

        /// <summary>
        /// Maps rows of the full SELECT into Field, one per row in reader order. Several columns
        /// come from left joins: description, islet, soil kind, city, map object and traceability
        /// validation. Those columns can be null even when the plot row exists, which is why most
        /// of them are read as nullable.
        /// </summary>
        private static List<Field> ReadField(DataAccessReaderResult reader)
        {
            var fields = new List<Field>();

            while (reader.Read())
            {
                var field = new Field();

                field.Id = reader.GetGuidValue("Id");
                field.FarmId = reader.GetGuidValue("FarmId");
                field.HarvestYear = new HarvestYear();
                field.HarvestYear.Id = reader.GetGuidValue("HarvestYearId");
                // YearId is read as an int and stored as its decimal text; for example, a YearId
                // of 7 becomes the name "7".
                field.HarvestYear.Name = reader.GetValue<int>("YearId").ToString();
                field.Name = reader.GetStringValue("Name");
                field.Kind = reader.GetValue<int>("Kind");
                field.FieldCode = reader.GetStringValue("FieldCode");
                field.PreviousFieldId = reader.GetNullableValue<Guid>("PreviousFieldId");
                field.FieldGroup = reader.GetStringValue("FieldGroup");
                field.IrrigationKind = reader.GetNullableValue<int>("IrrigationKind");
                // IsletCode is read as a nullable int and converted to a string. A field with no
                // islet keeps null rather than an empty string.
                field.IsletCode = reader.GetNullableValue<int>("IsletCode")?.ToString();
                field.Surface = reader.GetValue<decimal>("Surface");
                field.TraceabilityCode = reader.GetStringValue("TraceabilityCode");
                // The int is cast to the nullable enum without a range check. An id with no
                // matching enum member is kept as an unnamed enum value.
                field.FarmingPractice = (Enums.FarmingPractice?)reader.GetNullableValue<int>("FarmingPracticeId");
                field.IsDrained = reader.GetValue<bool>("IsDrained");
                field.MainFieldId = reader.GetGuidValue("MainFieldId");
                field.SoilKindName = reader.GetStringValue("SoilKindName");
                field.CityNationalCode = reader.GetStringValue("CityNationalCode");
                // MapSurface is read as a double, once to test for null and again to convert it to
                // decimal. Null stays null and 12.5 becomes 12.5m.
                field.MapSurface = reader.GetNullableValue<double>("MapSurface") != null ? (decimal?)reader.GetNullableValue<double>("MapSurface") : null;
                field.ExternalId = reader.GetStringValue("ExternalId");
                // These three columns come from the left join on PV.PlotTKTracabilityValidation.
                // The user name is the empty string produced by the CASE in the SQL when no
                // validating user is set.
                field.IsTraceabilityValidated = reader.GetNullableValue<bool>("isTraceabilityValidated");
                field.TraceabilityValidationUser = reader.GetStringValue("traceabilityValidationUser");
                field.TraceabilityValidationDate = reader.GetNullableValue<DateTime>("traceabilityValidationDate");
                field.CropId = reader.GetNullableValue<Guid>("CropId");
                field.CityId = reader.GetGuidValue("CityId");
                field.VarietyId = reader.GetNullableValue<Guid>("VarietyId");
                field.YieldUnitId = reader.GetGuidValue("YieldUnitId");
                field.RealizedYield = reader.GetNullableValue<decimal>("RealizedYield");
                field.ObjectiveYield = reader.GetNullableValue<decimal>("ObjectiveYield");
                field.SowingDate = reader.GetNullableValue<DateTime>("SowingDate");
                field.HarvestDate = reader.GetNullableValue<DateTime>("HarvestingDate");
                field.SoilKindId = reader.GetNullableValue<Guid>("SoilKindId");
                field.ResiduesId = reader.GetNullableValue<int>("ResiduesId");
                // Read as a short, unlike the other enum ids, which are read as int, then cast to
                // the nullable enum without a range check.
                field.OrganicAgricultureConduct = (Enums.OrganicAgricultureConduct?)reader.GetNullableValue<short>("OrganicAgricultureConductId");

                fields.Add(field);
            }

            return fields;
        }

        /// <summary>
        /// Builds the SQL for field pages and counts from three parts: a SELECT header, a FROM/JOIN
        /// block and a WHERE clause. The count form returns COUNT(*) with only the HarvestYear
        /// join. That is enough because every WHERE condition reads only PV.Plot and PV.HarvestYear
        /// columns. Each optional filter appends an AND clause with a named parameter, and callers
        /// must bind every parameter whose clause was added, using the same conditions.
        /// </summary>
        private static string GetLoadFieldQuery(FieldsQueryFilter filters, bool countQuery = false)
        {
            string header;
            string joinQuery;

            // A non-empty FieldKindIds keeps only the listed kinds. Otherwise only the kind bound
            // to @ExcludedPlotKind is dropped. The list form is not a normal parameter:
            // ConfigureLoadFieldsCommandParameters writes the list into the command text through
            // CreateIntListParameter.
            string excludedPlotKindClause = filters.FieldKindIds?.Count > 0
                ? "PV.Plot.PVPlotKindId IN (@FieldKindIds)"
                : "PV.Plot.PVPlotKindId <> @ExcludedPlotKind";
            
            // The base clause ends with a space, and so does every appended AND clause, so the
            // pieces can be concatenated without separators.
            string whereQuery = $@"WHERE PV.Plot.DomainId = @DomainId AND {excludedPlotKindClause} ";

            if (countQuery)
            {
                // The count reads no columns besides COUNT(*), so it keeps only the HarvestYear
                // join that the @YearId clause needs.
                header = @"SELECT COUNT(*) AS Total ";
                joinQuery = @"FROM PV.Plot
                        INNER JOIN PV.HarvestYear ON PV.Plot.HarvestYearId = PV.HarvestYear.Id AND PV.Plot.DomainId = PV.HarvestYear.DomainId ";
            }
            else if (filters.ProjectionLevel == ProjectionLevel.Light)
            {
                // Returns just the columns ReadFieldLight reads, plus the farm name from PV.Third
                // and the crop name from PV.Harvest.
                header = @"SELECT PV.Plot.Id AS Id,
                                PV.Plot.FarmId AS FarmId,
                                PV.Plot.HarvestYearId AS HarvestYearId,
                                PV.Plot.Name AS Name,
                                PV.Plot.CropId AS CropId,
                                PV.Plot.PVPlotKindId AS Kind,
                                PV.Plot.Surface AS Surface,
                                t.Name AS FarmName,
                                h.Name AS CropName ";
                // PV.Third is an inner join, so a field appears only when its FarmId matches a
                // PV.Third row in the same domain. The crop join is a left join, so fields without
                // a crop are kept.
                joinQuery = @"FROM PV.Plot
                        INNER JOIN PV.HarvestYear ON PV.Plot.HarvestYearId = PV.HarvestYear.Id AND PV.Plot.DomainId = PV.HarvestYear.DomainId
                        INNER JOIN PV.Third t ON t.Id = PV.Plot.FarmId AND t.DomainId = PV.Plot.DomainId
                        LEFT OUTER JOIN PV.Harvest h on h.Id = PV.Plot.CropId AND h.DomainId = PV.Plot.DomainId ";
            }
            else
            {
                // Each column is aliased to the name ReadField reads. The traceability user is
                // built with CASE and CONCAT: first and last name joined by a space when a
                // validation user id is present, and an empty string otherwise.
                header = @"SELECT PV.Plot.Id AS Id,
                                PV.Plot.FarmId AS FarmId,
                                PV.HarvestYear.Id AS HarvestYearId,
                                PV.HarvestYear.YearId AS YearId,
                                PV.Plot.Name AS Name,
                                PV.Plot.PVPlotKindId AS Kind,
                                PV.Plot.Code AS FieldCode,
                                PV.Plot.PreviousPlotId AS PreviousFieldId,
                                PV.Plot.PlotsGroup as FieldGroup,
                                PV.Plot.IrrigationKindId AS IrrigationKind,
                                PV.Islet.Code AS IsletCode,
                                PV.Plot.Surface AS Surface,
                                PV.Plot.TraceabilityCode AS TraceabilityCode,
                                PV.PlotDescription.FarmingPracticeId AS FarmingPracticeId,
                                PV.Plot.IsDrained AS IsDrained,
                                PV.Plot.MainPlotId AS MainFieldId,
                                PV.SoilKind.Name AS SoilKindName,
                                PV.City.Code AS CityNationalCode,
                                PV.MapObject.MapSurface AS MapSurface,
                                PV.Plot.ExternalId AS ExternalId,
                                PV.PlotTKTracabilityValidation.IsValid AS isTraceabilityValidated,
                                CASE WHEN PV.PlotTKTracabilityValidation.UserId IS NOT NULL
                                     THEN CONCAT(PV.Users.FirstName, ' ', PV.Users.LastName)
                                     ELSE ''
                                END AS traceabilityValidationUser,
                                PV.PlotTKTracabilityValidation.ValidationDate AS traceabilityValidationDate,
                                PV.Plot.CropId AS CropId,
                                PV.City.Id as CityId,
                                PV.Plot.VarietyId,
                                PV.Plot.YieldUnitId,
                                PV.Plot.RealizedYield,
                                PV.Plot.ObjectiveYield,
                                PV.Plot.SowingDate,
                                PV.Plot.HarvestingDate,
                                PV.Plot.SoilKindId,
                                PV.Plot.ResiduesId,

                                PV.PlotDescription.OrganicAgricultureConductId";

                // Every join after HarvestYear is a left join. A missing description, islet, soil
                // kind, city, map object or validation row therefore gives null columns instead of
                // dropping the field. Soil kinds come from the reference domain @LanlavikDomainId;
                // the other joins follow the field's own domain.
                joinQuery = @"FROM PV.Plot
                        INNER JOIN PV.HarvestYear ON PV.Plot.HarvestYearId = PV.HarvestYear.Id AND PV.Plot.DomainId = PV.HarvestYear.DomainId
                        LEFT OUTER JOIN PV.PlotDescription ON PV.Plot.Id = PV.PlotDescription.PlotId AND PV.Plot.DomainId = PV.PlotDescription.DomainId
                        LEFT OUTER JOIN PV.Islet ON PV.Plot.IsletId = PV.Islet.Id AND PV.Plot.DomainId = PV.Islet.DomainId
                        LEFT OUTER JOIN PV.SoilKind ON PV.Plot.SoilKindId = PV.SoilKind.Id AND PV.SoilKind.DomainId = @LanlavikDomainId
                        LEFT OUTER JOIN PV.City ON PV.Plot.CityId = PV.City.Id AND PV.Plot.DomainId = PV.City.DomainId
                        LEFT OUTER JOIN PV.MapObject ON PV.MapObject.Id = PV.Plot.MapObjectId AND PV.MapObject.DomainId = PV.Plot.DomainId
                        LEFT OUTER JOIN PV.PlotTKTracabilityValidation ON PV.Plot.DomainId = PV.PlotTKTracabilityValidation.DomainId AND PV.Plot.Id = PV.PlotTKTracabilityValidation.PlotId
                        LEFT OUTER JOIN PV.Users ON PV.PlotTKTracabilityValidation.UserId = PV.Users.Id AND PV.PlotTKTracabilityValidation.DomainId = PV.Users.DomainId ";
            }

            // WHERE
            if (filters.FieldIds?.Count > 0)
                whereQuery += "AND PV.Plot.Id IN (SELECT Id FROM @PlotIds) ";

            // The same GuidHelper.IsNullOrEmpty test guards binding @HarvestYearId in every
            // caller, which keeps the SQL text and the bound parameters in step.
            if (!GuidHelper.IsNullOrEmpty(filters.HarvestYearId))
                whereQuery += "AND PV.Plot.HarvestYearId = @HarvestYearId ";
            // Filters on the year number through the HarvestYear join. This is the only clause
            // that needs that join in the count form.
            if (filters.HarvestYear > 0)
                whereQuery += "AND PV.HarvestYear.YearId = @YearId ";

            // Farm ids are read from a table-valued parameter with IN (SELECT Id FROM ...), so any
            // number of ids fits in one parameter.
            if (filters.FarmIds?.Count > 0)
                whereQuery += "AND PV.Plot.FarmId IN (SELECT Id FROM @FarmIds) ";

            // Uses >= so a field modified exactly at the bound instant is kept. Callers convert
            // the bound value to UTC before binding.
            if (filters.FromDateTime.HasValue)
                whereQuery += "AND PV.Plot.LastModificationUTCDate >= @Date ";

            // GetCropWhereClause can return null. Appending null to a string leaves it unchanged,
            // so having no crop condition adds nothing.
            whereQuery += GetCropWhereClause(filters);

            // Joins the three parts with spaces. Callers that paginate append their pagination to
            // this text afterwards.
            return $"{header} {joinQuery} {whereQuery}";
        }

        private static string GetCropWhereClause(FieldsQueryFilter filters)
        {
            // WHERE 
            if (filters.CropIds?.Count > 0)
            {
                // With ids present, AvailableOnly and NotAvailableOnly both yield the plain IN
                // clause. Only None widens it to null crops.
                return filters.CropFilter != Shared.Enums.CropFilter.None
                    ? "AND PV.Plot.CropId IN (SELECT Id FROM @CropIds) "
                    : "AND (PV.Plot.CropId IN (SELECT Id FROM @CropIds) OR PV.Plot.CropId IS NULL) ";
            }
            else
            {
                return filters.CropFilter switch
                {
                    Shared.Enums.CropFilter.AvailableOnly => "AND PV.Plot.CropId IS NOT NULL ",
                    Shared.Enums.CropFilter.NotAvailableOnly => "AND PV.Plot.CropId IS NULL ",
                    _ => null,
                };
            }
        }

        private static int CountFieldsQuery(FieldsQueryFilter filters)
        {
            int? result = 0;
            BusinessResult businessResult = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(businessResult))
            {
                string query = GetLoadFieldQuery(filters, true);

                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                    // filters.FarmIds is the HashSet built by the caller. It is bound even when
                    // empty, just as the page query does.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", filters.FarmIds));

                    if (!GuidHelper.IsNullOrEmpty(filters.HarvestYearId))
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filters.HarvestYearId.Value));

                    if (filters.HarvestYear > 0)
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@YearId", filters.HarvestYear.Value));

                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ExcludedPlotKind", (int)PlotKind.DecisionHeap));

                    if (filters.FromDateTime.HasValue)
                        cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@Date", filters.FromDateTime.Value.ToUniversalTime()));

                    // ExecuteScalar reads the single Total value of COUNT(*). CommandResultAsInt
                    // is nullable and stays so until the return converts it.
                    using (DataAccessScalarResult reader = cmd.ExecuteScalar())
                    {
                        result = reader.CommandResultAsInt;
                    }
                }


                if (businessResult.IsSuccess)
                    session.Complete();
            }

            return result.GetValueOrDefault();
        }

        #endregion

        /// <summary>
        /// Lists every non-spreadable zone kind of the reference domain, together with the
        /// spreading surface that applies to this field. The light projection returns an empty list
        /// without touching the database. Zone kinds with no link row for the field still appear,
        /// because the link table is left-joined, and they take the field's own surface.
        /// </summary>
        public List<NonSpreadableArea> LoadNonSpreadableAreas(Guid fieldId, ProjectionLevel projection = ProjectionLevel.Full)
        {
            var result = new BusinessResult<List<NonSpreadableArea>>
            {
                Value = new List<NonSpreadableArea>()
            };

            if (projection == ProjectionLevel.Light)
                return result.Value;

            using (var session = new DataAccessSession<SqlDataExceptionHandler>(result))
            {
                // The SQL first stores the field's surface in a decimal(18,7) variable, then reads
                // the zone kinds. NULLIF turns a stored 0 into null, and ISNULL replaces null with
                // that surface. For example, a link with 2.5 gives 2.5, while a link with 0 or no
                // link gives the field surface, say 4.0. If no plot matches the id, the variable
                // stays null and those rows get null.
                var query = @"DECLARE @PlotSurface decimal(18,7);
                                    SELECT @PlotSurface = Surface FROM PV.Plot WHERE DomainId = @DomainId AND Id = @PlotId;

                                    SELECT
                                        PV.ZNTKind.Id AS Id,
                                        PV.ZNTKind.Name AS Name,
                                        PV.ZNTKind.ZNTKindKindId AS ZNTKind,
                                        PV.ZNTKind.Distance AS Distance,
                                        ISNULL(NULLIF(PV.Plot_ZNTKind.SpreadingSurface,0), @PlotSurface) AS SpreadingSurface
                                    FROM PV.ZNTKind
                                        LEFT JOIN PV.Plot_ZNTKind ON PV.Plot_ZNTKind.ZNTKindId = PV.ZNTKind.Id AND
                                                  PV.Plot_ZNTKind.PlotId = @PlotId AND
                                                  PV.Plot_ZNTKind.DomainId = @DomainId
                                    WHERE
                                        PV.ZNTKind.DomainId = @LanlavikDomainId";

                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    // The same field id is used twice in the SQL: to read the surface and to match
                    // link rows.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", fieldId));

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The zone kind int is cast to the enum without a range check.
                            // SpreadingSurface can be null when the plot surface is missing, and
                            // it is read through SqlQueryService.GetDecimalFromDataReader.
                            NonSpreadableArea nonSpreadableArea = new NonSpreadableArea
                            {
                                Id = reader.GetGuidValue("Id"),
                                Name = reader.GetStringValue("Name"),
                                Distance = reader.GetValue<int>("Distance"),
                                ZNTKind = (Enums.ZntKindKind)reader.GetValue<int>("ZNTKind"),
                                SpreadingSurface = SqlQueryService.GetDecimalFromDataReader(reader, "SpreadingSurface")
                            };

                            result.Value.Add(nonSpreadableArea);
                        }
                    }
                }

                if (result.IsSuccess)
                    session.Complete();
            }

            return result.Value;
        }

        #region Decision tool

        /// <summary>
        /// Returns the decision tools linked to a field: the field id, the tool kind id and the
        /// kind name from PV_System.OADPhytoKind. For an empty field id no query runs and
        /// result.Value is never set, so the method returns null. When the query runs and finds no
        /// links, it returns an empty list.
        /// </summary>
        public List<FieldDecisionTool> LoadFieldDecisionTools(Guid fieldId)
        {
            BusinessResult<List<FieldDecisionTool>> result = new BusinessResult<List<FieldDecisionTool>>();

            if (!GuidHelper.IsNullOrEmpty(fieldId))
            {
                using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(result))
                {
                    var query = @"SELECT
                                        O.PlotId as 'PlotId'
                                        ,O.OADPhytoKindId as 'OADPhytoKindId'
                                        ,K.Name as 'Name'
                                    FROM PV.OADPhytoKind_Plot O
                                        INNER JOIN PV_System.OADPhytoKind K ON K.Id = O.OADPhytoKindId
                                    WHERE
                                        O.DomainId = @DomainId
                                        AND O.PlotId = @PlotId; ";


                    using (var cmd = session.CreateSqlCommand(query))
                    {
                        // The domain id comes from ServiceContext.Current through
                        // SqlParameterHelper.GetParameter rather than
                        // SqlQueryService.CreateDomainIdParameter. Both produce a parameter named
                        // @DomainId.
                        cmd.Parameters.Add(SqlParameterHelper.GetParameter("@DomainId", ServiceContext.Current.DomainId));
                        cmd.Parameters.Add(SqlParameterHelper.GetParameter("@PlotId", fieldId));

                        using (DataAccessReaderResult reader = cmd.ExecuteReader())
                        {
                            // The list is created only after ExecuteReader returns, so a failing
                            // command leaves Value null.
                            result.Value = new List<FieldDecisionTool>();
                            while (reader.Read())
                            {
                                result.Value.Add(new FieldDecisionTool
                                {
                                    PlotId = reader.GetValue<Guid>("PlotId"),
                                    Id = reader.GetValue<int>("OADPhytoKindId"),
                                    Name = reader.GetStringValue("Name")
                                });
                            }
                        }
                    }
                }
            }

            return result.Value;
        }

        #endregion

        #region FieldSpecification

        /// <summary>
        /// Returns one page of the specifications linked to a field, each with the contract number
        /// stored on the link row, and reports the unpaged number of links through totalCount. The
        /// count runs first, in its own session, through CountSpecificationsQuery. Both queries use
        /// the same join and WHERE, so the total describes the same rows the pages are cut from.
        /// </summary>
        public List<FieldSpecification> LoadFieldSpecifications(Guid fieldId, PaginationManager<FieldSpecification> pagManager, out int totalCount)
        {
            BusinessResult<List<FieldSpecification>> result = new BusinessResult<List<FieldSpecification>>();

            totalCount = CountSpecificationsQuery(fieldId);

            using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(result))
            {
                var query = @"   SELECT
                                    SP.PlotId as PlotId,
                                    S.Id as Id,
                                    S.Name as Name,
                                    SP.ContractNumber as ContractNumber
                                FROM PV.Specification S
	                                INNER JOIN PV.Specification_Plot SP ON SP.SpecificationId = S.Id AND SP.DomainId = S.DomainId
                                WHERE
	                                S.DomainId = @DomainId
	                                AND SP.PlotId = @PlotId ";

                // Pagination is appended after the WHERE clause. Its parameters are bound by
                // AddSqlParameters on the same command.
                query = pagManager.AddPaginationToQuery(query);

                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlParameterHelper.GetParameter("@DomainId", ServiceContext.Current.DomainId));
                    cmd.Parameters.Add(SqlParameterHelper.GetParameter("@PlotId", fieldId));
                    pagManager.AddSqlParameters(cmd);

                    using (var reader = cmd.ExecuteReader())
                    {
                        // As in the other loaders, the list exists only once the reader is open,
                        // so a command failure returns null.
                        result.Value = new List<FieldSpecification>();
                        while (reader.Read())
                        {
                            result.Value.Add(new FieldSpecification
                            {
                                PlotId = reader.GetGuidValue("PlotId"),
                                Id = reader.GetGuidValue("Id"),
                                Name = reader.GetStringValue("Name"),
                                ContractNumber = reader.GetStringValue("ContractNumber")
                            });
                        }
                    }
                }
            }

            return result.Value;
        }

        /// <summary>
        /// Counts the specification links of a field using the same join and filter as the page
        /// query. result starts at 0 and GetValueOrDefault maps null to 0, so a null scalar or a
        /// failed read gives 0.
        /// </summary>
        private static int CountSpecificationsQuery(Guid fieldId)
        {
            int? result = 0;
            BusinessResult businessResult = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(businessResult))
            {
                var query = @"SELECT COUNT(*) AS Total
                                    FROM PV.Specification S
                                        INNER JOIN PV.Specification_Plot SP ON SP.SpecificationId = S.Id AND SP.DomainId = S.DomainId
                                    WHERE
                                        S.DomainId = @DomainId
                                        AND SP.PlotId = @PlotId ";

                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlParameterHelper.GetParameter("@DomainId", ServiceContext.Current.DomainId));
                    cmd.Parameters.Add(SqlParameterHelper.GetParameter("@PlotId", fieldId));

                    using (DataAccessScalarResult reader = cmd.ExecuteScalar())
                    {
                        result = reader.CommandResultAsInt;
                    }
                }

                if (businessResult.IsSuccess)
                    session.Complete();
            }

            return result.GetValueOrDefault();
        }

        #endregion

        #region FieldPlantedGrape

        /// <summary>
        /// Returns one page of the vine plantings of a field. It resolves the rootstock, naming and
        /// claim names and the localized cut and trellising kind names, and derives a theoretical
        /// vine count from density and surface. No total count is computed here.
        /// </summary>
        public List<FieldPlantedGrape> LoadFieldPlantedGrapes(Guid fieldId, PaginationManager<FieldPlantedGrape> pagManager)
        {
            BusinessResult<List<FieldPlantedGrape>> result = new BusinessResult<List<FieldPlantedGrape>>();

            using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(result))
            {
                // Naming, claim and rootstock rows may belong to the current domain or to the
                // reference domain, which is why each of those joins has an OR. Cut and trellising
                // kinds come only from the reference domain. GetResourceString inserts a select
                // expression aliased CutKindName or TrellisingKindName, the names the reader uses
                // below.
                var query = @"   SELECT
	                                    PG.Id                      as  Id,
                                        PG.PlotId                  as  FieldId,
                                        R.Name                     as  Rootstock,
                                        N.Name                     as  Appelation,
                                        C.Name                     as  AppelationClaim,
                                        PG.CutKindId               as  CutKind,
                                        " + SqlQueryService.GetResourceString("CK.NameResourceId", "CutKindName") + @",
                                        PG.TrellisingKindId        as  TrellisingKind,
                                        " + SqlQueryService.GetResourceString("TK.NameResourceId", "TrellisingKindName") + @",
                                        PG.Surface                 as  Surface,
                                        PG.SowingDate              as  SowingDate,
                                        PG.SnatchingDate           as  SnatchingDate,
                                        PG.RealVineFeetNumber      as  RealVineFeetNumber,
                                        PG.DeadVineFeetNumber      as  DeadVineFeetNumber,
                                        PG.Density                 as  Density,
                                        PG.SpaceBetweenFeet        as  SpaceBetweenFeet,
                                        PG.GapBetweenRows          as  GapBetweenRows
                                    FROM PV.PlantedGrape PG
                                    LEFT JOIN PV.Naming N ON N.Id = PG.NamingId AND (N.DomainId = PG.DomainId OR N.DomainId = @LanlavikDomainId)
                                    LEFT JOIN PV.Claim C ON C.Id = PG.ClaimId AND (C.DomainId = PG.DomainId OR C.DomainId = @LanlavikDomainId)
                                    LEFT JOIN PV.Rootstock R ON R.Id = PG.RootstockId AND (R.DomainId = PG.DomainId OR R.DomainId = @LanlavikDomainId)
                                    LEFT JOIN PV_System.CutKind CK ON CK.Id = PG.CutKindId AND CK.DomainId = @LanlavikDomainId
                                    LEFT JOIN PV_System.TrellisingKind TK ON TK.Id = PG.TrellisingKindId AND TK.DomainId = @LanlavikDomainId
                                    WHERE
	                                    PG.DomainId = @DomainId
	                                    AND PG.PlotId = @PlotId ";

                query = pagManager.AddPaginationToQuery(query);

                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlParameterHelper.GetParameter("@DomainId", ServiceContext.Current.DomainId));
                    cmd.Parameters.Add(SqlParameterHelper.GetParameter("@PlotId", fieldId));
                    // The reference domain id comes from SqlQueryService.GetLanlavikDomainId
                    // through SqlParameterHelper, instead of the CreateLanlavikDomainIdParameter
                    // helper used elsewhere.
                    cmd.Parameters.Add(SqlParameterHelper.GetParameter("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId()));
                    
                    pagManager.AddSqlParameters(cmd);

                    using (var reader = cmd.ExecuteReader())
                    {
                        result.Value = new List<FieldPlantedGrape>();
                        while (reader.Read())
                        {
                            // TheoreticalFeetNumber starts at 0 and changes only when both density
                            // and surface are positive.
                            FieldPlantedGrape fpg = new FieldPlantedGrape
                            {
                                Id = reader.GetGuidValue("Id"),
                                FieldId = reader.GetGuidValue("FieldId"),
                                RootStock = reader.GetStringValue("Rootstock"),
                                Appelation = reader.GetStringValue("Appelation"),
                                AppelationClaim = reader.GetStringValue("AppelationClaim"),
                                CutKind = reader.GetNullableValue<int>("CutKind"),
                                CutKindName = reader.GetStringValue("CutKindName"),
                                TrellisingKind = reader.GetNullableValue<int>("TrellisingKind"),
                                TrellisingKindName = reader.GetStringValue("TrellisingKindName"),
                                Surface = reader.GetValue<decimal>("Surface"),
                                SowingDate = reader.GetNullableValue<DateTime>("SowingDate"),
                                SnatchingDate = reader.GetNullableValue<DateTime>("SnatchingDate"),
                                RealVineFeetNumber = reader.GetNullableValue<int>("RealVineFeetNumber"),
                                DeadVineFeetNumber = reader.GetNullableValue<int>("DeadVineFeetNumber"),
                                Density = reader.GetNullableValue<int>("Density"),
                                SpaceBetweenFeet = reader.GetNullableValue<int>("SpaceBetweenFeet"),
                                GapBetweenRows = reader.GetNullableValue<int>("GapBetweenRows"),
                                TheoreticalFeetNumber = 0
                            };

                            // Example: Density 4500 and Surface 2345 give 4500 × 0.2345 = 1055.25,
                            // which decimal.ToInt32 truncates toward zero to 1055. A null, zero or
                            // negative density or surface keeps 0. decimal.ToInt32 throws
                            // OverflowException when the product is outside the int range.
                            if (fpg.Density != null && fpg.Density > 0 && fpg.Surface > 0)
                            {
                                //Densité = pieds/Ha => théorique = densité * surface/10000.
                                fpg.TheoreticalFeetNumber = decimal.ToInt32(fpg.Density.Value * (fpg.Surface / 10000));

                                //Comme le win32 limite la densité pieds à 1000000
                                if (fpg.TheoreticalFeetNumber > 1000000)
                                {
                                    // Only values strictly above 1000000 are capped: 1000000
                                    // itself is kept, and 1000001 becomes 999999.
                                    fpg.TheoreticalFeetNumber = 999999;
                                }
                            }

                            result.Value.Add(fpg);
                        }
                    }
                }
            }

            return result.Value;
        }

        #endregion

        #region AreFieldsAuthorized

        /// <summary>
        /// Maps each requested field whose farm is in authorizedFarmIds to true. Fields on other
        /// farms and unknown ids are left out rather than mapped to false, so a missing key means
        /// the field did not match. Dictionary.Add throws if the same plot id is read twice.
        /// </summary>
        public Dictionary<Guid, bool> AreFieldsAuthorized(List<Guid> authorizedFarmIds, List<Guid> fieldIds)
        {
            BusinessResult<Dictionary<Guid, bool>> result = new BusinessResult<Dictionary<Guid, bool>>();

            using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(result))
            {
                var query = @"SELECT P.Id as PlotId, P.FarmId
                                FROM PV.Plot P
                                    WHERE P.Id IN (Select Id from @PlotIds)
                                    AND P.FarmId IN (Select Id from @FarmIds)";

                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", authorizedFarmIds));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", fieldIds));

                    using (var reader = cmd.ExecuteReader())
                    {
                        result.Value = new Dictionary<Guid, bool>();
                        while (reader.Read())
                        {
                            // FarmId.HasValue is always true for a returned row, because the IN
                            // (@FarmIds) match already requires a non-null FarmId.
                            result.Value.Add(reader.GetGuidValue("PlotId"), reader.GetNullableValue<Guid>("FarmId").HasValue);
                        }
                    }
                }
            }

            return result.Value;
        }

        #endregion

        #region FieldGeometry (SIG)

        /// <summary>
        /// Loads the outline of one field from its map object and decodes the WKB with the SRS id
        /// from the reference-domain SRS table. When a shape is found, it fills in the area, the
        /// polygon and a point reprojected to EPSG:4326, plus the non-spreadable area shapes if
        /// asked. The geometry is returned only when the PlotId that was read equals fieldId. A
        /// non-empty id with no map object leaves PlotId at its default and yields null.
        /// </summary>
        public FieldGeometry LoadFieldGeometries(Guid fieldId, bool loadFieldGeometriesWithZNTs)
        {
            var result = new BusinessResult<FieldGeometry>();

            var fieldGeometry = new FieldGeometry();
            GeometryBase field = null;

            if (!GuidHelper.IsNullOrEmpty(fieldId))
            {
                using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(result))
                {
                    var query = @"SELECT
                                        P.Id,
                                        MO.BellatroWKB,
                                        SRS.SrsId
                                    FROM PV.Plot P
                                        INNER JOIN PV.MapObject MO ON (P.DomainId = MO.DomainId AND P.MapObjectId = MO.Id)
                                        INNER JOIN PV_System.SpatialReferenceSystem SRS ON (SRS.DomainId = @LanlavikDomainId AND MO.SpatialReferenceSystemId = SRS.Id)
                                    WHERE
                                        P.DomainId = @DomainId
                                        AND P.Id = @PlotId; ";

                    using (var cmd = session.CreateSqlCommand(query))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        cmd.Parameters.Add(SqlParameterHelper.GetParameter("@DomainId", ServiceContext.Current.DomainId));
                        cmd.Parameters.Add(SqlParameterHelper.GetParameter("@PlotId", fieldId));

                        using (var reader = cmd.ExecuteReader())
                        {
                            // If several rows come back, each one overwrites the previous PlotId
                            // and shape, so the last row read wins.
                            while (reader.Read())
                            {
                                fieldGeometry.PlotId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                field = GeometryBase.FromWKB((byte[])reader["BellatroWKB"], reader.GetStringValue("SrsId"));
                            }

                        }
                    }

                    if (result.IsSuccess)
                        session.Complete();
                }
            }

            // Runs after the session is disposed, on the decoded shape only. The ZNT load below
            // opens a session of its own.
            if (field is not null)
            {
                // The area is computed on the shape in its own SRS. Only the interior point is
                // reprojected.
                fieldGeometry.MapSurface = field.Area();
                fieldGeometry.Polygon = field;

                // InteriorPointFinder is a visitor: Accept walks the shape and leaves a point in
                // Result. That point is transformed from the shape's SrsId to EPSG:4326, the WGS
                // 84 geographic system, and stored as Centroid.
                InteriorPointFinder pFinder = new InteriorPointFinder();
                field.Accept(pFinder);
                Point2d centroid = _transformationCache.Get(field.SrsId, "EPSG:4326").Forward(pFinder.Result);
                fieldGeometry.Centroid = new Point("EPSG:4326") { Position = centroid };

                // ZNT shapes need a second query, so they load only when asked and only when the
                // field shape exists. ToList puts a new list into the geometry.
                if (loadFieldGeometriesWithZNTs)
                {
                    List<NonSpreadableAreaFieldGeometry> nonSpreadableAreas = LoadFieldGeometryNonSpreadableAreas(fieldId);
                    fieldGeometry.NonSpreadableAreaGeometries = nonSpreadableAreas.ToList();
                }
            }

            if (fieldGeometry.PlotId.Equals(fieldId))
            {
                result.Value = fieldGeometry;
            }

            return result.Value;
        }

        /// <summary>
        /// Loads the outlines of many fields with one query and returns them keyed by field id.
        /// Null or empty input returns an empty dictionary without a query. Fields without a map
        /// object, or whose WKB decodes to null, are absent from the result. Non-spreadable area
        /// shapes are never loaded on this path.
        /// </summary>
        public IDictionary<Guid, FieldGeometry> LoadFieldGeometries(HashSet<Guid> fieldIds)
        {
            BusinessResult<Dictionary<Guid, FieldGeometry>> result = new() { Value = new Dictionary<Guid, FieldGeometry>() };

            if (fieldIds == null || fieldIds.Count == 0)
            {
                return result.Value;
            }

            using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(result))
            {
                using (var cmd = session.CreateSqlCommand(@"SELECT
    P.Id,
    MO.BellatroWKB,
    SRS.SrsId
FROM PV.Plot P
    INNER JOIN PV.MapObject MO ON (P.DomainId = MO.DomainId AND P.MapObjectId = MO.Id)
    INNER JOIN PV_System.SpatialReferenceSystem SRS ON (SRS.DomainId = @LanlavikDomainId AND MO.SpatialReferenceSystemId = SRS.Id)
WHERE
    P.DomainId = @DomainId
    AND P.Id IN (SELECT Id FROM @PlotIds)"))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    cmd.Parameters.Add(SqlParameterHelper.GetParameter("@DomainId", ServiceContext.Current.DomainId));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", fieldIds));

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var plotId = reader.GetGuidValue("Id");
                            var field = GeometryBase.FromWKB((byte[])reader["BellatroWKB"], reader.GetStringValue("SrsId"));

                            if (field is not null)
                            {
                                var fieldGeometry = CreateFieldGeometryFromGeometryBase(plotId, field);

                                // The indexer assigns rather than adds, so a repeated id
                                // overwrites the earlier entry instead of throwing.
                                result.Value[plotId] = fieldGeometry;
                            }
                        }
                    }
                }

                if (result.IsSuccess)
                    session.Complete();
            }

            return result.Value;
        }

        /// <summary>
        /// Builds the same area, polygon and EPSG:4326 point as the single-field load, always with
        /// an empty non-spreadable area list. It is an instance method because it reads the
        /// transformation cache.
        /// </summary>
        private FieldGeometry CreateFieldGeometryFromGeometryBase(Guid plotId, GeometryBase geometryBase)
        {
            var fieldGeometry = new FieldGeometry
            {
                PlotId = plotId,
                MapSurface = geometryBase.Area(),
                Polygon = geometryBase
            };

            InteriorPointFinder pFinder = new InteriorPointFinder();
            geometryBase.Accept(pFinder);
            Point2d centroid = _transformationCache.Get(geometryBase.SrsId, "EPSG:4326").Forward(pFinder.Result);
            fieldGeometry.Centroid = new Point("EPSG:4326") { Position = centroid };

            // Loading ZNTs would be too expensive here since it would make many request (upwards of 3-5k requests per collection).
            fieldGeometry.NonSpreadableAreaGeometries = [];
            return fieldGeometry;
        }

        /// <summary>
        /// Loads the excluded non-spreadable area shapes of one field, each with its zone kind id
        /// and the zone name from the reference domain. An empty field id returns an empty list
        /// without a query. A failed read returns the rows gathered so far, because the local list
        /// is assigned to result.Value after the session closes.
        /// </summary>
        private static List<NonSpreadableAreaFieldGeometry> LoadFieldGeometryNonSpreadableAreas(Guid fieldId)
        {
            BusinessResult<List<NonSpreadableAreaFieldGeometry>> result = new BusinessResult<List<NonSpreadableAreaFieldGeometry>>();
            List<NonSpreadableAreaFieldGeometry> nonSpreadableAreas = new List<NonSpreadableAreaFieldGeometry>();

            if (!GuidHelper.IsNullOrEmpty(fieldId))
            {
                using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(result))
                {
                    var query = @"SELECT
                                        EZA.PlotId,
                                        EZA.ZntKindId,
                                        MapObject.BellatroWKB,
                                        Z.Name,
                                        SRS.SrsId
                                    FROM PV.ExcludedZntArea EZA
                                        INNER JOIN PV.MapObjectExcludedZntArea MapObject ON (EZA.DomainId = MapObject.DomainId AND EZA.MapObjectId = MapObject.Id)
                                        INNER JOIN PV.ZNTKind Z ON (Z.Id = EZA.ZNTKindId AND Z.DomainId = @LanlavikDomainId)
                                        INNER JOIN PV_System.SpatialReferenceSystem SRS ON (SRS.DomainId = @LanlavikDomainId AND MapObject.SpatialReferenceSystemId = SRS.Id)
                                    WHERE
                                        EZA.DomainId = @DomainId
                                        AND EZA.PlotId = @PlotId; ";

                    using (var cmd = session.CreateSqlCommand(query))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        cmd.Parameters.Add(SqlParameterHelper.GetParameter("@DomainId", ServiceContext.Current.DomainId));
                        cmd.Parameters.Add(SqlParameterHelper.GetParameter("@PlotId", fieldId));

                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Id holds the zone kind id, not an id of the excluded area row.
                                // Each polygon is decoded with the SrsId of its own map object.
                                NonSpreadableAreaFieldGeometry nonSpreadableArea = new()
                                {
                                    PlotId = reader.GetValue<Guid>("PlotId"),
                                    NonSpreadableAreaName = reader.GetStringValue("Name"),
                                    Id = reader.GetValue<Guid>("ZntKindId"),
                                    Polygon = GeometryBase.FromWKB((byte[])reader["BellatroWKB"], reader.GetStringValue("SrsId"))
                                };

                                nonSpreadableAreas.Add(nonSpreadableArea);
                            }
                        }
                    }

                    if (result.IsSuccess)
                        session.Complete();
                }
            }

            // Assigned after the session, so the empty-id and failure paths still return a list
            // and never null.
            result.Value = nonSpreadableAreas;
            return result.Value;
        }

        #endregion

        #region CropInformation

        /// <summary>
        /// Loads the crop details of one field: the crop and its national crop code, the variety,
        /// the realized and objective yields with their units, the destination, the residues, the
        /// nitrogen dose before intake, and the crops of up to three earlier fields. PV.Crop and
        /// PV.Harvest are inner joins, so a field without a crop, or an unknown id, gives no row
        /// and the method returns null.
        /// </summary>
        public FieldCrop LoadFieldCrop(Guid fieldId)
        {
            BusinessResult<FieldCrop> result = new BusinessResult<FieldCrop>();

            using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(result))
            {
                // The previous-crop columns follow PreviousPlotId three steps back: Plot_1 is the
                // previous field, Plot_2 the one before it, and Plot_3 the one before that. Each
                // step is a left join, so the chain ends in nulls where a link is missing. With
                // only one earlier field, the N1 columns are filled and N2 and N3 are null.
                // National codes and units come from the reference domain.
                var query = @"SELECT	PV.Plot.Id AS FieldId,
		                                    PV.Plot.CropId AS CropId,
		                                    Crop_Nat.CodeRN AS EDICropCode,
		                                    PV.Harvest.Name AS CropName,
                                            Crop_Nat1.CodeRN AS N1EdiCropCode,
		                                    Harvest_1.Name AS N1EdiCropName,
                                            Crop_Nat2.CodeRN AS N2EdiCropCode,
		                                    Harvest_2.Name AS N2EdiCropName,
                                            Crop_Nat3.CodeRN AS N3EdiCropCode,
		                                    Harvest_3.Name AS N3EdiCropName,
		                                    PV.Variety.VarietyId AS VarietyId,
		                                    Harvest_Var.Name AS VarietyName,
		                                    PV.Variety.Code AS VarietyCode,
                                            NationalVariety.Code AS VarietyNationalCode,
		                                    PV.Plot.RealizedYield AS RealizedYield,
		                                    Unit_Realized.UnitKindCode AS RealizedYieldUnitKind,
		                                    Unit_Realized.Symbol AS RealizedYieldUnitSymbol,
		                                    Unit_Realized.Conversion AS RealizedYieldUnitConversion,
		                                    PV.Plot.ObjectiveYield as ObjectiveYield,
		                                    PV.Plot.SowingDate As SowingDate,
		                                    PV.Plot.HarvestingDate AS HarvestDate,
		                                    Unit_Objective.Symbol AS ObjectiveYieldUnitSymbol,
		                                    Unit_Objective.Conversion AS ObjectiveYieldUnitConversion,
		                                    Unit_Objective.UnitKindCode AS YieldUnitKind,
		                                    PV.Plot.CropDestinationId AS CropDestinationId,
                                            " + SqlQueryService.GetResourceString("PV_System.CropDestination.NameResourceId", "CropDestinationName") + @",
                                            PV.Plot.RegrowthId AS RegrowthId,
                                            PV.Plot.ResiduesId AS ResiduesId,
                                            " + SqlQueryService.GetResourceString("PV_System.Residues.NameResourceId", "ResiduesName") + @",
                                            PV.FertiPlotResult.DoseBeforeIntake AS DoseBeforeIntake,
                                            PV.FertiPlot.IsFrostRivenPulseCropAsso
                                    FROM PV.Plot
                                        INNER JOIN PV.Crop ON PV.Plot.CropId = PV.Crop.CropId AND PV.Plot.DomainId = PV.Crop.DomainId
                                        INNER JOIN PV.Harvest ON PV.Crop.CropId = PV.Harvest.Id AND PV.Crop.DomainId = PV.Harvest.DomainId
                                        LEFT OUTER JOIN PV.Crop Crop_Nat ON PV.Crop.NationalCropId = Crop_Nat.CropId AND Crop_Nat.DomainId = @LanlavikDomainId
                                        LEFT OUTER JOIN PV.Variety ON PV.Plot.VarietyId = PV.Variety.VarietyId AND PV.Plot.DomainId = PV.Variety.DomainId
                                        LEFT OUTER JOIN PV.Variety NationalVariety ON NationalVariety.VarietyId = PV.Variety.NationalVarietyId AND NationalVariety.DomainId = @LanlavikDomainId
                                        LEFT OUTER JOIN PV.Harvest Harvest_Var ON PV.Variety.VarietyId = Harvest_Var.Id AND PV.Variety.DomainId = Harvest_Var.DomainId
                                        LEFT OUTER JOIN PV.Unit Unit_Realized ON PV.Plot.RealizedYieldUnitId = Unit_Realized.Id AND Unit_Realized.DomainId = @LanlavikDomainId
                                        LEFT OUTER JOIN PV.Unit Unit_Objective ON PV.Plot.YieldUnitId = Unit_Objective.Id AND Unit_Objective.DomainId = @LanlavikDomainId
                                        LEFT OUTER JOIN PV.FertiPlot ON PV.Plot.DomainId = PV.FertiPlot.DomainId AND PV.Plot.Id = PV.FertiPlot.PlotId
                                        LEFT OUTER JOIN PV.FertiPlotResult ON PV.FertiPlot.DomainId = PV.FertiPlotResult.DomainId AND PV.FertiPlot.Id = PV.FertiPlotResult.FertiPlotId AND PV.FertiPlotResult.FertiElementId = @FertiElementId
                                        LEFT OUTER JOIN PV_System.CropDestination ON PV.Plot.CropDestinationId = PV_System.CropDestination.Id AND PV_System.CropDestination.DomainId = @LanlavikDomainId
                                        LEFT OUTER JOIN PV_System.Residues ON PV.Plot.ResiduesId = PV_System.Residues.Id AND PV_System.Residues.DomainId = @LanlavikDomainId

                                        LEFT OUTER JOIN PV.Plot Plot_1 ON Plot_1.DomainId = @DomainId AND PV.Plot.PreviousPlotId = Plot_1.Id
                                        LEFT OUTER JOIN PV.Crop Crop_1 ON Plot_1.CropId = Crop_1.CropId AND Plot_1.DomainId = Crop_1.DomainId
                                        LEFT OUTER JOIN PV.Crop Crop_Nat1 ON Crop_1.NationalCropId = Crop_Nat1.CropId AND Crop_Nat1.DomainId = @LanlavikDomainId
                                        LEFT OUTER JOIN PV.Harvest Harvest_1 ON Crop_1.CropId = Harvest_1.Id AND Crop_1.DomainId = Harvest_1.DomainId

                                        LEFT OUTER JOIN PV.Plot Plot_2 ON Plot_2.DomainId = @DomainId AND Plot_1.PreviousPlotId = Plot_2.Id
                                        LEFT OUTER JOIN PV.Crop Crop_2 ON Plot_2.CropId = Crop_2.CropId AND Plot_2.DomainId = Crop_2.DomainId
                                        LEFT OUTER JOIN PV.Crop Crop_Nat2 ON Crop_2.NationalCropId = Crop_Nat2.CropId AND Crop_Nat2.DomainId = @LanlavikDomainId
                                        LEFT OUTER JOIN PV.Harvest Harvest_2 ON Crop_2.CropId = Harvest_2.Id AND Crop_2.DomainId = Harvest_2.DomainId

                                        LEFT OUTER JOIN PV.Plot Plot_3 ON Plot_3.DomainId = @DomainId AND Plot_2.PreviousPlotId = Plot_3.Id
                                        LEFT OUTER JOIN PV.Crop Crop_3 ON Plot_3.CropId = Crop_3.CropId AND Plot_3.DomainId = Crop_3.DomainId
                                        LEFT OUTER JOIN PV.Crop Crop_Nat3 ON Crop_3.NationalCropId = Crop_Nat3.CropId AND Crop_Nat3.DomainId = @LanlavikDomainId
                                        LEFT OUTER JOIN PV.Harvest Harvest_3 ON Crop_3.CropId = Harvest_3.Id AND Crop_3.DomainId = Harvest_3.DomainId

                                    WHERE PV.Plot.DomainId = @DomainId
                                          AND PV.Plot.Id = @PlotId";

                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", fieldId));
                    // Limits the PV.FertiPlotResult join to the nitrogen element, so
                    // DoseBeforeIntake is the nitrogen dose and each other element does not add a
                    // row of its own.
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiElementId", (int)FertiElementId.Nitrogen));

                    using (var reader = cmd.ExecuteReader())
                    {
                        // If the joins still yield several rows, for example several FertiPlot
                        // rows for one field, each row replaces result.Value and the last one read
                        // is returned.
                        while (reader.Read())
                        {
                            // CropId is read with GetGuidValue because the inner join guarantees a
                            // crop. YieldUnitKind parses the objective unit's UnitKindCode,
                            // ignoring case, and falls back to UnitKinds.None for null or
                            // unrecognized text.
                            result.Value = new FieldCrop()
                            {
                                FieldId = reader.GetGuidValue("FieldId"),
                                CropId = reader.GetGuidValue("CropId"),
                                EDICropCode = reader.GetStringValue("EDICropCode"),
                                CropName = reader.GetStringValue("CropName"),

                                VarietyId = reader.GetNullableValue<Guid>("VarietyId"),
                                VarietyName = reader.GetStringValue("VarietyName"),
                                VarietyCode = reader.GetStringValue("VarietyCode"),
                                VarietyNationalCode = reader.GetStringValue("VarietyNationalCode"),

                                YieldUnitKind = System.Enum.TryParse(reader.GetStringValue("YieldUnitKind"), true, out UnitKinds yieldUnitKind) ? yieldUnitKind : UnitKinds.None,

                                RealizedYield = reader.GetNullableValue<decimal>("RealizedYield"),
                                RealizedYieldUnitSymbol = reader.GetStringValue("RealizedYieldUnitSymbol"),
                                RealizedYieldUnitConversion = reader.GetNullableValue<decimal>("RealizedYieldUnitConversion"),

                                ObjectiveYield = reader.GetNullableValue<decimal>("ObjectiveYield"),
                                ObjectiveYieldUnitSymbol = reader.GetStringValue("ObjectiveYieldUnitSymbol"),
                                ObjectiveYieldUnitConversion = reader.GetNullableValue<decimal>("ObjectiveYieldUnitConversion"),

                                CropDestinationId = reader.GetNullableValue<int>("CropDestinationId"),
                                CropDestinationName = reader.GetStringValue("CropDestinationName"),

                                SowingDate = reader.GetNullableValue<DateTime>("SowingDate"),
                                HarvestDate = reader.GetNullableValue<DateTime>("HarvestDate"),

                                RegrowthId = reader.GetNullableValue<int>("RegrowthId"),

                                ResiduesId = reader.GetNullableValue<int>("ResiduesId"),
                                ResiduesName = reader.GetStringValue("ResiduesName"),

                                NDoseBeforeIntake = reader.GetNullableValue<decimal>("DoseBeforeIntake"),

                                IsFrostRivenPulseCropAssociated = reader.GetNullableValue<short>("IsFrostRivenPulseCropAsso"),

                                N1EdiCropCode = reader.GetStringValue("N1EdiCropCode"),
                                N1EdiCropName = reader.GetStringValue("N1EdiCropName"),
                                N2EdiCropCode = reader.GetStringValue("N2EdiCropCode"),
                                N2EdiCropName = reader.GetStringValue("N2EdiCropName"),
                                N3EdiCropCode = reader.GetStringValue("N3EdiCropCode"),
                                N3EdiCropName = reader.GetStringValue("N3EdiCropName"),
                            };

                            // The week number is computed by DateHelper.GetWeekOfYear with the
                            // current culture passed in, so it follows that culture's calendar
                            // settings. Without a sowing date, SowingWeekNumber is left untouched.
                            if (result.Value.SowingDate.HasValue)
                                result.Value.SowingWeekNumber = DateHelper.GetWeekOfYear(result.Value.SowingDate.Value, System.Globalization.CultureInfo.CurrentCulture);
                        }
                    }
                }

                if (result.IsSuccess)
                    session.Complete();
            }

            return result.Value;
        }

        #endregion

        #region BusinessRules

        /// <summary>
        /// Returns true only when the listed fields found in the domain share exactly one harvest
        /// year. Null or empty input returns false without a query. Example: three fields, two in
        /// year A and one in year B, give COUNT(DISTINCT) = 2 and false. Ids that match no field
        /// are ignored, so when none match the count is 0 and the answer is false. A failed read
        /// leaves false.
        /// </summary>
        public bool DoFieldsHaveSameHarvestYear(List<Guid> fieldIds)
        {
            var result = new BusinessResult<bool>()
            {
                Value = false
            };

            if (fieldIds.IsNullOrEmpty())
                return result.Value;

            using (var session = new DataAccessSession<SqlDataExceptionHandler>(result))
            {
                var query = @"SELECT COUNT(DISTINCT PV.Plot.HarvestYearId)
                                FROM PV.Plot
                                WHERE PV.Plot.Id IN (SELECT id FROM @plotIds)
                                AND PV.Plot.DomainId = @DomainId";

                using (var cmd = session.CreateSqlCommand(query))
                {
                    // The command is new, and Clear makes sure it carries only the two parameters
                    // bound next.
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@plotIds", fieldIds));

                    using (var reader = cmd.ExecuteScalar())
                    {
                        // COUNT(DISTINCT) ignores null HarvestYearId values, so only non-null
                        // years count toward the single-year test.
                        result.Value = reader.CommandResultAsInt.GetValueOrDefault() == 1;
                    }
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result.Value;
        }

        /// <summary>
        /// Maps each listed field id found in the domain to its PVPlotKindId. Ids not found are
        /// absent, and null or empty input returns an empty dictionary without a query.
        /// Dictionary.Add throws if the same id is read twice.
        /// </summary>
        public Dictionary<Guid, int> GetDicIdAndPVPlotKindId(List<Guid> fieldIds)
        {
            var result = new BusinessResult<Dictionary<Guid, int>>
            {
                Value = new Dictionary<Guid, int>()
            };

            if (fieldIds.IsNullOrEmpty())
                return result.Value;

            using (var session = new DataAccessSession<SqlDataExceptionHandler>(result))
            {
                var query = @"SELECT
                				P.Id
                                ,P.PVPlotKindId
                            FROM PV.Plot P
                            WHERE
	                            P.DomainId = @DomainId
	                            AND P.Id IN (SELECT id FROM @plotIds) ";

                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@plotIds", fieldIds));

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var id = reader.GetGuidValue("Id");
                            var pVPlotKindId = reader.GetValue<int>("PVPlotKindId");
                            result.Value.Add(id, pVPlotKindId);
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result.Value;
        }

        /// <summary>
        /// Returns true when the listed fields resolve to exactly one distinct farm group. A field
        /// whose farm or farm group row is missing drops out through the inner joins, so it is not
        /// counted as another group. There is no early return here: an empty list reaches the
        /// query, counts 0 and gives false.
        /// </summary>
        public bool DoFieldsHaveSameFarmGroup(List<Guid> fieldIds)
        {
            var result = new BusinessResult<bool>();

            using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(result))
            {
                var query = @"SELECT COUNT(DISTINCT F.FarmGroupId)
                                FROM PV.Plot P
                                INNER JOIN PV.Farm F ON F.FarmId = P.FarmId AND F.DomainId = P.DomainId
                                INNER JOIN PV.FarmGroup FG ON F.FarmGroupId = FG.Id AND F.DomainId = FG.DomainId
                                WHERE P.Id IN (SELECT Id FROM @PlotIds)
                                AND P.DomainId = @DomainId";

                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", fieldIds));

                    using (DataAccessScalarResult reader = cmd.ExecuteScalar())
                    {
                        // A null scalar becomes 0 and therefore false. Two groups, or none found,
                        // also give false.
                        result.Value = reader.CommandResultAsInt.GetValueOrDefault() == 1;
                    }
                }

                if (result.IsSuccess)
                    session.Complete();
            }

            return result.Value;
        }

        /// <summary>
        /// Returns true when every id in ids exists in the domain, and lists the ids that do not in
        /// nonExistantIds, in input order. A missing id given twice is listed twice. A failed read
        /// leaves existantIds empty, so every id is then reported as missing.
        /// </summary>
        public bool Exist(List<Guid> ids, out List<Guid> nonExistantIds)
        {
            BusinessResult result = new BusinessResult();
            List<Guid> existantIds = new List<Guid>();
            nonExistantIds = new List<Guid>();

            using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(result))
            {
                var query = @"SELECT P.Id AS PlotId FROM PV.Plot P WHERE P.DomainId = @DomainId AND P.Id IN (SELECT Id FROM @PlotIds);";

                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", ids));

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            existantIds.Add(reader.GetGuidValue("PlotId"));
                        }
                    }
                }

                if (result.IsSuccess)
                    session.Complete();
            }

            foreach (var id in ids)
            {
                // List.Contains scans the found ids once per requested id, so the work grows with
                // the product of both list sizes.
                if (!existantIds.Contains(id))
                {
                    nonExistantIds.Add(id);
                }
            }

            return nonExistantIds.Count == 0;
        }

        #endregion

        #region HelperMethods

        /// <summary>
        /// Returns the distinct farm ids of the given fields. GROUP BY removes duplicates, so three
        /// fields on two farms give two ids. Ids outside the domain are ignored, and the order is
        /// not fixed because the query has no ORDER BY.
        /// </summary>
        public List<Guid> GetFarmIdsFromFieldIds(List<Guid> ids)
        {
            BusinessResult<List<Guid>> result = new BusinessResult<List<Guid>>();
            result.Value = new List<Guid>();

            using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(result))
            {
                string query = @"SELECT
	                                FarmId
                                FROM PV.Plot
                                WHERE
	                                DomainId = @DomainId
	                                AND Id IN (SELECT Id FROM @PlotIds)
                                GROUP BY FarmId; ";

                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", ids));

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Value.Add(reader.GetGuidValue("FarmId"));
                        }
                    }
                }


                if (result.IsSuccess)
                    session.Complete();
            }

            return result.Value;
        }

        #endregion

        #region Synchronization

        /// <summary>
        /// Returns the ids of fields deleted since fromDateTime, using SQL Server change tracking
        /// on PV.Plot. PV.GetCTFromDateTime turns the instant into a change-tracking version,
        /// CHANGETABLE(CHANGES ...) lists the changes after that version, and only 'D' (delete)
        /// operations are kept. A deleted row can no longer be joined, so the domain is matched on
        /// the stored change context text instead.
        /// </summary>
        public List<Guid> GetDeletedItemIds(DateTime? fromDateTime)
        {
            BusinessResult<List<Guid>> result = new BusinessResult<List<Guid>>();
            result.Value = new List<Guid>();

            using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(result))
            {
                // The change context is cast to nvarchar(200) and stored in a table variable. The
                // final SELECT drops its first 37 characters and compares the rest with @DomainId.
                // For example, a 60-character context yields SUBSTRING(ChangeContext, 38, 23),
                // which is characters 38 to 60.
                string query = @"DECLARE @Commit BIGINT = PV.GetCTFromDateTime(@FromDateTime);

                                DECLARE @CT_Result TABLE(Id uniqueIdentifier, ChangeContext nvarchar(200));
                                INSERT @CT_Result
	                                SELECT
		                                CT.Id As PlotId
		                                ,CAST(CT.SYS_CHANGE_CONTEXT AS nvarchar(200))
	                                FROM CHANGETABLE(CHANGES PV.Plot, @Commit) CT
	                                WHERE
		                                CT.SYS_CHANGE_OPERATION = 'D'

                                SELECT Id as PlotId
                                FROM @CT_Result
                                WHERE
	                                SUBSTRING(ChangeContext, 38, LEN(ChangeContext) - 37) = @DomainId;";

                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // A non-null value is converted to UTC before binding. A null value binds a
                    // null @FromDateTime, and PV.GetCTFromDateTime decides which version that
                    // gives.
                    if (fromDateTime != null)
                        cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@FromDateTime", fromDateTime.Value.ToUniversalTime()));
                    else
                        cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@FromDateTime", null));

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Value.Add(reader.GetGuidValue("PlotId"));
                        }
                    }
                }


                if (result.IsSuccess)
                    session.Complete();
            }

            return result.Value;
        }

        #endregion

        /// <summary>
        /// Maps each listed field found in the domain to its SupportId. Ids not found are absent,
        /// and Dictionary.Add throws if a plot id is read twice.
        /// </summary>
        public Dictionary<Guid, Guid> GetSupportIdsFromFields(List<Guid> fieldsIds)
        {
            BusinessResult<Dictionary<Guid, Guid>> result = new BusinessResult<Dictionary<Guid, Guid>>();

            result.Value = new Dictionary<Guid, Guid>();

            using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(result))
            {
                string query = @"SELECT P.Id as PlotId,
                                        P.SupportId AS SupportId
                                FROM PV.Plot P
                                WHERE   P.DomainId = @DomainId
                                        AND P.Id IN (SELECT Id FROM @PlotIds) ;";

                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", fieldsIds));

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Value.Add(reader.GetGuidValue("PlotId"), reader.GetGuidValue("SupportId"));
                        }
                    }
                }


                if (result.IsSuccess)
                    session.Complete();
            }

            return result.Value;
        }

        /// <summary>
        /// Returns the harvest year id of one field. When no row is read, Value keeps its initial
        /// value; when several rows are read, the last one wins.
        /// </summary>
        public Guid GetHarvestYearIdFromFieldId(Guid fieldsId)
        {
            BusinessResult<Guid> result = new BusinessResult<Guid>();

            using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(result))
            {
                string query = @"SELECT P.HarvestYearId as HarvestYearId
                                FROM PV.Plot P
                                WHERE   P.DomainId = @DomainId
                                        AND P.Id = @PlotId;";

                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", fieldsId));


                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Value = reader.GetGuidValue("HarvestYearId");
                        }
                    }
                }


                if (result.IsSuccess)
                    session.Complete();
            }

            return result.Value;
        }

        #region Connections

        /// <summary>
        /// Loads one page of fields matching GetFieldsFilters, plus the unpaged total, in a single
        /// session, running the count command first and the page command second. Both commands
        /// derive their SQL from FieldsQueryFilter.CreateFromGetFieldsFilters and are bound by
        /// ConfigureLoadFieldsCommandParameters, so the count and the page share the same WHERE
        /// clause and parameters.
        /// </summary>
        public (IList<Field> Paged, int Total) LoadFieldsFilters(GetFieldsFilters filters)
        {
            var result = new BusinessResult<List<Field>>() { Value = new List<Field>() };
            var totalCount = 0; 

            // The manager is built from the filter's page, limit and sort, and also receives the
            // BusinessResult that this method reports through.
            var paginationManager = new PaginationManager<Field>(filters.Page, filters.Limit, filters.Sort, result);

            {
                // The using declaration keeps the session open to the end of the enclosing block,
                // past both commands and the building of the returned tuple.
                using var session = new DataAccessSession<SqlDataExceptionHandler>(result);

                using (var cmd = CreateCountFieldsCommand(session, filters))
                {
                    // The scalar result is disposed when the surrounding using block ends, before
                    // the page command is created on the same session.
                    using var reader = cmd.ExecuteScalar();

                    // ?? 0 turns a null scalar into a total of 0.
                    totalCount = reader.CommandResultAsInt ?? 0;
                }

                {
                    // These using declarations sit in an inner block, so the page command and its
                    // reader are disposed before session.Complete runs.
                    using var loadCommand = CreateLoadFieldsCommand(session, filters, paginationManager);
                    using var reader = loadCommand.ExecuteReader();

                    if (filters.ProjectionLevel == ProjectionLevel.Light)
                    {
                        result.Value = ReadFieldLight(reader);
                    }
                    else
                    {
                        result.Value = ReadField(reader);
                    }
                }

                if (result.IsSuccess)
                    session.Complete();

                return (result.Value, totalCount);
            }
        }

        private static void ConfigureLoadFieldsCommandParameters(DataAccessCommand command, string query, GetFieldsFilters filters)
        {
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

            if (filters.FarmIds?.Count > 0)
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", filters.FarmIds));
            if (filters.FieldIds?.Count > 0)
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", filters.FieldIds));
            if (!GuidHelper.IsNullOrEmpty(filters.HarvestYearId))
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filters.HarvestYearId.Value));

            // Assigning CommandText replaces the text the session created the command with, so a
            // query passed without its pagination would drop the pagination clause.
            if (filters.FieldKindIds?.Count > 0)
                command.CommandText = SqlQueryService.CreateIntListParameter(query, "@FieldKindIds", filters.FieldKindIds);
            else
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@ExcludedPlotKind", (int)PlotKind.DecisionHeap));

            if (filters.FromDateTime.HasValue)
                command.Parameters.Add(SqlQueryService.CreateDateParameter("@Date", filters.FromDateTime.Value.ToUniversalTime()));
            if (filters.CropIds?.Count > 0)
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CropIds", filters.CropIds));
        }

        /// <summary>
        /// Builds the count command. It uses the same parameter helper as the page command, but
        /// gets no pagination text or pagination parameters.
        /// </summary>
        private static DataAccessCommand CreateCountFieldsCommand(DataAccessSession<SqlDataExceptionHandler> session, GetFieldsFilters filters)
        {
            // countQuery switches GetLoadFieldQuery to COUNT(*) with only the HarvestYear join,
            // keeping the WHERE clause the page query gets from the same filters.
            var query = GetLoadFieldQuery(FieldsQueryFilter.CreateFromGetFieldsFilters(filters), countQuery: true);

            var command = session.CreateSqlCommand(query);

            ConfigureLoadFieldsCommandParameters(command, query, filters);

            return command;
        }

        /// <summary>
        /// Builds the page command in a fixed order. Pagination is appended before the command is
        /// created and parameters are bound, because ConfigureLoadFieldsCommandParameters may
        /// rewrite CommandText from this final text. Pagination parameters are added last.
        /// </summary>
        private static DataAccessCommand CreateLoadFieldsCommand(DataAccessSession<SqlDataExceptionHandler> session, GetFieldsFilters filters, PaginationManager<Field> paginationManager)
        {
            var query = GetLoadFieldQuery(FieldsQueryFilter.CreateFromGetFieldsFilters(filters));

            query = paginationManager.AddPaginationToQuery(query);

            var command = session.CreateSqlCommand(query);

            ConfigureLoadFieldsCommandParameters(command, query, filters);

            paginationManager.AddSqlParameters(command);

            return command;
        }

        #endregion
    }
}
