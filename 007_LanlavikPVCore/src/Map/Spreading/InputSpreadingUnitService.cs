/*
 * Manages spreading units through data-access services: loading, counting, adding, updating,
 * deleting, reading the creation threshold, updating surfaces, transforming geometries and copying
 * units to other sheets. Most public methods follow one pattern: open a DataAccessSession around a
 * BusinessResult, build a DAL service on the session's connection with Br pointing at that same
 * result, run the operation, and call session.Complete only if the result is still successful.
 * UpdateWithGroupedSpreadingUnit combines Load and Update, each in its own session.
 * CopySpreadingUnits loads the units and then hands them, with its open connection, to one of two
 * private copy helpers chosen by the destination sheet kind.
 */
#region Using Directives

using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Core.Map.Secondary;
using Lanlavik.ServiceModel;


#endregion

namespace Lanlavik.PV.Core.Map.Spreading;

/// <summary>
/// Services relatifs à la gestion des UE d'épandage.
/// </summary>
public class InputSpreadingUnitService : ServiceBase, IInputSpreadingUnitService
{
    #region Méthodes de l'interface IInputSpreadingUnitService

    /// <summary>
    /// Charge un filtre d'UE.
    /// </summary>
    /// <param name="filter">Filtre d'UE.</param>
    /// <returns>La collection d'UE.</returns>
    public BusinessResult<SpreadingUnitCollection> Load(SpreadingUnitFilter filter)
    {
        BusinessResult<SpreadingUnitCollection> result = new BusinessResult<SpreadingUnitCollection>();
        // The session is built on result and disposed when the using block ends; the work inside
        // reaches session.Complete only while result.IsSuccess is still true.
        using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
        {
            SpreadingUnitDalService service = new SpreadingUnitDalService();
            // The cast uses `as`, so Connect becomes null if the session's connection is not a
            // Progiciel.Data.Connect.
            service.Connect = session.Connection as Progiciel.Data.Connect;
            // Br is the same object as result, so any error the DAL service records also blocks
            // session.Complete below.
            service.Br = result;
            // The collection is created before the load, so callers get a non-null Value even when
            // the load reports errors.
            result.Value = new SpreadingUnitCollection();
            service.Load(result.Value, filter);
            if (result.IsSuccess)
            {
                session.Complete();
            }
        }
        return result;
    }

    /// <summary>
    /// Enregistre une liste d'objets cartographiques de type unités d'épandage.
    /// </summary>
    /// <param name="spreadingUnitsMapObjects">Liste d'UE.</param>
    /// <returns>-</returns>
    public BusinessResult Add(IList<SpreadingUnitMapObject> spreadingUnitsMapObjects)
    {
        BusinessResult result = new BusinessResult();
        using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
        {
            SpreadingUnitDalService service = new SpreadingUnitDalService();
            service.Connect = session.Connection as Progiciel.Data.Connect;
            service.Br = result;
            service.Add(spreadingUnitsMapObjects);
            if (result.IsSuccess)
            {
                session.Complete();
            }
        }
        return result;
    }

    /// <summary>
    /// Met à jour une liste d'objets cartographiques de type unités d'épandage.
    /// </summary>
    /// <param name="spreadingUnitsMapObjects">Liste d'UE.</param>
    /// <returns>-</returns>
    public BusinessResult Update(IList<SpreadingUnitMapObject> spreadingUnitsMapObjects)
    {
        BusinessResult result = new BusinessResult();
        using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
        {
            SpreadingUnitDalService service = new SpreadingUnitDalService();
            service.Connect = session.Connection as Progiciel.Data.Connect;
            service.Br = result;
            service.Update(spreadingUnitsMapObjects);
            // Excluded-area records are deleted only for items that carry a MapObject, in the same
            // session as the update. For example, if three items are passed and only one has a
            // MapObject, the filter holds that one item's SpreadingUnit.Id and the other two keep
            // their excluded areas.
            if (spreadingUnitsMapObjects.Any(item => item.MapObject != null))
            {
                ExcludedSPAreaDalService excludedSPAreaDalService = new ExcludedSPAreaDalService();
                excludedSPAreaDalService.Connect = session.Connection as Progiciel.Data.Connect;
                excludedSPAreaDalService.Br = result;
                ExcludedSPAreaFilter excludedSPAreaFilter = new ExcludedSPAreaFilter();
                // RespectThreshold is switched off here, as in every filter this class builds for
                // itself.
                excludedSPAreaFilter.RespectThreshold = false;
                excludedSPAreaFilter.SpreadingUnitIds = spreadingUnitsMapObjects.Where(item => item.MapObject != null).Select(item => item.SpreadingUnit.Id).ToList();
                excludedSPAreaDalService.Delete(excludedSPAreaFilter);
            }
            // One check covers both the update and the deletion, so the session is completed only
            // when neither step reported an error.
            if (result.IsSuccess)
            {
                session.Complete();
            }
        }
        return result;
    }

    /// <summary>
    /// Met à jour une liste d'objets cartographiques de type unités d'épandage avec les données du groupe d'unité d'épandage.
    /// </summary>
    /// <param name="selectedIds">Liste des identifiants des UE.</param>
    /// <param name="groupedSpreadingUnit">Groupe d'UE.</param>
    /// <returns>-</returns>
    public BusinessResult UpdateWithGroupedSpreadingUnit(HashSet<Guid> selectedIds, GroupedSpreadingUnit groupedSpreadingUnit)
    {
        BusinessResult result = new BusinessResult();

        // Charge les UE en base
        SpreadingUnitFilter filter = new SpreadingUnitFilter
        {
            Ids = selectedIds,
            RespectThreshold = false,
        };
        // Load opens its own session and always sets Value, so the loop below runs even if the
        // load failed; result collects the errors from both the load and the update.
        BusinessResult<SpreadingUnitCollection> brSpreadingUnits = Load(filter);
        result.Merge(brSpreadingUnits);
        List<SpreadingUnitMapObject> spreadingUnitsToSave = new List<SpreadingUnitMapObject>();
        // Ajoute les informations du groupe aux éléments
        foreach (SpreadingUnit spreadingUnit in brSpreadingUnits.Value)
        {
            // Each group field is applied only when it is non-null, so null means "leave this
            // field unchanged". For example, a group with Name set and Comment null renames every
            // selected unit and keeps each unit's own comment.
            if (groupedSpreadingUnit.Ability != null)
            {
                spreadingUnit.Ability = groupedSpreadingUnit.Ability.Value;
            }

            if (groupedSpreadingUnit.CadastralReferences != null)
            {
                spreadingUnit.CadastralReferences = groupedSpreadingUnit.CadastralReferences;
            }

            if (groupedSpreadingUnit.CityId != null)
            {
                spreadingUnit.CityId = groupedSpreadingUnit.CityId;
            }

            if (groupedSpreadingUnit.Comment != null)
            {
                spreadingUnit.Comment = groupedSpreadingUnit.Comment;
            }

            if (groupedSpreadingUnit.CulturalPracticeId != null)
            {
                spreadingUnit.CulturalPracticeId = groupedSpreadingUnit.CulturalPracticeId.Value;
            }

            if (groupedSpreadingUnit.GrassingGap != null)
            {
                spreadingUnit.GrassingGap = groupedSpreadingUnit.GrassingGap.Value;
            }

            if (groupedSpreadingUnit.IsletReference != null)
            {
                spreadingUnit.IsletReference = groupedSpreadingUnit.IsletReference;
            }

            if (groupedSpreadingUnit.LandLenderId != null)
            {
                spreadingUnit.LandLenderId = groupedSpreadingUnit.LandLenderId.Value;
            }

            if (groupedSpreadingUnit.Name != null)
            {
                spreadingUnit.Name = groupedSpreadingUnit.Name;
            }

            // Only SpreadingUnit is set and MapObject stays null, so the Update call below does
            // not delete excluded areas for these units.
            spreadingUnitsToSave.Add(new SpreadingUnitMapObject
            {
                SpreadingUnit = spreadingUnit,
            });
        }
        // Update runs in a second session, separate from the one Load used, so the read and the
        // save are not completed together.
        result.Merge(Update(spreadingUnitsToSave));
        return result;
    }

    /// <summary>
    /// Supprime une liste d'unités d'épandage.
    /// </summary>
    /// <param name="ids">Liste des identifiants.</param>
    /// <returns>-</returns>
    public BusinessResult Delete(IList<Guid> ids)
    {
        BusinessResult result = new BusinessResult();
        using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
        {
            SpreadingUnitDalService service = new SpreadingUnitDalService();
            service.Connect = session.Connection as Progiciel.Data.Connect;
            service.Br = result;
            service.Delete(ids);
            if (result.IsSuccess)
            {
                session.Complete();
            }
        }
        return result;
    }

    /// <summary>
    /// Obtient le seuil limitant la création de nouvelles UE.
    /// </summary>
    /// <returns>Seuil.</returns>
    public BusinessResult<int> GetInputThreshold()
    {
        BusinessResult<int> result = new BusinessResult<int>();
        using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
        {
            SpreadingUnitDalService service = new SpreadingUnitDalService();
            service.Connect = session.Connection as Progiciel.Data.Connect;
            service.Br = result;
            // The threshold comes from the DAL service. If the read fails, the error sits in
            // result and the session is not completed.
            result.Value = service.GetInputThreshold();
            if (result.IsSuccess)
            {
                session.Complete();
            }
        }
        return result;
    }

    /// <summary>
    /// Counts the spreading units that match the caller's filter, using the same session and Br
    /// pattern as Load.
    /// </summary>
    public BusinessResult<int> Count(SpreadingUnitFilter filter)
    {
        BusinessResult<int> result = new BusinessResult<int>();
        using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
        {
            SpreadingUnitDalService service = new SpreadingUnitDalService();
            service.Connect = session.Connection as Progiciel.Data.Connect;
            service.Br = result;
            result.Value = service.Count(filter);
            if (result.IsSuccess)
            {
                session.Complete();
            }
        }
        return result;
    }

    public BusinessResult UpdateSpeSurface(IList<SpreadingTargetSPESurface> surfaces)
    {
        BusinessResult result = new BusinessResult();
        using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
        {
            SpreadingUnitDalService service = new SpreadingUnitDalService();
            service.Connect = session.Connection as Progiciel.Data.Connect;
            service.Br = result;

            // Both updates get the same list in the same session, and the single IsSuccess check
            // means neither is completed unless both succeed.
            service.UpdateSpeSurface(surfaces);
            service.UpdateSurface(surfaces);
            if (result.IsSuccess)
            {
                session.Complete();
            }
        }

        return result;
    }

    /// <summary>
    /// Applies the matrix m to the geometries of the given units and then clears the data that
    /// depends on those geometries, all in one session.
    /// </summary>
    public BusinessResult TransformGeometries(IList<Guid> ids, IC.Common.Matrix2Dd m)
    {
        BusinessResult result = new BusinessResult();
        // The system sheet id is looked up before the session opens. Errors from this lookup go
        // into result, so a failed lookup prevents session.Complete later on.
        Guid sheetId = SheetDalService.GetSystemSheetId(SheetBusinessKindKind.ManureInputSubdivision, null, result);
        using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
        {
            SpreadingUnitDalService spreadingUnitDalService = new SpreadingUnitDalService
            {
                Br = result,
                Connect = session.Connection as Progiciel.Data.Connect,
            };
            // Unit ids are first converted to map object ids, because the transform works on map
            // objects of the subdivision sheet, across all map object tables.
            List<Guid> mapObjectIds = spreadingUnitDalService.GetMapObjectIds(ids);
            MapObjectDalService mapObjectService = new MapObjectDalService();
            mapObjectService.Transform(mapObjectIds, sheetId, m, session.Connection as Progiciel.Data.Connect, result, MapObjectTables.All);

            ExcludedSPAreaDalService excludedSPAreaDalService = new ExcludedSPAreaDalService();
            excludedSPAreaDalService.Connect = session.Connection as Progiciel.Data.Connect;
            excludedSPAreaDalService.Br = result;
            ExcludedSPAreaFilter excludedSPAreaFilter = new ExcludedSPAreaFilter();
            excludedSPAreaFilter.RespectThreshold = false;
            excludedSPAreaFilter.SpreadingUnitIds = ids.ToList();
            // Excluded-area records for every given unit are deleted, whether or not the transform
            // moved its shape.
            excludedSPAreaDalService.Delete(excludedSPAreaFilter);

            // The SPE surface origin is reset to Undefined for the same units, in the same
            // session, so it is completed only together with the transform and the deletion.
            spreadingUnitDalService.SetSpeSurfaceCalculationOrigin(ids, SpeCalculationOrigin.Undefined);

            if (result.IsSuccess)
            {
                session.Complete();
            }
        }
        return result;
    }

    /// <summary>
    /// Copies the chosen units to another kind of sheet. SecondaryObject and Drainages destinations
    /// become secondary objects, and ExcludedSPA destinations become exclusion causes. For any
    /// other kind nothing is copied: Value stays an empty CopyToResult, and the session is still
    /// completed if the load succeeded.
    /// </summary>
    public BusinessResult<CopyToResult> CopySpreadingUnits(HashSet<Guid> ids, CopyToSettings copyToSettings)
    {
        BusinessResult<CopyToResult> result = new BusinessResult<CopyToResult>();
        result.Value = new CopyToResult();
        using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
        {
            SpreadingUnitDalService service = new SpreadingUnitDalService();
            service.Br = result;
            service.Connect = session.Connection as Progiciel.Data.Connect;
            // Charge les unités d'épandage
            SpreadingUnitFilter filter = new SpreadingUnitFilter();
            filter.Ids = ids;
            filter.RespectThreshold = false;
            List<SpreadingUnit> spreadingUnits = new List<SpreadingUnit>();
            // Units are loaded into a plain list through the same DAL service, with the threshold
            // ignored so that every requested id is fetched.
            service.Load(spreadingUnits, filter);

            // Fait la copie
            BusinessResult<CopyToResult> brCopy = new BusinessResult<CopyToResult>();
            brCopy.Value = new CopyToResult();
            // Copie vers fiche objet, zones exclues ou suivi de l'environnement
            if (copyToSettings.DestinationSheetKindKind == SheetBusinessKindKind.SecondaryObject || copyToSettings.DestinationSheetKindKind == SheetBusinessKindKind.Drainages)
            {
                // The helper receives this session's connection, so the copies are written in the
                // same session that loaded the units.
                brCopy = CopyToSecondaryObjects(session.Connection as Progiciel.Data.Connect, spreadingUnits, copyToSettings);
                result.Merge(brCopy);
                result.Value = brCopy.Value;
            }
            else if (copyToSettings.DestinationSheetKindKind == SheetBusinessKindKind.ExcludedSPA)
            {
                // This helper takes the raw ConnectBase and does its own cast to
                // Progiciel.Data.Connect for the exclusion cause DAL.
                brCopy = CopyToExclusionCauses(spreadingUnits, copyToSettings, session.Connection);
                result.Merge(brCopy);
                result.Value = brCopy.Value;
            }
            if (result.IsSuccess)
            {
                session.Complete();
            }
        }
        return result;
    }

    /// <summary>
    /// Duplique les UE dans zones exclues
    /// </summary>
    /// <param name="spreadingUnits">Liste d'UE à copier.</param>
    /// <param name="copyToSettings">Paramètres de la copie.</param>
    /// <param name="connect">Connexion à la base.</param>
    /// <returns>-</returns>
    private static BusinessResult<CopyToResult> CopyToExclusionCauses(List<SpreadingUnit> spreadingUnits, CopyToSettings copyToSettings, Data.ConnectBase connect)
    {
        BusinessResult<CopyToResult> result = new BusinessResult<CopyToResult>
        {
            Value = new CopyToResult(),
        };

        BusinessResult br = new BusinessResult();
        // The copier builds two sets from the units and the settings: the map objects to duplicate
        // and the exclusion causes to insert.
        ExclusionCauseCopier exclusionCauseCopier = new ExclusionCauseCopier();
        exclusionCauseCopier.InitializeECFromSpreadingUnit(spreadingUnits, copyToSettings);
        MapObjectDalService mapObjectService = new MapObjectDalService();
        // The map objects are duplicated onto the destination sheet with the destination business
        // kind. Errors go into br, which is shared with the DAL service below.
        mapObjectService.Duplicate(exclusionCauseCopier.MapObjectsToDuplicate, copyToSettings.DestinationSheetId, copyToSettings.DestinationObjectBusinessKindId, connect, br);
        result.Merge(br);
        ExclusionCauseDalService excludedSpaDal = new ExclusionCauseDalService();
        excludedSpaDal.Br = br;
        excludedSpaDal.Connect = connect as Progiciel.Data.Connect;
        excludedSpaDal.Add(exclusionCauseCopier.ExclusionCauses);
        result.Merge(excludedSpaDal.Br);

        // On failure the method returns before filling the id lists, so CopiedIds and
        // CopiedMapObjectIds are left as a new CopyToResult sets them.
        if (!result.IsSuccess)
        {
            return result;
        }

        // The returned ids come from the exclusion causes in the copier's order, giving each
        // cause's map object id and its own id.
        result.Value.CopiedMapObjectIds = exclusionCauseCopier.ExclusionCauses.Select(item => item.MapObjectId).ToList();
        result.Value.CopiedIds = exclusionCauseCopier.ExclusionCauses.Select(item => item.Id).ToList();

        return result;
    }

    /// <summary>
    /// Copie les unités d'épandage en objets gérés
    /// </summary>
    /// <param name="copyToSettings">Paramètres de la copie.</param>
    /// <param name="spreadingUnits">Liste d'UE à copier.</param>
    /// <param name="connect">Connexion à la base.</param>
    /// <returns>Le résultat de la copie.</returns>
    private static BusinessResult<CopyToResult> CopyToSecondaryObjects(Progiciel.Data.Connect connect, List<SpreadingUnit> spreadingUnits, CopyToSettings copyToSettings)
    {
        BusinessResult<CopyToResult> result = new BusinessResult<CopyToResult>();
        result.Value = new CopyToResult();
        // NameGenerated stays false because every copy takes its name directly from its source
        // unit.
        result.Value.NameGenerated = false;
        /*
            * Charge les formes des différents éléments pour pouvoir les copier
            */
        List<PVMapObject> shapes = MapObjectDalService.LoadMapObjects(spreadingUnits.Select(item => item.MapObjectId).ToList(), copyToSettings.SourceSheetId, connect, result, MapObjectTables.Shape);
        if (!result.IsSuccess)
        {
            return result;
        }

        // ToDictionary throws if two loaded objects share an Id, and the lookup at the indexer
        // below throws if a unit's shape was not loaded.
        Dictionary<Guid, PVMapObject> shapesDictionary = shapes.ToDictionary(item => item.Id);
        /*
            * Initialise les éléments à écrire en base
            */
        RightLinkLevel rightLevel = GuidHelper.IsNullOrEmpty(copyToSettings.DestinationFarmGroupId) ? RightLinkLevel.Unknown : RightLinkLevel.BreedingStructureGroup;
        List<SecondaryObjectMapObject> secondaryObjectsMapObject = new List<SecondaryObjectMapObject>();
        foreach (SpreadingUnit spreadingUnit in spreadingUnits)
        {
            SecondaryObjectMapObject secondaryObjectMapObject = new SecondaryObjectMapObject();
            secondaryObjectMapObject.SecondaryObject = new SecondaryObject();
            // Each copy gets a new Guid for the secondary object and another for its map object,
            // so the copies never take the source units' ids.
            secondaryObjectMapObject.SecondaryObject.Id = Guid.NewGuid();
            secondaryObjectMapObject.SecondaryObject.ObjectBusinessKindId = copyToSettings.DestinationObjectBusinessKindId;
            secondaryObjectMapObject.SecondaryObject.Name = spreadingUnit.Name;
            secondaryObjectMapObject.SecondaryObject.Comment = spreadingUnit.Comment;
            secondaryObjectMapObject.SecondaryObject.FarmGroupId = rightLevel == RightLinkLevel.BreedingStructureGroup ? copyToSettings.DestinationFarmGroupId : null;
            secondaryObjectMapObject.SecondaryObject.MapObjectId = Guid.NewGuid();
            secondaryObjectMapObject.MapObject = shapesDictionary[spreadingUnit.MapObjectId];
            // The loaded shape object itself is reused: its Id, business kind and sheet are
            // overwritten so that it is saved as a new map object on the destination sheet.
            secondaryObjectMapObject.MapObject.Id = secondaryObjectMapObject.SecondaryObject.MapObjectId;
            secondaryObjectMapObject.MapObject.ObjectBusinessKindId = copyToSettings.DestinationObjectBusinessKindId;
            secondaryObjectMapObject.MapObject.SheetId = copyToSettings.DestinationSheetId;
            secondaryObjectsMapObject.Add(secondaryObjectMapObject);
        }
        SecondaryObjectDalService secondaryObjectDalService = new SecondaryObjectDalService();
        secondaryObjectDalService.Connect = connect;
        secondaryObjectDalService.Br = result;
        // All copies are added in one call, with the rights level decided above. Any error stops
        // the method before the ids are filled in.
        secondaryObjectDalService.Add(secondaryObjectsMapObject, rightLevel);
        if (!result.IsSuccess)
        {
            return result;
        }

        // The returned ids follow the order of spreadingUnits, with map object ids and secondary
        // object ids in matching positions.
        result.Value.CopiedMapObjectIds = secondaryObjectsMapObject.Select(item => item.SecondaryObject.MapObjectId).ToList();
        result.Value.CopiedIds = secondaryObjectsMapObject.Select(item => item.SecondaryObject.Id).ToList();
        return result;
    }
    #endregion
}
