using Lanlavik.Data;
using Lanlavik.IC.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Robot.Log;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static Lanlavik.PV.Common.Parcels.Plot.PlotInfoLevels;

namespace Lanlavik.PV.Core.Robot.Map
{
    /// <summary>
    /// Util pour modifier des parcelles sur la carte. Méthode pas ultra propre pour l'instant.
    /// </summary>
    public sealed class PlotMapTestUpdater
    {
        /// <inheritdoc />
        public BusinessResult BR { get; set; }

        /// <inheritdoc />
        public ILogger Logger { get; set; }

        /// <summary>
        /// Ids de fermes où modifier.
        /// </summary>
        public List<Guid> FarmIds { get; } = new List<Guid>();

        /// <summary>
        /// Ids à exclure lors de la modification.
        /// </summary>
        public List<Guid> ExcludedIds { get; } = new List<Guid>();

        /// <summary>
        /// Nombre d'entités à modifier. Doit être strictement positif.
        /// </summary>
        public int Count { get; set; } = -1;

        /// <summary>
        /// Liste des ids modifiés.
        /// </summary>
        public List<Guid> UpdatedIds { get; } = new List<Guid>();

        /// <summary>
        /// Lance la modification.
        /// </summary>
        /// <exception cref="InvalidOperationException">Si le nb d'entité à modifier est strictement négatif.</exception>
        public void Execute()
        {
            if (Count <= 0) throw new InvalidOperationException("Count should be stricly positive.");
            PlotDalService plotService = new PlotDalService();

            PlotInfoLevels infoLevels =
                OpeningDate |
                OwnershipDate |
                PlotInfoLevels.PlotDescription |
                Area |
                LandStatute |
                OperationalStatus |
                OwnershipStatute |
                CropLocation |
                MapObjectId |
                PlotInfoLevels.PlotCrop;

            PlotFilter filter = new PlotFilter();
            filter.RespectThreshold = false;
            filter.DefaultFilterSettings = new DefaultFilterSettings();
            filter.DefaultFilterSettings.FarmIds = FarmIds;
            PlotCollection plots = plotService.LoadPlots(filter, infoLevels, BR);
            if (BR.IsSuccess)
            {
                DataManipulatorHelper.SortEntities(plots, item => item.Id);
                // Plots without a map object are dropped first, since only map objects can be
                // transformed.
                List<Guid> mapObjectsIds = plots.Where(item => item.MapObjectId != Guid.Empty).Select(item => item.MapObjectId).ToList();
                // Exclusion runs before truncation, so up to Count plots not yet excluded are
                // kept.
                mapObjectsIds.RemoveAll(item => ExcludedIds.Contains(item));
                if (mapObjectsIds.Count > Count) mapObjectsIds = mapObjectsIds.GetRange(0, Count);

                // Each update moves the geometry by 10 on both axes, so repeated updates keep
                // shifting the same plots.
                Matrix2Dd translateTransform = Matrix2Dd.GetTranslation(10, 10);
                // The transform is applied on the system production sheet; if this lookup fails,
                // the error reaches BR and nothing is recorded.
                Guid production = SheetDalService.GetSystemSheetId(Common.Map.SheetBusinessKindKind.Production, null, BR);

                BR.Merge(new MapService().Transform(mapObjectsIds, production, translateTransform));
                // Every requested id is recorded on success, with no check that each one actually
                // moved.
                if (BR.IsSuccess) UpdatedIds.AddRange(mapObjectsIds);
            }
            Logger.Log(string.Format(CultureInfo.CurrentCulture, "DataManipulator - Map - Update : {0}/{1}", UpdatedIds.Count, Count));
        }
    }
}
