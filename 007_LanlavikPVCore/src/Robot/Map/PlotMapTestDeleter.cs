using Lanlavik.Data;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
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
    /// Util pour supprimer des parcelles sur la carte. Méthode pas ultra propre pour l'instant.
    /// </summary>
    public sealed class PlotMapTestDeleter
    {
        /// <inheritdoc />
        public BusinessResult BR { get; set; }

        /// <inheritdoc />
        public ILogger Logger { get; set; }

        /// <summary>
        /// Ids des fermes où supprimer.
        /// </summary>
        public List<Guid> FarmIds { get; } = new List<Guid>();

        /// <summary>
        /// Ids des fermes groupe où supprimer.
        /// </summary>
        public List<Guid> FarmGroupIds { get; } = new List<Guid>();

        /// <summary>
        /// Ids à exclure lors de la suppression.
        /// </summary>
        public List<Guid> ExcludedIds { get; } = new List<Guid>();

        /// <summary>
        /// Nombre d'entités à supprimer. Doit être strictement positif.
        /// </summary>
        public int Count { get; set; } = -1;

        /// <summary>
        /// Liste des ids supprimés.
        /// </summary>
        public List<Guid> DeletedIds { get; } = new List<Guid>();

        /// <summary>
        /// Lance la suppression.
        /// </summary>
        /// <exception cref="InvalidOperationException">Si le nb d'entité à supprimer est strictement négatif.</exception>
        public void Execute()
        {
            if (Count <= 0) throw new InvalidOperationException("Count should be stricly positive.");

            PlotDalService plotService = new PlotDalService();

            // PlotCrop is not loaded here, so deletion does not filter on plot kind, unlike the
            // copier.
            PlotInfoLevels infoLevels = OpeningDate | OwnershipDate | PlotInfoLevels.PlotDescription | Area | LandStatute | OperationalStatus | OwnershipStatute | MapObjectId;

            PlotFilter filter = new PlotFilter();
            filter.RespectThreshold = false;
            filter.DefaultFilterSettings = new DefaultFilterSettings();
            filter.DefaultFilterSettings.FarmIds = FarmIds;
            filter.DefaultFilterSettings.FarmGroupIds = FarmGroupIds;
            PlotCollection plots = plotService.LoadPlots(filter, infoLevels, BR);
            if (BR.IsSuccess)
            {
                DataManipulatorHelper.SortEntities(plots, item => item.Id);
                // ExcludedIds hold map object ids, so the match is on MapObjectId and not on the
                // plot Id.
                plots.RemoveAll(item => ExcludedIds.Contains(item.MapObjectId));
                plots.RemoveAll(item => GuidHelper.IsNullOrEmpty(item.MapObjectId));
                // Plots that still carry actions are skipped, so only plots without actions are
                // deleted.
                plots.RemoveAll(item => item.Actions != null && item.Actions.Any());

                // The list is cut only when it exceeds Count; with fewer candidates, all of them
                // are deleted.
                if (plots.Count > 0 && plots.Count > Count) plots = new PlotCollection(plots.GetRange(0, Count));

                // A fresh, empty filter is passed to the delete call, not the load filter with the
                // farm lists.
                filter = new PlotFilter();
                HashSet<Guid> plotIds = new HashSet<Guid>(plots.Select(plot => plot.Id));
                PlotDalService.DeletePlots(filter, plotIds, DeleteKinds.DeleteAsSoonAsPossible, null, BR);
                // The recorded ids are map object ids, matching the key the manipulator uses for
                // exclusion.
                if (BR.IsSuccess) DeletedIds.AddRange(
                    plots.Select(item => item.MapObjectId));
            }
            Logger.Log(string.Format(CultureInfo.CurrentCulture, "DataManipulator - Map - Delete : {0}/{1}", DeletedIds.Count, Count));
        }
    }
}
