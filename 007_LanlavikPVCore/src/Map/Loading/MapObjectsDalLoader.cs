/*
 * Base for map object loaders: subclasses implement Load and SyncLoad and use these helpers to run
 * SQL whose rows become map objects in Result. ExecuteLoadMapObjectsCommand and
 * ExecuteSyncLoadMapObjectsCommand create Result on first use and, when the query returns rows,
 * leave the open data reader inside a MapObjectsStream; because the reader uses
 * CommandBehavior.CloseConnection, closing it also closes the connection. The aspect and label
 * helpers return per-object lookups that are handed to that stream. The instance overloads read
 * Parameters and Result.Br, so Result must already exist when they are called.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Lanlavik.Data;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.PV.Common.Map.Loading;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Map.Loading;

internal abstract class MapObjectsDalLoader
{
    /// <summary>
    /// Batch size for threshold-bound sync reads: 10000 unless a current sync context sets a
    /// non-zero DynamicThreshold. For example, a threshold of 500 gives 500, while a threshold of 0
    /// or no context gives 10000.
    /// </summary>
    protected static int NbRecord
    {
        get
        {
            int nbReord = 10000;
            if (SyncSqlQueryService.CurrentSyncContext != null && SyncSqlQueryService.CurrentSyncContext.DynamicThreshold != 0)
            {
                nbReord = SyncSqlQueryService.CurrentSyncContext.DynamicThreshold;
            }
            return nbReord;
        }
    }
    public Connect Conn { get; set; }

    public ResponseDataMap Result { get; protected set; }

    public RequestDataMapParameters Parameters { get; set; }
    public abstract void Load();

    public abstract void SyncLoad();

    protected void ExecuteLoadMapObjectsCommand(SyncAction syncAction, LoadingRequestParams loadingRequestParams, Dictionary<Guid, LabelMapDescription> dicLabels, Dictionary<Guid, Guid> dicAspects)
    {
        // Creating Command
        SqlCommand cmd = Conn.CreateSqlCommand(loadingRequestParams.LoadMapObjectsQuery);
        cmd.Parameters.Clear();
        // Clones each parameter because a SqlParameter can belong to only one parameter collection
        // at a time, which lets the same SqlParams be reused across several commands.
        cmd.Parameters.AddRange(loadingRequestParams.SqlParams.Select(param => ((ICloneable)param).Clone()).ToArray());

        SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);

        // Result is created only once; a later call reuses it and replaces its Stream. No
        // BusinessResult is set here, unlike in the sync variant.
        if (Result == null)
        {
            Result = new ResponseDataMap();
            Result.Stream = new MemoryStream();
        }

        Result.HasData = dr.HasRows;
        if (Result.HasData)
        {
            Result.Stream = new MapObjectsStream(new MapObjectStreamParameter
            {
                ReadingDataMode = ReadingDataMode.DataBase,
                StreamDataReader = dr,
                DicLabels = dicLabels,
                DicAspects = dicAspects,
                SyncAction = syncAction
            });
        }
        else
        {
            dr.Close();

            // Empty the output stream as we might return twice the data (first time for Envelope, a second time for the stream)
            Result.Stream = new MemoryStream();
        }
    }

    protected static List<Guid> LoadMapObjectIds(Connect connect, string query, List<SqlParameter> sqlParams)
    {
        // Rows whose MapObjectId reads as Guid.Empty are skipped. The parameters are added as
        // given, without cloning, and the reader is opened without CloseConnection, so the
        // connection stays open afterwards.
        List<Guid> ids = new();
        using (SqlCommand cmd = connect.CreateSqlCommand(query))
        {
            cmd.Parameters.AddRange(sqlParams.ToArray());

            using (SqlDataReader dr = cmd.ExecuteReader())
            {
                while (dr.Read())
                {
                    Guid id = SqlQueryService.GetGuidFromDataReader(dr, "MapObjectId");
                    if (id != Guid.Empty)
                    {
                        ids.Add(id);
                    }
                }
            }
        }
        return ids;
    }

    protected Dictionary<Guid, Guid> LoadAspects(List<Guid> moIds, MapObjectTables tbl)
    {
        // Pour eviter une erreur remonte par Sonar
        Guid guid = Guid.Empty;

        // Si le MapSheetSettingsId ou le ThemeID n'est pas renseigne, on a pas besoin de charger les aspects
        if (Parameters.MapSheetSettingsId == guid || Parameters.ThemeId == guid)
        {
            return new Dictionary<Guid, Guid>();
        }

        // Past the guard, aspects are queried for the given object ids and reported into
        // Result.Br, so Result must already be non-null here.
        AspectDalService dalService = new AspectDalService();
        return dalService.GetAspectIds(moIds, Parameters.SheetBusinessKindKind, Parameters.MapSheetSettingsId, Parameters.ThemeId, Result.Br, tbl);
    }

    /// <summary>
    /// Unlike the instance overload, there is no guard on unset ids: the aspect query is built from
    /// the caller's select text plus the request's FROM and WHERE parts and its parameters.
    /// </summary>
    protected static Dictionary<Guid, Guid> LoadAspects(RequestDataMapParameters parameters, LoadingRequestParams loadingRequestParams, string selectAspectRequest, ResponseDataMap response, Connect connect)
    {
        AspectDalService dalService = new AspectDalService();
        return dalService.GetAspectIds(connect, parameters.MapSheetSettingsId, parameters.SheetBusinessKindKind, selectAspectRequest, loadingRequestParams.FromRequest,
            loadingRequestParams.WhereRequest, loadingRequestParams.SqlParams, response.Br);
    }

    protected Dictionary<Guid, LabelMapDescription> LoadLabels(List<Guid> moIds, MapObjectTables tbl)
    {
        // Pour eviter une erreur remonte par Sonar
        Guid guid = Guid.Empty;

        // Si le MapSheetSettingsId ou le ThemeID n'est pas renseigne, on a pas besoin de charger les labels
        if (Parameters.MapSheetSettingsId == guid || Parameters.ThemeId == guid)
        {
            return new Dictionary<Guid, LabelMapDescription>();
        }

        // Reports into Result.Br, so Result must already exist at this point.
        return LabelDalService.LoadLabels(moIds, Parameters.MapSheetSettingsId, Parameters.ThemeId, Parameters.SheetBusinessKindKind, Result.Br, tbl);
    }

    /// <summary>
    /// Same guard-free pattern as the static LoadAspects, but it uses FromRequestLabel instead of
    /// FromRequest and also passes ThemeId.
    /// </summary>
    protected static Dictionary<Guid, LabelMapDescription> LoadLabels(RequestDataMapParameters parameters, LoadingRequestParams loadingRequestParams, string selectLabelRequest, ResponseDataMap response, Connect connect)
    {
        return LabelDalService.LoadLabels(connect, parameters.MapSheetSettingsId, parameters.ThemeId, parameters.SheetBusinessKindKind, selectLabelRequest, loadingRequestParams.FromRequestLabel,
            loadingRequestParams.WhereRequest, loadingRequestParams.SqlParams, response.Br);
    }

    protected void ExecuteSyncLoadMapObjectsCommand(string query, string mapObjectName, string mapObjectAlias, IEnumerable<SqlParameter> sqlParameters)
    {
        // nbRecord stays null unless the filter must respect the threshold. In that case the last
        // loaded id is recorded on the sync service and NbRecord bounds the batch.
        int? nbRecord = null;
        if (Parameters.Filter.RespectThreshold)
        {
            SyncSqlQueryService.CurrentLastEntityId = Parameters.Filter.LastLoadedId.ToString();
            nbRecord = NbRecord;
        }

        // Unlike ExecuteLoadMapObjectsCommand, a first-time Result here also gets a new
        // BusinessResult.
        if (Result == null)
        {
            Result = new ResponseDataMap();
            Result.Stream = new MemoryStream();
            Result.Br = new BusinessResult();
        }

        // Creating Command
        SqlCommand cmd = Conn.CreateSqlCommand(query);
        // Parameters are added as given, not cloned.
        foreach (SqlParameter param in sqlParameters)
        {
            cmd.Parameters.Add(param);
        }
        // CompleteQuery receives the object name and alias, Id as the key column and the optional
        // row limit before the command runs.
        SqlQueryService.CompleteQuery(cmd, mapObjectName, mapObjectAlias, "Id", nbRecord);

        SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);

        Result.HasData = dr.HasRows;
        if (Result.HasData)
        {
            Result.Stream = new MapObjectsStream(new MapObjectStreamParameter
            {
                ReadingDataMode = ReadingDataMode.DataBase,
                StreamDataReader = dr,
                SyncAction = SyncSqlQueryService.GetSyncAction()
            });
        }
        else
        {
            // With no rows the reader is closed, which also closes the connection; Result.Stream
            // is left as it was.
            dr.Close();
        }
    }
}
