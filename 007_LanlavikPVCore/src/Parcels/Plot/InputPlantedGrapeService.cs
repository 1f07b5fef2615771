/*
 * Keeps a plot's planted grapes and the plot data that depends on them in step. Add, update and
 * delete each run in one data-access session that shares a single BusinessResult. In that session
 * the service writes the grapes, reloads every affected plot, recomputes and stores its crop
 * dates, and stamps its modification time. The session is completed only if nothing has failed,
 * and the recomputed plots then go to the fertilization helper after the session closes. Copying
 * builds new secondary objects on a destination sheet from the grapes' loaded map objects, giving
 * them fresh ids.
 */
#region

using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Secondary;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common;

#endregion

namespace Lanlavik.PV.Core.Parcels.Plot;

/// <inheritdoc cref="IInputPlantedGrapeService" />
public class InputPlantedGrapeService : ServiceBase, IInputPlantedGrapeService
{
    /// <inheritdoc />
    public BusinessResult Add(IList<PlantedGrapeMapObject> addedPlantedGrapesMapObjects)
    {
        // The session and every DAL call share this result, so a failure recorded anywhere below
        // stops the session from being completed.
        var br = new BusinessResult();
        // Declared outside the using block so the recomputed plots can still be used for the
        // fertilization step after the session is disposed.
        List<Common.Parcels.Plot.Plot> plots;
        using (var ses = new DataAccessSession<SqlDataExceptionHandlerPlantedGrape>(br))
        {
            // Right functions are fetched once, before any write, and passed into the crop-date
            // computation.
            var rightComputeFunction = Common.Right.ComputeRightDalService.GetFunctions(ses.Connection as Progiciel.Data.Connect, br, false);

            var plantedGrapeService = new PlantedGrapeDalService
            {
                Br = br,
                Connect = ses.Connection as Progiciel.Data.Connect
            };
            plantedGrapeService.Add(addedPlantedGrapesMapObjects);

            // Plots are loaded after the insert in the same session, with their planted grapes.
            // Distinct means three new grapes on one plot cause one plot load and one
            // recomputation.
            var plotsToUpdate = LoadPlots(addedPlantedGrapesMapObjects.Select(item => item.PlantedGrape.PlotId).Distinct().ToList(), ses.Connection, br);
            plots = CropDatesUpdater.Execute(plotsToUpdate, rightComputeFunction, ses.Connection, br);
            PlotDalService.UpdateCropDates(plots, ses.Connection, br);
            // Stamps every loaded plot by id from plotsToUpdate, not from what CropDatesUpdater
            // returned, so each affected plot gets a new modification time.
            PlotDalService.UpdateLastModificationUTCDate(plotsToUpdate.Select(item => item.Id), ses.Connection, br);

            if (br.IsSuccess)
            {
                ses.Complete();
            }
        }

        // Runs after the session is disposed, whether or not it was completed, using the plots
        // CropDatesUpdater returned, and adds its outcome to the same result.
        br.Merge(PlotFertiEngineHelperService.ComputeActionFromPlots(plots));

        return br;
    }

    /// <inheritdoc />
    public BusinessResult Update(IList<PlantedGrapeMapObject> updatedPlantedGrapeMapObjects)
    {
        var br = new BusinessResult();
        List<Common.Parcels.Plot.Plot> plots;
        using (var ses = new DataAccessSession<SqlDataExceptionHandlerPlantedGrape>(br))
        {
            var rightComputeFunction = Common.Right.ComputeRightDalService.GetFunctions(ses.Connection as Progiciel.Data.Connect, br, false);

            var plantedGrapeService = new PlantedGrapeDalService
            {
                Br = br,
                Connect = ses.Connection as Progiciel.Data.Connect
            };

            // Current rows are read before the update so that the plot each grape belonged to
            // beforehand is still known.
            var filterAll = new PlantedGrapeFilter
            {
                Ids = new HashSet<Guid>(updatedPlantedGrapeMapObjects.Select(item => item.PlantedGrape.Id)),
                RespectThreshold = false
            };
            var plantedGrapes = new List<Common.Parcels.Plot.PlantedGrape>();
            plantedGrapeService.LoadNoSync(filterAll, plantedGrapes);

            plantedGrapeService.Update(updatedPlantedGrapeMapObjects);

            // Joins the old and new plot ids, so a grape moved from plot A to plot B refreshes
            // crop dates on both A and B. A grape that stays put adds its plot only once.
            var plotsToUpdate = LoadPlots(plantedGrapes.Select(item => item.PlotId).Concat(updatedPlantedGrapeMapObjects.Select(item => item.PlantedGrape.PlotId)).Distinct().ToList(), ses.Connection, br);
            plots = CropDatesUpdater.Execute(plotsToUpdate, rightComputeFunction, ses.Connection, br);
            PlotDalService.UpdateCropDates(plots, ses.Connection, br);
            PlotDalService.UpdateLastModificationUTCDate(plotsToUpdate.Select(item => item.Id), ses.Connection, br);

            if (br.IsSuccess)
            {
                ses.Complete();
            }
        }

        br.Merge(PlotFertiEngineHelperService.ComputeActionFromPlots(plots));

        return br;
    }

    /// <inheritdoc />
    public BusinessResult<List<Common.Parcels.Plot.PlantedGrape>> Load(PlantedGrapeFilter filter)
    {
        var br = new BusinessResult<List<Common.Parcels.Plot.PlantedGrape>>();
        // Starts as an empty list and is replaced by whatever the DAL load returns.
        br.Value = [];
        using var ses = new DataAccessSession<SqlDataExceptionHandlerPlantedGrape>(br);
        var plantedGrapeService = new PlantedGrapeDalService
        {
            Br = br,
            Connect = ses.Connection as Progiciel.Data.Connect
        };

        br.Value = plantedGrapeService.Load(filter);

        if (br.IsSuccess)
        {
            ses.Complete();
        }

        return br;
    }

    /// <inheritdoc />
    public List<PlantedGrapeMapObject> LoadPlantedGrapeMapObjects(PlantedGrapeFilter filter)
    {
        // This load uses no session, and its BusinessResult is never returned, so the caller
        // receives only the list.
        var plantedGrapeService = new PlantedGrapeDalService
        {
            Br = new BusinessResult()
        };

        var plantedGrapeMapObjects = new List<PlantedGrapeMapObject>();
        plantedGrapeService.LoadNoSync(filter, plantedGrapeMapObjects);

        return plantedGrapeMapObjects;
    }

    /// <inheritdoc />
    public BusinessResult Delete(List<Guid> ids)
    {
        var br = new BusinessResult();
        List<Common.Parcels.Plot.Plot> plots;
        using (var ses = new DataAccessSession<SqlDataExceptionHandlerPlantedGrape>(br))
        {
            var rightComputeFunction = Common.Right.ComputeRightDalService.GetFunctions(ses.Connection as Progiciel.Data.Connect, br, false);

            var plantedGrapeService = new PlantedGrapeDalService
            {
                Br = br,
                Connect = ses.Connection as Progiciel.Data.Connect
            };
            var filter = new PlantedGrapeFilter
            {
                Ids = new HashSet<Guid>(ids),
                RespectThreshold = false
            };

            // The grapes are read before the delete because their plot ids are needed afterwards,
            // when the rows can no longer be found by id.
            var plantedGrapes = new List<Common.Parcels.Plot.PlantedGrape>();
            plantedGrapeService.LoadNoSync(filter, plantedGrapes);

            plantedGrapeService.Delete(filter);

            // Ids that match no grape add no plot. If none match, LoadPlots skips the query and
            // the steps below work on an empty list.
            var plotsToUpdate = LoadPlots(plantedGrapes.Select(item => item.PlotId).Distinct().ToList(), ses.Connection, br);
            plots = CropDatesUpdater.Execute(plotsToUpdate, rightComputeFunction, ses.Connection, br);
            PlotDalService.UpdateCropDates(plots, ses.Connection, br);
            PlotDalService.UpdateLastModificationUTCDate(plotsToUpdate.Select(item => item.Id), ses.Connection, br);
            if (br.IsSuccess)
            {
                ses.Complete();
            }
        }

        br.Merge(PlotFertiEngineHelperService.ComputeActionFromPlots(plots));

        return br;
    }

    /// <inheritdoc />
    public BusinessResult<CopyToResult> CopyPlantedGrape(HashSet<Guid> ids, CopyToSettings copyToSettings)
    {
        var br = new BusinessResult<CopyToResult>();
        br.Value = new CopyToResult();
        using var ses = new DataAccessSession<SqlDataExceptionHandler<object>>(br);
        var plantedGrapeService = new PlantedGrapeDalService
        {
            Br = br,
            Connect = ses.Connection as Progiciel.Data.Connect
        };
        var filter = new PlantedGrapeFilter
        {
            Ids = ids
        };
        // RespectThreshold keeps the filter's default here, unlike the write paths, which set it
        // to false.
        var plantedGrapes = plantedGrapeService.Load(filter);
        if (!br.HasViolations())
        {
            // Only secondary-object and basket destinations are handled. For any other kind the
            // result keeps its empty CopyToResult.
            if (copyToSettings.DestinationSheetKindKind == SheetBusinessKindKind.SecondaryObject || copyToSettings.DestinationSheetKindKind == SheetBusinessKindKind.Basket)
            {
                // br is replaced by the helper's own result, so the check below completes the
                // session on the copy's outcome, while the session still holds the earlier result
                // object.
                br = CopyToSecondaryObjects(plantedGrapeService.Connect as Progiciel.Data.Connect, plantedGrapes, copyToSettings);
            }
        }

        if (br.IsSuccess)
        {
            ses.Complete();
        }

        return br;
    }

    private static BusinessResult<CopyToResult> CopyToSecondaryObjects(Progiciel.Data.Connect connect, List<Common.Parcels.Plot.PlantedGrape> plantedGrapes, CopyToSettings copyToSettings)
    {
        var br = new BusinessResult<CopyToResult>();
        // Names are left empty on the created objects, so no generated name is reported.
        br.Value = new CopyToResult { NameGenerated = false };

        //charger les mapObject
        var mapObjects = MapObjectDalService.LoadMapObjects(plantedGrapes.Select(item => item.MapObjectId).ToList(), copyToSettings.SourceSheetId, connect, br);
        if (!br.IsSuccess)
        {
            return br;
        }

        // Indexed by id for the per-grape lookup below. A grape whose map object was not loaded
        // makes that lookup throw KeyNotFoundException.
        var mapObjectDictionary = mapObjects.ToDictionary(item => item.Id);

        // A null or empty destination farm group yields a global right. Otherwise the right is
        // scoped to the farm group, and only then is FarmGroupId filled in below.
        var farmGroupRight = GuidHelper.IsNullOrEmpty(copyToSettings.DestinationFarmGroupId) ? RightLinkLevel.Global : RightLinkLevel.FarmGroup;

        var secondaryObjects = new List<SecondaryObjectMapObject>();
        foreach (var plantedGrape in plantedGrapes)
        {
            var secondaryObjectMapObject = new SecondaryObjectMapObject();
            secondaryObjectMapObject.SecondaryObject = new SecondaryObject
            {
                Id = Guid.NewGuid(),
                ObjectBusinessKindId = copyToSettings.DestinationObjectBusinessKindId,
                Name = string.Empty,
                Comment = string.Empty,
                FarmGroupId = farmGroupRight != RightLinkLevel.FarmGroup ? null : copyToSettings.DestinationFarmGroupId,
                MapObjectId = Guid.NewGuid()
            };

            // The loaded map object instance is reused and changed in place. Its id becomes the
            // new MapObjectId, and its kind and sheet become the destination's, so its shape is
            // stored again under a new identity.
            secondaryObjectMapObject.MapObject = mapObjectDictionary[plantedGrape.MapObjectId];
            secondaryObjectMapObject.MapObject.Id = secondaryObjectMapObject.SecondaryObject.MapObjectId;
            secondaryObjectMapObject.MapObject.ObjectBusinessKindId = copyToSettings.DestinationObjectBusinessKindId;
            secondaryObjectMapObject.MapObject.SheetId = copyToSettings.DestinationSheetId;

            secondaryObjects.Add(secondaryObjectMapObject);
        }

        var secondaryObjectService = new SecondaryObjectDalService
        {
            Connect = connect,
            Br = br
        };
        // The chosen right level goes with the insert, so it matches the FarmGroupId set on each
        // secondary object.
        secondaryObjectService.Add(secondaryObjects, farmGroupRight);
        if (!br.IsSuccess)
        {
            return br;
        }

        // Read back from the list built above, in input order, so each copied grape contributes
        // exactly one map object id and one secondary object id.
        br.Value.CopiedMapObjectIds = secondaryObjects.Select(item => item.SecondaryObject.MapObjectId).ToList();
        br.Value.CopiedIds = secondaryObjects.Select(item => item.SecondaryObject.Id).ToList();

        return br;
    }

    /// <summary>
    /// Loads plots with polygon, rotation, fouling and planted-grape data in the current units,
    /// ignoring the threshold. An empty id set skips the DAL call and returns an empty list.
    /// </summary>
    private static List<Common.Parcels.Plot.Plot> LoadPlots(IEnumerable<Guid> ids, ConnectBase conn, BusinessResult br)
    {
        var plotService = new PlotDalService();
        var plotFilter = new PlotFilter
        {
            Ids = new HashSet<Guid>(ids),
            LoadingLevel = LoadingLevel.DynaGridVariableDefinition,
            RespectThreshold = false,
            UnitConversionMode = UnitConversionMode.LoadWithCurrent
        };
        var plotsToUpdate = new List<Common.Parcels.Plot.Plot>();
        if (plotFilter.Ids.Count != 0)
        {
            plotService.Load(plotFilter, PlotInfoLevels.Polygon
                | PlotInfoLevels.Rotation
                | PlotInfoLevels.Fouling
                | PlotInfoLevels.PlantedGrape, plotsToUpdate, conn as Progiciel.Data.Connect, br);
        }

        return plotsToUpdate;
    }
}
