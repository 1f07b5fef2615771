using Lanlavik.Data;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Copy;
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
    /// Util pour copier des plots sur la carte. Méthode pas ultra propre pour l'instant.
    /// </summary>
    public sealed class PlotMapTestCopier
    {
        /// <inheritdoc />
        public BusinessResult BR { get; set; }

        /// <inheritdoc />
        public ILogger Logger { get; set; }

        /// <summary>
        /// Ids de fermes où ajouter.
        /// </summary>
        public List<Guid> FarmIds { get; } = new List<Guid>();

        /// <summary>
        /// Ids à exclure.
        /// </summary>
        public List<Guid> ExcludedIds { get; } = new List<Guid>();

        /// <summary>
        /// Nombre d'entités à ajouter. Doit être strictement positif.
        /// </summary>
        public int Count { get; set; } = -1;

        /// <summary>
        /// Liste des ids copiés.
        /// </summary>
        public List<Guid> CopiedIds { get; } = new List<Guid>();

        /// <summary>
        /// Lance la copie.
        /// </summary>
        /// <exception cref="InvalidOperationException">Si le nb d'entité à ajouter est strictement négatif.</exception>
        public void Execute()
        {
            // Zero is rejected too, because the copy loop below would otherwise exit without doing
            // anything meaningful.
            if (Count <= 0) throw new InvalidOperationException("Count should be stricly positive.");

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
            PlotCollection plots = new PlotDalService().LoadPlots(filter, infoLevels, BR);
            if (!BR.IsSuccess) return;

            // Only plots with a map object and plot kind 1 are copied; if none match, nothing is
            // copied and the log shows 0/Count.
            plots = new PlotCollection(plots.Where(item => !GuidHelper.IsNullOrEmpty(item.MapObjectId) && item.PlotCrop.PVPlotKindId == 1));
            if (plots.Any())
            {
                // Sorting by Id makes the choice of source plots the same from one run to the
                // next.
                DataManipulatorHelper.SortEntities(plots, item => item.Id);

                Guid sheetId = SheetDalService.GetSystemSheetId(SheetBusinessKindKind.Production, null, BR);

                // Copies are made per harvest year, because source and destination year are set to
                // the same key.
                var groups = plots.GroupBy(item => item.PlotDescription.HarvestYearId);
                // A pass that copies nothing ends the loop, so it cannot spin forever.
                while (CopiedIds.Count < Count && BR.IsSuccess)
                {
                    int countBefore = CopiedIds.Count;
                    foreach (var group in groups)
                    {
                        // La méthode de copie prend en argument un HashSet, donc pas d'ordre respecté.
                        // Donc pour que ça change à chaque appel il faut unplot différent inséré en premier.
                        List<Guid> groupIds = group.Select(item => item.Id).ToList();
                        // Each group gives at most the number still missing, e.g. Count 10, 7
                        // copied, group of 5: only the first 3 are taken.
                        groupIds = groupIds.GetRange(0, Lanlavik.Math.Min(groupIds.Count, System.Math.Max(0, Count - CopiedIds.Count)));
                        // Once nothing is missing, the inner loop is left and the while condition
                        // then stops.
                        if (groupIds.Count <= 0) break;

                        // Les dates de collecte sont les mêmes, donc pas de contrôle ni de valeurs différentes.
                        CopyToSettings settings = new CopyToSettings();
                        settings.SourceHarvestYearId = group.Key;
                        settings.DestinationHarvestYearId = group.Key;
                        settings.SourceFarmIds = group.Select(item => item.PlotDescription.FarmId).ToList();
                        // The destination farm is the farm of the group's first plot, even when
                        // the group spans several farms.
                        settings.DestinationFarmId = group.Select(item => item.PlotDescription.FarmId).First();
                        settings.DestinationSheetKindKind = SheetBusinessKindKind.Production;
                        settings.DestinationSheetId = sheetId;

                        BusinessResult<CopyToResult> br = new InputPlotService().CopyPlots(new HashSet<Guid>(groupIds), settings);
                        BR.Merge(br);

                        if (!BR.IsSuccess) return;

                        // The map object ids are counted, not the plot ids, so a single copy may
                        // add more or fewer than the ids passed.
                        CopiedIds.AddRange(br.Value.CopiedMapObjectIds);
                    }
                    if (CopiedIds.Count == countBefore) break;
                }
            }

            // The count is logged even when nothing matched, but not on an early return after an
            // error.
            Logger.Log(string.Format(CultureInfo.CurrentCulture, "DataManipulator - Map - Add : {0}/{1}", CopiedIds.Count, Count));
        }
    }
}
