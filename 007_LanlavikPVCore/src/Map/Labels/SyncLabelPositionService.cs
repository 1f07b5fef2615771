/*
 * Reads and writes label positions of map objects during synchronization, and builds label text
 * for map objects from database rows. SyncLabelPositionService plugs into the sync base class:
 * additions and updates first resolve each entry's map sheet settings and then go to the label
 * DAL, while loading and the static SQL join and filter builders choose tables from the current
 * SyncConcept. Each Formatter subclass turns one column of a data record into a text fragment, or
 * null when the column is DB null. DbExtractor runs a query for a batch of map object ids and
 * joins the formatters' fragments for each row. Extractor supplies the shared dispose pattern.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Sync;
using System.Data;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Labels
{
    public class SyncLabelPositionService : SyncPCServiceBase<SyncLabelPosition, SyncLabelPositionCollection, LabelPositionKey, SyncFilter, FilterBase>, ISyncLabelPositionService
    {
        /// <summary>
        /// Adapts the entries before writing, so a label position whose sheet settings id is
        /// unknown gets a resolved id first; on any adaptation error nothing is written. The map
        /// object table comes from the sync concept of the current sync context.
        /// </summary>
        protected override BusinessResult AddEntities(SyncLabelPositionCollection addedEntities, FilterBase filter)
        {
            BusinessResult adaptResult = AdaptEntities(addedEntities);

            if (!adaptResult.IsSuccess)
                return adaptResult;

            // adaptResult is passed to the DAL call and then returned as this method's result.
            LabelDalService.UpdateLabelsPosition(GetMapObjectTable(SyncSqlQueryService.CurrentSyncContext.SyncConcept), addedEntities, null, adaptResult);

            return adaptResult;
        }

        protected override BusinessResult UpdateEntities(SyncLabelPositionCollection updatedEntities, FilterBase filter)
        {
            // Additions and updates share one path, because the DAL call updates label positions
            // for whatever entries it receives.
            return AddEntities(updatedEntities, filter);
        }

        /// <summary>
        /// Edits entities in place: for each entry whose MapSheetSettingsId is absent from
        /// PV.MapSheetSettings, it looks up settings by MapCategorySheetId and ThirdId and stores
        /// the found id. The loop stops at the first failure, so entries after it are left
        /// unchanged. Entries whose id already exists are not touched.
        /// </summary>
        private static BusinessResult AdaptEntities(SyncLabelPositionCollection entities)
        {
            BusinessResult br = new BusinessResult();

            foreach (SyncLabelPosition labelPosition in entities)
            {
                // The existence check runs once per entry with a one-element list, so a batch of N
                // entries makes N lookups.
                var mapSheetSettingsIds = new CommonRuleService().GetExistingIds(new List<Guid>() { labelPosition.MapSheetSettingsId }, "PV.MapSheetSettings", "Id", null, br);
                if (!br.IsSuccess)
                    break;
                // An empty or null result means the id stored on the entry does not exist yet.
                if (!mapSheetSettingsIds.IsNotNullOrEmpty())
                {
                    var mapSheetSettingsResult = MapDalService.GetMapSheetSettings(labelPosition.MapCategorySheetId, labelPosition.ThirdId);
                    br.Merge(mapSheetSettingsResult);
                    if (!br.IsSuccess)
                        break;
                    // A successful lookup that finds no settings is still an error, because
                    // without an id the position cannot be stored.
                    if (!mapSheetSettingsResult.Value.HasValue)
                    {
                        br.AddError(BusinessErrorKindsPV.Sync.ImpossibleSynchronization, "Core.Map.Config.Sheet.Message.SyncLabelPositionMapSheetSettingsIdError");
                        break;
                    }

                    labelPosition.MapSheetSettingsId = mapSheetSettingsResult.Value.Value;
                }
            }

            return br;
        }

        /// <summary>
        /// Returns a fresh result without doing any deletion work for the given keys.
        /// </summary>
        protected override BusinessResult DeleteEntities(List<LabelPositionKey> deletedEntityIds, FilterBase filter)
        {
            BusinessResult br = new BusinessResult();

            return br;
        }

        protected override BusinessResult<SyncLabelPositionCollection> LoadEntities(FilterBase filter)
        {
            // The table is chosen from the concept of the current sync context, the same way
            // AddEntities chooses it.
            MapObjectTables mapObjectTable = GetMapObjectTable(SyncSqlQueryService.CurrentSyncContext.SyncConcept);
            return LabelDalService.SyncLoadLabelsPosition(filter, mapObjectTable);
        }

        /// <summary>
        /// Builds the SQL join text that links the label position table to its map object table and
        /// onward to the business table, and usually to the farm. Placeholder {0} is the position
        /// table and {1} the map object table, matched on DomainId and MapObjectId = Id. Each
        /// fragment starts with "\r\n" so every join sits on its own line. A concept not listed
        /// throws NotImplementedException.
        /// </summary>
        public static string AddJoinCTTable(SyncContext syncContext)
        {
            MapObjectTables mapObjectTable = GetMapObjectTable(syncContext.SyncConcept);
            string returnValue = string.Format(System.Globalization.CultureInfo.InvariantCulture, "\r\nINNER JOIN {1} ON {0}.DomainId = {1}.DomainId AND {0}.MapObjectId = {1}.Id", LabelDalService.GetPositionTableName(mapObjectTable), MapObjectDalService.GetTableName(mapObjectTable));
            switch (syncContext.SyncConcept)
            {
                case SyncConcept.Plot:
                    // Business tables that hold the farm link directly get the farm join on
                    // themselves.
                    returnValue += SyncHelper.GetMapObjectJoin("PV.Plot") +
                                    SyncHelper.GetFarmJoin("PV.Plot");
                    break;
                case SyncConcept.Islet:
                case SyncConcept.SampleBox:
                    returnValue += SyncHelper.GetMapObjectJoin("PV.Islet") +
                                    SyncHelper.GetFarmJoin("PV.Islet");
                    break;
                // SoilAnalysis, SecondaryObject and ExclusionCause get no farm join, which is why
                // AddFilterCTTable filters them on their own table rather than PV.Farm.
                case SyncConcept.SoilAnalysis:
                    returnValue += SyncHelper.GetMapObjectJoin("PV.SoilAnalysis");
                    break;
                case SyncConcept.SecondaryObject:
                    returnValue += SyncHelper.GetMapObjectJoin("PV.SecondaryObject");
                    break;
                case SyncConcept.CadastralPlot:
                    returnValue += SyncHelper.GetMapObjectJoin("PV.CadastralPlot") +
                                    SyncHelper.GetFarmJoin("PV.CadastralPlot");
                    break;
                case SyncConcept.ExclusionCause:
                    returnValue += SyncHelper.GetMapObjectJoin("PV.ExclusionCause");
                    break;
                case SyncConcept.ExclusionZone:
                    returnValue += SyncHelper.GetMapObjectJoin("PV.ExclusionZone")
                                    + SyncHelper.GetFarmJoin("PV.ExclusionZone");
                    break;
                case SyncConcept.ExcludedArea:
                    // Excluded areas reach the farm through their plot, so PV.Plot is joined in
                    // between and the farm join is made on PV.Plot.
                    returnValue += SyncHelper.GetMapObjectJoin("PV.ExcludedArea") +
                                    "\r\nINNER JOIN PV.Plot ON (PV.Plot.Id = PV.ExcludedArea.PlotId AND PV.Plot.DomainId = PV.ExcludedArea.DomainId)" +
                                    SyncHelper.GetFarmJoin("PV.Plot");
                    break;
                case SyncConcept.SIE:
                    returnValue += SyncHelper.GetMapObjectJoin("PV.Sie") +
                                    SyncHelper.GetFarmJoin("PV.Sie");
                    break;
                case SyncConcept.ZDH:
                    returnValue += SyncHelper.GetMapObjectJoin("PV.Zdh") +
                                    SyncHelper.GetFarmJoin("PV.Zdh");
                    break;
                case SyncConcept.SNA:
                    returnValue += SyncHelper.GetMapObjectJoin("PV.Sna") +
                                    SyncHelper.GetFarmJoin("PV.Sna");
                    break;
                case SyncConcept.ZoneOfPrinting:
                    returnValue += SyncHelper.GetMapObjectJoin("PV.PrintingZone") +
                                    SyncHelper.GetFarmJoin("PV.PrintingZone");
                    break;
                case SyncConcept.PlantedGrape:
                    returnValue += SyncHelper.GetMapObjectJoin("PV.PlantedGrape") +
                                    "\r\nINNER JOIN PV.Plot ON (PV.Plot.Id = PV.PlantedGrape.PlotId AND PV.Plot.DomainId = PV.PlantedGrape.DomainId)" +
                                    SyncHelper.GetFarmJoin("PV.Plot");
                    break;
                case SyncConcept.SpreadingUnit:
                    returnValue += SyncHelper.GetMapObjectJoin("PV.SpreadingUnit") +
                                    SyncHelper.GetFarmJoin("PV.SpreadingUnit");
                    break;
                case SyncConcept.ExcludedSPA:
                    // Excluded spreading areas reach the farm through their spreading unit in the
                    // same way.
                    returnValue += SyncHelper.GetMapObjectJoin("PV.ExcludedSPArea") +
                                    "\r\nINNER JOIN PV.SpreadingUnit ON (PV.SpreadingUnit.Id = PV.ExcludedSPArea.SpreadingUnitId AND PV.SpreadingUnit.DomainId = PV.ExcludedSPArea.DomainId)" +
                                    SyncHelper.GetFarmJoin("PV.SpreadingUnit");
                    break;
                case SyncConcept.ExcludedZnt:
                    // Assignment, not +=, so the generic position-to-map-object join built above
                    // is dropped and the whole chain from PV.LabelPositionExcludedZntArea through
                    // plot to farm is written out here.
                    returnValue =
                                    "\r\nINNER JOIN PV.MapObjectExcludedZntArea ON PV.LabelPositionExcludedZntArea.DomainId = PV.MapObjectExcludedZntArea.DomainId AND PV.LabelPositionExcludedZntArea.MapObjectId = MapObjectExcludedZntArea.Id" +
                                    "\r\n    INNER JOIN PV.ExcludedZntArea ON PV.MapObjectExcludedZntArea.DomainId = PV.ExcludedZntArea.DomainId AND PV.MapObjectExcludedZntArea.Id = PV.ExcludedZntArea.MapObjectId" +
                                    "\r\n        INNER JOIN PV.Plot ON PV.ExcludedZntArea.DomainId = PV.Plot.DomainId AND PV.ExcludedZntArea.PlotId = PV.Plot.Id" +
                                    "\r\n            INNER JOIN PV.Farm ON PV.Plot.DomainId = PV.Farm.DomainId AND PV.Plot.FarmId = PV.Farm.FarmId";
                    break;
                default:
                    throw new NotImplementedException();
            }

            return returnValue;
        }

        /// <summary>
        /// Returns the filter queries for each sync version, naming the table whose columns the
        /// filter uses. Concepts given a farm join in AddJoinCTTable filter on PV.Farm, and the
        /// others filter on their own table. The boolean differs between concepts and is passed
        /// through as given. Unknown concepts throw NotImplementedException.
        /// </summary>
        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            switch (syncContext.SyncConcept)
            {
                case SyncConcept.SoilAnalysis:
                    return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.SoilAnalysis", false);
                case SyncConcept.SecondaryObject:
                    return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.SecondaryObject", true);
                case SyncConcept.ExclusionCause:
                    return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.ExclusionCause", true);
                case SyncConcept.PlantedGrape:
                case SyncConcept.SIE:
                case SyncConcept.ExclusionZone:
                case SyncConcept.ExcludedArea:
                case SyncConcept.ZDH:
                case SyncConcept.SNA:
                case SyncConcept.ZoneOfPrinting:
                case SyncConcept.SpreadingUnit:
                case SyncConcept.ExcludedSPA:
                case SyncConcept.ExcludedZnt:
                    return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm", true);
                case SyncConcept.Plot:
                case SyncConcept.Islet:
                case SyncConcept.SampleBox:
                case SyncConcept.CadastralPlot:
                    return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm", false);
                default:
                    throw new NotImplementedException();
            }
        }

        #region Method used by ServiceBase
        /// <summary>
        /// The key combines MapObjectId and MapSheetSettingsId, so a key taken after AdaptEntities
        /// can differ from one taken before, because adaptation may overwrite MapSheetSettingsId.
        /// </summary>
        protected override LabelPositionKey GetEntityId(SyncLabelPosition entity)
        {
            LabelPositionKey key = new LabelPositionKey();
            key.MapObjectId = entity.MapObjectId;
            key.MapSheetSettingsId = entity.MapSheetSettingsId;
            return key;
        }

        /// <summary>
        /// Both existence checks return empty lists, so the base class gets no existing or missing
        /// ids from this service.
        /// </summary>
        protected override List<LabelPositionKey> GetExistingIds(SyncLabelPositionCollection entities, BusinessResult br)
        {
            return new List<LabelPositionKey>();
        }

        protected override List<LabelPositionKey> GetUnexistingIds(SyncLabelPositionCollection entities, BusinessResult br)
        {
            return new List<LabelPositionKey>();
        }
        #endregion

        #region Method to use with Sync DOT SIMPLE DAL

        /// <summary>
        /// Maps each synchronized concept to the sheet business kind used to pick map object
        /// tables, one to one. Any other concept throws NotImplementedException.
        /// </summary>
        private static SheetBusinessKindKind GetSheetBusinessKindKind(SyncConcept syncConcept)
        {
            switch (syncConcept)
            {
                case SyncConcept.Plot:
                    return SheetBusinessKindKind.Plot;
                case SyncConcept.Islet:
                    return SheetBusinessKindKind.Islet;
                case SyncConcept.SampleBox:
                    return SheetBusinessKindKind.SampleBox;
                case SyncConcept.SoilAnalysis:
                    return SheetBusinessKindKind.SoilAnalysis;
                case SyncConcept.SecondaryObject:
                    return SheetBusinessKindKind.SecondaryObject;
                case SyncConcept.CadastralPlot:
                    return SheetBusinessKindKind.CadastralPlot;
                case SyncConcept.ExclusionCause:
                    return SheetBusinessKindKind.ExclusionCauses;
                case SyncConcept.ExclusionZone:
                    return SheetBusinessKindKind.ExclusionZone;
                case SyncConcept.ExcludedArea:
                    return SheetBusinessKindKind.ExcludedAreas;
                case SyncConcept.SIE:
                    return SheetBusinessKindKind.SIE;
                case SyncConcept.ZDH:
                    return SheetBusinessKindKind.Zdh;
                case SyncConcept.SNA:
                    return SheetBusinessKindKind.Sna;
                case SyncConcept.ZoneOfPrinting:
                    return SheetBusinessKindKind.PrintZone;
                case SyncConcept.PlantedGrape:
                    return SheetBusinessKindKind.PlantedGrape;
                case SyncConcept.SpreadingUnit:
                    return SheetBusinessKindKind.SpreadingUnit;
                case SyncConcept.ExcludedSPA:
                    return SheetBusinessKindKind.ExcludedSPArea;
                case SyncConcept.ExcludedZnt:
                    return SheetBusinessKindKind.ExcludedZnt;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// SecondaryObject is answered directly with the Secondary table. Every other concept goes
        /// through MapObjectDalService with no extra context and Guid.Empty, using only the sheet
        /// kind.
        /// </summary>
        private static MapObjectTables GetMapObjectTable(SyncConcept concept)
        {
            if (concept == SyncConcept.SecondaryObject)
                return MapObjectTables.Secondary;
            return MapObjectDalService.GetMapObjectTable(null, null, Guid.Empty, GetSheetBusinessKindKind(concept));
        }

        #endregion
    }

    /// <summary>
    /// Formats a boolean column as "label : yes/no". The three resource strings are read once in
    /// the constructor and reused for every record.
    /// </summary>
    public class BoolLabelFormat : Formatter
    {
        public int Index { get; private set; }

        private string _yes;
        private string _no;
        private string _label;

        public BoolLabelFormat(int index, string labelResourceId)
        {
            Index = index;
            _yes = ApplicationResources.Instance.GetString("Common.Common.BooleanResponseYes");
            _no = ApplicationResources.Instance.GetString("Common.Common.BooleanResponseNo");
            _label = ApplicationResources.Instance.GetString(labelResourceId);
        }

        /// <summary>
        /// Returns null for DB null so DbExtractor leaves the fragment out. A non-bool value is
        /// unboxed as short, so the column must be bit or smallint; any other type throws
        /// InvalidCastException. For example, a short 2 is treated as true.
        /// </summary>
        public override string Format(IDataRecord record)
        {
            if (record.IsDBNull(Index))
            {
                return null;
            }

            var value = record.GetValue(Index);
            var bValue = value is bool ? (bool)value : ((short)value) != 0;

            return $"{_label} : {(bValue ? _yes : _no)}";
        }
    }

    /// <summary>
    /// Formats a decimal column scaled by Factor.
    /// </summary>
    public class DecimalFormat : Formatter
    {
        public int Index { get; private set; }

        public decimal Factor { get; private set; }

        public string FormatString { get; private set; }

        public DecimalFormat(int index, decimal factor, string format)
        {
            Index = index;
            Factor = factor;
            FormatString = format;
        }

        /// <summary>
        /// With value 0.125, Factor 100 and FormatString "{0:0.0}", the result is "12.5". The
        /// decimal separator follows the current culture, so it can differ between users. A DB null
        /// gives null, and a column that is not decimal makes GetDecimal throw.
        /// </summary>
        public override string Format(IDataRecord record)
        {
            if (record.IsDBNull(Index))
            {
                return null;
            }

            var value = record.GetDecimal(Index) * Factor;

            return string.Format(System.Globalization.CultureInfo.CurrentCulture, FormatString, value);
        }
    }

    /// <summary>
    /// Runs one prepared query per batch of map object ids and builds one label string per returned
    /// row. Column 0 of every row must be the map object id, and the formatters read the columns
    /// they were given.
    /// </summary>
    public class DbExtractor : Extractor
    {
        // No ownership:
        private DataAccessSession<SqlDataExceptionHandler<object>> _session;

        // Ownership:
        private Data.SqlClient.DataAccessCommand _cmd;
        private readonly BusinessResult _br;
        public List<Representation.RuntimeSqlParameter> RuntimeParameters { get; private set; }
        private List<Formatter> _formatters;
        private readonly int _mapObjectIdsParamIndex;
        private readonly string _varJoin;

        public DbExtractor(Progiciel.Data.Connect connect, BusinessResult br, string query, IList<Microsoft.Data.SqlClient.SqlParameter> queryParameters, List<Formatter> formatters, ConcatMode concatMode)
        {
            _br = br;
            _session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br);
            RuntimeParameters = [];
            _cmd = _session.CreateSqlCommand(query);
            foreach (var item in queryParameters)
            {
                _cmd.Parameters.Add(item);
            }

            _mapObjectIdsParamIndex = _cmd.Parameters.IndexOf("@MapObjectIds");

            _varJoin = concatMode switch
            {
                ConcatMode.Inline => " - ",
                ConcatMode.Stacked => "\n",
                _ => throw new NotImplementedException(),
            };

            _formatters = formatters;
        }

        /// <summary>
        /// The session is completed only while the shared result is still successful, and only
        /// then. The command, session and formatters are disposed when disposing is true. The
        /// fields are set to null on both paths.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_br.IsSuccess)
                    _session.Complete();
                _cmd.Dispose();
                _session.Dispose();
                foreach (var formatter in _formatters)
                {
                    formatter.Dispose();
                }
                _formatters = null;
            }

            _cmd = null;
            _session = null;
        }

        /// <summary>
        /// The ids are sent as a table parameter that replaces the saved slot. Runtime parameters
        /// are then appended for this batch and removed again after reading, so the next call
        /// starts with the constructor's parameters only. Rows are added in reader order, and
        /// several rows for one id give several entries.
        /// </summary>
        public sealed override List<KeyValuePair<Guid, string>> Extract(IList<Guid> mapObjectIds)
        {
            var result = new List<KeyValuePair<Guid, string>>();

            _cmd.Parameters[_mapObjectIdsParamIndex] = SqlQueryService.CreateGuidTableParameter("@MapObjectIds", mapObjectIds);

            var paramCountBefore = _cmd.Parameters.Count;
            foreach (var p in RuntimeParameters)
            {
                var parameters = p.GetParameters(mapObjectIds);
                foreach (var parameter in parameters)
                {
                    _cmd.Parameters.Add(parameter);
                }
            }

            using (var reader = _cmd.ExecuteReader())
            {
                // One buffer is reused across rows and cleared for each row, so fragments from one
                // row never carry into the next.
                var labelElements = new List<string>(_formatters.Count);
                while (reader.Read())
                {
                    labelElements.Clear();

                    var mapObjectId = reader.GetGuid(0);

                    for (int i = 0; i < _formatters.Count; i++)
                    {
                        // Null fragments are skipped. For example, "Area : 12.5", null and
                        // "Irrigated : Yes" in Inline mode give "Area : 12.5 - Irrigated : Yes",
                        // and a row where every formatter returns null gives an empty string.
                        var labelElement = _formatters[i].Format(reader);
                        if (labelElement != null)
                        {
                            labelElements.Add(labelElement);
                        }
                    }

                    result.Add(new KeyValuePair<Guid, string>(mapObjectId, string.Join(_varJoin, labelElements)));
                }
            }

            // Removal runs from the end down to the saved count, so indexes of parameters still
            // waiting to be removed do not shift.
            for (int i = _cmd.Parameters.Count - 1; i >= paramCountBefore; i--)
            {
                _cmd.Parameters.RemoveAt(i);
            }

            return result;
        }
    }

    /// <summary>
    /// Same as DecimalFormat but for float columns. GetDouble throws on other types, and the text
    /// follows the current culture.
    /// </summary>
    public class DoubleFormat : Formatter
    {
        public int Index { get; private set; }

        public double Factor { get; private set; }

        public string FormatString { get; private set; }

        public DoubleFormat(int index, double factor, string format)
        {
            Index = index;
            Factor = factor;
            FormatString = format;
        }


        public override string Format(IDataRecord record)
        {
            if (record.IsDBNull(Index))
            {
                return null;
            }

            var value = record.GetDouble(Index) * Factor;

            return string.Format(System.Globalization.CultureInfo.CurrentCulture, FormatString, value);
        }
    }

    /// <summary>
    /// Base for label extractors, giving a Dispose that runs the subclass cleanup at most once. If
    /// Dispose is never called, the finalizer runs it instead with disposing false.
    /// </summary>
    public abstract class Extractor : IDisposable
    {
        private bool _disposed;

        public abstract List<KeyValuePair<Guid, string>> Extract(IList<Guid> mapObjectIds);

        protected abstract void Dispose(bool disposing);

        /// <summary>
        /// On the finalizer path, managed objects may already be finalized, so subclasses must
        /// release them only when disposing is true.
        /// </summary>
        ~Extractor()
        {
            if (!_disposed)
            {
                Dispose(false);
                _disposed = true;
            }
        }

        /// <summary>
        /// Dispose the current instance.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                Dispose(true);
                _disposed = true;
            }
            // After an explicit dispose the finalizer would have nothing left to do, so it is
            // suppressed.
            GC.SuppressFinalize(this);
        }
    }
}
