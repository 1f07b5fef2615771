/*
 * Loads, counts, inserts, updates and deletes spreading units stored in PV.SpreadingUnit, together
 * with their data characteristics, linked map objects and spreading plan excluded areas, and
 * serves the paged reads used by synchronisation. Callers set the shared Br and Connect properties
 * first. Every public method reports errors into Br and commits its DataAccessSession only while
 * Br is still successful. Surfaces are stored in a reference unit and converted to or from the
 * plot surface unit, which is loaded on each call. The three SPE surface column groups map to list
 * positions 0, 1 and 2, and reads and writes rely on that same order.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Characteristic;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static Lanlavik.PV.Common.Parcels.Plot.SpeCalculationOrigin;
using static Lanlavik.PV.Common.Concept;
using SpreadingUnitCollection = Lanlavik.PV.Common.Map.Spreading.SpreadingUnitCollection;
using SpreadingUnitFilter = Lanlavik.PV.Common.Map.Spreading.SpreadingUnitFilter;
using SqlDataExceptionHandlerDal = Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Holds no state besides Br and Connect, so one instance can serve several calls in a row as
    /// long as both properties stay set; nested helpers such as the excluded area service receive
    /// the same pair.
    /// </summary>
    public class SpreadingUnitDalService
    {
        /// <summary>
        /// Shared result for every call: most methods return at once when it is already
        /// unsuccessful, and each session is completed only if it is still successful at the end,
        /// so one failure makes all later work on this instance a no-op.
        /// </summary>
        public BusinessResult Br { get; set; }
        /// <summary>
        /// Connection used to open sessions and commands; sync reads partly use the session's own
        /// connection instead.
        /// </summary>
        public Connect Connect { get; set; }

        /// <summary>
        /// Concept stamped on rows through the sync context parameter on every write, and the
        /// fallback concept for deletes when no sync context is active.
        /// </summary>
        public static SyncConcept SyncConcept => SyncConcept.SpreadingUnit;

        #region Classic methods

        /// <summary>
        /// Appends rows matching the filter to spreadingUnits without clearing it first. It loads
        /// the SPE kinds and the plot surface unit, builds and runs the query, maps each row, then
        /// loads characteristics for the whole collection. When the filter asks for it, the query
        /// is limited to one threshold-sized page.
        /// </summary>
        public void Load(ICollection<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit> spreadingUnits, SpreadingUnitFilter filter)
        {
            if (!Br.IsSuccess)
            {
                return;
            }

            // SPE kinds are needed before any row is read, because positions 0 to 2 of this
            // collection label the three SPE surface column groups of every row.
            SPEKindCollection speKindCollection = PlotDalService.LoadSPEKinds(LoadingLevel.Basic, Connect, Br);
            if (!Br.IsSuccess)
            {
                return;
            }

            SpreadingUnitQueryBuilder qb = new SpreadingUnitQueryBuilder();
            // The mapping loop below reads these columns by name, so a column removed here makes
            // the matching reader call fail; MapObject columns come back as ObjectBusinessKindId
            // and MapSurface.
            qb.Fields.Set(
                "PV.SpreadingUnit.Id",
                "PV.SpreadingUnit.MapObjectId",
                "PV.SpreadingUnit.CityId",
                "PV.SpreadingUnit.LandLenderId",
                "PV.SpreadingUnit.CulturalPracticeId",
                "PV.SpreadingUnit.FarmId",
                "PV.SpreadingUnit.Name",
                "PV.SpreadingUnit.Surface",
                "PV.SpreadingUnit.CadastralReferences",
                "PV.SpreadingUnit.IsletReference",
                "PV.SpreadingUnit.Comment",
                "PV.SpreadingUnit.SPEManureSurface",
                "PV.SpreadingUnit.SPELiquidManureSurface",
                "PV.SpreadingUnit.SPEOtherSurface",
                "PV.SpreadingUnit.IsSPEManureSurfaceCalcul",
                "PV.SpreadingUnit.IsSPELiquidManureSurfaceCalcul",
                "PV.SpreadingUnit.IsSPEOtherSurfaceCalcul",
                "PV.SpreadingUnit.GrassingGap",
                "PV.SpreadingUnit.SpreadingAbilityId",
                "PV.MapObject.ObjectBusinessKindId",
                "PV.MapObject.MapSurface");
            // Turns the business filter into query conditions; a null filter is passed through to
            // the helper as is.
            SpreadingUnitFilterHelper.SetFilter(qb, filter);

            // Threshold settings overwrite MinId, MaxRecord and SortingFields on the builder, so
            // they must be set before Build for the paging to reach the SQL text.
            SetThreshold(qb, filter);
            qb.Build();

            using (DataAccessSession<SqlDataExceptionHandlerDal> session = new DataAccessSession<SqlDataExceptionHandlerDal>(Connect, Br))
            {
                BusinessResult businessResult;
                // The display unit is loaded inside the session; on failure the method returns and
                // disposal leaves the session uncompleted.
                Common.List.Unit.Unit plotSurfaceUnit = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.Plot, Connect, out businessResult);
                Br.Merge(businessResult);
                if (!Br.IsSuccess)
                {
                    return;
                }

                // This command comes from Connect directly rather than from the session, and its
                // reader is a plain SqlDataReader because GetSPESpreadingSurface takes that type.
                using (SqlCommand command = Connect.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(command.Parameters);
                    using (SqlDataReader dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            Lanlavik.PV.Common.Map.Spreading.SpreadingUnit currentSpreadingUnit = new Lanlavik.PV.Common.Map.Spreading.SpreadingUnit();
                            currentSpreadingUnit.Id = dr.GetGuidFromDataReader("Id");
                            currentSpreadingUnit.CadastralReferences = dr.GetStringFromDataReader("CadastralReferences");

                            // CityId is kept as a string on the entity; a null column leaves the
                            // property at its default value instead of an empty Guid text.
                            Guid? cityId = dr.GetNullableGuidFromDataReader("CityId");
                            if (cityId.HasValue)
                            {
                                currentSpreadingUnit.CityId = cityId.ToString();
                            }

                            currentSpreadingUnit.Comment = dr.GetStringFromDataReader("Comment");
                            currentSpreadingUnit.CulturalPracticeId = dr.GetNullableIntFromDataReader("CulturalPracticeId");
                            currentSpreadingUnit.FarmId = dr.GetGuidFromDataReader("FarmId");
                            currentSpreadingUnit.IsletReference = dr.GetStringFromDataReader("IsletReference");
                            currentSpreadingUnit.LandLenderId = dr.GetNullableGuidFromDataReader("LandLenderId");
                            currentSpreadingUnit.MapObjectId = dr.GetGuidFromDataReader("MapObjectId");
                            currentSpreadingUnit.Name = dr.GetStringFromDataReader("Name");
                            // The column is a short; the helper turns it into a bool, and
                            // SetCommandParameters writes it back through the matching
                            // short-with-bool parameter.
                            currentSpreadingUnit.GrassingGap = dr.GetShortAsBoolFromDataReader("GrassingGap");
                            // The stored integer is cast to the enum with no range check, so an
                            // unknown id becomes an unnamed enum value.
                            currentSpreadingUnit.Ability = (SpreadingAbilities)dr.GetIntFromDataReader("SpreadingAbilityId");
                            // Stored surfaces are in the reference unit; converting with the plot
                            // unit gives the value users work with, and SetCommandParameters
                            // applies the inverse conversion on save.
                            currentSpreadingUnit.Surface = UnitHelper.ConvertFromReferenceUnit(plotSurfaceUnit, dr.GetDecimalFromDataReader("Surface")).Value;
                            currentSpreadingUnit.ObjectBusinessKindId = dr.GetGuidFromDataReader("ObjectBusinessKindId");
                            // MapSurface is read as a double, with -1 handed to the helper as its
                            // extra argument, then turned into a decimal before the same unit
                            // conversion as Surface.
                            currentSpreadingUnit.PlanSurface = UnitHelper.ConvertFromReferenceUnit(plotSurfaceUnit, Convert.ToDecimal(dr.GetDoubleFromDataReader("MapSurface", -1))).Value;
                            currentSpreadingUnit.SPESpreadingSurfaces = new List<SPESpreadingSurface>();
                            // Positions 0, 1, 2 of the kind collection pair with Order 1, 2, 3 and
                            // with the manure, liquid manure and other column groups;
                            // SetCommandParameters later reads SPESpreadingSurfaces by those same
                            // indexes, so this order must not change.
                            currentSpreadingUnit.SPESpreadingSurfaces.Add(GetSPESpreadingSurface(speKindCollection[0], 1, dr, "SPEManureSurface", "IsSPEManureSurfaceCalcul", plotSurfaceUnit));
                            currentSpreadingUnit.SPESpreadingSurfaces.Add(GetSPESpreadingSurface(speKindCollection[1], 2, dr, "SPELiquidManureSurface", "IsSPELiquidManureSurfaceCalcul", plotSurfaceUnit));
                            currentSpreadingUnit.SPESpreadingSurfaces.Add(GetSPESpreadingSurface(speKindCollection[2], 3, dr, "SPEOtherSurface", "IsSPEOtherSurfaceCalcul", plotSurfaceUnit));
                            spreadingUnits.Add(currentSpreadingUnit);
                        }
                    }
                }

                // Characteristics are skipped only on violations, a narrower test than IsSuccess;
                // the load covers every item in spreadingUnits, including any that were there
                // before this call.
                if (!Br.HasViolations())
                {
                    LoadSpreadingUnitCharacteristics(spreadingUnits, Connect, Br);
                }

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Returns the number of rows matching the filter. No threshold is applied, so the count
        /// covers every match rather than one page; the result stays 0 if the command does not run.
        /// </summary>
        public int Count(SpreadingUnitFilter filter)
        {
            SpreadingUnitQueryBuilder qb = new SpreadingUnitQueryBuilder();

            qb.Fields.Set("COUNT(*)");

            SpreadingUnitFilterHelper.SetFilter(qb, filter);
            qb.Build();

            int returnValue = 0;
            using (DataAccessSession<SqlDataExceptionHandlerDal> session = new DataAccessSession<SqlDataExceptionHandlerDal>(Connect, Br))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(command.Parameters);
                    // The scalar result is read as a nullable int and unwrapped with Value.
                    returnValue = command.ExecuteScalar().CommandResultAsInt.Value;
                    if (Br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Collects the ids of every unit matching the filter, with no threshold, so Delete(filter)
        /// removes all matches and not just one page. Its session uses the exclusion cause
        /// exception handler instead of the one used elsewhere here.
        /// </summary>
        private List<Guid> GetIds(SpreadingUnitFilter filter)
        {
            SpreadingUnitQueryBuilder qb = new SpreadingUnitQueryBuilder();

            qb.Fields.Set("PV.SpreadingUnit.Id");

            SpreadingUnitFilterHelper.SetFilter(qb, filter);
            qb.Build();

            List<Guid> returnValue = new List<Guid>();
            using (DataAccessSession<SqlDataExceptionHandlerExclusionCause> session = new DataAccessSession<SqlDataExceptionHandlerExclusionCause>(Connect, Br))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(command.Parameters);
                    using (DataAccessReaderResult dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            returnValue.Add(dr.GetValue<Guid>("Id"));
                        }
                    }
                    if (Br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
            return returnValue;
        }

        #endregion Classic methods

        #region Threshold

        /// <summary>
        /// Reads the input threshold value for spreading units through the threshold service,
        /// recording any error in Br.
        /// </summary>
        public int GetInputThreshold()
        {
            return ThresholdService.GetInputThresholdValue(ThresholdConcept.SpreadingUnit, Connect, Br);
        }

        /// <summary>
        /// Resets the builder's paging state first so a reused builder never keeps an older page.
        /// With no filter, or when RespectThreshold is false, the query returns every match
        /// unsorted. Otherwise, for a threshold of 500, MaxRecord becomes 500, MinId takes the
        /// filter's LastLoadedId and rows are sorted by Id, so passing back the last loaded id
        /// fetches the next page.
        /// </summary>
        private void SetThreshold(SpreadingUnitQueryBuilder qb, SpreadingUnitFilter filter)
        {
            qb.MinId = null;
            qb.MaxRecord = -1;
            qb.SortingFields.Clear();

            if (filter == null)
            {
                return;
            }

            if (filter.RespectThreshold)
            {
                qb.MaxRecord = ThresholdService.GetThresholdValue(ThresholdConcept.SpreadingUnit, Connect, Br);
                qb.MinId = filter.LastLoadedId;
                qb.SortingFields.Add("PV.SpreadingUnit.Id");
            }
        }
        #endregion Threshold

        /// <summary>
        /// Builds one SPE surface entry from a column pair of the current row. A null surface
        /// column becomes 0 after conversion, the smallint flag is cast to SpeCalculationOrigin,
        /// and IsManaged is always set to 1.
        /// </summary>
        private static SPESpreadingSurface GetSPESpreadingSurface(SPEKind speKind, int order, SqlDataReader dataReader, string surfaceColumnName, string isSurfaceCalculColumnName, Common.List.Unit.Unit conversionUnit)
        {
            SPESpreadingSurface ret = new SPESpreadingSurface
            {
                SPEKindId = speKind.SPEKindId,
                SPEKindName = speKind.Name,
                Order = order,
                SpreadingSurface = UnitHelper.ConvertFromReferenceUnit(conversionUnit, dataReader.GetNullableDecimalFromDataReader(surfaceColumnName)) ?? default(decimal),
                IsSurfaceCalculated = (SpeCalculationOrigin)dataReader.GetSmallIntFromDataReader(isSurfaceCalculColumnName),
                IsManaged = (short)1
            };

            return ret;
        }

        #region Dal methods

        /// <summary>
        /// Inserts every unit with one reused command inside one session, then saves their
        /// characteristics. Each unit is checked just before its insert; the first failing check
        /// returns at once, and the session is disposed without being completed. The sequence is
        /// enumerated again by the characteristics save, so it must yield the same units both
        /// times.
        /// </summary>
        public void Add(IEnumerable<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit> spreadingUnits)
        {
            using (DataAccessSession<SqlDataExceptionHandlerDal> session = new DataAccessSession<SqlDataExceptionHandlerDal>(Connect, Br))
            {
                BusinessResult businessResult;
                Common.List.Unit.Unit plotSurfaceUnit = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.Plot, Connect, out businessResult);
                Br.Merge(businessResult);
                if (!Br.IsSuccess)
                {
                    return;
                }

                // DomainId is never taken from the entity; SetCommandParameters supplies it from
                // the current domain.
                string strSql = @"
INSERT INTO PV.SpreadingUnit (
    Id, DomainId, MapObjectId, 
    CityId, LandLenderId, CulturalPracticeId, 
    FarmId, Name, Surface, 
    CadastralReferences, IsletReference, Comment, GrassingGap, SpreadingAbilityId,
    SPEManureSurface, SPELiquidManureSurface, SPEOtherSurface, 
    IsSPEManureSurfaceCalcul, IsSPELiquidManureSurfaceCalcul,  IsSPEOtherSurfaceCalcul)
VALUES (
    @Id, @DomainId, @MapObjectId,
    @CityId, @LandLenderId, @CulturalPracticeId,
    @FarmId, @Name, @Surface,
    @CadastralReferences, @IsletReference, @Comment, @GrassingGap, @SpreadingAbilityId,
    @SPEManureSurface, @SPELiquidManureSurface, @SPEOtherSurface,
    @IsSPEManureSurfaceCalcul, @IsSPELiquidManureSurfaceCalcul, @IsSPEOtherSurfaceCalcul
)";

                using (DataAccessCommand command = session.CreateSqlCommand(strSql))
                {
                    // The context query is attached once per command, whereas the context
                    // parameter must be re-added per row because SetCommandParameters clears all
                    // parameters.
                    SyncSqlQueryService.AddContextQuery(command);

                    foreach (Lanlavik.PV.Common.Map.Spreading.SpreadingUnit spreadingUnit in spreadingUnits)
                    {
                        // Validation runs per unit and records problems in Br, so a failure stops
                        // the loop at the first invalid unit.
                        SpreadingUnitRuleService.CheckSpreadingUnit(spreadingUnit, Br, Connect);
                        if (!Br.IsSuccess)
                        {
                            return;
                        }

                        // Parameters must be set before the context parameter is added, since
                        // setting them starts by clearing the collection.
                        SetCommandParameters(command, spreadingUnit, plotSurfaceUnit);
                        SyncSqlQueryService.AddContextParameter(SyncConcept, command);
                        command.ExecuteNonQuery();
                    }
                }
                
                // Save caracteristics.
                if (!Br.HasViolations())
                {
                    // Characteristics are saved only after every row exists, using the same
                    // connection, and their result is merged into Br.
                    Br.Merge(SaveSpreadingUnitCharacteristics(spreadingUnits, Connect));
                }

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Add the specified spreading unit.
        /// </summary>
        public void Add(IList<SpreadingUnitMapObject> spreadingUnitsMapObjects)
        {
            // Map objects are inserted first, in one call, with the sheet id of the first item, so
            // all items are expected to share one sheet. The unit insert then runs only while Br
            // is still successful, because it returns when the merged result is unsuccessful. An
            // empty or null list does nothing.
            if (spreadingUnitsMapObjects.IsNullOrEmpty() || !Br.IsSuccess)
            {
                return;
            }

            // Map object.
            new MapObjectDalService().AddMapObjects(spreadingUnitsMapObjects[0].MapObject.SheetId, spreadingUnitsMapObjects.Select(item => item.MapObject).ToList(), Connect, Br);
            
            // SpreadingUnit.
            Add(spreadingUnitsMapObjects.Select(item => item.SpreadingUnit));
        }

        /// <summary>
        /// Same flow as the sequence Add, but each row is rewritten with an UPDATE keyed on Id and
        /// domain. A null sequence is ignored; Br is not checked before the session opens, only
        /// after the surface unit load.
        /// </summary>
        public void Update(IEnumerable<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit> spreadingUnits)
        {
            if (spreadingUnits == null)
            {
                return;
            }

            using (DataAccessSession<SqlDataExceptionHandlerDal> session = new DataAccessSession<SqlDataExceptionHandlerDal>(Connect, Br))
            {
                BusinessResult businessResult;
                Common.List.Unit.Unit plotSurfaceUnit = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.Plot, Connect, out businessResult);
                Br.Merge(businessResult);
                if (!Br.IsSuccess)
                {
                    return;
                }

                // The affected-row count is not read, so a unit with no matching row in the
                // current domain passes without any error.
                string strSql = @"
UPDATE PV.SpreadingUnit
SET
    MapObjectId = @MapObjectId,
    CityId = @CityId,
    LandLenderId = @LandLenderId,
    CulturalPracticeId = @CulturalPracticeId,
    FarmId = @FarmId,
    Name = @Name,
    Surface = @Surface,
    CadastralReferences = @CadastralReferences,
    IsletReference = @IsletReference,
    Comment = @Comment,
    GrassingGap = @GrassingGap,
    SpreadingAbilityId = @SpreadingAbilityId,
    SPEManureSurface = @SPEManureSurface,
    SPELiquidManureSurface = @SPELiquidManureSurface,
    SPEOtherSurface = @SPEOtherSurface,
    IsSPEManureSurfaceCalcul = @IsSPEManureSurfaceCalcul,
    IsSPELiquidManureSurfaceCalcul = @IsSPELiquidManureSurfaceCalcul,
    IsSPEOtherSurfaceCalcul = @IsSPEOtherSurfaceCalcul
WHERE Id = @Id AND DomainId = @DomainId";

                using (DataAccessCommand command = session.CreateSqlCommand(strSql))
                {
                    SyncSqlQueryService.AddContextQuery(command);

                    foreach (Lanlavik.PV.Common.Map.Spreading.SpreadingUnit spreadingUnit in spreadingUnits)
                    {
                        SpreadingUnitRuleService.CheckSpreadingUnit(spreadingUnit, Br, Connect);
                        if (!Br.IsSuccess)
                        {
                            return;
                        }

                        SetCommandParameters(command, spreadingUnit, plotSurfaceUnit);
                        SyncSqlQueryService.AddContextParameter(SyncConcept, command);
                        command.ExecuteNonQuery();
                    }
                }
                
                // Save caracteristics.
                if (!Br.HasViolations())
                {
                    Br.Merge(SaveSpreadingUnitCharacteristics(spreadingUnits, Connect));
                }

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Updates the non-null map objects in one call, using the sheet id of the first of them,
        /// then updates every unit, including those whose MapObject is null. The unit update runs
        /// even when there was no map object to update.
        /// </summary>
        public void Update(IEnumerable<SpreadingUnitMapObject> spreadingUnitsMapObjects)
        {
            if (spreadingUnitsMapObjects == null || !spreadingUnitsMapObjects.Any() || !Br.IsSuccess)
            {
                return;
            }

            // Items without a map object are filtered out here so only real map objects reach the
            // map object service.
            List<Common.Map.PVMapObject> mapObjects = spreadingUnitsMapObjects.Select(item => item.MapObject).Where(item => item != null).ToList();
            if (mapObjects.Any())
            {
                new MapObjectDalService().UpdateMapObjects(mapObjects.ToList(), mapObjects[0].SheetId, false, Connect, Br);
            }

            Update(spreadingUnitsMapObjects.Select(it => it.SpreadingUnit));
        }

        /// <summary>
        /// Fills the parameters shared by the insert and the update, since both statements use the
        /// same names. It starts by clearing the collection, so the command can be reused for each
        /// unit. SPESpreadingSurfaces must hold at least three entries ordered manure, liquid
        /// manure, other, as the load methods build them; a CityId that is not Guid text makes the
        /// Guid constructor throw.
        /// </summary>
        private static void SetCommandParameters(DataAccessCommand command, Lanlavik.PV.Common.Map.Spreading.SpreadingUnit spreadingUnit, Common.List.Unit.Unit conversionUnit)
        {
            command.Parameters.Clear();

            // The domain parameter comes from the current context and not from the entity, so a
            // unit is always written into the caller's domain.
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", spreadingUnit.Id));
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapObjectId", spreadingUnit.MapObjectId));
            // An empty or null CityId string is stored as NULL; any other value is parsed back
            // into the Guid that the load methods turned into text.
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@CityId", string.IsNullOrEmpty(spreadingUnit.CityId) ? (Guid?)null : new Guid(spreadingUnit.CityId)));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@LandLenderId", spreadingUnit.LandLenderId));
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@CulturalPracticeId", spreadingUnit.CulturalPracticeId));
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", spreadingUnit.FarmId));
            command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", spreadingUnit.Name, false));
            // Converts back to the reference unit, the inverse of the conversion made on load.
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Surface", UnitHelper.ConvertToReferenceUnit(conversionUnit, spreadingUnit.Surface)));
            command.Parameters.Add(SqlQueryService.CreateStringParameter("@CadastralReferences", spreadingUnit.CadastralReferences, false));
            command.Parameters.Add(SqlQueryService.CreateStringParameter("@IsletReference", spreadingUnit.IsletReference, false));
            command.Parameters.Add(SqlQueryService.CreateStringParameter("@Comment", spreadingUnit.Comment, false));
            command.Parameters.Add(SqlQueryService.CreateShortWithBoolParameter("@GrassingGap", spreadingUnit.GrassingGap));
            command.Parameters.Add(SqlQueryService.CreateIntParameter("@SpreadingAbilityId", (int)spreadingUnit.Ability));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@SPEManureSurface", UnitHelper.ConvertToReferenceUnit(conversionUnit, spreadingUnit.SPESpreadingSurfaces[0].SpreadingSurface)));
            command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsSPEManureSurfaceCalcul", (short)spreadingUnit.SPESpreadingSurfaces[0].IsSurfaceCalculated));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@SPELiquidManureSurface", UnitHelper.ConvertToReferenceUnit(conversionUnit, spreadingUnit.SPESpreadingSurfaces[1].SpreadingSurface)));
            command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsSPELiquidManureSurfaceCalcul", (short)spreadingUnit.SPESpreadingSurfaces[1].IsSurfaceCalculated));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@SPEOtherSurface", UnitHelper.ConvertToReferenceUnit(conversionUnit, spreadingUnit.SPESpreadingSurfaces[2].SpreadingSurface)));
            command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsSPEOtherSurfaceCalcul", (short)spreadingUnit.SPESpreadingSurfaces[2].IsSurfaceCalculated));
        }

        /// <summary>
        /// Resolves every matching id without a threshold and deletes them all under an outer
        /// session, so the nested deletes commit together only if Br stays successful. When nothing
        /// matches, Delete(ids) returns at once and the empty outer session still completes.
        /// </summary>
        public void Delete(SpreadingUnitFilter filter)
        {
            using (DataAccessSession<SqlDataExceptionHandlerDal> session = new DataAccessSession<SqlDataExceptionHandlerDal>(Connect, Br))
            {
                List<Guid> toDelete = GetIds(filter);
                Delete(toDelete);
                if(Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Deletes in dependency order: characteristics, then excluded areas, then the unit rows,
        /// then the map objects the rows pointed to. Nothing happens when Br has already failed or
        /// when ids is null or empty.
        /// </summary>
        public void Delete(IList<Guid> ids)
        {
            if (!Br.IsSuccess || ids == null || ids.Count == 0)
            {
                return;
            }

            // Delete caracteristics.
            DataCharacteristicDalHelper.DeleteDataCharacteristics(SpreadingUnitDataCharacteristic, new HashSet<Guid>(ids), Connect, Br);

            // Delete spreading plan excluded areas.
            DeleteSpreadingPlanExcludedAreas(ids);

            using (DataAccessSession<SqlDataExceptionHandlerDal> session = new DataAccessSession<SqlDataExceptionHandlerDal>(Connect, Br))
            {
                // Map object ids must be read before the DELETE, because once the rows are gone
                // nothing links the units to their map objects.
                List<Guid> mapObjectsIds = GetMapObjectIds(ids);

                string strSql =
@"
DELETE FROM PV.SpreadingUnit
WHERE Id IN (SELECT Id FROM @Ids)
AND DomainId = @DomainId";

                using (DataAccessCommand command = session.CreateSqlCommand(strSql))
                {
                    // During a sync run the active context's concept is used, so deletes cascading
                    // from another concept are tagged with that concept rather than with the
                    // spreading unit one.
                    SyncConcept syncConcept = SyncSqlQueryService.CurrentSyncContext != null ? SyncSqlQueryService.CurrentSyncContext.SyncConcept : SyncConcept;

                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // All ids travel as one table parameter, so a single statement removes the
                    // whole set.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));
                    SyncSqlQueryService.UseContextInQuery(syncConcept, command);
                    command.ExecuteNonQuery();
                }
                
                // Map objects are removed last, through the session's connection, so they join the
                // same unit of work as the row delete.
                new MapObjectDalService().DeleteMapObjects(mapObjectsIds.ToList(), session.Connection as Connect, Br);

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Gets the map object ids associated with specified spreading units.
        /// </summary>
        public List<Guid> GetMapObjectIds(IList<Guid> spreadingUnitIds)
        {
            // A failed Br returns an empty list without querying. Otherwise the ids are set on the
            // builder and one MapObjectId is returned per unit row found; ids with no row add
            // nothing, and the list capacity starts at the number of requested ids.
            if (!Br.IsSuccess)
            {
                return new List<Guid>();
            }

            List<Guid> mapObjectIds = new List<Guid>(spreadingUnitIds.Count);
            SpreadingUnitQueryBuilder queryBuilder = new SpreadingUnitQueryBuilder();
            queryBuilder.Fields.Set("PV.SpreadingUnit.MapObjectId");
            queryBuilder.Ids = spreadingUnitIds;
            queryBuilder.Build();

            // Fill list
            using (DataAccessSession<SqlDataExceptionHandlerDal> session = new DataAccessSession<SqlDataExceptionHandlerDal>(Connect, Br))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(queryBuilder.Query))
                {
                    queryBuilder.CopyParams(command.Parameters);

                    using (DataAccessReaderResult dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            mapObjectIds.Add(dr.GetGuidFromDataReader("MapObjectId"));
                        }
                    }
                }

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return mapObjectIds;
        }

        /// <summary>
        /// Builds a separate excluded area DAL service that shares this Connect and Br, so its
        /// errors land in the same result, and deletes every area linked to the given units. It
        /// does nothing if Br has already failed.
        /// </summary>
        private void DeleteSpreadingPlanExcludedAreas(IList<Guid> spreadingUnitIds)
        {
            if (!Br.IsSuccess)
            {
                return;
            }

            ExcludedSPAreaDalService excludedSPAreaDalService = new ExcludedSPAreaDalService();
            excludedSPAreaDalService.Connect = Connect;
            excludedSPAreaDalService.Br = Br;
            ExcludedSPAreaFilter excludedSpreadingPlanAreaForDelete = new ExcludedSPAreaFilter();
            excludedSpreadingPlanAreaForDelete.SpreadingUnitIds = spreadingUnitIds.ToList();
            excludedSPAreaDalService.Delete(excludedSpreadingPlanAreaForDelete);
        }

        /// <summary>
        /// Sets the calculation origin of the spe surfaces.
        /// </summary>
        public void SetSpeSurfaceCalculationOrigin(IList<Guid> spreadingUnitIds, SpeCalculationOrigin origin)
        {
            // Sets all three calculation-origin flags of the listed units to one value in one
            // statement. The WHERE clause leaves rows whose three flags already match untouched.
            // An empty list returns without opening a session; Br is not checked first.
            if (spreadingUnitIds.Count == 0)
            {
                return;
            }

            string strSql =
@"
UPDATE PV.SpreadingUnit
SET 
    IsSPEManureSurfaceCalcul=@SpeCalculationOrigin, 
    IsSPELiquidManureSurfaceCalcul=@SpeCalculationOrigin,
    IsSPEOtherSurfaceCalcul=@SpeCalculationOrigin
WHERE 
    DomainId = @DomainId 
    AND Id IN (SELECT id FROM @SpreadingUnitIds)
    AND (
        IsSPEManureSurfaceCalcul <> @SpeCalculationOrigin 
        OR IsSPELiquidManureSurfaceCalcul <> @SpeCalculationOrigin 
        OR IsSPEOtherSurfaceCalcul <> @SpeCalculationOrigin
    )
";

            using (DataAccessSession<SqlDataExceptionHandlerDal> session = new DataAccessSession<SqlDataExceptionHandlerDal>(Connect, Br))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(strSql))
                {
                    command.SetParam("DomainId", SqlQueryService.GetCurrentDomainId());
                    // The enum is passed as its int value so it can be compared with the stored
                    // flags.
                    command.SetParam("SpeCalculationOrigin", (int)origin);
                    command.Parameters.Add(SqlQueryService.CreateTableParameter<Guid>("@SpreadingUnitIds", spreadingUnitIds));
                    command.ExecuteNonQuery();

                    if (Br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Writes individual SPE surfaces, choosing one of three prepared UPDATE commands by the
        /// SPE kind of each surface. Surfaces are written as given, with no reference-unit
        /// conversion step. Every SPEKindId must be a loaded kind whose Kind is SPE, LiquidSPE or
        /// OtherSPE: an absent id makes the dictionary lookup throw, and any other Kind maps to a
        /// null command.
        /// </summary>
        public void UpdateSpeSurface(IList<SpreadingTargetSPESurface> surfaces)
        {
            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(Connect, Br))
            {
                string strSqlManure =
@"UPDATE PV.SpreadingUnit
SET 
    SPEManureSurface = @Surface,
    IsSPEManureSurfaceCalcul = @IsSurfaceCalcul
WHERE 
    PV.SpreadingUnit.Id = @Id AND
    PV.SpreadingUnit.DomainId = @DomainId";

                string strSqlLiquidManure =
@"UPDATE PV.SpreadingUnit
SET 
    SPELiquidManureSurface = @Surface,
    IsSPELiquidManureSurfaceCalcul = @IsSurfaceCalcul
WHERE 
    PV.SpreadingUnit.Id = @Id AND
    PV.SpreadingUnit.DomainId = @DomainId";

                string strSqlOther =
@"UPDATE PV.SpreadingUnit
SET 
    SPEOtherSurface = @Surface, 
    IsSPEOtherSurfaceCalcul = @IsSurfaceCalcul
WHERE 
    PV.SpreadingUnit.Id = @Id AND 
    PV.SpreadingUnit.DomainId = @DomainId";

                using (DataAccessCommand cmdManure = session.CreateSqlCommand(strSqlManure))
                using (DataAccessCommand cmdLiquidManure = session.CreateSqlCommand(strSqlLiquidManure))
                using (DataAccessCommand cmdOther = session.CreateSqlCommand(strSqlOther))
                {
                    SyncSqlQueryService.AddContextQuery(cmdManure);
                    SyncSqlQueryService.AddContextQuery(cmdLiquidManure);
                    SyncSqlQueryService.AddContextQuery(cmdOther);

                    // Maps each kind id to the command for its column pair; ToDictionary throws if
                    // two loaded kinds share an id.
                    var speKindCommandMapper = PlotDalService.LoadSPEKinds(LoadingLevel.Ial, session.Connection as Connect, Br).ToDictionary(
                        item => item.SPEKindId,
                        item =>
                        {
                            switch (item.Kind)
                            {
                                case SPEKinds.SPE:
                                    return cmdManure;
                                case SPEKinds.LiquidSPE:
                                    return cmdLiquidManure;
                                case SPEKinds.OtherSPE:
                                    return cmdOther;
                                default:
                                    return null;
                            }
                        });

                    // The domain id is read once and reused for every row.
                    int domainId = SqlQueryService.GetCurrentDomainId(true);

                    foreach (SpreadingTargetSPESurface surface in surfaces)
                    {
                        foreach (SPESpreadingSurface speSurface in surface.Surfaces)
                        {
                            DataAccessCommand cmd = speKindCommandMapper[speSurface.SPEKindId];
                            // Each command is reused across rows, so its parameters are cleared
                            // before each execution and the sync context parameter is added after
                            // the values.
                            cmd.ClearParams();
                            cmd.SetParam("Id", surface.SpreadingTargetId);
                            cmd.SetParam("DomainId", domainId);
                            cmd.SetParam("Surface", speSurface.SpreadingSurface);
                            cmd.SetParam("IsSurfaceCalcul", (int)speSurface.IsSurfaceCalculated);
                            SyncSqlQueryService.AddContextParameter(SyncConcept, cmd);
                            cmd.ExecuteNonQuery();
                        }
                    }

                    if (Br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Writes only the main Surface of each target, skipping entries whose Surface is null.
        /// When every entry has no value, including the empty-list case where All returns true, the
        /// method returns before reading the domain or opening a session. Values are written
        /// without reference-unit conversion.
        /// </summary>
        public void UpdateSurface(IList<SpreadingTargetSPESurface> surfaces)
        {
            if (surfaces.All(item => !item.Surface.HasValue))
            {
                return;
            }

            int domainId = SqlQueryService.GetCurrentDomainId(true);

            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(Connect, Br))
            {
                string strSql =
@"
UPDATE PV.SpreadingUnit
SET PV.SpreadingUnit.Surface = @Surface
WHERE 
    PV.SpreadingUnit.DomainId = @DomainId
    AND PV.SpreadingUnit.Id = @Id
;
";

                using (DataAccessCommand cmd = session.CreateSqlCommand(strSql))
                {
                    SyncSqlQueryService.AddContextQuery(cmd);

                    foreach (SpreadingTargetSPESurface surface in surfaces.Where(item => item.Surface.HasValue))
                    {
                        // Parameters are cleared per row because one command serves all targets.
                        cmd.ClearParams();
                        cmd.SetParam("@Id", surface.SpreadingTargetId);
                        cmd.SetParam("@DomainId", domainId);
                        cmd.SetParam("@Surface", surface.Surface);
                        SyncSqlQueryService.AddContextParameter(SyncConcept, cmd);
                        cmd.ExecuteNonQuery();
                    }

                    if (Br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
        }

        #endregion Dal methods

        #region Sync methods

        /// <summary>
        /// Entry point for sync reads: it requires an active sync context and appends to dst. Add
        /// and Update fetch full units; Delete yields stubs carrying only Id; any other action
        /// throws NotSupportedException.
        /// </summary>
        internal void SyncLoad(SpreadingUnitFilter filter, ICollection<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit> dst)
        {
            switch (SyncSqlQueryService.CurrentSyncContext.SyncAction)
            {
                case SyncAction.Add:
                case SyncAction.Update:
                    foreach (Lanlavik.PV.Common.Map.Spreading.SpreadingUnit item in SyncLoadAddedOrUpdated(filter.SyncFilter))
                    {
                        dst.Add(item);
                    }
                    break;
                case SyncAction.Delete:
                    foreach (Guid id in SyncLoadDeleted(filter.SyncFilter))
                    {
                        dst.Add(new Lanlavik.PV.Common.Map.Spreading.SpreadingUnit
                        {
                            Id = id
                        });
                    }
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Fetches one threshold-sized page of full units for a sync add or update, mapped like
        /// Load, then records the last id for the next page and loads characteristics. The result
        /// starts empty and is returned as is if the SPE kinds or the surface unit fail to load.
        /// </summary>
        private SpreadingUnitCollection SyncLoadAddedOrUpdated(SyncFilter filter)
        {
            SpreadingUnitCollection ret = new SpreadingUnitCollection();

            SPEKindCollection speKindCollection = PlotDalService.LoadSPEKinds(LoadingLevel.Basic, Connect, Br);
            if (!Br.IsSuccess)
            {
                return ret;
            }

            BusinessResult businessResult;
            Common.List.Unit.Unit plotSurfaceUnit = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.Plot, Connect, out businessResult);
            Br.Merge(businessResult);
            if (!Br.IsSuccess)
            {
                return ret;
            }

            SpreadingUnitQueryBuilder qb = new SpreadingUnitQueryBuilder();
            // Query keywords for the sync query are prefixed with @.
            qb.KeywordsPrefix = "@";
            qb.Fields.Set(
                "PV.SpreadingUnit.Id",
                "PV.SpreadingUnit.MapObjectId",
                "PV.SpreadingUnit.CityId",
                "PV.SpreadingUnit.LandLenderId",
                "PV.SpreadingUnit.CulturalPracticeId",
                "PV.SpreadingUnit.FarmId",
                "PV.SpreadingUnit.Name",
                "PV.SpreadingUnit.Surface",
                "PV.SpreadingUnit.CadastralReferences",
                "PV.SpreadingUnit.IsletReference",
                "PV.SpreadingUnit.Comment",
                "PV.SpreadingUnit.GrassingGap",
                "PV.SpreadingUnit.SpreadingAbilityId",
                "PV.SpreadingUnit.SPEManureSurface",
                "PV.SpreadingUnit.SPELiquidManureSurface",
                "PV.SpreadingUnit.SPEOtherSurface",
                "PV.SpreadingUnit.IsSPEManureSurfaceCalcul",
                "PV.SpreadingUnit.IsSPELiquidManureSurfaceCalcul",
                "PV.SpreadingUnit.IsSPEOtherSurfaceCalcul",
                "PV.MapObject.ObjectBusinessKindId",
                "PV.MapObject.MapSurface");

            // Only the sync filter applies here: farm groups and explicit ids.
            SetFilter(qb, filter);
            qb.Build();

            // This session is opened from Br alone, and the rest of the method uses the session's
            // connection instead of Connect.
            using (DataAccessSession<SqlDataExceptionHandlerDal> session = new DataAccessSession<SqlDataExceptionHandlerDal>(Br))
            {
                using (SqlCommand command = session.Connection.CreateSqlCommand(qb.Query))
                {
                    int threshold = ThresholdService.GetThresholdValue(ThresholdConcept.SpreadingUnit, session.Connection as Connect, Br);
                    qb.CopyParams(command.Parameters);
                    // The threshold is read first because CompleteQuery uses it, together with the
                    // table and id column, to finish the SQL text before it runs.
                    SqlQueryService.CompleteQuery(command, "PV.SpreadingUnit", "Id", threshold);

                    using (SqlDataReader dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            Lanlavik.PV.Common.Map.Spreading.SpreadingUnit currentSpreadingUnit = new Lanlavik.PV.Common.Map.Spreading.SpreadingUnit()
                            {
                                Id = SyncSqlQueryService.GetEntityId<Guid>(dr, "Id"),
                                CadastralReferences = dr.GetStringFromDataReader("CadastralReferences"),
                                Comment = dr.GetStringFromDataReader("Comment"),
                                GrassingGap = dr.GetShortAsBoolFromDataReader("GrassingGap"),
                                Ability = (SpreadingAbilities)dr.GetIntFromDataReader("SpreadingAbilityId"),
                                CulturalPracticeId = dr.GetNullableIntFromDataReader("CulturalPracticeId"),
                                FarmId = dr.GetGuidFromDataReader("FarmId"),
                                IsletReference = dr.GetStringFromDataReader("IsletReference"),
                                LandLenderId = dr.GetNullableGuidFromDataReader("LandLenderId"),
                                MapObjectId = dr.GetGuidFromDataReader("MapObjectId"),
                                Name = dr.GetStringFromDataReader("Name"),
                                Surface = UnitHelper.ConvertFromReferenceUnit(plotSurfaceUnit, dr.GetDecimalFromDataReader("Surface")).Value,
                                ObjectBusinessKindId = dr.GetGuidFromDataReader("ObjectBusinessKindId"),
                                PlanSurface = UnitHelper.ConvertFromReferenceUnit(plotSurfaceUnit, Convert.ToDecimal(dr.GetDoubleFromDataReader("MapSurface", -1))).Value,
                                SPESpreadingSurfaces = new List<SPESpreadingSurface>()
                            };

                            Guid? cityId = dr.GetNullableGuidFromDataReader("CityId");
                            if (cityId.HasValue)
                            {
                                currentSpreadingUnit.CityId = cityId.ToString();
                            }

                            // Same kind-to-column pairing and order as in Load, so
                            // SetCommandParameters can write these units back unchanged.
                            currentSpreadingUnit.SPESpreadingSurfaces.Add(GetSPESpreadingSurface(speKindCollection[0], 1, dr, "SPEManureSurface", "IsSPEManureSurfaceCalcul", plotSurfaceUnit));
                            currentSpreadingUnit.SPESpreadingSurfaces.Add(GetSPESpreadingSurface(speKindCollection[1], 2, dr, "SPELiquidManureSurface", "IsSPELiquidManureSurfaceCalcul", plotSurfaceUnit));
                            currentSpreadingUnit.SPESpreadingSurfaces.Add(GetSPESpreadingSurface(speKindCollection[2], 3, dr, "SPEOtherSurface", "IsSPEOtherSurfaceCalcul", plotSurfaceUnit));
                            ret.Add(currentSpreadingUnit);
                        }
                    }

                    // The last id of this page is saved against the threshold so the next sync
                    // call resumes after it.
                    SyncSqlQueryService.SaveLastEntityId(ret, item => item.Id, threshold);

                    if (!Br.HasViolations())
                    {
                        LoadSpreadingUnitCharacteristics(ret, session.Connection, Br);
                    }

                    if (Br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns one page of unit ids for a sync delete, using the same filter, threshold and
        /// last-id bookkeeping as the added-or-updated read but reading only Id.
        /// </summary>
        private IEnumerable<Guid> SyncLoadDeleted(SyncFilter filter)
        {
            SpreadingUnitQueryBuilder qb = new SpreadingUnitQueryBuilder();
            qb.KeywordsPrefix = "@";
            qb.Fields.Set("PV.SpreadingUnit.Id");

            SetFilter(qb, filter);
            qb.Build();

            List<Guid> ret = new List<Guid>();

            using (DataAccessSession<SqlDataExceptionHandlerDal> session = new DataAccessSession<SqlDataExceptionHandlerDal>(Connect, Br))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(qb.Query))
                {
                    int threshold = ThresholdService.GetThresholdValue(ThresholdConcept.SpreadingUnit, session.Connection as Connect, Br);

                    qb.CopyParams(command.Parameters);
                    SqlQueryService.CompleteQuery(command, "PV.SpreadingUnit", "Id", threshold);

                    using (DataAccessReaderResult dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            ret.Add(SyncSqlQueryService.GetEntityId<Guid>(dr, "Id"));
                        }
                    }

                    SyncSqlQueryService.SaveLastEntityId(ret, threshold);

                    if (Br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Copies farm group ids and ids to load onto the builder only when the sync filter flags
        /// them; both can apply at once, and with neither set the query has no sync restriction.
        /// </summary>
        internal static void SetFilter(SpreadingUnitQueryBuilder qb, SyncFilter filter)
        {
            if (filter.HaveFarmGroups)
            {
                qb.FarmGroupIds = filter.FarmGroupIds;
            }

            if (filter.HaveIdsToLoad)
            {
                qb.Ids = filter.IdsToLoad;
            }
        }

        #endregion Sync methods

        #region Spreading unit characteristics

        /// <summary>
        /// Load the characteristics for the specified spreading units.
        /// </summary>
        private static void LoadSpreadingUnitCharacteristics(ICollection<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit> spreadingUnits, ConnectBase connect, BusinessResult br)
        {
            // The ids go into a HashSet, so a unit present twice is queried once; Dispatch then
            // gives both entries the same list instance.
            ParameterHelper.CheckNullParameter(spreadingUnits, "spreadingUnits");

            // Get ids.
            HashSet<Guid> spreadingUnitIds = new HashSet<Guid>();
            foreach (Guid id in spreadingUnits.Select(item => item.Id))
            {
                spreadingUnitIds.Add(id);
            }

            // Get SpreadingUnit characteristics.
            Dictionary<Guid, List<DataCharacteristic>> spreadingUnitCharacteristics = DataCharacteristicDalHelper.LoadDataCharacteristic(SpreadingUnitDataCharacteristic, spreadingUnitIds, connect, br);

            // Dispatch by SpreadingUnit (whatever the result is).
            Dispatch(spreadingUnits, spreadingUnitCharacteristics);
        }

        /// <summary>
        /// Dispatch the characteristics in the specified SpreadingUnits.
        /// </summary>
        private static void Dispatch(ICollection<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit> spreadingUnits, Dictionary<Guid, List<DataCharacteristic>> spreadingUnitCharacteristics)
        {
            // Every unit gets a list: those with no characteristics, or all of them when loading
            // failed, receive a new empty list, so DataCharacteristics is never null after a load.
            foreach (Lanlavik.PV.Common.Map.Spreading.SpreadingUnit spreadingUnit in spreadingUnits)
            {
                List<DataCharacteristic> dataCharacteristics;
                spreadingUnit.DataCharacteristics = spreadingUnitCharacteristics.TryGetValue(spreadingUnit.Id, out dataCharacteristics) ? dataCharacteristics : new List<DataCharacteristic>();
            }
        }

        /// <summary>
        /// Saves characteristics for the given units and returns the helper's result instead of
        /// writing into Br. An empty sequence returns a fresh result without touching the database.
        /// Characteristic lists and ids are passed as two parallel sequences built from the same
        /// enumeration, so their order must match.
        /// </summary>
        public static BusinessResult SaveSpreadingUnitCharacteristics(IEnumerable<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit> spreadingUnits, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(spreadingUnits, "spreadingUnits");
            
            // If there's no SpreadingUnit to deal with, return without doing anything.
            if (spreadingUnits.IsEmpty())
            {
                return new BusinessResult();
            }
            
            IEnumerable<List<DataCharacteristic>> characteristics = spreadingUnits.Select(item => item.DataCharacteristics);
            IEnumerable<Guid> entityIds = spreadingUnits.Select(item => item.Id);

            return DataCharacteristicDalHelper.SaveDataCharacteristics(SpreadingUnitDataCharacteristic, characteristics, entityIds, connect);
        }
        #endregion Spreading unit characteristics
    }
}
